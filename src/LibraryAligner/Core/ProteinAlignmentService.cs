/*
 * Validates a protein alignment request, runs the protein aligner engine inside
 * LegacyOperationRunner and collects the result files it leaves behind. Folder and file checks run
 * first and return a failure without touching the engine. Inside the runner, PrepareLegacyState
 * resets shared engine settings and the engine runs on the reference and sequence folders; success
 * depends only on ref_w_res.txt appearing in the sequence folder. Demultiplexing also calls
 * PrepareLegacyState, so both stages start from the same defaults.
 */
namespace LibraryAligner.Core;

/// <summary>Coordinates the protein alignment engine for a SeqTable-ready table.</summary>
public sealed class ProteinAlignmentService : IProteinAlignmentService
{
    /// <inheritdoc />
    public async Task<OperationResult> RunAsync(
        ProteinAlignmentRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!Directory.Exists(request.ReferenceFolder))
        {
            return OperationResult.Failure("The protein reference folder does not exist.");
        }

        if (!Directory.Exists(request.SequenceFolder))
        {
            return OperationResult.Failure("The protein sequence folder does not exist.");
        }

        // Reference libraries are looked for only at the top level, while sequencing files may sit
        // in subfolders.
        if (!Directory.EnumerateFiles(request.ReferenceFolder, "*.txt").Any())
        {
            return OperationResult.Failure("The protein reference folder contains no tab-delimited .txt libraries.");
        }

        if (!ContainsSequencingFile(request.SequenceFolder))
        {
            return OperationResult.Failure("The protein sequence folder contains no FASTA, FASTQ, or FQ files.");
        }

        return await LegacyOperationRunner.RunAsync(
            AlignmentStage.ProteinAlignment,
            progress,
            cancellationToken,
            () =>
            {
                PrepareLegacyState();

                LegacyProgress.Report("Running protein sequence alignment…", 10);
                Library_Aligner.Accessories.Start_Protein_Aligner(request.ReferenceFolder, request.SequenceFolder);
                // Checked only after the engine returns, so the engine call itself is not
                // interrupted.
                cancellationToken.ThrowIfCancellationRequested();

                var resultFile = Path.Combine(request.ReferenceFolder, "res_1f.txt");
                var countFile = Path.Combine(request.SequenceFolder, "ref_w_res.txt");
                // The export file sits beside the sequence folder, not inside it: "/runs/plate1/"
                // is trimmed to "/runs/plate1" and gives "/runs/plate1_SeqTableExport.txt".
                var exportFile = Path.TrimEndingDirectorySeparator(Path.GetFullPath(request.SequenceFolder)) + "_SeqTableExport.txt";
                // Keeps only the known result files that exist, then adds top-level Report*.txt
                // files; Distinct drops paths that repeat, ignoring case.
                var outputFiles = new[] { resultFile, countFile, exportFile }
                    .Where(File.Exists)
                    .Concat(Directory.EnumerateFiles(request.SequenceFolder, "Report*.txt", SearchOption.TopDirectoryOnly))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                // The list is built before this check, but only a missing ref_w_res.txt fails the
                // run; res_1f.txt and the export file are optional.
                if (!File.Exists(countFile))
                {
                    return OperationResult.Failure("The protein alignment engine completed without creating ref_w_res.txt.");
                }

                LegacyProgress.Report("Protein alignment complete.", 100);

                return OperationResult.Success("Protein alignment complete.", outputFiles);
            }).ConfigureAwait(false);
    }

    /// <summary>
    /// Searches all subfolders and matches extensions ignoring case, so "a.FQ" counts.
    /// </summary>
    private static bool ContainsSequencingFile(string folder) =>
        Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .Any(path =>
                path.EndsWith(".fa", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".fasta", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".fastq", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".fq", StringComparison.OrdinalIgnoreCase));

    internal static void PrepareLegacyState()
    {
        // The chained assignment stores the value from GetDefaults in both static fields,
        // replacing whatever an earlier run left there.
        Library_Aligner.Aligner.s = Library_Aligner.Library_Aligner.S = Library_Aligner.Store.GetDefaults();
        Library_Aligner.Store._SpecModeCuttingData = null;
    }
}
