/*
 * Reads a sequence list, normalises and deduplicates it, checks it, then computes pairwise
 * distances with the DistanceMatrix engine inside LegacyOperationRunner and exports them to one
 * output file. Validation failures return before any progress is reported.
 */
namespace LibraryAligner.Core;

/// <summary>Calculates pairwise distances between sequences.</summary>
public sealed class DistanceClusteringService : IDistanceClusteringService
{
    /// <inheritdoc />
    public async Task<OperationResult> RunAsync(
        DistanceClusteringRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!File.Exists(request.SequenceFile))
        {
            return OperationResult.Failure("The sequence list does not exist.");
        }

        // Lines are trimmed and uppercased before deduplication, so "acgt" and "ACGT " count as
        // one sequence; blank lines and lines starting with '>' are dropped.
        var sequences = File.ReadLines(request.SequenceFile)
            .Select(line => line.Trim().ToUpperInvariant())
            .Where(line => line.Length > 0 && !line.StartsWith('>'))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        // Counts unique sequences: a file holding ">s1", "acgt" and "ACGT" yields one sequence and
        // fails here.
        if (sequences.Length < 2)
        {
            return OperationResult.Failure("At least two unique sequences are required for distance clustering.");
        }

        // N is accepted alongside A, C, G and T.
        if (sequences.Any(sequence => sequence.Any(character => character is not ('A' or 'C' or 'G' or 'T' or 'N'))))
        {
            return OperationResult.Failure("The sequence list contains characters other than A, C, G, T, or N.");
        }

        // The suffix is appended to the full file name, so "seqs.txt" gives "seqs.txtDP2.txt".
        var output = request.OutputFile ?? request.SequenceFile + "DP2.txt";
        // GetDirectoryName returns null for a root path, so the current directory is used instead.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)) ?? Directory.GetCurrentDirectory());

        return await LegacyOperationRunner.RunAsync(
            AlignmentStage.DistanceClustering,
            progress,
            cancellationToken,
            () =>
            {
                LegacyProgress.Report("Calculating pairwise sequence distances…", 10);
                var matrix = new Library_Aligner.DistanceMatrix();
                var results = matrix.Calculate_SeqDistances(sequences.ToList(), 2, 100);
                // A cancel seen here stops the run before the export writes the output file.
                cancellationToken.ThrowIfCancellationRequested();

                Library_Aligner.DistanceMatrix.Export(results, output);
                LegacyProgress.Report("Distance clustering complete.", 100);
                return OperationResult.Success(
                    $"Distance clustering complete for {sequences.Length:N0} sequences.",
                    new[] { output });
            }).ConfigureAwait(false);
    }
}
