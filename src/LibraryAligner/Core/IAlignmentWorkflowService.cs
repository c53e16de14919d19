/*
 * Contract that runs a CountsQcWorkflowRequest asynchronously to an OperationResult, with optional
 * progress and cancellation.
 */
namespace LibraryAligner.Core;

public interface IAlignmentWorkflowService
{
    Task<OperationResult> RunCountsAndQcAsync(CountsQcWorkflowRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
