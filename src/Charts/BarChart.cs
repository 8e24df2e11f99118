namespace ActivityPulse.Charts;

// One bar of the timeline. HasData == false draws an empty (unlabelled) slot.
public class BarItem
{
    public string Label { get; set; } = "";
    public string? Title { get; set; }
    public bool IsAverage { get; set; }
    /// <summary>
    /// Defaults to true, so a bar draws as an empty slot only when HasData is set to false.
    /// </summary>
    public bool HasData { get; set; } = true;
    public long Seconds { get; set; }
    public List<long>? Segments { get; set; }
}

// One segment of the pie chart, in seconds.
public class ChartSlice
{
    public long Seconds { get; set; }

    public string Name { get; set; } = "";

    // "#RRGGBB" or "rgba(r, g, b, a)".
    public string Color { get; set; } = "";
}
