/*
 * Shows one summary in the window: it sets the title from the summary's type name, makes the
 * summary the DataContext and fills spCharts with titled chart sections. AddCharts decides which
 * sections appear from the summary's type, its app list and its active days, and adds them in a
 * fixed order through AddSection. Each section is a heading and a ChartCanvas that gets a draw
 * callback, taking the surface, width and height, and either a fixed height or a function of the
 * width.
 */
using System.Windows;
using System.Windows.Controls;
using ActivityPulse.Charts;
using ActivityPulse.Models;
using ActivityPulse.Utils;

namespace ActivityPulse.Pages;

public partial class AveragePage : Page
{
    private readonly ChartTheme theme = ChartTheme.FromApp();

    public AveragePage(SummaryData summary)
    {
        InitializeComponent();
        MainWindow.UpdateTitle($"ActivityPulse - {summary.TypeName}");
        DataContext = summary;
        AddCharts(summary);
    }

    /// <summary>
    /// The same sections as the PDF report (SummaryPdfExporter.ComposeContent), under the same
    /// titles and conditions.
    /// </summary>
    private void AddCharts(SummaryData summary)
    {
        bool isYear = summary.Type == AverageType.Year;
        bool hasApps = summary.Apps.Count > 0;

        // A year summary shows one bar per month and any other summary one bar per day. The last
        // argument is true for every type except Month.
        AddSection(isYear ? Lang.Resources.tbSumMonthly : Lang.Resources.tbSumDaily, ChartRenderer.BarChartHeight,
            (s, w, h) => ChartRenderer.BarChart(s, w, h, ChartRenderer.BuildTimeline(summary), theme, summary.Type != AverageType.Month));

        if (isYear)
        {
            // The heatmap gets height 0 together with a function that works its height out from
            // the width and the year of the summary's start.
            AddSection(Lang.Resources.tbSumHeatmap, 0, (s, w, h) => ChartRenderer.Heatmap(s, w, summary, theme),
                w => ChartRenderer.HeatmapHeight(w, summary.Start.Year, theme));
        }

        if (hasApps)
        {
            AddSection(Lang.Resources.tbSumAppShare, 0,
                (s, w, h) => ChartRenderer.DonutWithLegend(s, w, h, ChartRenderer.BuildAppSlices(summary, theme), summary.TotalSeconds, theme),
                w => ChartRenderer.DonutWithLegendHeight(theme));

            // The legend below the stacked bars takes about one more row of labels.
            AddSection(isYear ? Lang.Resources.tbSumTopAppsMonthly : Lang.Resources.tbSumTopAppsDaily, ChartRenderer.BarChartHeight + 18 * theme.FontScale,
                (s, w, h) => ChartRenderer.BarChart(s, w, h, ChartRenderer.BuildTimeline(summary, true), theme, false, ChartRenderer.BuildStackLegend(summary, theme)));
        }

        // The hourly chart only appears when the summary has at least one active day. Its axis
        // covers at least a quarter of an hour.
        if (summary.ActiveDays > 0)
        {
            AddSection(Lang.Resources.tbSumHourly, ChartRenderer.BarChartHeight,
                (s, w, h) => ChartRenderer.BarChart(s, w, h, ChartRenderer.BuildHourly(summary), theme, false, minAxisHours: 0.25));
        }

        // Every summary except a Day summary gets the weekday chart.
        if (summary.Type != AverageType.Day)
        {
            AddSection(Lang.Resources.tbSumWeekdays, ChartRenderer.BarChartHeight,
                (s, w, h) => ChartRenderer.BarChart(s, w, h, ChartRenderer.BuildWeekdays(summary), theme, true));
        }
    }

    /// <summary>
    /// Each call appends a heading and then a canvas, so the sections show in the order AddCharts
    /// adds them. The heightForWidth function is null unless the caller passes one.
    /// </summary>
    private void AddSection(string title, double height, Action<IChartSurface, double, double> draw, Func<double, double> heightForWidth = null)
    {
        spCharts.Children.Add(new TextBlock { Text = title, FontSize = 18, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 20, 0, 8) });
        spCharts.Children.Add(new ChartCanvas { Height = height, Draw = draw, HeightForWidth = heightForWidth });
    }
}
