/*
 * Chains a counting run and a representation QC run into one operation, mapping both progress
 * streams onto a single 0–100 scale. Counts run first with progress squeezed into 0–70. If that
 * succeeds and lists a ref_long.txt, the file feeds the QC service, whose progress fills 70–100. A
 * failed result from either step is returned unchanged, and on success both output lists are
 * merged.
 */
namespace LibraryAligner.Core;

public sealed class AlignmentWorkflowService : IAlignmentWorkflowService
{
    private readonly ICountsService _countsService;
    private readonly ICheckRepService _checkRepService;

    /// <summary>
    /// Either service can be injected; a null argument falls back to the default implementation.
    /// </summary>
    public AlignmentWorkflowService(
        ICountsService? countsService = null,
        ICheckRepService? checkRepService = null)
    {
        _countsService = countsService ?? new CountsService();
        _checkRepService = checkRepService ?? new CheckRepService();
    }

    public async Task<OperationResult> RunCountsAndQcAsync(
        CountsQcWorkflowRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var counts = await _countsService.RunAsync(
                new CountsRequest(
                    request.ReferenceLibraryFile,
                    request.FastqFolder,
                    request.AlignmentOptions),
                new ScaledProgress(progress, 0, 70),
                cancellationToken)
            .ConfigureAwait(false);

        if (!counts.Succeeded)
        {
            return counts;
        }

        // Only the file name is compared, ignoring case, so the table is found wherever the counts
        // step wrote it.
        string? countTableFile = counts.OutputFiles.FirstOrDefault(path =>
            Path.GetFileName(path).Equals("ref_long.txt", StringComparison.OrdinalIgnoreCase));

        if (countTableFile is null)
        {
            return OperationResult.Failure(
                "Counts completed without producing the ref_long.txt required for QC.");
        }

        var qc = await _checkRepService.RunAsync(
                new CheckRepRequest(countTableFile, request.QcOutputFolder, request.QcOptions),
                new ScaledProgress(progress, 70, 100),
                cancellationToken)
            .ConfigureAwait(false);

        if (!qc.Succeeded)
        {
            return qc;
        }

        // Distinct ignores case so a path reported by both steps appears once.
        string[] outputs = counts.OutputFiles
            .Concat(qc.OutputFiles)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        progress?.Report(new AlignmentProgress(
            100, "Counts and representation QC complete.", AlignmentStage.Complete));

        return OperationResult.Success("Counts and representation QC complete.", outputs);
    }

    private sealed class ScaledProgress : IProgress<AlignmentProgress>
    {
        private readonly IProgress<AlignmentProgress>? _inner;
        private readonly int _start;
        private readonly int _end;

        public ScaledProgress(
            IProgress<AlignmentProgress>? inner, int start, int end)
        {
            _inner = inner;
            _start = start;
            _end = end;
        }

        public void Report(AlignmentProgress value)
        {
            // Example: with start 70 and end 100, an inner 50% becomes 70 + (int)(30 × 0.5) = 85;
            // with 0–70, 33% gives 23.1, truncated to 23. Values outside 0–100 are not clamped.
            int scaled = _start + (int)((_end - _start) * (value.Percent / 100.0));
            _inner?.Report(value with { Percent = scaled });
        }
    }
}
