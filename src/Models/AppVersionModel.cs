/*
 * Holds a three-part numeric version, built from a dotted string or from three integers, and
 * orders two versions by comparing Major, then Minor, then Patch.
 */
namespace ActivityPulse.Models;

public class AppVersionModel
{
    public int Major { get; set; }
    public int Minor { get; set; }
    public int Patch { get; set; }

    public AppVersionModel(string version)
    {
        SplitVersion(version);
    }

    public AppVersionModel(int major, int minor, int patch)
    {
        SetVersion(major, minor, patch);
    }

    private void SplitVersion(string version)
    {
        string[] versionParts = version.Split('.');


        if (versionParts.Length >= 3)
        {
            Major = int.Parse(versionParts[0]);
            Minor = int.Parse(versionParts[1]);
            Patch = int.Parse(versionParts[2]);
        }
        else
        {
            throw new ArgumentException("Invalid version format. Expected format: Major.Minor.Patch");
        }
    }

    public void SetVersion(string version)
    {
        SplitVersion(version);
    }

    public void SetVersion(int major, int minor, int patch)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
    }

    /// <summary>
    /// A lower field decides only when all higher fields are equal, so 2.0.0 &gt; 1.9.9 is true.
    /// Two equal versions give false here and also for the &lt; operator.
    /// </summary>
    public static bool operator >(AppVersionModel v1, AppVersionModel v2)
    {
        if (v1.Major > v2.Major)
        {
            return true;
        }
        if (v1.Major == v2.Major && v1.Minor > v2.Minor)
        {
            return true;
        }
        if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Patch > v2.Patch)
        {
            return true;
        }
        return false;
    }

    public static bool operator <(AppVersionModel v1, AppVersionModel v2)
    {
        if (v1.Major < v2.Major)
        {
            return true;
        }
        if (v1.Major == v2.Major && v1.Minor < v2.Minor)
        {
            return true;
        }
        if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Patch < v2.Patch)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gives back the same Major.Minor.Patch form that the string constructor parses.
    /// </summary>
    public override string ToString()
    {
        return $"{Major}.{Minor}.{Patch}";
    }
}
