/*
 * Contract that runs a CountsRequest asynchronously to an OperationResult, with optional progress
 * and cancellation.
 */
namespace LibraryAligner.Core;

public interface ICountsService
{
    Task<OperationResult> RunAsync(CountsRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
