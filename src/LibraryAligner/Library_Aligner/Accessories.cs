using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Library_Aligner
{
    /// <summary>
    /// The engine's stand-alone utilities over result files and read folders.
    /// </summary>
    public static class Accessories
    {
        /// <summary>
        /// Writes _Combined.txt in the folder: the first file whole, then every further top-level
        /// file without its header line, in name order.
        /// </summary>
        public static void CombineFiles(string folder)
        {
            var files = Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).ToList();
            using var writer = new StreamWriter(Path.Combine(folder, "_Combined.txt"));
            for (int i = 0; i < files.Count; i++)
                foreach (var line in File.ReadLines(files[i]).Skip(i == 0 ? 0 : 1))
                    writer.WriteLine(line);
        }

        /// <summary>
        /// Writes each row of an aligned-results file (res_f.txt layout) into Subs/&lt;target&gt;.txt
        /// beside it, column 7 being the target, each file starting with the results' header.
        /// Returns the Subs folder.
        /// </summary>
        public static string Demux_gRNA_Sequences2Files(string resultsFile)
        {
            var folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(resultsFile)), "Subs");
            Directory.CreateDirectory(folder);
            var writers = new Dictionary<string, StreamWriter>();
            try
            {
                string header = null;
                foreach (var line in File.ReadLines(resultsFile))
                {
                    if (header == null)
                    {
                        header = line;
                        continue;
                    }
                    var target = line.Split('\t')[6];
                    if (!writers.TryGetValue(target, out var writer))
                    {
                        writers[target] = writer = new StreamWriter(Path.Combine(folder, target + ".txt"));
                        writer.WriteLine(header);
                    }
                    writer.WriteLine(line);
                }
            }
            finally
            {
                foreach (var writer in writers.Values)
                    writer.Close();
            }
            return folder;
        }

        /// <summary>
        /// Counts the UMIs of one target's file (header, then index, occurrences, read). The UMI
        /// positions are those where the most common base covers less than half of the reads that
        /// reach them, weighted by occurrences; a read's UMI is its bases there. Writes file name,
        /// index, UMI and summed occurrences per index and UMI.
        /// </summary>
        public static void CountUMIs_File(string file, StreamWriter writer)
        {
            var rows = File.ReadLines(file).Skip(1).Select(l => l.Split('\t')).Where(f => f.Length >= 3)
                .Select(f => (Index: f[0], Occurrences: double.TryParse(f[1], out var o) ? o : 0, Read: f[2]))
                .ToList();
            var positions = new List<int>();
            for (int p = 0; p < rows.Select(r => r.Read.Length).DefaultIfEmpty(0).Max(); p++)
            {
                var bases = rows.Where(r => r.Read.Length > p).GroupBy(r => r.Read[p]).Select(g => g.Sum(r => r.Occurrences)).ToList();
                if (bases.Max() < bases.Sum() / 2)
                    positions.Add(p);
            }
            if (positions.Count == 0)
                return;

            var umis = new SortedDictionary<(string Index, string Umi), double>();
            foreach (var row in rows.Where(r => r.Read.Length > positions[^1]))
            {
                var key = (row.Index, new string(positions.Select(p => row.Read[p]).ToArray()));
                umis[key] = umis.GetValueOrDefault(key) + row.Occurrences;
            }
            foreach (var ((index, umi), occurrences) in umis)
                writer.WriteLine(Path.GetFileName(file) + "\t" + index + "\t" + umi + "\t" + occurrences);
        }

        /// <summary>
        /// Sorts the FASTQ reads of source and its subfolders (but not of output) by the barcodes
        /// of source's .txt files: a read goes to the barcode found in it or in its reverse
        /// complement with the fewest mismatched bases, at most mismatches, the first barcode
        /// listed winning a tie. Its record is appended to output/&lt;barcode name&gt;.fastq, and
        /// output/demux_track.txt counts the reads of each barcode and the unmatched ones.
        /// </summary>
        public static void Start_Demux(string source, string output, int mismatches)
        {
            var barcodes = new Seq_List();
            var error = barcodes.ImportAllFilesInFolder(source);
            if (error != "")
            {
                Library_Aligner.Message(error, false, false);
                return;
            }
            var outputPrefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(output)) + Path.DirectorySeparatorChar;
            var files = Aligner.SequenceFiles(source)
                .Where(f => f.EndsWith(".fastq", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".fq", StringComparison.OrdinalIgnoreCase))
                .Where(f => !Path.GetFullPath(f).StartsWith(outputPrefix, StringComparison.Ordinal))
                .ToList();
            var counts = new int[barcodes.List.Count];
            var unmatched = 0;
            var writers = new Dictionary<int, StreamWriter>();
            try
            {
                for (int f = 0; f < files.Count; f++)
                {
                    LibraryAligner.Core.LegacyProgress.Report("Demultiplexing " + Path.GetFileName(files[f]) + "…", 10 + 85 * f / files.Count);
                    foreach (var record in Aligner.ReadRecords(files[f]))
                    {
                        var read = record.Sequence.ToUpperInvariant();
                        var reverse = SeqHelper.ReverseComplement(read);
                        int best = -1, bestMismatches = mismatches + 1;
                        for (int b = 0; b < barcodes.List.Count; b++)
                        {
                            var found = Math.Min(FewestMismatches(read, barcodes.List[b].OriginalSeq), FewestMismatches(reverse, barcodes.List[b].OriginalSeq));
                            if (found < bestMismatches)
                            {
                                best = b;
                                bestMismatches = found;
                            }
                        }
                        if (best < 0)
                        {
                            unmatched++;
                            continue;
                        }
                        counts[best]++;
                        if (!writers.TryGetValue(best, out var writer))
                            writers[best] = writer = new StreamWriter(Path.Combine(output, barcodes.List[best].Name + ".fastq"), true);
                        writer.Write(Aligner.RecordText(record));
                    }
                }
            }
            finally
            {
                foreach (var writer in writers.Values)
                    writer.Close();
            }
            using var track = new StreamWriter(Path.Combine(output, "demux_track.txt"));
            for (int b = 0; b < barcodes.List.Count; b++)
                track.WriteLine(barcodes.List[b].Name + "\t" + counts[b]);
            track.WriteLine("Unmatched\t" + unmatched);
        }

        /// <summary>
        /// The fewest mismatched bases of the barcode over every place it fits in the read.
        /// </summary>
        static int FewestMismatches(string read, string barcode)
        {
            var fewest = int.MaxValue;
            for (int start = 0; start + barcode.Length <= read.Length && fewest > 0; start++)
            {
                var found = 0;
                for (int i = 0; i < barcode.Length && found < fewest; i++)
                    if (read[start + i] != barcode[i])
                        found++;
                fewest = Math.Min(fewest, found);
            }
            return fewest;
        }

        /// <summary>
        /// Amino-acid windows looked up in the reference index, and how many of a sequence's
        /// windows must hit a protein for the sequence to be credited to it.
        /// </summary>
        public const int ProteinPieceSize = 5;
        public const int ProteinMinWindowHits = 3;

        /// <summary>
        /// Aligns the FASTA / FASTQ sequences of sequenceFolder against the protein libraries
        /// (.txt, name and amino-acid sequence) of referenceFolder. Writes res_1f.txt in
        /// referenceFolder, ref_w_res.txt in sequenceFolder and the table of every input sequence
        /// beside sequenceFolder.
        /// </summary>
        public static void Start_Protein_Aligner(string referenceFolder, string sequenceFolder)
        {
            var lib = new Library_Preference();
            var refSeqs = new Seq_List();
            refSeqs.Schema.AddUnique();
            var error = refSeqs.ImportAllFilesInFolder(referenceFolder, lib);
            if (error != "" || refSeqs.List.Count == 0)
            {
                Library_Aligner.Message(error != "" ? error : "Didn't find any protein sequences in the reference folder.", false, false);
                return;
            }
            var aligner = new Aligner(refSeqs, ProteinPieceSize, referenceFolder, Library_Aligner.S)
            {
                Preferences = lib,
                SeqTableExport = Path.TrimEndingDirectorySeparator(Path.GetFullPath(sequenceFolder)) + "_SeqTableExport.txt"
            };
            aligner.AlignFolder(sequenceFolder, ProteinMinWindowHits, Library_Aligner.S.MinutesMaxPerIndex, true);
            aligner.ExportResults(Path.Combine(referenceFolder, "res_1f.txt"));
            refSeqs.Export_RefWithResults(aligner, Path.Combine(sequenceFolder, "ref_w_res.txt"), lib);
        }

        /// <summary>
        /// Ranks the genes of a pooled screen by STARS. The rows of referenceIndex (column 1) are
        /// the guides (column 2, the gene being the name before its last '_'); the samples are the
        /// columns from 8 on, named in the header. Each sample's reads are normalized as
        /// log2(1 + 1,000,000 x reads / sample total), a guide's score is after minus before, and
        /// guides are ranked most depleted first, overall (r of N) and within their gene (k of n).
        /// A guide's probability is P(X >= k) for X ~ Binomial(n, r / N); a gene's STARS score is
        /// -log10 of its guides' smallest probability. Writes resultsFile + "STARS.txt".
        /// </summary>
        public static void Start_STARS_Analysis(string resultsFile, string referenceIndex, string sampleBefore, string sampleAfter)
        {
            var lines = File.ReadAllLines(resultsFile);
            var header = lines[0].Split('\t');
            int beforeColumn = Array.IndexOf(header, sampleBefore, 7), afterColumn = Array.IndexOf(header, sampleAfter, 7);
            double Reads(string[] fields, int column) =>
                column < fields.Length && double.TryParse(fields[column], out var reads) ? reads : 0;
            var guides = lines.Skip(1).Select(l => l.Split('\t')).Where(f => f[0] == referenceIndex)
                .Select(f => (Gene: f[1].Contains('_') ? f[1].Substring(0, f[1].LastIndexOf('_')) : f[1], Guide: f[1],
                    Before: Reads(f, beforeColumn), After: Reads(f, afterColumn)))
                .ToList();
            double beforeTotal = guides.Sum(g => g.Before), afterTotal = guides.Sum(g => g.After);
            double Normalized(double reads, double total) => total <= 0 ? 0 : Math.Log2(1 + 1000000 * reads / total);

            var ranked = guides.Select(g => (g.Gene, g.Guide, g.Before, g.After,
                    Score: Normalized(g.After, afterTotal) - Normalized(g.Before, beforeTotal)))
                .OrderBy(g => g.Score).ToList();
            var rows = ranked.Select((g, i) =>
            {
                var gene = ranked.Where(o => o.Gene == g.Gene).ToList();
                var rankInGene = gene.IndexOf(g) + 1;
                return (Guide: g, Rank: i + 1, RankInGene: rankInGene,
                    Probability: BinomialAtLeast(rankInGene, gene.Count, (i + 1.0) / ranked.Count));
            }).ToList();
            var geneScores = rows.GroupBy(r => r.Guide.Gene).ToDictionary(g => g.Key, g => -Math.Log10(g.Min(r => r.Probability)));

            using var writer = new StreamWriter(resultsFile + "STARS.txt");
            writer.WriteLine("Gene\tGuide\t" + sampleBefore + "\t" + sampleAfter + "\tScore\tRank\tRank_In_Gene\tProbability\tGene_STARS_Score");
            foreach (var r in rows.OrderByDescending(r => geneScores[r.Guide.Gene]).ThenBy(r => r.Guide.Gene, StringComparer.Ordinal).ThenBy(r => r.RankInGene))
                writer.WriteLine(string.Join("\t", r.Guide.Gene, r.Guide.Guide, r.Guide.Before, r.Guide.After, r.Guide.Score,
                    r.Rank, r.RankInGene, r.Probability, geneScores[r.Guide.Gene]));
        }

        /// <summary>
        /// P(X >= k) for X ~ Binomial(n, p).
        /// </summary>
        static double BinomialAtLeast(int k, int n, double p)
        {
            double sum = 0, choose = 1;
            for (int j = 0; j <= n; j++)
            {
                if (j > 0)
                    choose = choose * (n - j + 1) / j;
                if (j >= k)
                    sum += choose * Math.Pow(p, j) * Math.Pow(1 - p, n - j);
            }
            return Math.Min(1, sum);
        }
    }
}
