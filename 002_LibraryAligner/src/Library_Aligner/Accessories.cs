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

        public static void Start_Demux(string source, string output, int mismatches)
        {
            throw new NotImplementedException();
        }

        public static void Start_Protein_Aligner(string referenceFolder, string sequenceFolder)
        {
            throw new NotImplementedException();
        }

        public static void Start_STARS_Analysis(string resultsFile, string referenceIndex, string sampleBefore, string sampleAfter)
        {
            throw new NotImplementedException();
        }
    }
}
