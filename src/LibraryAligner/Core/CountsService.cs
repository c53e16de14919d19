/*
 * Runs a counting alignment. The reference library file is validated first, then the FASTQ folder;
 * the first failure stops the run and returns its errors joined by newlines. The alignment engine
 * then runs in counting mode, and success requires its existing outputs to include ref_long.txt.
 * On success every existing engine output, including the saved settings file, is returned.
 */
namespace LibraryAligner.Core;

public sealed class CountsService : ICountsService
{
    private readonly IReferenceLibraryService _referenceService;
    private readonly IFastqService _fastqService;
    /// <summary>
    /// Each service holds its own runner, but the runner waits on a shared gate, so engine runs
    /// from different instances do not overlap.
    /// </summary>
    private readonly AlignmentEngineRunner _engine = new();

    public CountsService(
        IReferenceLibraryService? referenceService = null,
        IFastqService? fastqService = null)
    {
        _referenceService = referenceService ?? new ReferenceLibraryService();
        _fastqService = fastqService ?? new FastqService();
    }

    public async Task<OperationResult> RunAsync(
        CountsRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var referenceValidation = await _referenceService.ValidateAsync(
                request.ReferenceLibraryFile, progress, cancellationToken)
            .ConfigureAwait(false);

        if (!referenceValidation.IsValid)
        {
            return OperationResult.Failure(string.Join(
                Environment.NewLine, referenceValidation.Errors));
        }

        var fastqValidation = await _fastqService.ValidateFolderAsync(
                request.FastqFolder, progress, cancellationToken)
            .ConfigureAwait(false);

        if (!fastqValidation.IsValid)
        {
            return OperationResult.Failure(string.Join(
                Environment.NewLine, fastqValidation.Errors));
        }

        progress?.Report(new AlignmentProgress(
            0, "Counting FASTQ reads against the reference library…",
            AlignmentStage.Counting));

        // With cutting false the engine looks for ref_long.txt, ref_f.txt, res_f.txt and the
        // settings file, and lists only those present.
        var result = await _engine.RunAsync(
            request.ReferenceLibraryFile,
            request.FastqFolder,
            request.Options,
            cutting: false,
            progress,
            cancellationToken).ConfigureAwait(false);

        // A run that completes without this file is reported as a failure even though the engine
        // threw nothing.
        string? countTableFile = result.OutputFiles.FirstOrDefault(path =>
            Path.GetFileName(path).Equals("ref_long.txt", StringComparison.OrdinalIgnoreCase));

        if (countTableFile is null)
        {
            return OperationResult.Failure(
                "The legacy counting engine completed without producing ref_long.txt.");
        }

        progress?.Report(new AlignmentProgress(
            100, $"Counts complete. Created {Path.GetFileName(countTableFile)}.",
            AlignmentStage.Complete));

        return OperationResult.Success("Counts complete.", result.OutputFiles);
    }
}
