using System.Text.Json;
using ActivityUtils.Data;
using ActivityUtils.Models;

namespace ActivityPulse.Tests;

// Tests that point DataTracker.path at their own folder must not run side by side.
[CollectionDefinition("DataTracker", DisableParallelization = true)]
public class DataTrackerCollection
{
}

/// <summary>
/// Points DataTracker.path at a new temporary folder and writes tracked days into it.
/// </summary>
public sealed class TrackedData : IDisposable
{
    public TrackedData()
    {
        DataTracker.path = Path.Combine(Path.GetTempPath(), "ActivityPulse.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataTracker.path);
    }

    /// <summary>
    /// Writes a day with the given seconds, its samples (hours of the day) and its apps as
    /// (name, minutes, seconds).
    /// </summary>
    public void WriteDay(DateTime day, long seconds, int[] sampleHours, params (string Name, int Minutes, int Seconds)[] apps)
    {
        string folder = Path.Combine(DataTracker.path, day.ToString("yyyy-MM-dd"));
        Directory.CreateDirectory(folder);
        GeneralData general = new GeneralData { gesSecondsUsed = seconds, timeUsed = sampleHours.Select(h => day.Date.AddHours(h).AddMinutes(5)).ToList() };
        File.WriteAllText(Path.Combine(folder, "general.json"), JsonSerializer.Serialize(general));
        List<AppUsage> usages = apps.Select(a => new AppUsage { AppName = a.Name, UsedMinutes = a.Minutes, UsedSeconds = a.Seconds, IconPath = Path.Combine(DataTracker.path, a.Name + ".png") }).ToList();
        File.WriteAllText(Path.Combine(folder, "apps.json"), JsonSerializer.Serialize(usages));
    }

    public void Dispose()
    {
        Directory.Delete(DataTracker.path, true);
    }
}
