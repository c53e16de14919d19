/*
 * Contract that validates a reference library file asynchronously into a
 * ReferenceLibraryValidation, with optional progress and cancellation.
 */
namespace LibraryAligner.Core;

public interface IReferenceLibraryService
{
    Task<ReferenceLibraryValidation> ValidateAsync(string filePath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
