using ActivityPulse.Lang;
using ActivityPulse.Models;
using ActivityPulse.Utils;
using ActivityUtils.Data;
using UglyToad.PdfPig;

namespace ActivityPulse.Tests;

/// <summary>
/// Tests in this collection share DataTracker.path, and xUnit does not run them in parallel.
/// </summary>
[Collection("DataTracker")]
public class SummaryPdfExporterTests : IDisposable
{
    /// <summary>
    /// Each test gets its own TrackedData, disposed after the test.
    /// </summary>
    private readonly TrackedData data = new TrackedData();

    public void Dispose() => data.Dispose();

    private static SummaryData Summary(DateTime start, AverageType type)
    {
        return SummaryService.Compute(SummaryService.GetDays(start, SummaryService.GetPeriodEnd(start, type)), type);
    }

    // The text of each page of the exported report.
    private string[] Export(SummaryData summary)
    {
        string file = Path.Combine(DataTracker.path, "report.pdf");
        SummaryPdfExporter.Export(summary, file);
        using PdfDocument pdf = PdfDocument.Open(file);
        // Words are joined with single spaces, so a phrase matches only if its words come out in
        // that order.
        return pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
    }

    [Fact]
    public void Export_WritesTheReportOfASummary()
    {
        DateTime week = new DateTime(2024, 3, 4);
        // Seven apps are more than the five that get their own colour.
        data.WriteDay(week, 7200, new[] { 9, 10 }, ("Editor", 50, 0), ("Browser", 30, 0), ("Mail", 10, 0), ("Chat", 8, 0), ("Music", 5, 0), ("Terminal", 3, 0), ("Notes", 2, 0));
        data.WriteDay(week.AddDays(2), 3600, new[] { 15 }, ("Editor", 40, 0));
        // An icon file that is not an image must not stop the export, and Browser must still be
        // listed.
        File.WriteAllText(Path.Combine(DataTracker.path, "Browser.png"), "not an image");

        string[] pages = Export(Summary(week, AverageType.Week));
        string text = string.Join(" ", pages);

        Assert.Contains(Resources.tbSumWeek, text);
        foreach (string title in new[] { Resources.tbSumTotal, Resources.tbSumAverage, Resources.tbSumActiveDays, Resources.tbSumMostActive, Resources.tbSumWeekdays })
        {
            Assert.Contains(title, text);
        }
        foreach (string app in new[] { "Editor", "Browser", "Mail", "Chat", "Music", "Terminal", "Notes" })
        {
            Assert.Contains(app, text);
        }
        // The first page footer counts all pages.
        Assert.Contains($"1 / {pages.Length}", pages[0]);
    }

    [Fact]
    public void Export_FlowsALongAppTableOntoTheNextPagesWithItsHeader()
    {
        DateTime month = new DateTime(2024, 2, 1);
        // Sixty apps make the table run past the second page.
        data.WriteDay(month, 36000, new[] { 9 }, Enumerable.Range(1, 60).Select(i => ($"Application{i:00}", 100 - i, 0)).ToArray());

        string[] pages = Export(Summary(month, AverageType.Month));

        Assert.True(pages.Length > 2);
        int first = Array.FindIndex(pages, p => p.Contains("Application01"));
        int last = Array.FindIndex(pages, p => p.Contains("Application60"));
        Assert.True(last > first);
        // The page holding the last row repeats the table header.
        Assert.Contains(Resources.tbSumShare, pages[last]);
        Assert.Contains($"{pages.Length} / {pages.Length}", pages[^1]);
    }

    [Fact]
    public void Export_WritesASummaryWithoutTrackedData()
    {
        string[] pages = Export(Summary(new DateTime(2023, 1, 1), AverageType.Year));

        Assert.Contains(Resources.tbSumYear, pages[0]);
        // A year without tracked data writes no apps section.
        Assert.DoesNotContain(Resources.tbSumApps, string.Join(" ", pages));
    }

    [Theory]
    [InlineData(AverageType.Week, "ActivityPulse_Week_2024-03-04.pdf")]
    [InlineData(AverageType.Month, "ActivityPulse_Month_2024-03.pdf")]
    [InlineData(AverageType.Year, "ActivityPulse_Year_2024.pdf")]
    public void GetDefaultFileName_NamesThePeriodByItsStart(AverageType type, string name)
    {
        // A week is named by its full start date, a month by year and month, and a year by the
        // year alone.
        Assert.Equal(name, SummaryPdfExporter.GetDefaultFileName(new SummaryData { Type = type, Start = new DateTime(2024, 3, 4) }));
    }
}
