using ActivityPulse.Models;

namespace ActivityPulse.Tests;

public class AppVersionModelTests
{
    [Fact]
    public void Operators_CompareMajorThenMinorThenPatch()
    {
        AppVersionModel version = new AppVersionModel("1.4.2");

        Assert.True(version > new AppVersionModel(1, 4, 1));
        Assert.True(version < new AppVersionModel("1.5.0"));
        Assert.True(version > new AppVersionModel(0, 9, 9));
        Assert.True(version < new AppVersionModel(2, 0, 0));
        // A fourth version part does not make 1.4.2 the greater version.
        Assert.False(version > new AppVersionModel("1.4.2.7"));
        Assert.False(version < new AppVersionModel(1, 4, 2));
    }

    [Fact]
    public void Constructor_ThrowsOnAVersionWithFewerThanThreeParts()
    {
        // Two parts are rejected rather than read with a zero patch.
        Assert.Throws<ArgumentException>(() => new AppVersionModel("1.4"));
    }
}
