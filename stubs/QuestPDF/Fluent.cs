// Stand-in for the QuestPDF library, which no package registry here serves: the document, its
// pages and the fluent calls that build the layout tree.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent
{
    public class Document
    {
        private readonly DocumentContainer container = new();

        public static Document Create(Action<DocumentContainer> handler)
        {
            Document document = new Document();
            handler(document.container);
            return document;
        }

        public void GeneratePdf(string filePath)
        {
            if (Settings.License == null)
            {
                throw new InvalidOperationException("Set QuestPDF.Settings.License before generating a document.");
            }
            // Headers and contents are recorded page by page; the footers are drawn once the page
            // count is known.
            List<(PageDescriptor Page, SKPicture Picture)> pages = container.Pages.SelectMany(p => p.Record().Select(picture => (p, picture))).ToList();

            using FileStream stream = File.Create(filePath);
            using SKDocument pdf = SKDocument.CreatePdf(stream);
            for (int i = 0; i < pages.Count; i++)
            {
                SKCanvas canvas = pdf.BeginPage(pages[i].Page.PageSize.Width, pages[i].Page.PageSize.Height);
                canvas.DrawPicture(pages[i].Picture);
                pages[i].Page.DrawFooter(canvas, i + 1, pages.Count);
                pdf.EndPage();
                pages[i].Picture.Dispose();
            }
            pdf.Close();
        }
    }

    public class DocumentContainer
    {
        internal readonly List<PageDescriptor> Pages = new();

        public void Page(Action<PageDescriptor> handler)
        {
            PageDescriptor page = new PageDescriptor();
            handler(page);
            Pages.Add(page);
        }
    }

    public class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        private float margin;
        private string color = Colors.White;
        private TextStyle style = TextStyle.Default;
        private readonly Container header = new(), content = new(), footer = new();

        public void Size(PageSize size) => PageSize = size;
        public void Margin(float value) => margin = value;
        public void PageColor(string value) => color = value;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => style = handler(TextStyle.Default);
        public IContainer Header() => header;
        public IContainer Content() => content;
        public IContainer Footer() => footer;

        private float Width => PageSize.Width - 2 * margin;
        private float Height => PageSize.Height - 2 * margin;

        // One picture a page, until the content is drawn whole.
        internal List<SKPicture> Record()
        {
            // PageNumber and TotalPages stay 0 in this context, so CurrentPageNumber or TotalPages
            // in a header or the content shows 0 in this stub. QuestPDF shows the real numbers
            // there, which this stub does only in the footer.
            Context context = new Context { Style = style };
            float headerHeight = header.Layout(context, Width, Height, false).Height;
            float contentHeight = Height - headerHeight - footer.Layout(context, Width, Height, false).Height;
            List<SKPicture> pictures = new();
            Plan plan;
            do
            {
                plan = content.Layout(context, Width, contentHeight, false);
                if (plan.Wrap)
                {
                    throw new InvalidOperationException("An element does not fit on an empty page.");
                }
                using SKPictureRecorder recorder = new SKPictureRecorder();
                context.Canvas = recorder.BeginRecording(new SKRect(0, 0, PageSize.Width, PageSize.Height));
                context.Canvas.DrawColor(SKColor.Parse(color));
                context.DrawAt(header, margin, margin, Width, headerHeight);
                context.DrawAt(content, margin, margin + headerHeight, Width, contentHeight);
                pictures.Add(recorder.EndRecording());
            }
            while (plan.Partial);
            return pictures;
        }

        internal void DrawFooter(SKCanvas canvas, int pageNumber, int totalPages)
        {
            Context context = new Context { Canvas = canvas, Style = style, PageNumber = pageNumber, TotalPages = totalPages };
            float footerHeight = footer.Layout(context, Width, Height, false).Height;
            context.DrawAt(footer, margin, PageSize.Height - margin - footerHeight, Width, footerHeight);
        }
    }

    public class ColumnDescriptor
    {
        internal readonly Column Column = new();

        public void Spacing(float value) => Column.Spacing = value;

        public IContainer Item()
        {
            Container item = new Container();
            Column.Items.Add(item);
            return item;
        }
    }

    public class RowDescriptor
    {
        internal readonly Row Row = new();

        public void Spacing(float value) => Row.Spacing = value;
        public IContainer RelativeItem(float size = 1) => Add(size, true, false);
        public IContainer AutoItem() => Add(0, false, true);
        public IContainer ConstantItem(double size) => Add((float)size, false, false);

        private IContainer Add(float size, bool relative, bool auto)
        {
            Container item = new Container();
            Row.Items.Add((item, size, relative, auto));
            return item;
        }
    }

    public class TableColumnsDefinitionDescriptor
    {
        internal List<(float Size, bool Relative)> Columns;

        public void ConstantColumn(float width) => Columns.Add((width, false));
        public void RelativeColumn(float size = 1) => Columns.Add((size, true));
    }

    public class TableCellDescriptor
    {
        internal readonly List<Container> Cells;

        internal TableCellDescriptor(List<Container> cells)
        {
            Cells = cells;
        }

        public IContainer Cell()
        {
            Container cell = new Container();
            Cells.Add(cell);
            return cell;
        }
    }

    public class TableDescriptor : TableCellDescriptor
    {
        internal readonly Table Table;

        internal TableDescriptor(Table table) : base(table.Cells)
        {
            Table = table;
        }

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor { Columns = Table.Columns });
        public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.HeaderCells));
    }

    public class TextDescriptor
    {
        internal readonly TextBlock Block = new();

        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Block.Style = handler;
        public TextSpanDescriptor Span(string text) => Add(_ => text);
        public TextSpanDescriptor CurrentPageNumber() => Add(c => c.PageNumber.ToString());
        public TextSpanDescriptor TotalPages() => Add(c => c.TotalPages.ToString());

        private TextSpanDescriptor Add(Func<Context, string> text)
        {
            Span span = new Span { Text = text };
            Block.Spans.Add(span);
            return new TextSpanDescriptor(span);
        }
    }

    public class TextSpanDescriptor
    {
        private readonly Span span;

        internal TextSpanDescriptor(Span span)
        {
            this.span = span;
        }

        public TextSpanDescriptor FontSize(float size) => Set(span.Style.FontSize(size));
        public TextSpanDescriptor FontColor(string color) => Set(span.Style.FontColor(color));
        public TextSpanDescriptor SemiBold() => Set(span.Style.SemiBold());
        public TextSpanDescriptor Bold() => Set(span.Style.Bold());

        private TextSpanDescriptor Set(TextStyle style)
        {
            span.Style = style;
            return this;
        }
    }

    public class ImageDescriptor
    {
        private readonly ImageElement image;

        internal ImageDescriptor(ImageElement image)
        {
            this.image = image;
        }

        public void FitArea() => image.FitArea = true;
    }

    public static class TextStyleExtensions
    {
        public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };
        public static TextStyle FontFamily(this TextStyle style, string family) => style with { Family = family };
        public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
        public static TextStyle SemiBold(this TextStyle style) => style with { Weight = 600 };
        public static TextStyle Bold(this TextStyle style) => style with { Weight = 700 };
    }

    public static class ContainerExtensions
    {
        private static T Add<T>(IContainer container, T element) where T : Element
        {
            ((Container)container).Child = element;
            return element;
        }

        // Calls such as Width(14).Height(14) or Background(..).CornerRadius(8) set up one element.
        private static T Get<T>(IContainer container) where T : Container, new() => container as T ?? Add(container, new T());

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            ColumnDescriptor column = new ColumnDescriptor();
            handler(column);
            Add(container, column.Column);
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            RowDescriptor row = new RowDescriptor();
            handler(row);
            Add(container, row.Row);
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            handler(new TableDescriptor(Add(container, new Table())));
        }

        public static TextSpanDescriptor Text(this IContainer container, string text)
        {
            TextDescriptor descriptor = new TextDescriptor();
            Add(container, descriptor.Block);
            return descriptor.Span(text);
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            TextDescriptor descriptor = new TextDescriptor();
            handler(descriptor);
            Add(container, descriptor.Block);
        }

        public static void Svg(this IContainer container, string svg) => Add(container, new SvgImage(svg));
        public static ImageDescriptor Image(this IContainer container, Image image) => new ImageDescriptor(Add(container, new ImageElement { Image = image }));

        public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
        public static IContainer PaddingVertical(this IContainer container, float value) => Pad(container, 0, value, 0, value);
        public static IContainer PaddingBottom(this IContainer container, float value) => Pad(container, 0, 0, 0, value);
        public static IContainer PaddingLeft(this IContainer container, float value) => Pad(container, value, 0, 0, 0);
        public static IContainer PaddingRight(this IContainer container, float value) => Pad(container, 0, 0, value, 0);

        private static IContainer Pad(IContainer container, float left, float top, float right, float bottom)
        {
            return Add(container, new Padding { Left = left, Top = top, Right = right, Bottom = bottom });
        }

        public static IContainer Background(this IContainer container, string color) => Get<Decoration>(container).With(d => d.Background = color);
        public static IContainer CornerRadius(this IContainer container, float radius) => Get<Decoration>(container).With(d => d.Radius = radius);
        public static IContainer BorderBottom(this IContainer container, float width) => Get<Decoration>(container).With(d => d.BorderBottom = width);
        public static IContainer BorderColor(this IContainer container, string color) => Get<Decoration>(container).With(d => d.BorderColor = color);
        public static IContainer Width(this IContainer container, float width) => Get<Constrained>(container).With(c => c.Width = width);
        public static IContainer Height(this IContainer container, float height) => Get<Constrained>(container).With(c => c.Height = height);
        public static IContainer AlignBottom(this IContainer container) => Get<Alignment>(container).With(a => a.Vertical = 1);
        public static IContainer AlignMiddle(this IContainer container) => Get<Alignment>(container).With(a => a.Vertical = 0.5f);
        public static IContainer AlignCenter(this IContainer container) => Get<Alignment>(container).With(a => a.Horizontal = 0.5f);
        public static IContainer AlignRight(this IContainer container) => Get<Alignment>(container).With(a => a.Horizontal = 1);
        public static IContainer ShowEntire(this IContainer container) => Add(container, new ShowEntire());

        public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler)
        {
            return Add(container, new DefaultTextStyle { Style = handler });
        }

        private static T With<T>(this T element, Action<T> set)
        {
            set(element);
            return element;
        }
    }
}
