// Stand-in for the QuestPDF library, which no package registry here serves: the settings, the
// licence type, the page sizes and colours, text styles and images that the exporter names.
using SkiaSharp;

namespace QuestPDF
{
    using QuestPDF.Infrastructure;

    public static class Settings
    {
        // No document is generated until a licence type is set.
        public static LicenseType? License { get; set; }
        public static bool ThrowOnMissingTextGlyphs { get; set; } = true;
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community
    }

    // A slot in the layout tree that takes one child element.
    public interface IContainer
    {
    }

    /// <summary>
    /// Unset values are taken from the enclosing style: the page's, a container's or the text's
    /// default.
    /// </summary>
    public record TextStyle
    {
        internal static readonly TextStyle Default = new() { Size = 12, Color = "#000000", Weight = 400 };

        internal float? Size;
        internal string Family;
        internal string Color;
        internal int? Weight;

        internal TextStyle Over(TextStyle parent) => new()
        {
            Size = Size ?? parent.Size,
            Family = Family ?? parent.Family,
            Color = Color ?? parent.Color,
            Weight = Weight ?? parent.Weight
        };
    }

    public class Image
    {
        internal SKImage Bitmap { get; private init; }

        // Throws on bytes that are not an image.
        public static Image FromBinaryData(byte[] data)
        {
            return new Image { Bitmap = SKImage.FromEncodedData(data) ?? throw new ArgumentException("The data is not an image.") };
        }
    }
}

namespace QuestPDF.Helpers
{
    // Sizes in points.
    public record PageSize(float Width, float Height);

    public static class PageSizes
    {
        public static readonly PageSize A4 = new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public const string White = "#FFFFFF";
    }
}
