/*
 * Contract that runs a StarsAnalysisRequest asynchronously to an OperationResult, with optional
 * progress and cancellation.
 */
namespace LibraryAligner.Core;

public interface IStarsAnalysisService
{
    Task<OperationResult> RunAsync(StarsAnalysisRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
