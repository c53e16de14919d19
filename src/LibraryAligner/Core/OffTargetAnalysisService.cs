/*
 * Normalises a guide sequence, then drives the gRNA_OffTarget engine through a fixed chain of
 * steps inside LegacyOperationRunner: build the guide object, load target sequences, generate the
 * other strand, find matches and export them. One Find_OffTargets instance carries the data
 * between these calls, and cancellation is checked after each step up to the export.
 */
namespace LibraryAligner.Core;

/// <summary>Finds mostly matching DNA target sequences for a guide sequence.</summary>
public sealed class OffTargetAnalysisService : IOffTargetAnalysisService
{
    /// <inheritdoc />
    public async Task<OperationResult> RunAsync(
        OffTargetAnalysisRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!File.Exists(request.SequenceFile))
        {
            return OperationResult.Failure("The off-target sequence file does not exist.");
        }

        // Whitespace anywhere is removed and letters are uppercased, so " acg tt" becomes "ACGTT".
        var guide = new string(request.GuideSequence.Where(character => !char.IsWhiteSpace(character)).Select(char.ToUpperInvariant).ToArray());
        // Length is measured after stripping; unlike distance clustering, N is rejected here.
        if (guide.Length < 5 || guide.Any(character => character is not ('A' or 'C' or 'G' or 'T')))
        {
            return OperationResult.Failure("The guide must contain at least five A, C, G, or T bases.");
        }

        // Defaults to the sequence file's folder and base name, so "/data/lib.fasta" gives
        // "/data/lib_OffTargets.txt".
        var output = request.OutputFile ??
            Path.Combine(
                Path.GetDirectoryName(Path.GetFullPath(request.SequenceFile)) ?? Directory.GetCurrentDirectory(),
                Path.GetFileNameWithoutExtension(request.SequenceFile) + "_OffTargets.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)) ?? Directory.GetCurrentDirectory());

        return await LegacyOperationRunner.RunAsync(
            AlignmentStage.OffTargetAnalysis,
            progress,
            cancellationToken,
            () =>
            {
                LegacyProgress.Report("Generating the guide mismatch index…", 5);
                var guideIndex = new Library_Aligner.gRNA_OffTarget.gRNA(guide);
                cancellationToken.ThrowIfCancellationRequested();

                var finder = new Library_Aligner.gRNA_OffTarget.Find_OffTargets(guideIndex);
                LegacyProgress.Report("Loading target sequences…", 30);
                // SeriesOfSequences is passed to the loader unchanged.
                finder.LoadSequences(request.SequenceFile, request.SeriesOfSequences);
                cancellationToken.ThrowIfCancellationRequested();

                LegacyProgress.Report("Generating reverse-complement sequences…", 45);
                finder.GenerateOtherStrand();
                cancellationToken.ThrowIfCancellationRequested();

                LegacyProgress.Report("Finding potential off-targets…", 60);
                finder.FindMatches();
                // A cancel seen here skips ExportResults, so the run writes no output file.
                cancellationToken.ThrowIfCancellationRequested();

                finder.ExportResults(output);
                LegacyProgress.Report("Off-target analysis complete.", 100);
                return OperationResult.Success("Off-target analysis complete.", new[] { output });
            }).ConfigureAwait(false);
    }
}
