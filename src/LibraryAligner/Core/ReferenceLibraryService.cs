/*
 * Checks that a reference library file of guide sequences can be used, reading either FASTA
 * records or tab-delimited name and sequence rows. ValidateAsync reports a starting progress and
 * then runs the synchronous Validate on a thread-pool task. Validate streams the file line by
 * line, gathers each named sequence and hands it to AddSequence, which checks the name, the
 * nucleotide content and uniqueness and raises the shared count. Every problem found is collected,
 * so one run lists all errors instead of stopping at the first.
 */
namespace LibraryAligner.Core;

using System.Text;

using System.Text.RegularExpressions;

public sealed partial class ReferenceLibraryService : IReferenceLibraryService
{
    public async Task<ReferenceLibraryValidation> ValidateAsync(
        string filePath,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        progress?.Report(new(0, "Validating reference library…", AlignmentStage.Validating));
        // The token goes both to Task.Run and into the read loop, so cancellation can stop the
        // work before it starts or between lines.
        return await Task.Run(() => Validate(filePath, progress, cancellationToken), cancellationToken)
            .ConfigureAwait(false);
    }

    private static ReferenceLibraryValidation Validate(
        string filePath,
        IProgress<AlignmentProgress>? progress,
        CancellationToken cancellationToken)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            errors.Add("The reference library file does not exist.");
            // Here the path is returned as given, not expanded, and no identifiers are listed.
            return new ReferenceLibraryValidation(filePath, false, 0, [], errors);
        }

        var extension = Path.GetExtension(filePath);
        // The extension only sets the starting mode: a non-FASTA file switches to FASTA parsing
        // once a '>' line appears.
        bool fasta = extension.Equals(".fa", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".fasta", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".fna", StringComparison.OrdinalIgnoreCase);
        int count = 0;
        // Names are compared without case, so "g1" and "G1" count as duplicates.
        var identifiers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        int lineNumber = 0;
        string? currentName = null;
        var sequence = new StringBuilder();
        using var reader = File.OpenText(filePath);
        while (reader.ReadLine() is { } line)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lineNumber++;
            string trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed.StartsWith('#'))
                continue;

            if (!fasta && !trimmed.StartsWith('>'))
            {
                // Splits the untrimmed line, and any columns after the second are ignored.
                var fields = line.Split('\t');
                if (fields.Length < 2)
                {
                    errors.Add($"Line {lineNumber}: expected tab-delimited name and sequence columns.");
                    continue;
                }

                string name = fields[0].Trim();
                string guide = fields[1].Trim();
                // Any row, not only the first, is skipped when either column matches a header
                // word. For example, "name\tACGT" is dropped without an error.
                if (!IsHeader(name, guide))
                    AddSequence(name, guide, lineNumber, identifiers, errors, ref count);
                continue;
            }

            if (trimmed.StartsWith('>'))
            {
                if (currentName is not null)
                    AddSequence(currentName, sequence.ToString(), lineNumber - 1, identifiers, errors, ref count);
                fasta = true;
                currentName = trimmed[1..].Trim();
                sequence.Clear();
                if (currentName.Length == 0)
                    errors.Add($"Line {lineNumber}: FASTA header has no identifier.");
                continue;
            }

            if (currentName is null)
            {
                errors.Add($"Line {lineNumber}: sequence appears before a FASTA header.");
                continue;
            }
            // Sequence lines under one header are joined, so wrapped FASTA records form one
            // sequence.
            sequence.Append(trimmed);
        }

        // The last record has no following header to end it, so it is checked here.
        if (currentName is not null)
            AddSequence(currentName, sequence.ToString(), lineNumber, identifiers, errors, ref count);
        if (count == 0)
            errors.Add("No valid guide sequences were found.");

        progress?.Report(new(100,
            errors.Count == 0 ? $"Validated {count:N0} reference sequences." : $"Reference validation found {errors.Count:N0} problem(s).",
            AlignmentStage.Validating));
        // The file is valid only with zero errors, and a file with no accepted sequences always
        // has one error.
        return new(Path.GetFullPath(filePath), errors.Count == 0, count,
            [Path.GetFileNameWithoutExtension(filePath)], errors);
    }

    private static void AddSequence(
        string name,
        string sequence,
        int lineNumber,
        ISet<string> identifiers,
        ICollection<string> errors,
        ref int count)
    {
        if (name.Length == 0)
        {
            errors.Add($"Line {lineNumber}: sequence name is empty.");
            return;
        }

        // Case and inner whitespace are removed first, so "acg t" becomes "ACGT" and passes the
        // length check of four.
        string cleaned = Whitespace().Replace(sequence.ToUpperInvariant(), string.Empty);
        if (cleaned.Length < 4 || cleaned.Any(c => c is not ('A' or 'C' or 'G' or 'T' or 'U' or 'N')))
        {
            errors.Add($"Line {lineNumber}: '{name}' does not contain a valid nucleotide sequence.");
            return;
        }
        // Names are recorded only after the sequence passes, so an invalid entry does not block a
        // later valid one with the same name.
        if (!identifiers.Add(name))
        {
            errors.Add($"Line {lineNumber}: duplicate sequence name '{name}'.");
            return;
        }
        count++;
    }

    private static bool IsHeader(string name, string sequence)
        => name.Equals("rName", StringComparison.OrdinalIgnoreCase)
            || name.Equals("name", StringComparison.OrdinalIgnoreCase)
            || name.Equals("id", StringComparison.OrdinalIgnoreCase)
            || sequence.Equals("sequence", StringComparison.OrdinalIgnoreCase)
            || sequence.Equals("seq", StringComparison.OrdinalIgnoreCase)
            || sequence.Equals("gRNA", StringComparison.OrdinalIgnoreCase);

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();
}
