/*
 * Contract that runs a ProteinAlignmentRequest asynchronously to an OperationResult, with optional
 * progress and cancellation.
 */
namespace LibraryAligner.Core;

public interface IProteinAlignmentService
{
    Task<OperationResult> RunAsync(ProteinAlignmentRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
