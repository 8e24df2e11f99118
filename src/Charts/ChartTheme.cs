/*
 * Supplies chart colors as strings. Print is a fixed palette, while FromApp builds one from the
 * application's foreground and background resources, chosen by the ThemeMode setting. FromApp
 * derives most shades by putting an alpha onto the foreground color. Both members build a new
 * instance on every access.
 */
using System.Windows;
using System.Windows.Media;

namespace ActivityPulse.Charts;

public class ChartTheme
{
    public double FontScale { get; set; } = 1;

    public string Text { get; set; }
    public string Muted { get; set; }
    public string Grid { get; set; }
    public string Axis { get; set; }
    public string Accent { get; set; }
    public string Background { get; set; }
    public string Other { get; set; }
    public string Outside { get; set; }
    public string[] AppColors { get; set; }
    public string[] HeatmapColors { get; set; }

    public static ChartTheme Print => new()
    {
        Text = "#373737",
        Muted = "#757575",
        Grid = "#e0e0e0",
        Axis = "#757575",
        Accent = "#6a1b9a",
        Background = "#ffffff",
        Other = "#bdbdbd",
        Outside = "#fafafa",
        AppColors = new[] { "#4a148c", "#7b1fa2", "#ab47bc", "#ce93d8", "#e1bee7" },
        HeatmapColors = new[] { "#eeeeee", "#e1bee7", "#ba68c8", "#8e24aa", "#4a148c" },
    };

    public static ChartTheme FromApp()
    {
        // Mode 0 reads the light keys, 1 reads the dark keys, and any other value reads the
        // generic theme keys. A missing resource falls back to white foreground on black
        // background.
        int mode = Settings.AppSettings.Default.ThemeMode;
        string fgKey = mode switch { 0 => "LightForeground", 1 => "DarkForeground", _ => "ThemeForeground" };
        string bgKey = mode switch { 0 => "LightBackground", 1 => "DarkMenu", _ => "ThemeBackground" };

        Color fg = GetColor(fgKey, Colors.White);
        Color bg = GetColor(bgKey, Colors.Black);
        // Treats the theme as dark when the foreground's channel sum exceeds the background's. For
        // white on black, 765 > 0 gives true, which selects the first AppColors set.
        bool dark = fg.R + fg.G + fg.B > bg.R + bg.G + bg.B;

        return new ChartTheme
        {
            Text = Hex(fg, 255),
            Muted = Hex(fg, 176),
            Grid = Hex(fg, 40),
            Axis = Hex(fg, 128),
            Accent = "#6a1b9a",
            Background = Hex(bg, 255),
            Other = Hex(fg, 80),
            Outside = Hex(fg, 8),
            AppColors = dark
                ? new[] { "#6a1b9a", "#9c27b0", "#ba68c8", "#ce93d8", "#f3e5f5" }
                : new[] { "#4a148c", "#7b1fa2", "#ab47bc", "#ce93d8", "#e1bee7" },
            HeatmapColors = new[] { Hex(fg, 24), "#509c27b0", "#809c27b0", "#c09c27b0", "#ff9c27b0" },
            FontScale = 1.4,
        };
    }

    private static Color GetColor(string key, Color fallback)
        => (Application.Current?.TryFindResource(key) as SolidColorBrush)?.Color ?? fallback;

    /// <summary>
    /// Produces #AARRGGBB, so white with alpha 40 gives #28FFFFFF.
    /// </summary>
    private static string Hex(Color c, byte alpha) => $"#{alpha:X2}{c.R:X2}{c.G:X2}{c.B:X2}";
}
