/*
 * Implements the chart surface by adding WPF shapes and text blocks to a Canvas. Most elements are
 * placed with Canvas.SetLeft and SetTop, while lines and paths carry their own coordinates. Each
 * call parses its color strings into new frozen brushes, and elements with a tooltip get short
 * show delays.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ActivityPulse.Charts;

public class WpfChartSurface : IChartSurface
{
    private static readonly BrushConverter converter = new();

    private readonly Canvas canvas;
    private readonly FontFamily font;

    public WpfChartSurface(Canvas canvas)
    {
        this.canvas = canvas;
        // Uses the application's Nunito font resource when it exists, otherwise the system message
        // font.
        font = Application.Current?.TryFindResource("Nunito") as FontFamily
            ?? SystemFonts.MessageFontFamily;
    }

    private static Brush B(string color)
    {
        // BrushConverter accepts the color strings XAML does, including the #AARRGGBB values
        // ChartTheme builds, and freezing makes each brush immutable.
        Brush brush = (Brush)converter.ConvertFromString(color);
        brush.Freeze();
        return brush;
    }

    private static void SetTooltip(FrameworkElement element, string tooltip)
    {
        if (tooltip == null) return;
        element.ToolTip = tooltip;
        // Shows a tooltip 100 ms after hover begins and switches to a neighboring element's
        // tooltip with no delay.
        ToolTipService.SetInitialShowDelay(element, 100);
        ToolTipService.SetBetweenShowDelay(element, 0);
    }

    private void Add(UIElement element, double left, double top)
    {
        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        canvas.Children.Add(element);
    }

    public void Rect(double x, double y, double width, double height, double radius, string fill, string tooltip = null)
    {
        // Clamps negative computed sizes to zero so the Rectangle never gets a negative Width or
        // Height.
        var rect = new Rectangle { Width = Math.Max(width, 0), Height = Math.Max(height, 0), RadiusX = radius, RadiusY = radius, Fill = B(fill) };
        SetTooltip(rect, tooltip);
        Add(rect, x, y);
    }

    public void Line(double x1, double y1, double x2, double y2, string stroke, double strokeWidth)
    {
        canvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = B(stroke), StrokeThickness = strokeWidth, SnapsToDevicePixels = true });
    }

    public void Text(double x, double y, string text, double size, string fill, TextAnchor anchor = TextAnchor.Start, bool bold = false, string halo = null)
    {
        var block = new TextBlock { Text = text, FontSize = size, FontFamily = font, FontWeight = bold ? FontWeights.Bold : FontWeights.Normal, Foreground = B(fill) };
        // Measuring with unbounded space gives the natural text width, which the anchor offset
        // needs.
        block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double left = anchor switch { TextAnchor.Middle => x - block.DesiredSize.Width / 2, TextAnchor.End => x - block.DesiredSize.Width, _ => x };
        double baseline = font.Baseline > 0 ? font.Baseline : 0.9;
        // Treats y as the baseline and raises the top by the font's baseline fraction times the
        // size, so 0.9 × 12 puts the top at y − 10.8.
        Add(block, left, y - baseline * size);
    }

    public void Path(string data, string fill, string stroke, double strokeWidth, string tooltip = null)
    {
        // Geometry.Parse reads WPF path markup, and a null stroke leaves the outline undrawn.
        var path = new Path { Data = Geometry.Parse(data), Fill = B(fill), Stroke = stroke != null ? B(stroke) : null, StrokeThickness = strokeWidth };
        SetTooltip(path, tooltip);
        // Only paths that have a tooltip dim on hover.
        if (tooltip != null)
        {
            path.MouseEnter += (s, e) => path.Opacity = 0.8;
            path.MouseLeave += (s, e) => path.Opacity = 1;
        }
        canvas.Children.Add(path);
    }

    public void Ring(double cx, double cy, double radius, string stroke, double strokeWidth, string tooltip = null)
    {
        var ellipse = new Ellipse { Width = radius * 2, Height = radius * 2, Stroke = B(stroke), StrokeThickness = strokeWidth };
        SetTooltip(ellipse, tooltip);
        // Offsets by the radius so the ellipse is centered on (cx, cy): radius 5 at (20, 30)
        // places a 10×10 box at (15, 25).
        Add(ellipse, cx - radius, cy - radius);
    }

    public void HitArea(double x, double y, double width, double height, string tooltip, string highlight)
    {
        var brush = B(highlight);
        // A transparent fill, unlike a null one, still receives mouse events, so the area can show
        // its tooltip and swap in the highlight brush created above.
        var area = new Rectangle { Width = Math.Max(width, 0), Height = Math.Max(height, 0), RadiusX = 4, RadiusY = 4, Fill = Brushes.Transparent };
        SetTooltip(area, tooltip);
        area.MouseEnter += (s, e) => area.Fill = brush;
        area.MouseLeave += (s, e) => area.Fill = Brushes.Transparent;
        Add(area, x, y);
    }
}
