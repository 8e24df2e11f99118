using System.IO;
using System.Text.Json;
using ActivityUtils.Data;
using ActivityUtils.Models;

namespace ActivityPulse.Pages;

/// <summary>
/// Reads the tracked data of one day. A day without its file gives empty data, since a period
/// includes untracked days.
/// </summary>
public static class TodayPage
{
    /// <summary>
    /// Gives "2 h  5 m" with two spaces, and "5 m" below an hour.
    /// </summary>
    public static string GetTimeString(long seconds)
    {
        long hours = seconds / 3600;
        long minutes = seconds % 3600 / 60;
        return hours > 0 ? $"{hours} h  {minutes} m" : $"{minutes} m";
    }

    public static GeneralData GetGeneralData(DateTime day)
    {
        return Read<GeneralData>(day, "general.json") ?? new GeneralData();
    }

    public static List<AppUsage> GetAppUsages(DateTime day)
    {
        return Read<List<AppUsage>>(day, "apps.json") ?? new List<AppUsage>();
    }

    private static T Read<T>(DateTime day, string name) where T : class
    {
        string file = Path.Combine(DataTracker.path, day.ToString("yyyy-MM-dd"), name);
        return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) : null;
    }
}
