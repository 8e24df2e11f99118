using ActivityPulse.Lang;
using ActivityPulse.Pages;
using System.Text.Json.Serialization;
using ActivityPulse.Utils;

namespace ActivityPulse.Models;

// Neutral model that feeds the summary views and the PDF export, so both
// renderers show identical numbers.

// Persisted with System.Text.Json. Version marks the on-disk format.
public class SummaryData
{
    // v2 added per-app time (Day.AppSeconds / App.AppName / IconPath).
    public const int CurrentVersion = 2;

    // Number of apps shown in the per-period leader board.
    public const int TopAppCount = 5;

    public int Version { get; set; }
    public AverageType Type { get; set; }

    // Inclusive range.
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public DateTime GeneratedAt { get; set; }

    // False while the range is still accumulating.
    public bool IsFinal { get; set; }

    public long TotalSeconds { get; set; }

    /// <summary>
    /// These are derived from Days and not serialized, so a loaded file recomputes them instead of
    /// storing counts.
    /// </summary>
    [JsonIgnore] public int DayCount => Days.Count;
    [JsonIgnore] public int ActiveDays => Days.Count(d => d.HasData);
    /// <summary>
    /// Divides by every entry in Days, not only ActiveDays, and truncates: 90000 seconds over 7
    /// days gives 12857. With no days it returns 0 instead of dividing by zero.
    /// </summary>
    [JsonIgnore] public long AverageSeconds => DayCount > 0 ? TotalSeconds / DayCount : 0;

    // The last real tracked day (End can point past it, e.g. end of the current month).
    [JsonIgnore] public DateTime LastDay => Days.Count > 0 ? Days[^1].Date : End;

    /// <summary>
    /// Ends at LastDay rather than End, so an unfinished range shows only up to its last tracked
    /// day.
    /// </summary>
    [JsonIgnore] public string RangeString => $"{Start.ToShortDateString()} - {LastDay.ToShortDateString()}";

    [JsonIgnore] public string TypeName => Type switch
    {
        AverageType.Week => Resources.tbSumWeek,
        AverageType.Month => Resources.tbSumMonth,
        _ => Resources.tbSumYear
    };

    // Glyph matching the period, drawn next to the range in the header.
    [JsonIgnore] public string TypeIcon => Type switch
    {
        AverageType.Week => "\uF784",
        AverageType.Month => "\uF073",
        _ => "\uF133"
    };

    [JsonIgnore] public string TotalString => TodayPage.GetTimeString(TotalSeconds);
    [JsonIgnore] public string AverageString => TodayPage.GetTimeString(AverageSeconds);
    [JsonIgnore] public string GeneratedString => $"{Resources.tbSumGenerated} {GeneratedAt.ToShortDateString()} {GeneratedAt.ToShortTimeString()}";

    public List<SummaryDay> Days { get; set; } = new();
    public List<SummaryApp> Apps { get; set; } = new();
    public List<long> HourlySeconds { get; set; } = new();
}

public class SummaryDay
{
    public DateTime Date { get; set; }
    public long Seconds { get; set; }
    public bool HasData { get; set; }

    // Per-application seconds for this day, index-aligned with SummaryData.Apps.
    public List<long> AppSeconds { get; set; } = new();
}

// One application's totals over the whole range.
public class SummaryApp
{
    public string AppName { get; set; } = "";
    public string IconPath { get; set; } = "";
    public long Seconds { get; set; }
}
