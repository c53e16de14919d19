using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LibraryAligner.Core;

namespace Library_Aligner
{
    /// <summary>
    /// Aligns every read of a folder's sequencing files against the reference index: each
    /// BitSize-long window of a read is looked up in Ref_Index.MainHash, and the reference Seq with
    /// the most window hits is the read's target.
    /// </summary>
    public class Aligner
    {
        /// <summary>
        /// The current settings, read by the static parts of the engine.
        /// </summary>
        public static Store s;

        public Library_Preference Preferences;
        public Dictionary<string, SourceStats> SourceStats;
        public AResultsManager AResultsManager;

        /// <summary>
        /// When set, AlignFolder also writes every input sequence here: file name, record header,
        /// sequence.
        /// </summary>
        public string SeqTableExport = "";

        Ref_Index Reference;
        Seq_List RefSeqs;
        string Folder;

        public Aligner(Seq_List refSeqs, int pieceSize, string folder, Store store)
        {
            s = store;
            Init(new Ref_Index(refSeqs, pieceSize), refSeqs, folder);
        }

        /// <summary>
        /// Takes a ready index; both may be null for an engine that only joins reads.
        /// </summary>
        public Aligner(Ref_Index reference, Seq_List refSeqs, string folder)
        {
            Init(reference, refSeqs, folder);
        }

        void Init(Ref_Index reference, Seq_List refSeqs, string folder)
        {
            Reference = reference;
            RefSeqs = refSeqs;
            Folder = folder;
            Preferences = new Library_Preference();
            SourceStats = new Dictionary<string, SourceStats>();
            AResultsManager = new AResultsManager();
        }

        /// <summary>
        /// The .fastq, .fq, .fa and .fasta files of the folder and its subfolders, in name order.
        /// Names starting with '.' are set aside and skipped.
        /// </summary>
        public static List<string> SequenceFiles(string folder)
        {
            string[] extensions = { ".fastq", ".fq", ".fa", ".fasta" };
            return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => !Path.GetFileName(f).StartsWith("."))
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Reads FASTQ (four-line records) or FASTA ('>' header, then sequence lines) records,
        /// telling them apart by the first character of the file. FASTA records have no quality.
        /// </summary>
        public static IEnumerable<(string Header, string Sequence, string Quality)> ReadRecords(string path)
        {
            using var reader = new StreamReader(path);
            string line;
            while ((line = reader.ReadLine()) != null && line.Trim() == "") { }
            if (line == null)
                yield break;
            if (line.StartsWith(">"))
            {
                var header = line;
                var sequence = new System.Text.StringBuilder();
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(">"))
                    {
                        yield return (header, sequence.ToString(), "");
                        header = line;
                        sequence.Clear();
                    }
                    else
                        sequence.Append(line.Trim());
                }
                yield return (header, sequence.ToString(), "");
                yield break;
            }
            while (line != null)
            {
                if (line.Trim() != "")
                {
                    var sequence = reader.ReadLine() ?? "";
                    reader.ReadLine();
                    var quality = reader.ReadLine() ?? "";
                    yield return (line, sequence.Trim(), quality.Trim());
                }
                line = reader.ReadLine();
            }
        }

        /// <summary>
        /// A record as ReadRecords read it: FASTA for a '>' header, otherwise FASTQ.
        /// </summary>
        public static string RecordText((string Header, string Sequence, string Quality) record) =>
            record.Header.StartsWith(">")
                ? record.Header + "\n" + record.Sequence + "\n"
                : record.Header + "\n" + record.Sequence + "\n+\n" + record.Quality + "\n";

        public void AlignFolder(string folder, int minReadsToTarget, int minutesMaxPerFile, bool allowMultipleMatches, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            var files = SequenceFiles(folder);
            if (s.AttemptJoin)
            {
                var mates = files.Where(IsR1WithMate).Select(Find_Cognate_Reads_File).ToHashSet();
                files = files.Where(f => !mates.Contains(Path.GetFullPath(f))).ToList();
            }
            var stage = s._SpecModeCutting ? AlignmentStage.Cutting : AlignmentStage.Counting;
            using var report = new StreamWriter(Path.Combine(folder, "Report.txt"));
            using var seqTable = SeqTableExport == "" ? null : new StreamWriter(SeqTableExport);
            report.WriteLine("File\tIndex\tReads\tUnique_Reads\tUnmapped_Share");
            for (int f = 0; f < files.Count; f++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var file = new FileInfo(files[f]);
                var message = "Aligning " + file.Name + " (" + (f + 1) + " of " + files.Count + ")…";
                var percent = 10 + 65 * f / files.Count;
                Report(progress, message, percent, stage);

                var indexName = Preferences.GetIndexShortName(file);
                var referenceIndex = Preferences.GetIndexFrom_IndexFI(file);
                var reads = 0;
                var uniqueReads = new Dictionary<string, int>();
                var records = s.AttemptJoin && IsR1WithMate(file.FullName)
                    ? JoinedRecords(file.FullName, Find_Cognate_Reads_File(file.FullName))
                    : ReadRecords(file.FullName);
                foreach (var record in records)
                {
                    if (s.MaxSequences > 0 && reads >= s.MaxSequences)
                        break;
                    reads++;
                    seqTable?.WriteLine(file.Name + "\t" + record.Header + "\t" + record.Sequence);
                    var read = record.Sequence.ToUpperInvariant();
                    uniqueReads[read] = uniqueReads.GetValueOrDefault(read) + 1;
                }

                if (s._SpecModeCutting)
                    CuttingReads.Add(uniqueReads);

                var failed = 0;
                var mapped = 0.0;
                var clock = Stopwatch.StartNew();
                foreach (var (read, occurrences) in uniqueReads)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (clock.Elapsed.TotalMinutes > minutesMaxPerFile)
                        break;
                    if (AlignRead(read, occurrences, indexName, referenceIndex, minReadsToTarget, allowMultipleMatches))
                        mapped += occurrences;
                    else
                        failed += occurrences;
                }

                if (SourceStats.TryGetValue(indexName, out var stats))
                {
                    stats.Sequences += reads;
                    stats.Sequences_Unique += uniqueReads.Count;
                    stats.Sequences_Failed += failed;
                    stats.Sequences_Mapped += mapped;
                }
                else
                    SourceStats[indexName] = new SourceStats(referenceIndex, reads, uniqueReads.Count, failed) { Sequences_Mapped = mapped };
                report.WriteLine(file.Name + "\t" + indexName + "\t" + reads + "\t" + uniqueReads.Count + "\t"
                    + (reads == 0 ? 0 : (reads - mapped) / reads).ToString("0.000"));
            }
        }

        /// <summary>
        /// Reports to the given progress, or else to the ambient LegacyProgress scope.
        /// </summary>
        static void Report(IProgress<AlignmentProgress>? progress, string message, int percent, AlignmentStage stage)
        {
            if (progress != null)
                progress.Report(new AlignmentProgress(percent, message, stage));
            else
                LegacyProgress.Report(message, percent);
        }

        /// <summary>
        /// Counts the window hits of one unique read per reference Seq and credits its best target,
        /// or every target tied at the best count when multiple matches are allowed. Returns false
        /// when the best count is below minReadsToTarget.
        /// </summary>
        bool AlignRead(string read, int occurrences, string indexName, short referenceIndex, int minReadsToTarget, bool allowMultipleMatches)
        {
            var hits = new Dictionary<Seq, int>();
            var representsAllCount = 0;
            for (int i = 0; i + Reference.BitSize <= read.Length; i++)
            {
                if (!Reference.MainHash.TryGetValue(read.Substring(i, Reference.BitSize), out var seqs))
                    continue;
                foreach (var seq in seqs.Distinct())
                {
                    if (seq.RepresentsAll)
                        representsAllCount++;
                    else
                        hits[seq] = hits.GetValueOrDefault(seq) + 1;
                }
            }
            var best = hits.Count == 0 ? 0 : hits.Values.Max();
            if (best < minReadsToTarget)
                return false;

            var targets = hits.Where(h => h.Value == best).Select(h => h.Key).ToList();
            if (!allowMultipleMatches)
                targets = targets.Take(1).ToList();
            var result = new AlignResultsClass(indexName, occurrences, read, read.Length, representsAllCount, best);
            foreach (var target in targets)
            {
                target.AddResults(referenceIndex, (double)occurrences / targets.Count, indexName);
                result.TargetList.Add(target.Name);
            }
            AResultsManager.Add(result);
            return true;
        }

        /// <summary>
        /// Splits each sequencing file of the folder larger than megabytes into numbered parts of
        /// whole records beside it. The original gets a leading '.', so it is not aligned twice.
        /// </summary>
        public void SplitLargeFiles(string folder, int megabytes)
        {
            foreach (var path in SequenceFiles(folder))
            {
                var file = new FileInfo(path);
                if (file.Length <= megabytes * 1024L * 1024L)
                    continue;
                var stem = Path.Combine(file.DirectoryName, Path.GetFileNameWithoutExtension(file.Name));
                var part = 0;
                long written = long.MaxValue;
                StreamWriter writer = null;
                foreach (var record in ReadRecords(path))
                {
                    if (written > megabytes * 1024L * 1024L)
                    {
                        writer?.Close();
                        writer = new StreamWriter(stem + "_" + ++part + file.Extension);
                        written = 0;
                    }
                    var text = RecordText(record);
                    writer.Write(text);
                    written += text.Length;
                }
                writer?.Close();
                file.MoveTo(Path.Combine(file.DirectoryName, "." + file.Name));
            }
        }

        /// <summary>
        /// The mate of an R1 file: the file beside it whose name has its last "_R1" turned into
        /// "_R2". Returns "" when there is none.
        /// </summary>
        public static string Find_Cognate_Reads_File(string path)
        {
            var name = Path.GetFileName(path);
            var at = name.LastIndexOf("_R1", StringComparison.Ordinal);
            if (at < 0)
                return "";
            var mate = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), name.Substring(0, at) + "_R2" + name.Substring(at + 3));
            return File.Exists(mate) ? mate : "";
        }

        static bool IsR1WithMate(string path) =>
            (path.EndsWith(".fastq", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".fq", StringComparison.OrdinalIgnoreCase))
            && Path.GetFileName(path).Contains("_R1") && Find_Cognate_Reads_File(path) != "";

        /// <summary>
        /// Writes the joined records of every R1 FASTQ file of the folder that has a mate to
        /// folder/JoinedRT&lt;JoinRevType&gt;/&lt;R1 file name&gt;, under the R1 headers.
        /// </summary>
        public void OnlyJoin(string folder)
        {
            var output = Path.Combine(folder, "JoinedRT" + s.JoinRevType);
            foreach (var r1 in SequenceFiles(folder).Where(IsR1WithMate).ToList())
            {
                Directory.CreateDirectory(output);
                JoinedPairs = Pairs = 0;
                using (var writer = new StreamWriter(Path.Combine(output, Path.GetFileName(r1))))
                    foreach (var record in JoinedRecords(r1, Find_Cognate_Reads_File(r1)))
                        writer.Write(RecordText(record));
                LegacyProgress.Report("Joined " + JoinedPairs + " of " + Pairs + " read pairs of " + Path.GetFileName(r1)
                    + " (" + (Pairs == 0 ? 0 : 100.0 * JoinedPairs / Pairs).ToString("0.0") + "%).", 50);
            }
        }

        /// <summary>
        /// The pairs read, and of those the pairs whose overlap was found, by the last join.
        /// </summary>
        public int Pairs, JoinedPairs;

        /// <summary>
        /// The records of an R1 file joined with its mate's records at the same position.
        /// </summary>
        public IEnumerable<(string Header, string Sequence, string Quality)> JoinedRecords(string r1, string r2)
        {
            using var mates = ReadRecords(r2).GetEnumerator();
            foreach (var record in ReadRecords(r1))
            {
                if (!mates.MoveNext())
                    yield break;
                var (sequence, quality) = JoinPair(record.Sequence, record.Quality, mates.Current.Sequence, mates.Current.Quality);
                yield return (record.Header, sequence, quality);
            }
        }

        /// <summary>
        /// Joins one read pair. JoinRevType 0 and 2 keep R1 and reverse-complement R2, 1 and 3 the
        /// other way round; 2 and 3 reverse-complement the joined read. The overlap is fixed by the
        /// first seed of the kept read found in the other; where both reads cover a position the
        /// base with the higher quality is taken.
        /// </summary>
        public (string Sequence, string Quality) JoinPair(string read1, string quality1, string read2, string quality2)
        {
            Pairs++;
            bool keepR1 = s.JoinRevType == 0 || s.JoinRevType == 2;
            string kept = keepR1 ? read1 : read2, keptQ = keepR1 ? quality1 : quality2;
            string other = SeqHelper.ReverseComplement(keepR1 ? read2 : read1);
            string otherQ = Reverse(keepR1 ? quality2 : quality1);

            int? offset = null;
            for (int start = s.Join_RegionSearchStart; offset == null && start < s.Join_RegionSearch && start < kept.Length; start += s.Join_RegionSearchStep)
                for (int length = s.Join_AttemptMatch_Longest; offset == null && length >= s.Join_AttemptMatch_Shortest; length -= s.Join_AttemptMatch_Step)
                {
                    if (start + length > kept.Length)
                        continue;
                    var at = other.IndexOf(kept.Substring(start, length), StringComparison.Ordinal);
                    if (at >= 0)
                        offset = start - at;
                }

            string sequence, quality;
            if (offset is int o)
            {
                JoinedPairs++;
                var joined = new System.Text.StringBuilder();
                var joinedQ = new System.Text.StringBuilder();
                for (int p = Math.Min(0, o); p < Math.Max(kept.Length, o + other.Length); p++)
                {
                    bool inKept = p >= 0 && p < kept.Length, inOther = p >= o && p < o + other.Length;
                    bool useKept = inKept && (!inOther || keptQ[p] >= otherQ[p - o]);
                    joined.Append(useKept ? kept[p] : other[p - o]);
                    joinedQ.Append(useKept ? keptQ[p] : otherQ[p - o]);
                }
                sequence = joined.ToString();
                quality = joinedQ.ToString();
            }
            else if (s.FailedJoin_UseBestRead)
            {
                bool keptBest = keptQ.Sum(c => (int)c) >= otherQ.Sum(c => (int)c);
                sequence = keptBest ? kept : other;
                quality = keptBest ? keptQ : otherQ;
            }
            else
            {
                sequence = kept + "NNN" + other;
                quality = keptQ + "!!!" + otherQ;
            }
            if (s.JoinRevType >= 2)
                return (SeqHelper.ReverseComplement(sequence), Reverse(quality));
            return (sequence, quality);
        }

        static string Reverse(string text)
        {
            var characters = text.ToCharArray();
            Array.Reverse(characters);
            return new string(characters);
        }

        /// <summary>
        /// Writes the mapped reads' rows (AlignResultsClass.ExportOld) under a header naming the
        /// seven columns, then closes AResultsManager.
        /// </summary>
        public void ExportResults(string fullName)
        {
            AResultsManager.WriteTo(fullName, null);
        }

        /// <summary>
        /// The same rows with prefix as an extra first column.
        /// </summary>
        public void ExportResults(string fullName, string prefix)
        {
            AResultsManager.WriteTo(fullName, prefix);
        }

        /// <summary>
        /// Each file's unique reads with their counts, kept only while aligning in cutting mode.
        /// </summary>
        public List<Dictionary<string, int>> CuttingReads = new List<Dictionary<string, int>>();

        /// <summary>
        /// Sorts the reads of every reference guide G into intact (the read holds G), in-frame and
        /// out-of-frame changes near the cut site three bases before G's 3' end, and
        /// non-informative reads. A read holding G's first ten bases A but not G is measured
        /// against the wild type W, the most common intact read: the shift of the ten bases of W
        /// that start five bases past the cut site, relative to A, is the change. Reads are taken
        /// in G's orientation. Writes the table to path and sets Store._SpecModeCuttingData and
        /// the current store's _SpecModeCuttingText.
        /// </summary>
        public void ExportCuttingResults(string path, IProgress<AlignmentProgress>? progress, CancellationToken cancellationToken)
        {
            var reads = new Dictionary<string, int>();
            foreach (var file in CuttingReads)
                foreach (var (read, count) in file)
                    reads[read] = reads.GetValueOrDefault(read) + count;

            var data = new Dictionary<string, Dictionary<string, object>>();
            var table = new System.Text.StringBuilder("Name\tGuide\tTotal\tIntact\tInFrame\tOutOfFrame\tNonInformative\tNearby\n");
            for (int g = 0; g < RefSeqs.List.Count; g++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var message = "Classifying cutting outcomes of " + RefSeqs.List[g].Name + "…";
                Report(progress, message, 75 + 5 * g / RefSeqs.List.Count, AlignmentStage.Cutting);

                var guide = RefSeqs.List[g].OriginalSeq;
                var start = guide.Substring(0, Math.Min(10, guide.Length));
                var startReverse = SeqHelper.ReverseComplement(start);
                var intact = new Dictionary<string, int>();
                var changed = new Dictionary<string, int>();
                foreach (var (raw, count) in reads)
                {
                    var read = raw;
                    if (!read.Contains(guide) && !read.Contains(start) && read.Contains(startReverse))
                        read = SeqHelper.ReverseComplement(read);
                    var kind = read.Contains(guide) ? intact : read.Contains(start) ? changed : null;
                    if (kind != null)
                        kind[read] = kind.GetValueOrDefault(read) + count;
                }

                int intactReads = intact.Values.Sum(), inFrame = 0, outFrame = 0, rest = 0;
                var wildType = intact.OrderByDescending(r => r.Value).ThenBy(r => r.Key, StringComparer.Ordinal).Select(r => r.Key).FirstOrDefault();
                foreach (var (read, count) in changed)
                {
                    var change = wildType == null ? 0 : FrameChange(wildType, read, guide, start);
                    if (change == 0)
                        rest += count;
                    else if (change % 3 == 0)
                        inFrame += count;
                    else
                        outFrame += count;
                }

                var total = intactReads + inFrame + outFrame + rest;
                if (total == 0)
                    continue;
                double informative = Math.Max(1, intactReads + inFrame + outFrame);
                var values = new Dictionary<string, object>
                {
                    ["intact"] = intactReads / informative,
                    ["inframe"] = inFrame / informative,
                    ["outframe"] = outFrame / informative,
                    ["rest"] = (double)rest / total,
                    ["_grna"] = guide,
                    ["_total"] = total,
                    ["_nearby"] = inFrame + outFrame
                };
                data[RefSeqs.List[g].Name] = values;
                table.AppendLine(string.Join("\t", RefSeqs.List[g].Name, guide, total, values["intact"], values["inframe"], values["outframe"], values["rest"], values["_nearby"]));
            }
            File.WriteAllText(path, table.ToString());
            Store._SpecModeCuttingData = data;
            s._SpecModeCuttingText = table.ToString();
        }

        /// <summary>
        /// The change in distance from A to R between the read and the wild type, where R is the
        /// ten bases of W starting five bases past the cut site (W's last ten where W ends sooner).
        /// 0 when R is not found after A in the read.
        /// </summary>
        static int FrameChange(string wildType, string read, string guide, string start)
        {
            var cut = wildType.IndexOf(guide, StringComparison.Ordinal) + guide.Length - 3;
            var wildR = Math.Max(0, Math.Min(cut + 5, wildType.Length - 10));
            var r = wildType.Substring(wildR, Math.Min(10, wildType.Length - wildR));
            var readA = read.IndexOf(start, StringComparison.Ordinal);
            var readR = read.IndexOf(r, readA + start.Length, StringComparison.Ordinal);
            if (readR < 0)
                return 0;
            return (readR - readA) - (wildR - wildType.IndexOf(start, StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Holds the per-read result rows while a run aligns, and writes them out.
    /// </summary>
    public class AResultsManager
    {
        public const string Header = "Index\tOccurrences\tSequence\tLength\tRepresentsAll\tBest_Hits\tTarget";

        public List<AlignResultsClass> Results = new List<AlignResultsClass>();
        StreamWriter Writer;

        public void Add(AlignResultsClass result)
        {
            Results.Add(result);
        }

        public void WriteTo(string fullName, string prefix)
        {
            Writer = new StreamWriter(fullName);
            Writer.WriteLine(prefix == null ? Header : "Prefix\t" + Header);
            foreach (var result in Results)
                Writer.WriteLine(prefix == null ? result.ExportOld() : prefix + "\t" + result.ExportOld());
            CloseFiles();
        }

        /// <summary>
        /// Releases the open output, if any; a manager that wrote nothing leaves no file.
        /// </summary>
        public void CloseFiles()
        {
            Writer?.Close();
            Writer = null;
        }
    }
}
