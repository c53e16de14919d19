/*
 * Contract with two asynchronous calls: validating a count table file into a CountTableValidation,
 * and running a CheckRepRequest to an OperationResult.
 */
namespace LibraryAligner.Core;

public interface ICheckRepService
{
    Task<CountTableValidation> ValidateAsync(string filePath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);

    Task<OperationResult> RunAsync(CheckRepRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
