/*
 * Contract that runs an OffTargetAnalysisRequest asynchronously to an OperationResult, with
 * optional progress and cancellation.
 */
namespace LibraryAligner.Core;

public interface IOffTargetAnalysisService
{
    Task<OperationResult> RunAsync(OffTargetAnalysisRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
