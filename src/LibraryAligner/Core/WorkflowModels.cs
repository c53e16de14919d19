using System.Collections.ObjectModel;

namespace LibraryAligner.Core
{
    /// <summary>
    /// Captures the end-to-end inputs for the counts-to-QC workflow.
    /// </summary>
    public sealed record CountsQcWorkflowRequest(
        string ReferenceLibraryFile,
        string FastqFolder,
        string QcOutputFolder,
        AlignmentRunOptions? AlignmentOptions = null,
        CheckRepOptions? QcOptions = null);

    /// <summary>
    /// Represents the outcome of a multi-step operation.
    /// </summary>
    public sealed record OperationResult(
        bool Succeeded,
        string Summary,
        IReadOnlyList<string> OutputFiles)
    {
        /// <summary>
        /// Failures carry no output files, only the shared empty array.
        /// </summary>
        public static OperationResult Failure(string summary) => new(false, summary, Array.Empty<string>());

        /// <summary>
        /// Snapshots the files into a new array before wrapping it, so later changes to the
        /// caller's sequence never alter the result. The sequence is enumerated exactly once.
        /// </summary>
        public static OperationResult Success(string summary, IEnumerable<string> files) =>
            new(true, summary, new ReadOnlyCollection<string>(files.ToArray()));
    }

    /// <summary>
    /// Captures FASTQ acquisition inputs.
    /// </summary>
    public sealed record FastqAcquisitionRequest(Uri IndexPage, string DestinationFolder);

    /// <summary>
    /// Captures the local FASTQ folder and staged inputs prepared for alignment.
    /// </summary>
    public sealed record FastqAcquisitionResult(
        string FastqFolder,
        IReadOnlyList<string> DownloadedFiles,
        IReadOnlyList<string> PreparedFiles);
}
