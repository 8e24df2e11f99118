using ActivityPulse.Pages;

namespace ActivityPulse.Tests;

[Collection("DataTracker")]
public class TodayPageTests
{
    [Fact]
    public void GetTimeString_ShowsHoursOnlyFromAnHourOn()
    {
        // Seconds are dropped rather than rounded, and the minutes take two places.
        Assert.Equal("2 h  5 m", TodayPage.GetTimeString(2 * 3600 + 5 * 60 + 59));
        Assert.Equal("59 m", TodayPage.GetTimeString(3599));
    }

    [Fact]
    public void ADayWithoutFiles_ReadsAsEmpty()
    {
        using TrackedData data = new TrackedData();

        // A day without files gives zero and empty lists instead of throwing.
        Assert.Equal(0, TodayPage.GetGeneralData(new DateTime(2024, 3, 4)).gesSecondsUsed);
        Assert.Empty(TodayPage.GetGeneralData(new DateTime(2024, 3, 4)).timeUsed);
        Assert.Empty(TodayPage.GetAppUsages(new DateTime(2024, 3, 4)));
    }
}
