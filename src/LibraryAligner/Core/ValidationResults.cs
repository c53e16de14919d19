/*
 * Immutable records reporting whether a reference library file or a FASTQ folder passed
 * validation, with counts, contents and error messages.
 */
using System.Collections.Generic;

namespace LibraryAligner.Core;

public sealed record ReferenceLibraryValidation(
    string FilePath,
    bool IsValid,
    int SequenceCount,
    IReadOnlyList<string> Libraries,
    IReadOnlyList<string> Errors);

/// <summary>
/// TotalBytes is a long, so totals beyond int's 2 GB limit still fit.
/// </summary>
public sealed record FastqFolderValidation(
    string FolderPath,
    bool IsValid,
    IReadOnlyList<string> Files,
    long TotalBytes,
    IReadOnlyList<string> Errors);
