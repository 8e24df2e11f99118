/*
 * Repaints a WPF canvas through the Draw callback whenever its width changes, first sizing it from
 * HeightForWidth if that is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActivityPulse.Charts;

public class ChartCanvas : Canvas
{
    public Action<IChartSurface, double, double> Draw { get; set; }
    public Func<double, double> HeightForWidth { get; set; }

    private double lastWidth = -1;

    public ChartCanvas()
    {
        SizeChanged += (s, e) =>
        {
            // Redraw's Height update raises SizeChanged again at the same width, and this check
            // stops it from redrawing a second time.
            if (Math.Abs(ActualWidth - lastWidth) < 0.5) return;
            lastWidth = ActualWidth;
            Redraw();
        };
    }

    public void Redraw()
    {
        Children.Clear();
        if (ActualWidth <= 0 || Draw == null) return;
        if (HeightForWidth != null) Height = HeightForWidth(ActualWidth);
        Draw(new WpfChartSurface(this), ActualWidth, double.IsNaN(Height) ? ActualHeight : Height);
    }
}
