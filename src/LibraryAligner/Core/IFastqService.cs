/*
 * Contract for asynchronous FASTQ work: validating a folder, acquiring data for a request,
 * preparing a folder and joining paired reads in a folder.
 */
namespace LibraryAligner.Core;

public interface IFastqService
{
    Task<FastqFolderValidation> ValidateFolderAsync(string folderPath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);

    Task<FastqAcquisitionResult> AcquireAsync(FastqAcquisitionRequest request, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other members, this returns a read-only list of strings rather than a result or
    /// validation object.
    /// </summary>
    Task<IReadOnlyList<string>> PrepareFolderAsync(string folderPath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);

    Task<OperationResult> JoinPairedReadsAsync(string folderPath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default);
}
