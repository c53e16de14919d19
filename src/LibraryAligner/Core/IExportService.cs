/*
 * Contract that exports a sequence of source file paths to one destination folder asynchronously,
 * yielding an OperationResult.
 */
namespace LibraryAligner.Core;

public interface IExportService
{
    Task<OperationResult> ExportAsync(IEnumerable<string> sourceFiles, string destinationFolder, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
