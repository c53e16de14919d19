/*
 * Immutable records that carry file paths, folders and tuning values for counts, cutting and
 * CheckRep requests, plus the result of validating a count table.
 */
using System.Collections.Generic;

namespace LibraryAligner.Core;

/// <summary>
/// Record equality compares Errors by reference, so two validations with the same error text are
/// equal only if they share one list instance.
/// </summary>
public sealed record CountTableValidation(
    string FilePath,
    bool IsValid,
    int RowCount,
    int IndexCount,
    int SubpoolCount,
    IReadOnlyList<string> Errors);

/// <summary>
/// Unset properties keep their defaults, and MismatchesAllowed, AttemptJoin and
/// ReverseComplementReference fall back to 0 and false.
/// </summary>
public sealed record AlignmentRunOptions
{
    public int PieceSize { get; init; } = 20;
    public int AlignSize { get; init; } = -1;
    public int MismatchesAllowed { get; init; }
    public int MinutesMaxPerIndex { get; init; } = 7;
    public bool AttemptJoin { get; init; }
    public bool ReverseComplementReference { get; init; }
}
/// <summary>
/// Options defaults to null when omitted.
/// </summary>
public sealed record CountsRequest(
    string ReferenceLibraryFile,
    string FastqFolder,
    AlignmentRunOptions? Options = null);
public sealed record CuttingRequest(
    string ReferenceLibraryFile,
    string FastqFolder,
    AlignmentRunOptions? Options = null);
public sealed record CheckRepOptions
{
    public bool MergePools { get; init; }
    public float Moi { get; init; } = 0.4f;
    public float TiterIuPerMl { get; init; } = 1e7f;
    public float CellFactor { get; init; } = 1.0f;
    public float CellCoverage { get; init; } = 1000f;
}
public sealed record CheckRepRequest(
    string CountTableFile,
    string OutputFolder,
    CheckRepOptions? Options = null);
