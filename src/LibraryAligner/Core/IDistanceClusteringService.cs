/*
 * Contract that runs a DistanceClusteringRequest asynchronously to an OperationResult, with
 * optional progress and cancellation.
 */
namespace LibraryAligner.Core;

public interface IDistanceClusteringService
{
    Task<OperationResult> RunAsync(DistanceClusteringRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
