// Stand-in for QuestPDF (not served by any registry here): page sizes and the colour palette used by this project.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

/// <summary>A page size in points.</summary>
public sealed class PageSize(float width, float height)
{
    public float Width => width;

    public float Height => height;

    /// <summary>The same size with the longer edge horizontal.</summary>
    public PageSize Landscape() => new PageSize(Math.Max(width, height), Math.Min(width, height));
}

public static class PageSizes
{
    public static readonly PageSize A4 = new(595.4f, 842f);

    public static readonly PageSize A3 = new(842f, 1191f);
}

/// <summary>Material palette colours; only the shades the project uses.</summary>
public static class Colors
{
    public static readonly Color White = new(0xFFFFFFFF), Black = new(0xFF000000);

    public static class Red
    {
        public static readonly Color Lighten4 = new(0xFFFFCDD2), Lighten3 = new(0xFFEF9A9A), Medium = new(0xFFF44336), Darken1 = new(0xFFE53935);
    }

    public static class Green
    {
        public static readonly Color Lighten4 = new(0xFFC8E6C9), Lighten3 = new(0xFFA5D6A7), Medium = new(0xFF4CAF50);
    }

    public static class Blue
    {
        public static readonly Color Lighten4 = new(0xFFBBDEFB), Medium = new(0xFF2196F3), Darken4 = new(0xFF0D47A1);
    }

    public static class Grey
    {
        public static readonly Color Lighten4 = new(0xFFF5F5F5), Lighten3 = new(0xFFEEEEEE), Lighten1 = new(0xFFBDBDBD), Medium = new(0xFF9E9E9E);
    }
}
