using System.Text.RegularExpressions;
using ActivityPulse.Charts;
using ActivityPulse.Models;
using ActivityPulse.Utils;

namespace ActivityPulse.Tests;

public class ChartRendererTests
{
    private static readonly ChartTheme Theme = ChartTheme.Print;

    /// <summary>
    /// Regex.Escape makes quotes and colour characters match literally, so this counts exact
    /// substrings.
    /// </summary>
    private static int Count(string svg, string text) => Regex.Matches(svg, Regex.Escape(text)).Count;

    private static string Draw(double width, double height, Action<SvgChartSurface> draw)
    {
        SvgChartSurface surface = new SvgChartSurface(width, height, "Lato");
        draw(surface);
        return surface.ToString();
    }

    [Fact]
    public void BarChart_DrawsABarAndItsValueForEachDayWithData()
    {
        List<BarItem> bars = new List<BarItem>
        {
            new BarItem { Label = "Mo", Seconds = 3600 },
            new BarItem { Label = "Tu", HasData = false },
            new BarItem { Label = "We", Seconds = 7200 }
        };

        string svg = Draw(520, 200, s => ChartRenderer.BarChart(s, 520, 200, bars, Theme, true));

        Assert.StartsWith("<svg", svg);
        // Only Mo and We get an accent bar; Tu has no data, so it gets its label but no bar.
        Assert.Equal(2, Count(svg, $"fill=\"{Theme.Accent}\""));
        // 3600 s prints as "1 h 0 m" above the bar.
        Assert.Contains(">1 h 0 m</text>", svg);
        Assert.Contains(">2 h 0 m</text>", svg);
        Assert.Contains(">Tu</text>", svg);
    }

    [Fact]
    public void BarChart_DrawsTheLastSegmentOfAStackInTheOtherColour()
    {
        List<BarItem> bars = new List<BarItem> { new BarItem { Label = "1", Seconds = 5400, Segments = new List<long> { 3600, 0, 1800 } } };
        List<ChartSlice> legend = new List<ChartSlice> { new ChartSlice { Name = "Editor", Color = Theme.AppColors[0] }, new ChartSlice { Name = "Other", Color = Theme.Other } };

        string svg = Draw(520, 218, s => ChartRenderer.BarChart(s, 520, 218, bars, Theme, false, legend));

        // One segment and one legend square each.
        Assert.Equal(2, Count(svg, $"fill=\"{Theme.AppColors[0]}\""));
        // The last segment, 1800 s, takes the Other colour rather than AppColors[2].
        Assert.Equal(2, Count(svg, $"fill=\"{Theme.Other}\""));
        // The zero middle segment draws nothing, so the second app colour never appears.
        Assert.Equal(0, Count(svg, $"fill=\"{Theme.AppColors[1]}\""));
        Assert.Contains(">Editor</text>", svg);
    }

    [Fact]
    public void Donut_MergesAppsBeyondTheTopFiveIntoOtherAndDrawsASingleAppAsARing()
    {
        // Seconds are 700, 600, 500, 400, 300, 200 and 100, which add up to the 2800 total.
        SummaryData summary = new SummaryData { TotalSeconds = 2800, Apps = Enumerable.Range(1, 7).Select(i => new SummaryApp { AppName = $"App{i}", Seconds = 800 - i * 100 }).ToList() };

        List<ChartSlice> slices = ChartRenderer.BuildAppSlices(summary, Theme);
        string svg = Draw(170, 170, s => ChartRenderer.Donut(s, 85, 85, 80, slices, summary.TotalSeconds, Theme));

        Assert.Equal(new[] { "App1", "App2", "App3", "App4", "App5", "Other" }, slices.Select(s => s.Name));
        // App6 and App7 merge into Other: 200 + 100 = 300.
        Assert.Equal(300, slices[5].Seconds);
        // Six slices give six arc paths and no circle.
        Assert.Equal(6, Count(svg, "<path"));
        Assert.DoesNotContain("<circle", svg);

        SummaryData single = new SummaryData { TotalSeconds = 600, Apps = new List<SummaryApp> { new SummaryApp { AppName = "Editor", Seconds = 600 } } };
        string ring = Draw(170, 170, s => ChartRenderer.Donut(s, 85, 85, 80, ChartRenderer.BuildAppSlices(single, Theme), single.TotalSeconds, Theme));

        // A single slice covering the whole total is drawn as one circle, with no path.
        Assert.Equal(1, Count(ring, "<circle"));
        Assert.DoesNotContain("<path", ring);
    }

    [Fact]
    public void Heatmap_ColoursDaysByShareOfTheBusiestDayAndGreysDaysOutside()
    {
        SummaryData summary = new SummaryData
        {
            Type = AverageType.Year,
            Start = new DateTime(2024, 1, 1),
            Days = new List<SummaryDay>
            {
                new SummaryDay { Date = new DateTime(2024, 1, 1), Seconds = 3600, HasData = true },
                new SummaryDay { Date = new DateTime(2024, 1, 2) },
                new SummaryDay { Date = new DateTime(2024, 1, 3), Seconds = 900, HasData = true }
            }
        };

        // The height depends on the width and the year, so it must be computed with the same width
        // the chart is drawn at.
        string svg = Draw(520, ChartRenderer.HeatmapHeight(520, 2024, Theme), s => ChartRenderer.Heatmap(s, 520, summary, Theme));

        // 2024 has 366 days, and every day not listed in Days is greyed: 366 - 3.
        Assert.Equal(366 - 3, Count(svg, $"fill=\"{Theme.Outside}\""));
        // Each colour once in the grid and once in the legend: the busiest day, a quarter of it,
        // and a tracked day without usage.
        Assert.Equal(2, Count(svg, $"fill=\"{Theme.HeatmapColors[4]}\""));
        // 900 s is a quarter of the busiest 3600 s.
        Assert.Equal(2, Count(svg, $"fill=\"{Theme.HeatmapColors[2]}\""));
        Assert.Equal(2, Count(svg, $"fill=\"{Theme.HeatmapColors[0]}\""));
        // No day falls in this band, so it shows only in the legend.
        Assert.Equal(1, Count(svg, $"fill=\"{Theme.HeatmapColors[1]}\""));
    }
}
