namespace LibraryAligner.Core;

public interface ICuttingService
{
    /// <summary>
    /// Runs the cutting analysis for the request; cancellation goes through the token.
    /// </summary>
    Task<OperationResult> RunAsync(CuttingRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
