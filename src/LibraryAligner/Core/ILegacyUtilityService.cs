/*
 * Contract for three asynchronous utilities, each yielding an OperationResult: combining result
 * files in a folder, splitting one aligned results file, and counting Umis in a folder.
 */
namespace LibraryAligner.Core;

public interface ILegacyUtilityService
{
    Task<OperationResult> CombineResultFilesAsync(string folderPath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);

    Task<OperationResult> SplitAlignedResultsAsync(string resultsFile, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);

    Task<OperationResult> CountUmisAsync(string folderPath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
