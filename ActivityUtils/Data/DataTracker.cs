namespace ActivityUtils.Data;

public static class DataTracker
{
    // The folder of the tracked data: one folder per day named yyyy-MM-dd, and the summary cache.
    public static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ActivityPulse");

    public static void CreateFolder(string folder)
    {
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }
}
