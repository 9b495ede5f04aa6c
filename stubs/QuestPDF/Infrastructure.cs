// Stand-in for QuestPDF (not served by any registry here): settings, units, colours, text style, and the container and document interfaces.
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>Kept for source compatibility; nothing checks it.</summary>
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community
    }

    public enum Unit
    {
        Point,
        Centimetre,
        Millimetre
    }

    public enum ImageScaling
    {
        /// <summary>As large as fits both the width and the height left on the page.</summary>
        FitArea,

        /// <summary>As wide as the space, but never taller than a page.</summary>
        FitWidth
    }

    internal static class UnitExtensions
    {
        public static float ToPoints(this float value, Unit unit) => value * unit switch { Unit.Centimetre => 28.3465f, Unit.Millimetre => 2.83465f, _ => 1 };
    }

    /// <summary>An ARGB colour; converts to and from "#RRGGBB" or "#AARRGGBB" strings (an unreadable string gives black).</summary>
    public readonly struct Color(uint argb)
    {
        public uint Argb => argb;

        internal SKColor Sk => new SKColor(argb);

        public static implicit operator Color(string hex)
        {
            var digits = (hex ?? "").TrimStart('#');
            bool ok = uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value);
            return new Color(!ok ? 0xFF000000 : digits.Length <= 6 ? value | 0xFF000000 : value);
        }

        public static implicit operator string(Color color) => color.ToString();

        public override string ToString() => "#" + argb.ToString("X8", CultureInfo.InvariantCulture);
    }

    /// <summary>An immutable text style; what it leaves unset comes from the page's default style.</summary>
    public sealed class TextStyle
    {
        internal float? Size;
        internal Color? Color;
        internal int? Weight;
        internal string? Family;

        public static TextStyle Default { get; } = new TextStyle();

        public TextStyle FontSize(float size) => With(s => s.Size = size);

        public TextStyle SemiBold() => With(s => s.Weight = 600);

        public TextStyle FontFamily(string family) => With(s => s.Family = family);

        internal TextStyle With(Action<TextStyle> change)
        {
            var copy = (TextStyle)MemberwiseClone();
            change(copy);
            return copy;
        }

        internal TextStyle Over(TextStyle under) => new TextStyle { Size = Size ?? under.Size, Color = Color ?? under.Color, Weight = Weight ?? under.Weight, Family = Family ?? under.Family };
    }

    /// <summary>A slot in the layout that holds one child element.</summary>
    public interface IContainer
    {
    }

    public interface IDocumentContainer
    {
        void Page(Action<PageDescriptor> handler);
    }

    /// <summary>Anything GeneratePdf renders: Compose adds the pages; Title, when not null, becomes the PDF's title.</summary>
    public interface IDocument
    {
        void Compose(IDocumentContainer container);

        string? Title => null;
    }
}

namespace QuestPDF.Elements.Table
{
    /// <summary>A table cell; ColumnSpan on it, or on any container inside it, widens it.</summary>
    public interface ITableCellContainer : IContainer
    {
    }
}
