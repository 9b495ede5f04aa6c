// Stand-in for QuestPDF (not served by any registry here): text layout with font fallback, wrapping, and simple Arabic shaping and ordering, written for this project.
using System.Text;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Drawing;

/// <summary>Text, or a page counter read when the text is laid out.</summary>
internal sealed class Span
{
    public string? Text;
    public Func<Ctx, int>? Counter;
    public TextStyle Style = TextStyle.Default;
}

internal sealed record Glyph(int Code, string Text, SKFont Font, SKColor Color, float Width, float Ascent, float Descent);

internal sealed record TextLine(List<Glyph> Glyphs, float W, float Ascent, float Descent);

/// <summary>A paragraph of spans; it wraps within its width and does not break across pages. Right-to-left paragraphs align right unless aligned otherwise.</summary>
internal sealed class TextElement : Element
{
    public readonly List<Span> Spans = [];

    public override List<Piece> Split(Ctx ctx, float width, float first, float next)
    {
        var (lines, rtl) = Lines(ctx, width);
        float align = ctx.TextAlign ?? (rtl ? 1 : 0);
        float w = rtl && ctx.TextAlign == null ? width : lines.Max(l => l.W), h = lines.Sum(l => l.Ascent + l.Descent);
        return Keep(first, next, _ => new Piece(w, h, (c, box) => Draw(c, lines, box.Left, box.Top, w, align)));
    }

    private (List<TextLine> Lines, bool Rtl) Lines(Ctx ctx, float width)
    {
        List<Glyph> glyphs = [];
        float ascent = 0, descent = 0;
        foreach (var span in Spans)
        {
            var style = span.Style.Over(ctx.Style);
            int weight = style.Weight ?? 400;
            var primary = Fonts.Primary(style.Family, style.Size ?? 12, weight);
            var color = (style.Color ?? new Color(0xFF000000)).Sk;
            float a = -primary.Metrics.Ascent, d = primary.Metrics.Descent;
            (ascent, descent) = span == Spans[0] ? (a, d) : (ascent, descent);
            var text = span.Counter?.Invoke(ctx).ToString() ?? span.Text ?? "";
            foreach (var rune in Arabic.Shape(text.Replace("\r", "").Replace('\t', ' ')).EnumerateRunes())
            {
                var font = rune.Value == '\n' || primary.ContainsGlyph(rune.Value) ? primary : Fonts.Fallback(rune.Value, primary, weight);
                // Each character is measured on its own, so widths carry no kerning and no
                // ligatures other than the Arabic forms that Shape substitutes. QuestPDF instead
                // shapes whole text runs with HarfBuzz.
                glyphs.Add(new Glyph(rune.Value, rune.ToString(), font, color, rune.Value == '\n' ? 0 : font.MeasureText(rune.ToString()), a, d));
            }
        }

        bool rtl = glyphs.Select(g => Strong(g.Code)).FirstOrDefault(s => s >= 0) == 1;
        return (Wrap(glyphs, width).Select(line => Finish(line, rtl, ascent, descent)).ToList(), rtl);
    }

    /// <summary>Greedy wrapping at spaces and around CJK characters; a word wider than the line breaks by character.</summary>
    private static List<List<Glyph>> Wrap(List<Glyph> glyphs, float width)
    {
        List<List<Glyph>> lines = [[]];
        float x = 0;
        for (int i = 0; i < glyphs.Count;)
        {
            int j = i;
            float all = 0, visible = 0;
            while (j < glyphs.Count && glyphs[j].Code != '\n' && (j == i || !CanBreak(glyphs[j - 1].Code, glyphs[j].Code)))
            {
                all += glyphs[j].Width;
                visible = glyphs[j++].Code == ' ' ? visible : all;
            }

            if (j == i || x + visible > width + Eps && lines[^1].Count > 0)
            {
                lines.Add([]);
                (x, i) = (0, j == i ? i + 1 : i);
            }

            for (; i < j; x += glyphs[i++].Width)
            {
                if (visible > width + Eps && x + glyphs[i].Width > width + Eps && lines[^1].Count > 0 && glyphs[i].Code != ' ')
                {
                    lines.Add([]);
                    x = 0;
                }

                lines[^1].Add(glyphs[i]);
            }
        }

        return lines;
    }

    private static bool CanBreak(int before, int after) => before == ' ' || (IsCjk(before) || IsCjk(after)) && after is not (0xFF1A or 0xFF0C or 0x3001 or 0x3002 or 0xFF09);

    private static bool IsCjk(int code) => code is >= 0x2E80 and <= 0x9FFF or >= 0xAC00 and <= 0xD7AF or >= 0xF900 and <= 0xFAFF or >= 0xFF00 and <= 0xFFEF or >= 0x20000;

    /// <summary>1 for right-to-left letters, 0 for other letters and digits, -1 for neutral characters.</summary>
    private static int Strong(int code) =>
        code is >= 0x0590 and <= 0x08FF or >= 0xFB1D and <= 0xFDFF or >= 0xFE70 and <= 0xFEFF ? 1 : Rune.IsLetterOrDigit(new Rune(code)) ? 0 : -1;

    private static TextLine Finish(List<Glyph> glyphs, bool rtl, float ascent, float descent)
    {
        var kept = glyphs.Take(glyphs.FindLastIndex(g => g.Code != ' ') + 1).ToList();
        return new TextLine(Reorder(kept, rtl), kept.Sum(g => g.Width), kept.Select(g => g.Ascent).Append(ascent).Max(), kept.Select(g => g.Descent).Append(descent).Max());
    }

    /// <summary>Visual order: right-to-left runs reversed; neutral characters between two runs of one direction take it, others the paragraph's.</summary>
    private static List<Glyph> Reorder(List<Glyph> glyphs, bool rtl)
    {
        var kind = glyphs.Select(g => Strong(g.Code)).ToArray();
        if (!rtl && !kind.Contains(1) || kind.Length == 0)
        {
            return glyphs;
        }

        int n = kind.Length, paragraph = rtl ? 1 : 0;
        var level = new int[n];
        for (int i = 0; i < n; i++)
        {
            int before = kind.Take(i).Where(s => s >= 0).DefaultIfEmpty(paragraph).Last(), after = kind.Skip(i + 1).Where(s => s >= 0).DefaultIfEmpty(paragraph).First();
            int k = kind[i] >= 0 ? kind[i] : before == after ? before : paragraph;
            level[i] = k == 1 ? 1 : rtl ? 2 : 0;
        }

        var result = glyphs.ToList();
        for (int top = level.Max(); top >= 1; top--)
        {
            for (int s = 0, e; s < n; s = e + 1)
            {
                for (e = s; e < n && level[e] >= top; e++)
                {
                }

                result.Reverse(s, e - s);
                Array.Reverse(level, s, e - s);
            }
        }

        return result;
    }

    private static void Draw(SKCanvas canvas, List<TextLine> lines, float left, float top, float width, float align)
    {
        float y = top;
        foreach (var line in lines)
        {
            float x = left + (width - line.W) * align;
            y += line.Ascent;
            for (int i = 0, j; i < line.Glyphs.Count; i = j)
            {
                for (j = i; j < line.Glyphs.Count && line.Glyphs[j].Font == line.Glyphs[i].Font && line.Glyphs[j].Color == line.Glyphs[i].Color; j++)
                {
                }

                var run = line.Glyphs.GetRange(i, j - i);
                DrawRun(canvas, run, x, y);
                x += run.Sum(g => g.Width);
            }

            y += line.Descent;
        }
    }

    /// <summary>Draws glyphs together with their text, so that a PDF reader extracts the characters meant.</summary>
    private static void DrawRun(SKCanvas canvas, List<Glyph> run, float x, float y)
    {
        var text = string.Concat(run.Select(g => g.Text));
        var ids = run[0].Font.GetGlyphs(text);
        var clusters = new uint[ids.Length];
        for (int k = 1; k < clusters.Length; k++)
        {
            clusters[k] = clusters[k - 1] + (uint)Encoding.UTF8.GetByteCount(run[k - 1].Text);
        }

        using var builder = new SKTextBlobBuilder();
        var buffer = builder.AllocateTextRun(run[0].Font, ids.Length, x, y, Encoding.UTF8.GetByteCount(text), null);
        buffer.SetGlyphs(ids);
        buffer.SetText(Encoding.UTF8.GetBytes(text));
        buffer.SetClusters(clusters);
        using var blob = builder.Build();
        using var paint = new SKPaint { Color = run[0].Color, IsAntialias = true };
        if (blob != null)
        {
            canvas.DrawText(blob, 0, 0, paint);
        }
    }
}

/// <summary>Typefaces by family and weight, and installed fonts that have a glyph the family lacks.</summary>
internal static class Fonts
{
    private static readonly Lock Gate = new();
    private static readonly Dictionary<(string, int), SKTypeface> Typefaces = [];
    private static readonly Dictionary<(SKTypeface, float, int), SKFont> Cache = [];
    private static readonly List<SKTypeface> Seen = [];
    private static readonly List<(int Weight, SKFont Probe)> Fallbacks = [];
    private static readonly HashSet<int> Missing = [];

    /// <summary>The family's font (the default family when it is not installed).</summary>
    public static SKFont Primary(string? family, float size, int weight)
    {
        lock (Gate)
        {
            if (!Typefaces.TryGetValue((family ?? "", weight), out var typeface))
            {
                var style = new SKFontStyle(weight, 5, SKFontStyleSlant.Upright);
                var found = family == null ? SKTypeface.FromFamilyName(null, style) ?? SKTypeface.Default : SKFontManager.Default.MatchFamily(family, style);
                typeface = Typefaces[(family ?? "", weight)] = found == null ? Primary(null, size, weight).Typeface : Unique(found);
            }

            return Font(typeface, size, weight);
        }
    }

    public static SKFont Fallback(int code, SKFont primary, int weight)
    {
        lock (Gate)
        {
            var typeface = Fallbacks.FirstOrDefault(f => f.Weight == weight && f.Probe.ContainsGlyph(code)).Probe?.Typeface;
            if (typeface == null && !Missing.Contains(code))
            {
                var manager = SKFontManager.Default;
                var style = new SKFontStyle(weight, 5, SKFontStyleSlant.Upright);
                var found = manager.MatchCharacter(primary.Typeface.FamilyName, style, ["zh-TW"], code);
                if (found == null || !Usable(found, code))
                {
                    found = Enumerable.Range(0, manager.FontFamilyCount).Select(i => manager.MatchFamily(manager.GetFamilyName(i), style)).FirstOrDefault(t => t != null && Usable(t, code)) ?? found;
                }

                if (found == null)
                {
                    Missing.Add(code);
                    return primary;
                }

                typeface = Unique(found);
                Fallbacks.Add((weight, new SKFont(typeface)));
            }

            return typeface == null ? primary : Font(typeface, primary.Size, weight);
        }
    }

    /// <summary>Has the glyph, and does not map Kangxi radicals onto ideographs (PDF readers would then extract e.g. U+2FB4 for 頁).</summary>
    private static bool Usable(SKTypeface typeface, int code)
    {
        using var font = new SKFont(typeface);
        return font.ContainsGlyph(code) && (font.GetGlyph(0x2F00) == 0 || font.GetGlyph(0x2F00) != font.GetGlyph(0x4E00));
    }

    /// <summary>One object per font and style, so that the PDF embeds each font once.</summary>
    private static SKTypeface Unique(SKTypeface typeface)
    {
        var same = Seen.FirstOrDefault(t => t.FamilyName == typeface.FamilyName && t.FontWeight == typeface.FontWeight && t.FontWidth == typeface.FontWidth && t.FontSlant == typeface.FontSlant);
        if (same == null)
        {
            Seen.Add(typeface);
        }

        return same ?? typeface;
    }

    private static SKFont Font(SKTypeface typeface, float size, int weight)
    {
        if (!Cache.TryGetValue((typeface, size, weight), out var font))
        {
            font = Cache[(typeface, size, weight)] = new SKFont(typeface, size) { Embolden = weight >= 600 && typeface.FontWeight < 600, Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None };
        }

        return font;
    }
}

/// <summary>Replaces Arabic letters by their joined presentation forms (isolated, final, initial, medial), with the lam-alef ligatures.</summary>
internal static class Arabic
{
    // Number of presentation forms of U+0621..U+064A, in the order of the U+FE80 block ('0': none).
    private const string Forms = "122224242444442222444444440000004444444224";

    public static string Shape(string text)
    {
        if (!text.Any(c => Count(c) > 0))
        {
            return text;
        }

        var result = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i], next = Near(text, i, 1);
            int forms = Count(c), before = Dual(Near(text, i, -1)) ? 1 : 0;
            if (c == '\u0644' && next is '\u0622' or '\u0623' or '\u0625' or '\u0627')
            {
                result.Append((char)((next switch { '\u0622' => 0xFEF5, '\u0623' => 0xFEF7, '\u0625' => 0xFEF9, _ => 0xFEFB }) + before));
                i = text.IndexOf(next, i + 1);
                continue;
            }

            int after = forms == 4 && (Count(next) >= 2 || next == '\u0640') ? 2 : 0;
            result.Append(forms == 0 ? c : (char)(0xFE80 + Forms.Take(c - 0x0621).Sum(f => f - '0') + (forms == 1 ? 0 : forms == 2 ? before : before + after)));
        }

        return result.ToString();
    }

    private static int Count(char c) => c is >= '\u0621' and <= '\u064A' ? Forms[c - 0x0621] - '0' : 0;

    private static bool Dual(char c) => Count(c) == 4 || c == '\u0640';

    /// <summary>The nearest character before (-1) or after (1), skipping vowel marks.</summary>
    private static char Near(string text, int i, int step)
    {
        for (i += step; i >= 0 && i < text.Length; i += step)
        {
            if (text[i] is not (>= '\u064B' and <= '\u065F' or '\u0670'))
            {
                return text[i];
            }
        }

        return ' ';
    }
}
