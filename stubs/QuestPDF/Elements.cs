// Stand-in for the QuestPDF library, which no package registry here serves: the layout tree.
// Each element lays itself out in the space it is given; in draw mode it also draws there, at the
// canvas origin, and moves on past what it drew, so the next page goes on from that point.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements
{
    // Wrap: nothing fits. Partial: a part fits and the rest goes to the next page.
    internal readonly record struct Plan(float Width, float Height, bool Wrap = false, bool Partial = false)
    {
        internal static readonly Plan None = new(0, 0, true);
    }

    internal class Context
    {
        internal SKCanvas Canvas;
        internal TextStyle Style;
        internal int PageNumber;
        internal int TotalPages;

        internal Plan DrawAt(Element element, float x, float y, float width, float height)
        {
            return Offset(x, y, true, () => element.Layout(this, width, height, true));
        }

        // Runs the layout with the origin moved by (x, y) when it draws.
        internal Plan Offset(float x, float y, bool draw, Func<Plan> layout)
        {
            if (!draw)
            {
                return layout();
            }
            Canvas.Save();
            Canvas.Translate(x, y);
            Plan plan = layout();
            Canvas.Restore();
            return plan;
        }
    }

    internal abstract class Element
    {
        internal abstract Plan Layout(Context context, float width, float height, bool draw);
    }

    internal class Container : Element, IContainer
    {
        internal Element Child;

        // An empty container takes no room.
        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            return Child?.Layout(context, width, height, draw) ?? new Plan(0, 0);
        }
    }

    internal class Padding : Container
    {
        internal float Left, Top, Right, Bottom;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            float innerWidth = width - Left - Right, innerHeight = height - Top - Bottom;
            if (innerWidth < 0 || innerHeight < 0)
            {
                return Plan.None;
            }
            Plan plan = context.Offset(Left, Top, draw, () => base.Layout(context, innerWidth, innerHeight, draw));
            return plan.Wrap ? plan : plan with { Width = plan.Width + Left + Right, Height = plan.Height + Top + Bottom };
        }
    }

    // Background with rounded corners, and a bottom border drawn inside the element.
    internal class Decoration : Container
    {
        internal string Background;
        internal float Radius;
        internal float BorderBottom;
        internal string BorderColor = "#000000";

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            if (draw && Background != null)
            {
                using SKPaint paint = new SKPaint { Color = SKColor.Parse(Background), IsAntialias = true };
                context.Canvas.DrawRoundRect(0, 0, width, height, Radius, Radius, paint);
            }
            Plan plan = base.Layout(context, width, height, draw);
            if (draw && BorderBottom > 0)
            {
                using SKPaint paint = new SKPaint { Color = SKColor.Parse(BorderColor) };
                context.Canvas.DrawRect(0, height - BorderBottom, width, BorderBottom, paint);
            }
            return plan;
        }
    }

    internal class Constrained : Container
    {
        internal float? Width, Height;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            if (Width > width + 0.01f || Height > height + 0.01f)
            {
                return Plan.None;
            }
            Plan plan = base.Layout(context, Width ?? width, Height ?? height, draw);
            return plan.Wrap ? plan : plan with { Width = Width ?? plan.Width, Height = Height ?? plan.Height };
        }
    }

    // Places the child at its own size within the given space: 0 is left or top, 0.5 the centre
    // and 1 right or bottom; null fills that direction.
    internal class Alignment : Container
    {
        internal float? Horizontal, Vertical;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            Plan plan = base.Layout(context, width, height, false);
            if (draw && !plan.Wrap)
            {
                float x = (width - plan.Width) * (Horizontal ?? 0), y = (height - plan.Height) * (Vertical ?? 0);
                context.Offset(x, y, true, () => base.Layout(context, Horizontal == null ? width : plan.Width, Vertical == null ? height : plan.Height, true));
            }
            return plan;
        }
    }

    // Moves the child whole to the next page rather than splitting it.
    internal class ShowEntire : Container
    {
        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            Plan plan = base.Layout(context, width, height, draw);
            return plan.Partial ? Plan.None : plan;
        }
    }

    internal class DefaultTextStyle : Container
    {
        internal Func<TextStyle, TextStyle> Style;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            TextStyle outer = context.Style;
            context.Style = Style(outer);
            Plan plan = base.Layout(context, width, height, draw);
            context.Style = outer;
            return plan;
        }
    }

    internal class Column : Element
    {
        internal readonly List<Container> Items = new();
        internal float Spacing;
        private int next;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            float y = 0, used = 0;
            for (int i = next; i < Items.Count; i++)
            {
                float top = i > next ? y + Spacing : y;
                Plan plan = Items[i].Layout(context, width, height - top, false);
                if (plan.Wrap)
                {
                    return i == next ? Plan.None : new Plan(used, y, Partial: true);
                }
                if (draw)
                {
                    context.DrawAt(Items[i], 0, top, width, plan.Partial ? height - top : plan.Height);
                    next = plan.Partial ? i : i + 1;
                }
                y = top + plan.Height;
                used = Math.Max(used, plan.Width);
                if (plan.Partial)
                {
                    return new Plan(used, y, Partial: true);
                }
            }
            if (draw)
            {
                // Drawn whole: a header or footer starts again on the next page.
                next = 0;
            }
            return new Plan(used, y);
        }
    }

    // Items are laid side by side and never split across pages.
    internal class Row : Element
    {
        // Size is the width of a constant item or the weight of a relative one; an auto item
        // takes its content's width.
        internal readonly List<(Container Item, float Size, bool Relative, bool Auto)> Items = new();
        internal float Spacing;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            float[] widths = Items.Select(i => i.Auto ? i.Item.Layout(context, float.PositiveInfinity, height, false).Width : i.Relative ? 0 : i.Size).ToArray();
            float free = Math.Max(0, width - widths.Sum() - Spacing * (Items.Count - 1));
            float weights = Items.Where(i => i.Relative).Sum(i => i.Size);
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Relative)
                {
                    widths[i] = free * Items[i].Size / weights;
                }
            }

            float rowHeight = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                Plan plan = Items[i].Item.Layout(context, widths[i], height, false);
                if (plan.Wrap || plan.Partial)
                {
                    return Plan.None;
                }
                rowHeight = Math.Max(rowHeight, plan.Height);
            }
            float x = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if (draw)
                {
                    context.DrawAt(Items[i].Item, x, 0, widths[i], rowHeight);
                }
                x += widths[i] + Spacing;
            }
            return new Plan(Math.Max(0, x - Spacing), rowHeight);
        }
    }

    // Cells fill the rows from left to right. Rows are not split, and the header row repeats on
    // every page.
    internal class Table : Element
    {
        internal readonly List<(float Size, bool Relative)> Columns = new();
        internal readonly List<Container> HeaderCells = new();
        internal readonly List<Container> Cells = new();
        private int next;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            float free = Math.Max(0, width - Columns.Where(c => !c.Relative).Sum(c => c.Size));
            float weights = Columns.Where(c => c.Relative).Sum(c => c.Size);
            float[] widths = Columns.Select(c => c.Relative ? free * c.Size / weights : c.Size).ToArray();
            int rowCount = (Cells.Count + Columns.Count - 1) / Columns.Count;

            float? headerHeight = RowHeight(context, HeaderCells, 0, widths, height);
            if (headerHeight == null)
            {
                return Plan.None;
            }
            float y = headerHeight.Value;
            List<(int Row, float Top, float Height)> rows = new() { (0, 0, y) };
            int row = next;
            for (; row < rowCount; row++)
            {
                float? rowHeight = RowHeight(context, Cells, row, widths, height - y);
                if (rowHeight == null)
                {
                    break;
                }
                rows.Add((row, y, rowHeight.Value));
                y += rowHeight.Value;
            }
            if (row == next && row < rowCount)
            {
                return Plan.None;
            }
            if (draw)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    DrawRow(context, i == 0 ? HeaderCells : Cells, rows[i].Row, widths, rows[i].Top, rows[i].Height);
                }
                next = row < rowCount ? row : 0;
            }
            return new Plan(width, y, Partial: row < rowCount);
        }

        // Null when a cell of the row does not fit whole.
        private float? RowHeight(Context context, List<Container> cells, int row, float[] widths, float height)
        {
            float rowHeight = 0;
            for (int column = 0; column < widths.Length && row * widths.Length + column < cells.Count; column++)
            {
                Plan plan = cells[row * widths.Length + column].Layout(context, widths[column], height, false);
                if (plan.Wrap || plan.Partial)
                {
                    return null;
                }
                rowHeight = Math.Max(rowHeight, plan.Height);
            }
            return rowHeight;
        }

        private static void DrawRow(Context context, List<Container> cells, int row, float[] widths, float top, float height)
        {
            float x = 0;
            for (int column = 0; column < widths.Length && row * widths.Length + column < cells.Count; column++)
            {
                context.DrawAt(cells[row * widths.Length + column], x, top, widths[column], height);
                x += widths[column];
            }
        }
    }

    internal class Span
    {
        internal Func<Context, string> Text;
        internal TextStyle Style = new();
    }

    // Rich text, wrapped at spaces to the width, and within a word where one word is too wide.
    internal class TextBlock : Element
    {
        private static readonly Dictionary<(string, int), SKTypeface> typefaces = new();

        internal readonly List<Span> Spans = new();
        internal Func<TextStyle, TextStyle> Style = s => s;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            List<List<(string Text, SKFont Font, TextStyle Style, float Width)>> lines = new() { new() };
            float lineWidth = 0;
            TextStyle blockStyle = Style(context.Style);
            foreach (Span span in Spans)
            {
                TextStyle style = span.Style.Over(blockStyle);
                SKFont font = new SKFont(Typeface(style), style.Size ?? 12);
                string text = span.Text(context);
                if (Settings.ThrowOnMissingTextGlyphs && !font.ContainsGlyphs(text))
                {
                    throw new InvalidOperationException($"The font has no glyph for some of \"{text}\".");
                }
                foreach (string word in System.Text.RegularExpressions.Regex.Split(text, "(?<= )").Where(w => w.Length > 0))
                {
                    string rest = word;
                    while (rest.Length > 0)
                    {
                        float wordWidth = font.MeasureText(rest.TrimEnd());
                        if (lineWidth > 0 && lineWidth + wordWidth > width)
                        {
                            lines.Add(new());
                            lineWidth = 0;
                        }
                        // A word wider than a whole line is broken where the line ends.
                        int count = lineWidth == 0 && wordWidth > width ? Math.Max(1, (int)font.BreakText(rest, width)) : rest.Length;
                        string part = rest.Substring(0, count);
                        float partWidth = font.MeasureText(part);
                        lines[^1].Add((part, font, style, partWidth));
                        lineWidth += partWidth;
                        rest = rest.Substring(count);
                    }
                }
            }

            float y = 0, used = 0;
            foreach (var line in lines.Where(l => l.Count > 0))
            {
                float ascent = line.Max(t => -t.Font.Metrics.Ascent), lineHeight = line.Max(t => t.Font.Spacing);
                if (draw)
                {
                    float x = 0;
                    foreach (var token in line)
                    {
                        using SKPaint paint = new SKPaint { Color = SKColor.Parse(token.Style.Color), IsAntialias = true };
                        context.Canvas.DrawText(token.Text, x, y + ascent, token.Font, paint);
                        x += token.Width;
                    }
                }
                y += lineHeight;
                // A space that ends the line takes no room.
                used = Math.Max(used, line.Sum(t => t.Width) - line[^1].Width + line[^1].Font.MeasureText(line[^1].Text.TrimEnd()));
            }
            // A block taller than the space gives Plan.None, so it is never split: it moves whole
            // to the next page, and one taller than an empty page makes the document fail.
            // QuestPDF's text instead goes on across pages.
            return y > height + 0.01f ? Plan.None : new Plan(used, y);
        }

        private static SKTypeface Typeface(TextStyle style)
        {
            (string, int) key = (style.Family ?? "", style.Weight ?? 400);
            if (!typefaces.TryGetValue(key, out SKTypeface typeface))
            {
                typeface = SKTypeface.FromFamilyName(style.Family, new SKFontStyle(key.Item2, (int)SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)) ?? SKTypeface.Default;
                typefaces[key] = typeface;
            }
            return typeface;
        }
    }

    // An SVG drawn to the full width, its height kept in proportion.
    internal class SvgImage : Element
    {
        private readonly SKPicture picture;
        private readonly float svgWidth, svgHeight;

        internal SvgImage(string svg)
        {
            Svg.Skia.SKSvg document = Svg.Skia.SKSvg.CreateFromSvg(svg);
            picture = document.Picture ?? throw new ArgumentException("The SVG could not be read.");
            svgWidth = picture.CullRect.Width;
            svgHeight = picture.CullRect.Height;
        }

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            float scale = width / svgWidth;
            if (svgHeight * scale > height + 0.01f)
            {
                return Plan.None;
            }
            if (draw)
            {
                context.Canvas.Save();
                context.Canvas.Scale(scale);
                context.Canvas.DrawPicture(picture);
                context.Canvas.Restore();
            }
            return new Plan(width, svgHeight * scale);
        }
    }

    // Scaled to the width, or with FitArea to fit both width and height, in proportion.
    internal class ImageElement : Element
    {
        internal Image Image;
        internal bool FitArea;

        internal override Plan Layout(Context context, float width, float height, bool draw)
        {
            SKImage bitmap = Image.Bitmap;
            float scale = FitArea ? Math.Min(width / bitmap.Width, height / bitmap.Height) : width / bitmap.Width;
            float imageWidth = bitmap.Width * scale, imageHeight = bitmap.Height * scale;
            if (imageHeight > height + 0.01f)
            {
                return Plan.None;
            }
            if (draw)
            {
                context.Canvas.DrawImage(bitmap, new SKRect(0, 0, imageWidth, imageHeight), new SKSamplingOptions(SKFilterMode.Linear));
            }
            return new Plan(imageWidth, imageHeight);
        }
    }
}
