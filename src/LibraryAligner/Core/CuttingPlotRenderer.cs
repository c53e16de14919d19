/*
 * Draws a PNG of stacked bars, one per gRNA entry, each split into intact, in-frame and
 * out-of-frame fractions, with text under each bar and a legend. Each entry's dictionary holds
 * those fractions plus "rest", "_grna", "_total" and "_nearby"; bars follow the dictionary's
 * enumeration order.
 */
using System.Globalization;
using SkiaSharp;

namespace LibraryAligner.Core;

public static class CuttingPlotRenderer
{
    public static void Render(
        IReadOnlyDictionary<string, Dictionary<string, object>> data,
        string outputPath)
    {
        // Empty data still counts as one slot, keeping slot width finite. With 3 entries the image
        // is 1050 wide, the plot 722, each slot about 241 and each bar 150.
        var count = Math.Max(1, data.Count);
        var width = Math.Max(760, 210 * (count + 2));
        const float plotHeight = 490;
        var plotWidth = width - 58f - 240 - 30;
        var groupWidth = plotWidth / count;
        var barWidth = Math.Min(150, groupWidth * .72f);
        string[] order = ["intact", "inframe", "outframe"];
        var colors = new Dictionary<string, SKColor>(StringComparer.OrdinalIgnoreCase)
        {
            ["intact"] = new(239, 83, 80),
            ["inframe"] = new(66, 103, 230),
            ["outframe"] = new(42, 157, 86)
        };
        using var bitmap = new SKBitmap(width, 720);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.White);
        using var titlePaint = CheckRepPlotRenderer.Text(new SKColor(26, 39, 52), 25, bold: true);
        using var labelPaint = CheckRepPlotRenderer.Text(new SKColor(39, 52, 66), 18);
        using var boldLabelPaint = CheckRepPlotRenderer.Text(new SKColor(26, 39, 52), 18, bold: true);
        using var whiteValuePaint = CheckRepPlotRenderer.Text(SKColors.White, 17, bold: true);
        using var axisPaint = CheckRepPlotRenderer.Stroke(new SKColor(96, 111, 125), 1.5f);
        canvas.DrawText("Cutting outcomes", 58, 36, titlePaint);
        var slot = 0;
        foreach (var (grnaIndex, values) in data)
        {
            var left = 58 + slot * groupWidth + (groupWidth - barWidth) / 2;
            var bottom = 0f;
            foreach (var category in order)
            {
                var value = ToFloat(values.GetValueOrDefault(category));
                // Missing, non-finite or non-positive fractions draw nothing; each is clamped to
                // 1, and segments stack downward from the plot top.
                if (!float.IsFinite(value) || value <= 0) continue;
                var height = Math.Clamp(value, 0, 1) * plotHeight;
                using var fill = CheckRepPlotRenderer.Fill(colors[category]);
                canvas.DrawRect(left, 60 + bottom, barWidth, height, fill);
                // Labels go only on segments of at least 5%, that is 24.5 pixels or taller.
                if (value >= .05f)
                    canvas.DrawText($"{value:P1}", left + 8, 60 + bottom + height - 9, whiteValuePaint);
                bottom += height;
            }
            canvas.DrawText(grnaIndex, left, 60 + plotHeight + 30, boldLabelPaint);
            canvas.DrawText(values.GetValueOrDefault("_grna")?.ToString() ?? string.Empty, left, 60 + plotHeight + 56, labelPaint);
            canvas.DrawText($"{values.GetValueOrDefault("_total")} reads", left, 60 + plotHeight + 82, labelPaint);
            var rest = ToFloat(values.GetValueOrDefault("rest"));
            canvas.DrawText($"{rest:P1} non-informative", left, 60 + plotHeight + 108, labelPaint);
            canvas.DrawText($"{values.GetValueOrDefault("_nearby")} in/out nearby", left, 60 + plotHeight + 134, labelPaint);
            slot++;
        }
        canvas.DrawLine(58, 60, 58, 60 + plotHeight, axisPaint);
        canvas.DrawLine(58, 60 + plotHeight, 58 + plotWidth, 60 + plotHeight, axisPaint);
        var legendX = 58 + plotWidth + 28;
        var legendY = 60f;
        foreach (var category in order)
        {
            using var fill = CheckRepPlotRenderer.Fill(colors[category]);
            canvas.DrawRoundRect(new SKRect(legendX, legendY, legendX + 38, legendY + 38), 5, 5, fill);
            canvas.DrawText(category, legendX + 50, legendY + 28, boldLabelPaint);
            legendY += 52;
        }
        CheckRepPlotRenderer.SavePng(bitmap, outputPath);
    }

    /// <summary>
    /// Null becomes 0; string values must use '.' as decimal separator, since conversion uses the
    /// invariant culture.
    /// </summary>
    private static float ToFloat(object? value) =>
        value is null ? 0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
}
