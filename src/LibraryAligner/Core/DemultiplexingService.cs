/*
 * Validates a demultiplexing request, then runs the demultiplexing engine inside
 * LegacyOperationRunner and returns the files it wrote. Checks run in order, and the first one
 * that fails is returned before the runner starts or any progress is reported. Inside the runner,
 * shared engine state is reset, the engine runs with the source folder, output folder and mismatch
 * limit, and the run succeeds only if demux_track.txt then exists in the output folder.
 */
namespace LibraryAligner.Core;

/// <summary>Splits multiplexed FASTQ reads into per-sample FASTQ files.</summary>
public sealed class DemultiplexingService : IDemultiplexingService
{
    /// <inheritdoc />
    public async Task<OperationResult> RunAsync(
        DemultiplexingRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!Directory.Exists(request.SourceFolder))
        {
            return OperationResult.Failure("The demultiplexing source folder does not exist.");
        }

        // Only the top level is searched for .txt files, while the FASTQ check below also searches
        // subfolders.
        if (!Directory.EnumerateFiles(request.SourceFolder, "*.txt").Any())
        {
            return OperationResult.Failure("The source folder contains no tab-delimited reference files.");
        }

        if (!Directory.EnumerateFiles(request.SourceFolder, "*", SearchOption.AllDirectories)
                .Any(path =>
                    path.EndsWith(".fastq", StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith(".fq", StringComparison.OrdinalIgnoreCase)))
        {
            return OperationResult.Failure("The source folder contains no FASTQ or FQ files to demultiplex.");
        }

        // The range is inclusive: 0 through 5 pass, and -1 or 6 fail.
        if (request.MismatchesAllowed is < 0 or > 5)
        {
            return OperationResult.Failure("Demultiplexing mismatches allowed must be between 0 and 5.");
        }

        // Created before the engine runs so that it has a folder to write into; an existing folder
        // is left as it is.
        Directory.CreateDirectory(request.OutputFolder);

        return await LegacyOperationRunner.RunAsync(
            AlignmentStage.Demultiplexing,
            progress,
            cancellationToken,
            () =>
            {
                // Resets the engine's shared static settings with the same step that protein
                // alignment uses.
                ProteinAlignmentService.PrepareLegacyState();

                LegacyProgress.Report(
                    $"Demultiplexing FASTQ reads with up to {request.MismatchesAllowed} mismatch(es)…",
                    10);
                Library_Aligner.Accessories.Start_Demux(
                    request.SourceFolder,
                    request.OutputFolder,
                    request.MismatchesAllowed);
                // Checked only after the engine returns, so a cancel cannot stop the engine call
                // itself.
                cancellationToken.ThrowIfCancellationRequested();

                var trackFile = Path.Combine(request.OutputFolder, "demux_track.txt");
                if (!File.Exists(trackFile))
                {
                    return OperationResult.Failure("The demultiplexing engine completed without creating demux_track.txt.");
                }

                // Every top-level file in the output folder is returned, including demux_track.txt
                // and any files that were there before the run.
                var outputFiles = Directory.EnumerateFiles(request.OutputFolder, "*", SearchOption.TopDirectoryOnly).ToArray();
                LegacyProgress.Report("Demultiplexing complete.", 100);
                return OperationResult.Success("FASTQ demultiplexing complete.", outputFiles);
            }).ConfigureAwait(false);
    }
}
