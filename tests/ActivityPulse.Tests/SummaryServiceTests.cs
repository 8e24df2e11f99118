using System.Globalization;
using System.Text.Json;
using ActivityPulse.Models;
using ActivityPulse.Utils;

namespace ActivityPulse.Tests;

[Collection("DataTracker")]
public class SummaryServiceTests : IDisposable
{
    private static readonly DateTime Week = new DateTime(2024, 3, 4);
    private readonly TrackedData data = new TrackedData();

    public SummaryServiceTests()
    {
        // Browser's 20, 5 becomes 1205 s and Music's 1, 30 becomes 90 s in the totals below.
        data.WriteDay(Week, 3600, new[] { 9, 9, 9, 10 }, ("Editor", 30, 0), ("Browser", 20, 5), ("Mail", 5, 0), ("Chat", 3, 0), ("Music", 1, 30), ("Terminal", 0, 40));
        data.WriteDay(Week.AddDays(1), 1800, new[] { 14 }, ("Browser", 15, 0), ("Terminal", 10, 0));
    }

    public void Dispose() => data.Dispose();

    private static List<DateTime> Days(DateTime start, AverageType type) => SummaryService.GetDays(start, SummaryService.GetPeriodEnd(start, type));

    [Fact]
    public void Compute_SumsTrackedDaysAndSplitsThemByApp()
    {
        SummaryData summary = SummaryService.Compute(Days(Week, AverageType.Week), AverageType.Week);

        Assert.Equal(5400, summary.TotalSeconds);
        // The average spreads over all seven days, not only the two active ones: 5400 / 7 = 771.
        Assert.Equal((7, 2, 5400 / 7), (summary.DayCount, summary.ActiveDays, summary.AverageSeconds));
        Assert.True(summary.IsFinal);
        // Apps are ordered by total: Browser has 1205 + 900 = 2105 and Terminal has 40 + 600 =
        // 640.
        Assert.Equal(new[] { "Browser", "Editor", "Terminal", "Mail", "Chat", "Music" }, summary.Apps.Select(a => a.AppName));
        Assert.Equal(new long[] { 2105, 1800, 640, 300, 180, 90 }, summary.Apps.Select(a => a.Seconds));
        // The top five apps, then the rest of the day; an untracked day counts zero everywhere.
        Assert.Equal(new long[] { 1205, 1800, 40, 300, 180, 90 }, summary.Days[0].AppSeconds);
        Assert.Equal(new long[] { 900, 0, 600, 0, 0, 0 }, summary.Days[1].AppSeconds);
        Assert.Equal(new long[6], summary.Days[2].AppSeconds);
        // Three samples at 9 and one at 10 share the first day's hour; the second day is all at 14.
        Assert.Equal((2700, 900, 1800), (summary.HourlySeconds[9], summary.HourlySeconds[10], summary.HourlySeconds[14]));
        Assert.Equal(5400, summary.HourlySeconds.Sum());
    }

    [Fact]
    public void GetSummary_CachesAFinishedPeriodButNeverAnOpenOne()
    {
        SummaryService.GetSummary(Days(Week, AverageType.Week), AverageType.Week);
        // The cache file is named by type and start date.
        Assert.True(File.Exists(Path.Combine(SummaryService.CachePath, "Week_2024-03-04.json")));

        // Later tracked data does not change a cached summary.
        data.WriteDay(Week.AddDays(2), 7200, new[] { 8 });
        // The cached 5400 is returned, although 7200 s were added to this week.
        Assert.Equal(5400, SummaryService.GetSummary(Days(Week, AverageType.Week), AverageType.Week).TotalSeconds);

        DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        SummaryData open = SummaryService.GetSummary(Days(month, AverageType.Month), AverageType.Month);
        Assert.False(open.IsFinal);
        // Only the week file exists; the open month was never written.
        Assert.Single(Directory.GetFiles(SummaryService.CachePath));
    }

    [Fact]
    public void GetCachedSummaries_RebuildsOldFilesAndListsNewestFirst()
    {
        data.WriteDay(new DateTime(2024, 2, 10), 600, new[] { 12 }, ("Editor", 10, 0));
        SummaryService.GetSummary(Days(Week, AverageType.Week), AverageType.Week);
        SummaryService.GetSummary(Days(new DateTime(2024, 1, 1), AverageType.Year), AverageType.Year);
        string old = Path.Combine(SummaryService.CachePath, "Month_2024-02-01.json");
        // A version 1 file with a wrong total of 1 must be rebuilt from the tracked 600 s.
        File.WriteAllText(old, JsonSerializer.Serialize(new SummaryData { Version = 1, Type = AverageType.Month, Start = new DateTime(2024, 2, 1), End = new DateTime(2024, 2, 29), TotalSeconds = 1 }));

        List<SummaryData> summaries = SummaryService.GetCachedSummaries();

        // Ordered newest start first: 2024-03-04, then 2024-02-01, then 2024-01-01.
        Assert.Equal(new[] { AverageType.Week, AverageType.Month, AverageType.Year }, summaries.Select(s => s.Type));
        // February 2024 has 29 days.
        Assert.Equal((2, 600, 29), (summaries[1].Version, summaries[1].TotalSeconds, summaries[1].DayCount));
        // A finished period's rebuilt summary overwrites the old file.
        Assert.Equal(2, JsonSerializer.Deserialize<SummaryData>(File.ReadAllText(old)).Version);
    }

    [Fact]
    public void GetCachedSummaries_RebuildsButDoesNotSaveAnOldFileOfAnOpenPeriod()
    {
        DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        string old = Path.Combine(SummaryService.CachePath, $"Month_{month:yyyy-MM-dd}.json");
        Directory.CreateDirectory(SummaryService.CachePath);
        File.WriteAllText(old, JsonSerializer.Serialize(new SummaryData { Version = 1, Type = AverageType.Month, Start = month, End = SummaryService.GetPeriodEnd(month, AverageType.Month) }));

        Assert.Equal((2, false), SummaryService.GetCachedSummaries().Select(s => (s.Version, s.IsFinal)).Single());
        // The open month is rebuilt in memory, but its file keeps version 1.
        Assert.Equal(1, JsonSerializer.Deserialize<SummaryData>(File.ReadAllText(old)).Version);
    }

    [Fact]
    public void Delete_RemovesTheCachedFile()
    {
        SummaryData summary = SummaryService.GetSummary(Days(Week, AverageType.Week), AverageType.Week);

        SummaryService.Delete(summary);

        Assert.Empty(SummaryService.GetCachedSummaries());
    }

    [Fact]
    public void GetMonthlyTotals_AddsUpEachMonthAndSkipsDaysWithoutAppSeconds()
    {
        SummaryData summary = new SummaryData
        {
            Days = new List<SummaryDay>
            {
                new SummaryDay { Date = new DateTime(2024, 1, 30), Seconds = 100, HasData = true, AppSeconds = new List<long> { 10, 90 } },
                new SummaryDay { Date = new DateTime(2024, 1, 31), Seconds = 50 },
                new SummaryDay { Date = new DateTime(2024, 1, 31), Seconds = 3, HasData = true, AppSeconds = new List<long> { 1, 2 } },
                new SummaryDay { Date = new DateTime(2024, 2, 1), Seconds = 20, AppSeconds = new List<long> { 5, 15 } }
            }
        };

        List<SummaryDay> months = SummaryService.GetMonthlyTotals(summary);

        Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 2, 1) }, months.Select(m => m.Date));
        // January adds up to 100 + 50 + 3 = 153, and one day with data is enough for HasData.
        Assert.Equal((153L, true), (months[0].Seconds, months[0].HasData));
        // The 50 s day has no AppSeconds, so it adds to Seconds but not here: 10 + 1 and 90 + 2.
        Assert.Equal(new long[] { 11, 92 }, months[0].AppSeconds);
        Assert.Equal((20L, false), (months[1].Seconds, months[1].HasData));
        // A day without HasData still adds its AppSeconds.
        Assert.Equal(new long[] { 5, 15 }, months[1].AppSeconds);
    }

    [Fact]
    public void GetWeekdayAverages_StartsOnTheCulturesFirstDayAndAveragesEachWeekday()
    {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        // de-DE starts the week on Monday.
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        try
        {
            // The eight days from Monday to the next Monday include two Mondays.
            SummaryData summary = SummaryService.Compute(SummaryService.GetDays(Week, Week.AddDays(7)), AverageType.Week);

            List<(DayOfWeek Day, long Seconds)> averages = SummaryService.GetWeekdayAverages(summary);

            Assert.Equal(DayOfWeek.Monday, averages[0].Day);
            // Two Mondays, one of them untracked; the days without data still count.
            Assert.Equal(new long[] { 1800, 1800, 0, 0, 0, 0, 0 }, averages.Select(a => a.Seconds));
        }
        finally
        {
            // The culture is process-wide state, so it is restored even when an assert fails.
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
