/*
 * Reads a tab-separated count table into entries, per-subpool sets of reference names and
 * per-index read sums, then fills in each entry's log-normalized count. Load finds the four
 * required columns by header name, after stripping non-alphanumerics and lowering case, so column
 * order is free and extra columns are ignored. A first pass over the rows validates and parses
 * them, skips the placeholder reference name and adds up the sums. A second pass needs those
 * finished totals to scale each entry. The constructor is private, so Load is the only way to
 * build an instance.
 */
using System.Globalization;

namespace LibraryAligner.Core;

public sealed class CountTable {

    private CountTable(
        IReadOnlyList<CountTableEntry> entries,
        IReadOnlyDictionary<string, IReadOnlySet<string>> referenceNamesBySubpool,
        IReadOnlyDictionary<string, double> totalReadsByIndex,
        IReadOnlyDictionary<string, double> mappedReadsByIndex) {
        Entries = entries;
        ReferenceNamesBySubpool = referenceNamesBySubpool;
        TotalReadsByIndex = totalReadsByIndex;
        MappedReadsByIndex = mappedReadsByIndex;
    }

    public IReadOnlyList<CountTableEntry> Entries { get; }

    public IReadOnlyDictionary<string, IReadOnlySet<string>> ReferenceNamesBySubpool { get; }

    public IReadOnlyDictionary<string, double> TotalReadsByIndex { get; }

    public IReadOnlyDictionary<string, double> MappedReadsByIndex { get; }

    public static CountTable Load(string filePath, bool mergePools = false) {
        using StreamReader reader = File.OpenText(filePath);
        string? headerLine = reader.ReadLine();
        if (headerLine == null)
            throw new InvalidDataException("The count table is empty.");
        string[] headers = headerLine.Split('\t');
        // Headers that normalize to the same name, such as "Reads" and "reads", keep the first
        // column's index, and later lookups ignore case.
        Dictionary<string, int> columns = headers
            .Select((header, index) => (Name: NormalizeHeader(header), Index: index))
            .GroupBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Index, StringComparer.OrdinalIgnoreCase);
        int poolIndex = GetRequiredColumn(columns, "rsubpool");
        int nameIndex = GetRequiredColumn(columns, "rname");
        int indexIndex = GetRequiredColumn(columns, "index");
        int readsIndex = GetRequiredColumn(columns, "reads");
        // This is the highest required column position plus one: with rsubpool at 0, rname at 1,
        // index at 2 and reads at 5, every data row needs at least 6 fields.
        int requiredColumns = Math.Max(Math.Max(poolIndex, nameIndex), Math.Max(indexIndex, readsIndex)) + 1;

        List<CountTableEntry> entries = [];
        Dictionary<string, HashSet<string>> namesByPool = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, double> totalsByIndex = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, double> mappedByIndex = new(StringComparer.OrdinalIgnoreCase);
        int lineNumber = 1;
        while (reader.ReadLine() is { } line) {
            lineNumber++;
            if (string.IsNullOrWhiteSpace(line))
                continue;
            string[] values = line.Split('\t');
            if (values.Length < requiredColumns)
                throw new InvalidDataException($"Line {lineNumber} has {values.Length} columns; at least {requiredColumns} are required.");
            // Reads are parsed before the placeholder check, so a malformed Reads value throws
            // even on a row that would then be skipped.
            if (!TryParseReads(values[readsIndex], out double reads))
                throw new InvalidDataException($"Line {lineNumber} has an invalid Reads value: '{values[readsIndex]}'.");
            string referenceName = values[nameIndex].Trim();
            if (referenceName.Equals("_Fake", StringComparison.OrdinalIgnoreCase))
                continue;

            // With mergePools, every row lands in one subpool named Merged and the pool value is
            // neither read nor checked for emptiness, though the column must still exist in the
            // header.
            string subpool = mergePools ? "Merged" : values[poolIndex].Trim();
            string index = values[indexIndex].Trim();
            if (subpool.Length == 0 || referenceName.Length == 0 || index.Length == 0)
                throw new InvalidDataException($"Line {lineNumber} has an empty rSubPool, rName, or Index value.");

            CountTableEntry entry = new(subpool, referenceName, index, reads);
            entries.Add(entry);
            if (!namesByPool.TryGetValue(subpool, out HashSet<string>? names)) {
                names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                namesByPool.Add(subpool, names);
            }
            names.Add(referenceName);
            // Totals add every count, including zero and negative ones, while the mapped sum only
            // adds positive reads. An index whose rows are all zero therefore has a total entry
            // but no mapped entry.
            totalsByIndex[index] = totalsByIndex.GetValueOrDefault(index) + reads;
            if (reads > 0)
                mappedByIndex[index] = mappedByIndex.GetValueOrDefault(index) + reads;
        }

        // Runs after all rows are read so each index total is complete. Each entry is scaled to
        // counts per 10,000 reads of its index and then to log2(1 + x): 50 reads in an index
        // totalling 1,000 gives 500 and log2(501), about 8.97.
        foreach (CountTableEntry entry in entries) {
            double total = totalsByIndex.GetValueOrDefault(entry.Index);
            // An index whose total is zero or negative, or a negative count large enough to take
            // the log of zero or less, gets 0 instead of a division by zero or NaN.
            entry.LogNormalizedReads = total <= 0 || 10_000 * entry.Reads / total <= -1
                ? 0
                : Math.Log2(1 + 10_000 * entry.Reads / total);
        }

        // Each set is cast to IReadOnlySet, and the outer dictionary keeps the case-insensitive
        // key comparison.
        Dictionary<string, IReadOnlySet<string>> referenceNames = namesByPool.ToDictionary(
            pair => pair.Key,
            pair => (IReadOnlySet<string>)pair.Value,
            StringComparer.OrdinalIgnoreCase);
        return new CountTable(entries, referenceNames, totalsByIndex, mappedByIndex);
    }

    private static int GetRequiredColumn(IReadOnlyDictionary<string, int> columns, string name) {
        if (columns.TryGetValue(name, out int index))
            return index;
        throw new InvalidDataException($"The count table is missing the required '{name}' column.");
    }

    /// <summary>
    /// Keeps only letters and digits, lowered invariantly, so "rSubPool", "R_Name" and " Reads "
    /// become rsubpool, rname and reads.
    /// </summary>
    private static string NormalizeHeader(string header) =>
        new(header.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

    /// <summary>
    /// Invariant culture, without thousands separators, is tried first, so "1234.5" always reads
    /// as 1234.5; the current culture is the fallback for values the invariant parse rejects, so
    /// "2,5" from a comma-decimal locale reads as 2.5 there and "1,234.5" as 1234.5 where the comma
    /// groups thousands.
    /// </summary>
    private static bool TryParseReads(string value, out double reads) =>
        double.TryParse(
            value,
            NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
            CultureInfo.InvariantCulture,
            out reads)
        || double.TryParse(
            value,
            NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
            CultureInfo.CurrentCulture,
            out reads);
}
