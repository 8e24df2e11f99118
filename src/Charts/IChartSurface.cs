/*
 * Drawing calls that chart code makes without knowing the backend. Colors are passed as strings
 * and tooltips are optional, and HitArea adds an invisible region that highlights on hover.
 */
namespace ActivityPulse.Charts;

/// <summary>
/// Chooses whether a text's x marks its left edge, its center or its right edge.
/// </summary>
public enum TextAnchor { Start, Middle, End }

public interface IChartSurface
{
    void Rect(double x, double y, double width, double height, double radius, string fill, string tooltip = null);
    void Line(double x1, double y1, double x2, double y2, string stroke, double strokeWidth);
    void Text(double x, double y, string text, double size, string fill, TextAnchor anchor = TextAnchor.Start, bool bold = false, string halo = null);
    void Path(string data, string fill, string stroke, double strokeWidth, string tooltip = null);
    void Ring(double cx, double cy, double radius, string stroke, double strokeWidth, string tooltip = null);
    void HitArea(double x, double y, double width, double height, string tooltip, string highlight);
}
