/*
 * Draws two kinds of PNG chart from a CountTable with SkiaSharp: one bar chart stacking each
 * index's reads by reference subpool, and, for each index, a curve of cumulative guide fraction
 * against log-normalized reads beside a block of coverage and cell-count estimates. Both public
 * renderers start from SignificantIndexes, so only indexes with at least 5% of the top index's
 * mapped reads appear, largest first. The Fill, Stroke, Text, DrawCentered, DrawMultiline and
 * SavePng helpers are internal and shared with the cutting chart; each SKPaint they return is
 * disposed by the caller.
 */
using System.Globalization;
using SkiaSharp;

namespace LibraryAligner.Core;

public static class CheckRepPlotRenderer
{
    public static void RenderContamination(CountTable table, string outputPath)
    {
        const float barWidth = 648;
        const float plotHeight = 464;
        // Materialized once because its length sets each bar's slot width and its order sets the
        // bars from left to right.
        var indexes = SignificantIndexes(table).ToArray();
        var subpools = table.ReferenceNamesBySubpool.Keys
            .OrderBy(value => value, StringComparer.OrdinalIgnoreCase).ToArray();
        // A subpool's color comes from its position in the case-insensitively sorted name list, so
        // its bar segments and its legend swatch match.
        var colors = subpools.Select((name, index) => (name, PlotPalette.At(index)))
            .ToDictionary(item => item.name, item => item.Item2, StringComparer.OrdinalIgnoreCase);
        using var bitmap = new SKBitmap(980, 620);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.White);
        using var axisPaint = Stroke(new SKColor(96, 111, 125), 1.5f);
        using var gridPaint = Stroke(new SKColor(224, 230, 236), 1);
        using var labelPaint = Text(new SKColor(73, 84, 96), 18);
        using var titlePaint = Text(new SKColor(26, 39, 52), 25, bold: true);
        canvas.DrawText("Count distribution by reference subpool", 80, 36, titlePaint);
        // Gridlines at 0%, 25%, 50%, 75% and 100%, with 0% at the plot bottom (y 528) and 100% at
        // the top (y 64).
        for (var tick = 0; tick <= 4; tick++)
        {
            var proportion = tick / 4f;
            var y = 64 + plotHeight * (1 - proportion);
            canvas.DrawLine(80, y, 80 + barWidth, y, gridPaint);
            canvas.DrawText($"{proportion:P0}", 18, y + 6, labelPaint);
        }
        if (indexes.Length == 0)
        {
            canvas.DrawText("No mapped reads were available to graph.", 104, 112, labelPaint);
        }
        else
        {
            // Each index gets an equal slot with its bar centered in it, at most 86 pixels wide;
            // with 3 indexes a slot is 216 pixels and the first bar starts at 80 + (216 − 86) / 2
            // = 145.
            var groupWidth = barWidth / indexes.Length;
            var stackWidth = Math.Min(86, groupWidth * .72f);
            for (var groupIndex = 0; groupIndex < indexes.Length; groupIndex++)
            {
                var indexName = indexes[groupIndex];
                var total = table.TotalReadsByIndex.GetValueOrDefault(indexName);
                var left = 80 + groupIndex * groupWidth + (groupWidth - stackWidth) / 2;
                var bottom = 0f;
                foreach (var subpool in subpools)
                {
                    var reads = table.Entries.Where(entry =>
                        entry.Index.Equals(indexName, StringComparison.OrdinalIgnoreCase) &&
                        entry.Subpool.Equals(subpool, StringComparison.OrdinalIgnoreCase))
                        .Sum(entry => entry.Reads);
                    // Skipping empty segments and zero totals avoids zero-height rectangles and
                    // division by zero.
                    if (reads <= 0 || total <= 0) continue;
                    // Height is the subpool's share of the index's total reads; bottom accumulates
                    // so segments stack upward in subpool order.
                    var height = (float)(reads / total) * plotHeight;
                    var top = 64 + plotHeight - bottom - height;
                    using var fill = Fill(colors[subpool]);
                    canvas.DrawRect(left, top, stackWidth, height, fill);
                    bottom += height;
                }
                DrawCentered(canvas, indexName, left + stackWidth / 2, 64 + plotHeight + 30, labelPaint);
            }
        }
        canvas.DrawLine(80, 64, 80, 64 + plotHeight, axisPaint);
        canvas.DrawLine(80, 64 + plotHeight, 80 + barWidth, 64 + plotHeight, axisPaint);
        // The legend lists every subpool, even one with no reads in any drawn bar.
        var legendX = 80 + barWidth + 30;
        var legendY = 64f;
        canvas.DrawText("Subpool", legendX, legendY - 18, titlePaint);
        foreach (var subpool in subpools)
        {
            using var swatch = Fill(colors[subpool]);
            canvas.DrawRoundRect(new SKRect(legendX, legendY, legendX + 28, legendY + 28), 4, 4, swatch);
            canvas.DrawText(subpool, legendX + 40, legendY + 22, labelPaint);
            legendY += 38;
        }
        SavePng(bitmap, outputPath);
    }

    public static IReadOnlyList<string> RenderRepresentation(
        CountTable table,
        string outputPathWithoutExtension,
        CheckRepOptions options,
        CancellationToken cancellationToken)
    {
        var paths = new List<string>();
        foreach (var indexName in SignificantIndexes(table))
        {
            // Checked before each index, so files already written for earlier indexes stay on disk
            // when this throws.
            cancellationToken.ThrowIfCancellationRequested();
            // Characters invalid in a file name become '_', so an index "A/B" gives the suffix
            // "_A_B.png" where '/' is invalid.
            var safeIndex = new string(indexName.Select(character =>
                Path.GetInvalidFileNameChars().Contains(character) ? '_' : character).ToArray());
            var outputPath = outputPathWithoutExtension + "_" + safeIndex + ".png";
            RenderRepresentationIndex(table, indexName, outputPath, options);
            paths.Add(outputPath);
        }
        return paths;
    }

    private static void RenderRepresentationIndex(
        CountTable table,
        string indexName,
        string outputPath,
        CheckRepOptions options)
    {
        const float plotWidth = 658;
        const float plotHeight = 560;
        // Pools are the subpools with reads for this index, entries sorted by ascending
        // log-normalized reads and pools by total reads, so pools[0] is the dominant one; every
        // such subpool must be a key of ReferenceNamesBySubpool, which supplies the guide count
        // including unread guides.
        var pools = table.Entries
            .Where(entry => entry.Index.Equals(indexName, StringComparison.OrdinalIgnoreCase) && entry.Reads > 0)
            .GroupBy(entry => entry.Subpool, StringComparer.OrdinalIgnoreCase)
            .Select(group =>
            {
                var entries = group.OrderBy(entry => entry.LogNormalizedReads).ToArray();
                return (
                    Name: group.Key,
                    Entries: entries,
                    Total: group.Sum(entry => entry.Reads),
                    GuideCount: table.ReferenceNamesBySubpool[group.Key].Count);
            })
            .OrderByDescending(pool => pool.Total)
            .ToArray();
        using var bitmap = new SKBitmap(1040, 720);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.White);
        using var axisPaint = Stroke(new SKColor(96, 111, 125), 1.5f);
        using var gridPaint = Stroke(new SKColor(224, 230, 236), 1);
        using var labelPaint = Text(new SKColor(73, 84, 96), 18);
        using var titlePaint = Text(new SKColor(26, 39, 52), 25, bold: true);
        using var textPaint = Text(new SKColor(26, 39, 52), 18);
        canvas.DrawText("Representation — " + indexName, 82, 38, titlePaint);
        if (pools.Length == 0)
        {
            canvas.DrawText("No mapped reads were available to graph.", 106, 120, labelPaint);
            SavePng(bitmap, outputPath);
            return;
        }
        // The x range comes from the dominant pool alone, and other pools' points outside it clamp
        // to the edges; a flat range is widened by 1 to avoid dividing by zero.
        var minimum = pools[0].Entries.Min(entry => entry.LogNormalizedReads);
        var maximum = pools[0].Entries.Max(entry => entry.LogNormalizedReads);
        if (Math.Abs(maximum - minimum) < 1e-6) maximum = minimum + 1;
        // The y axis runs from 0.0 at the top to 1.0 at the bottom, the cumulative fraction of the
        // pool's guides.
        for (var tick = 0; tick <= 5; tick++)
        {
            var proportion = tick / 5f;
            var proportionY = 72 + plotHeight * proportion;
            canvas.DrawLine(82, proportionY, 82 + plotWidth, proportionY, gridPaint);
            canvas.DrawText($"{proportion:0.0}", 28, proportionY + 6, labelPaint);
        }
        for (var tick = 0; tick <= 5; tick++)
        {
            var proportion = tick / 5f;
            var x = 82 + plotWidth * proportion;
            canvas.DrawLine(x, 72, x, 72 + plotHeight, gridPaint);
            var value = minimum + (maximum - minimum) * proportion;
            DrawCentered(canvas, value.ToString("0.00", CultureInfo.InvariantCulture), x, 72 + plotHeight + 28, labelPaint);
        }
        DrawCentered(canvas, "Log2 normalized reads", 82 + plotWidth / 2, 700, labelPaint);
        var legendY = 72f;
        for (var poolIndex = 0; poolIndex < pools.Length; poolIndex++)
        {
            var pool = pools[poolIndex];
            // Pools with under 5% of the dominant pool's reads are neither drawn nor listed, yet
            // poolIndex still picks the color, so colors stay tied to rank.
            if (poolIndex > 0 && pool.Total / pools[0].Total < .05) continue;
            var color = PlotPalette.At(poolIndex);
            using var stroke = Stroke(color, poolIndex == 0 ? 5 : 2.5f);
            // Guides with no entry count as missing and sit before the lowest entry: with 100
            // guides and 90 entries the first point is at fraction 11/100 and the last at 100/100.
            var missing = Math.Max(0, pool.GuideCount - pool.Entries.Length);
            SKPoint? previous = null;
            for (var rank = 0; rank < pool.Entries.Length; rank++)
            {
                var position = (float)((pool.Entries[rank].LogNormalizedReads - minimum) / (maximum - minimum));
                var x = 82 + Math.Clamp(position, 0, 1) * plotWidth;
                var proportion = (missing + rank + 1f) / Math.Max(1, pool.GuideCount);
                var y = 72 + Math.Clamp(proportion, 0, 1) * plotHeight;
                var point = new SKPoint(x, y);
                // Lines start from the second point, so a single-entry pool appears only in the
                // legend.
                if (previous is { } value) canvas.DrawLine(value, point, stroke);
                previous = point;
            }
            using var fill = Fill(color);
            canvas.DrawRoundRect(new SKRect(82 + plotWidth + 24, legendY, 82 + plotWidth + 54, legendY + 30), 4, 4, fill);
            canvas.DrawText(pool.Name, 82 + plotWidth + 66, legendY + 23, textPaint);
            legendY += 42;
        }
        canvas.DrawLine(82, 72, 82, 72 + plotHeight, axisPaint);
        canvas.DrawLine(82, 72 + plotHeight, 82 + plotWidth, 72 + plotHeight, axisPaint);
        // The statistics describe only the dominant pool and are drawn under the legend at 25
        // pixels per line.
        var text = BuildStatistics(indexName, pools[0].Name, pools[0].Entries, pools[0].GuideCount,
            table.TotalReadsByIndex.GetValueOrDefault(indexName), options);
        DrawMultiline(canvas, text, 82 + plotWidth + 24, legendY + 18, textPaint, 25);
        SavePng(bitmap, outputPath);
    }

    private static string BuildStatistics(
        string indexName,
        string subpool,
        IReadOnlyList<CountTableEntry> entries,
        int guideCount,
        double totalReads,
        CheckRepOptions options)
    {
        if (entries.Count == 0) return "No mapped reads.";
        var reads = entries.Select(entry => entry.Reads).OrderBy(value => value).ToArray();
        // Uses the upper middle value for even counts: sorted reads 1, 2, 3, 4 give index 2, so
        // the median is 3.
        var median = reads[reads.Length / 2];
        var missing = Math.Max(0, guideCount - entries.Count);
        // Both tail sizes round up and are at least 1; 25 entries give a bottom 10% of 3 and a top
        // 5% of 2.
        var bottomCount = Math.Max(1, (int)Math.Ceiling(reads.Length * .10));
        var jackpotCount = Math.Max(1, (int)Math.Ceiling(reads.Length * .05));
        var total = reads.Sum();
        // reads is sorted ascending, so reads.Take(bottomCount) takes the smallest 10%, the "lowest
        // (bottom 10%)" label.
        var low = total <= 0 ? 0 : reads.Take(bottomCount).Sum() / total;
        var jackpot = total <= 0 ? 0 : reads.TakeLast(jackpotCount).Sum() / total;
        // rF is 0.1 divided by the bottom-10% read share: a 2% share gives 5, rated "Poor"; a zero
        // share gives infinity, printed as "∞".
        var fedoroff = low <= 0 ? double.PositiveInfinity : (1 - .9) / low;
        // Truncates, so 25 entries give 22.
        var significant = (int)(entries.Count * .9);
        // Experiment cells are significant guides × coverage × rF; maintenance multiplies by
        // CellFactor, and pre-selection divides by 1 − e^−MOI, the Poisson fraction of cells
        // receiving at least one virus (0.259 at MOI 0.3).
        var cells = significant * options.CellCoverage * fedoroff;
        var maintenance = cells * options.CellFactor;
        var moiSelected = 1.0 - Math.Exp(-options.Moi);
        var preselection = moiSelected <= 0 ? double.PositiveInfinity : maintenance / moiSelected;
        // Volume is pre-selection cells × MOI / titer, times 1000 to turn a per-mL titer into the
        // µL shown; a non-positive titer yields infinity.
        var requiredVirus = options.TiterIuPerMl <= 0
            ? double.PositiveInfinity
            : 1000d * preselection * options.Moi / options.TiterIuPerMl;
        return string.Join(Environment.NewLine, [indexName,
            $"{guideCount:N0} guides in {subpool}",
            $"{median:N0} median reads",
            $"{missing / (double)Math.Max(1, guideCount):P1} / {missing:N0} missing",
            $"{jackpot:P1} jackpot (top 5%)",
            $"{low:P1} lowest (bottom 10%)",
            string.Empty,
            $"rF={FormatNumber(fedoroff)} ({DescribeRepresentation(fedoroff)})",
            $"{FormatNumber(requiredVirus)} µL virus at MOI {options.Moi:0.0}",
            $"90% of guides ({significant:N0}) at {options.CellCoverage:N0}×",
            FormatMillions(preselection) + " pre-selection cells",
            FormatMillions(maintenance) + " maintenance cells",
            FormatMillions(cells) + " experiment cells",
            string.Empty,
            $"{totalReads:N0} total reads"]);
    }

    private static IEnumerable<string> SignificantIndexes(CountTable table)
    {
        // DefaultIfEmpty makes an empty table give a maximum of 0 instead of throwing. The cutoff
        // is 5% of the largest mapped count, e.g. 50,000 for a top index with 1,000,000. The query
        // is lazy and re-runs on each enumeration.
        var maximum = table.MappedReadsByIndex.Values.DefaultIfEmpty().Max();
        var minimum = maximum * .05;
        return table.MappedReadsByIndex
            .Where(pair => pair.Value >= minimum)
            .OrderByDescending(pair => pair.Value)
            .Select(pair => pair.Key);
    }

    /// <summary>
    /// Lower rF ranks better; infinity falls through to "Bad".
    /// </summary>
    private static string DescribeRepresentation(double value) => value switch
    {
        < 2 => "Amazing",
        < 3 => "Great",
        < 4 => "Good",
        < 5 => "OK",
        < 6 => "Poor",
        _ => "Bad"
    };

    private static string FormatNumber(double value) =>
        double.IsFinite(value) ? value.ToString("0.0", CultureInfo.InvariantCulture) : "∞";

    /// <summary>
    /// Prints millions to one decimal, e.g. 2,500,000 as "2.5M", with the current culture's decimal
    /// separator, unlike FormatNumber's invariant culture.
    /// </summary>
    private static string FormatMillions(double value) =>
        double.IsFinite(value) ? $"{value / 1_000_000:0.0}M" : "∞";

    internal static SKPaint Fill(SKColor color) => new()
    { Color = color, Style = SKPaintStyle.Fill, IsAntialias = true };

    internal static SKPaint Stroke(SKColor color, float width) => new()
    { Color = color, Style = SKPaintStyle.Stroke, StrokeWidth = width, IsAntialias = true,
      StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };

    internal static SKPaint Text(SKColor color, float size, bool bold = false) => new()
    { Color = color, IsAntialias = true, TextSize = size,
      Typeface = bold ? SKTypeface.FromFamilyName(null, SKFontStyle.Bold) : SKTypeface.Default };

    /// <summary>
    /// Measures the string to center it on centerX; baselineY is the text baseline, not its top.
    /// </summary>
    internal static void DrawCentered(SKCanvas canvas, string value, float centerX, float baselineY, SKPaint paint)
    {
        var width = paint.MeasureText(value);
        canvas.DrawText(value, centerX - width / 2, baselineY, paint);
    }

    internal static void DrawMultiline(SKCanvas canvas, string value, float x, float y, SKPaint paint, float lineHeight)
    {
        // Removing '\r' lets text joined with Environment.NewLine split on '\n' on any platform;
        // empty lines still advance y, giving the gaps between statistic groups.
        foreach (var line in value.Replace("\r", string.Empty).Split('\n'))
        {
            canvas.DrawText(line, x, y, paint);
            y += lineHeight;
        }
    }

    internal static void SavePng(SKBitmap bitmap, string outputPath)
    {
        // The full path gives a bare file name the working directory as its folder.
        // GetDirectoryName returns null for a root path, in which case the directory falls back to
        // the working directory.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)) ?? ".");
        // File.Create overwrites any existing file at the path.
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        using var stream = File.Create(outputPath);
        data.SaveTo(stream);
    }
}
