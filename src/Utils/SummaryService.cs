/*
 * Builds week, month or year usage summaries from per-day tracking data and caches them as JSON
 * files named by type and start date. GetSummary uses a cached file only for a period that ended
 * before today and whose Version matches; otherwise it calls Compute and saves the result once it
 * is final. GetCachedSummaries rebuilds stale files the same way. The two grouping helpers reshape
 * the Days of a computed summary.
 */
using System.IO;
using System.Text.Json;
using ActivityPulse.Models;
using ActivityPulse.Pages;
using ActivityUtils.Data;

namespace ActivityPulse.Utils;

public static class SummaryService
{
    public static string CachePath => Path.Combine(DataTracker.path, "Summaries");

    /// <summary>
    /// Expects days to be non-empty, with the period start first; only that first entry decides the
    /// cache file.
    /// </summary>
    public static SummaryData GetSummary(List<DateTime> days, AverageType type)
    {
        DateTime start = days[0].Date;

        if (GetPeriodEnd(start, type) < DateTime.Today)
        {
            SummaryData? cached = Load(GetCacheFile(type, start));

            if (cached != null && cached.Version == SummaryData.CurrentVersion)
            {
                return cached;
            }
        }

        SummaryData summary = Compute(days, type);

        if (summary.IsFinal)
        {
            Save(summary);
        }
        return summary;
    }

    /// <summary>
    /// Fills Days in the order given and totals the seconds. It spreads each day's total over the
    /// hours and merges app usage across days by AppName, keeping the first IconPath seen for each
    /// app.
    /// </summary>
    public static SummaryData Compute(List<DateTime> days, AverageType type)
    {
        DateTime start = days[0].Date;
        DateTime end = GetPeriodEnd(start, type);

        SummaryData summary = new SummaryData
        {
            Version = SummaryData.CurrentVersion,
            Type = type,
            Start = start,
            End = end,
            GeneratedAt = DateTime.Now,
            IsFinal = end < DateTime.Today
        };

        Dictionary<string, SummaryApp> apps = new Dictionary<string, SummaryApp>();
        List<Dictionary<string, long>> appsPerDay = new List<Dictionary<string, long>>();
        long[] hourly = new long[24];

        foreach (DateTime day in days)
        {
            ActivityUtils.Models.GeneralData gData = TodayPage.GetGeneralData(day);

            summary.Days.Add(new SummaryDay
            {
                Date = day.Date,
                Seconds = gData.gesSecondsUsed,
                HasData = gData.timeUsed.Count > 0
            });
            summary.TotalSeconds += gData.gesSecondsUsed;
            AddHourlyUsage(hourly, gData);

            Dictionary<string, long> dayApps = new Dictionary<string, long>();
            appsPerDay.Add(dayApps);

            foreach (ActivityUtils.Models.AppUsage usage in TodayPage.GetAppUsages(day))
            {
                long seconds = usage.UsedMinutes * 60L + usage.UsedSeconds;

                dayApps[usage.AppName] = dayApps.GetValueOrDefault(usage.AppName) + seconds;

                if (apps.TryGetValue(usage.AppName, out SummaryApp? app))
                {
                    app.Seconds += seconds;
                }
                else
                {
                    apps[usage.AppName] = new SummaryApp { AppName = usage.AppName, Seconds = seconds, IconPath = usage.IconPath };
                }
            }
        }

        summary.Apps = apps.Values.OrderByDescending(a => a.Seconds).ToList();
        summary.HourlySeconds = hourly.ToList();

        // Split each day's usage across the top 5 apps of the period (plus "Other")
        List<string> topApps = summary.Apps.Take(SummaryData.TopAppCount).Select(a => a.AppName).ToList();

        for (int i = 0; i < summary.Days.Count; i++)
        {
            // Each day's list holds the seconds of the period's top apps in ranking order, then a
            // remainder. For example, a 1000-second day with 400 and 300 for the top apps ends in
            // 300. The list has fewer entries when the period has fewer apps.
            List<long> appSeconds = topApps.Select(name => appsPerDay[i].GetValueOrDefault(name)).ToList();
            appSeconds.Add(appsPerDay[i].Values.Sum() - appSeconds.Sum());
            summary.Days[i].AppSeconds = appSeconds;
        }

        return summary;
    }

    /// <summary>
    /// Shares the day's total seconds among the hours in proportion to how many timeUsed samples
    /// fall in each hour. For example, 3600 seconds with 3 of 4 samples at hour 9 adds 2700 to that
    /// hour. Integer division can make the hours add up to slightly less than the total.
    /// </summary>
    private static void AddHourlyUsage(long[] hourly, ActivityUtils.Models.GeneralData gData)
    {
        if (gData.timeUsed.Count == 0)
        {
            return;
        }

        int[] samplesPerHour = new int[24];

        foreach (DateTime time in gData.timeUsed)
        {
            samplesPerHour[time.Hour]++;
        }

        for (int i = 0; i < 24; i++)
        {
            hourly[i] += gData.gesSecondsUsed * samplesPerHour[i] / gData.timeUsed.Count;
        }
    }

    public static List<DateTime> GetDays(DateTime start, DateTime end)
    {
        List<DateTime> days = new List<DateTime>();

        for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1))
        {
            days.Add(day);
        }
        return days;
    }

    /// <summary>
    /// Week ends six days after start, and Month ends on the last day of start's month, so a start
    /// on the 10th of a 30-day month ends on the 30th. Any other type ends on the last day of
    /// start's year.
    /// </summary>
    public static DateTime GetPeriodEnd(DateTime start, AverageType type)
    {
        return type switch
        {
            AverageType.Week => start.AddDays(6),
            AverageType.Month => new DateTime(start.Year, start.Month, 1).AddMonths(1).AddDays(-1),
            _ => new DateTime(start.Year, 12, 31)
        };
    }

    public static List<SummaryDay> GetMonthlyTotals(SummaryData summary)
    {
        // Groups days by the first of their month. App lists are added position by position,
        // skipping days that have none, so [10,5] and [3,2] become [13,7]. Zip stops at the
        // shorter list.
        return summary.Days.GroupBy(d => new DateTime(d.Date.Year, d.Date.Month, 1)).Select(g => new SummaryDay
        {
            Date = g.Key,
            Seconds = g.Sum(d => d.Seconds),
            HasData = g.Any(d => d.HasData),
            AppSeconds = g.Where(d => d.AppSeconds.Count > 0).Aggregate(new List<long>(), (sum, d) => sum.Count == 0 ? d.AppSeconds.ToList() : sum.Zip(d.AppSeconds, (a, b) => a + b).ToList())
        }).ToList();
    }

    public static List<(DayOfWeek Day, long Seconds)> GetWeekdayAverages(SummaryData summary)
    {
        // Starts from the UI culture's first weekday and wraps with modulo 7. A Monday start ends
        // on Sunday, since 1 + 6 = 7 and 7 % 7 is 0.
        DayOfWeek first = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;
        List<(DayOfWeek Day, long Seconds)> result = new List<(DayOfWeek Day, long Seconds)>();

        for (int i = 0; i < 7; i++)
        {
            DayOfWeek dow = (DayOfWeek)(((int)first + i) % 7);
            List<SummaryDay> days = summary.Days.Where(d => d.Date.DayOfWeek == dow).ToList();

            // Every matching day counts, including days without data, and integer division rounds
            // the mean down.
            result.Add((dow, days.Count > 0 ? days.Sum(d => d.Seconds) / days.Count : 0));
        }
        return result;
    }

    public static List<SummaryData> GetCachedSummaries()
    {
        List<SummaryData> summaries = new List<SummaryData>();

        if (!Directory.Exists(CachePath))
        {
            return summaries;
        }

        foreach (string file in Directory.GetFiles(CachePath, "*.json"))
        {
            SummaryData? summary = Load(file);

            if (summary != null)
            {
                // Old-format files are rebuilt from the raw day data and written back once their
                // period is final, so opening this list can be slow when many are stale.
                if (summary.Version != SummaryData.CurrentVersion)
                {
                    summary = Compute(GetDays(summary.Start, summary.End), summary.Type);
                    if (summary.IsFinal) Save(summary);
                }
                summaries.Add(summary);
            }
        }
        // Newest periods come first; summaries with the same start are ordered by type.
        return summaries.OrderByDescending(s => s.Start).ThenBy(s => s.Type).ToList();
    }

    public static void Delete(SummaryData summary)
    {
        try
        {
            // Any exception is swallowed, so the page's reload afterwards just reflects whatever
            // files remain.
            File.Delete(GetCacheFile(summary.Type, summary.Start));
        }
        catch (Exception)
        {
        }
    }

    private static string GetCacheFile(AverageType type, DateTime start)
    {
        return Path.Combine(CachePath, $"{type}_{start:yyyy-MM-dd}.json");
    }

    private static void Save(SummaryData summary)
    {
        try
        {
            DataTracker.CreateFolder(CachePath);
            File.WriteAllText(GetCacheFile(summary.Type, summary.Start), JsonSerializer.Serialize(summary));
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns null when the file is absent, unreadable or not valid JSON for SummaryData, which
    /// callers treat as a cache miss.
    /// </summary>
    private static SummaryData? Load(string file)
    {
        try
        {
            if (File.Exists(file))
            {
                return JsonSerializer.Deserialize<SummaryData>(File.ReadAllText(file));
            }
        }
        catch (Exception)
        {
        }
        return null;
    }
}
