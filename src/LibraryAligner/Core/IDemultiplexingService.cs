/*
 * Contract that runs a DemultiplexingRequest asynchronously to an OperationResult, with optional
 * progress and cancellation.
 */
namespace LibraryAligner.Core;

public interface IDemultiplexingService
{
    Task<OperationResult> RunAsync(DemultiplexingRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
