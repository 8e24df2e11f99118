namespace ActivityUtils.Models;

// One application's usage on a tracked day, read from apps.json.
public class AppUsage
{
    public string AppName { get; set; } = "";
    public int UsedMinutes { get; set; }
    public int UsedSeconds { get; set; }
    public string IconPath { get; set; } = "";
}
