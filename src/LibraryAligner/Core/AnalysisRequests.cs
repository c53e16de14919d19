namespace LibraryAligner.Core;

/// <summary>
/// Represents a request for STARS analysis.
/// </summary>
public sealed record StarsAnalysisRequest(string ResultsFile, string ReferenceIndex, string SampleBefore, string SampleAfter);

/// <summary>
/// Represents a request for protein alignment.
/// </summary>
public sealed record ProteinAlignmentRequest(string ReferenceFolder, string SequenceFolder);

/// <summary>
/// Represents a request for demultiplexing.
/// </summary>
public sealed record DemultiplexingRequest(string SourceFolder, string OutputFolder, int MismatchesAllowed = 0);

/// <summary>
/// Represents a request for off-target analysis.
/// </summary>
public sealed record OffTargetAnalysisRequest(
    string SequenceFile,
    string GuideSequence,
    bool SeriesOfSequences = true,
    string? OutputFile = null);

/// <summary>
/// Represents a request for distance clustering analysis.
/// </summary>
public sealed record DistanceClusteringRequest(string SequenceFile, string? OutputFile = null);
