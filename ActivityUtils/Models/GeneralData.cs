namespace ActivityUtils.Models;

// One tracked day, read from general.json.
public class GeneralData
{
    // Seconds used that day.
    public long gesSecondsUsed { get; set; }

    // One timestamp per sample.
    public List<DateTime> timeUsed { get; set; } = new();
}
