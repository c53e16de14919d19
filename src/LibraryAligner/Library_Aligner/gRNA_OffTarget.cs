using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Library_Aligner.gRNA_OffTarget
{
    /// <summary>
    /// The guide's mismatch index: every sequence of the guide's length within MaxMismatches
    /// mismatched bases of it, with its number of mismatches.
    /// </summary>
    public class gRNA
    {
        public const int MaxMismatches = 3;

        public string Sequence;
        public Dictionary<string, int> Variants = new Dictionary<string, int>();

        public gRNA(string guide)
        {
            Sequence = guide.ToUpperInvariant();
            AddVariants(Sequence.ToCharArray(), 0, 0);
        }

        /// <summary>
        /// Changes one more base at each position from start on, while mismatches stay in range.
        /// </summary>
        void AddVariants(char[] bases, int start, int mismatches)
        {
            Variants[new string(bases)] = mismatches;
            if (mismatches == MaxMismatches)
                return;
            for (int i = start; i < bases.Length; i++)
            {
                var original = bases[i];
                foreach (var other in "ACGT")
                {
                    if (other == original)
                        continue;
                    bases[i] = other;
                    AddVariants(bases, i + 1, mismatches + 1);
                }
                bases[i] = original;
            }
        }
    }

    /// <summary>
    /// Finds the sites of a guide, within its index's mismatches, on both strands of a set of
    /// sequences.
    /// </summary>
    public class Find_OffTargets
    {
        gRNA Guide;
        List<(string Name, string Sequence)> Sequences = new List<(string, string)>();
        List<string> OtherStrand = new List<string>();
        List<(string Name, int Position, char Strand, int Mismatches, string Site)> Hits = new List<(string, int, char, int, string)>();

        public Find_OffTargets(gRNA guide)
        {
            Guide = guide;
        }

        /// <summary>
        /// With seriesOfSequences a FASTA file of many records, each named by its '>' header;
        /// otherwise one long sequence, named by a first '>' line, of every other line joined.
        /// </summary>
        public void LoadSequences(string path, bool seriesOfSequences)
        {
            string name = null;
            var sequence = new StringBuilder();
            foreach (var line in File.ReadLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith(">") && (seriesOfSequences || name == null))
                {
                    if (name != null)
                        Sequences.Add((name, sequence.ToString()));
                    name = line.Substring(1).Trim();
                    sequence.Clear();
                }
                else if (!line.StartsWith(">"))
                    sequence.Append(line.ToUpperInvariant());
            }
            if (name != null || sequence.Length > 0)
                Sequences.Add((name ?? Path.GetFileNameWithoutExtension(path), sequence.ToString()));
        }

        public void GenerateOtherStrand()
        {
            OtherStrand = Sequences.Select(s => SeqHelper.ReverseComplement(s.Sequence)).ToList();
        }

        /// <summary>
        /// Looks every window of the guide's length up in the index, on the given strand and on
        /// the other. A site's position is that of its leftmost base on the given sequence.
        /// </summary>
        public void FindMatches()
        {
            var length = Guide.Sequence.Length;
            for (int s = 0; s < Sequences.Count; s++)
            {
                var (name, forward) = Sequences[s];
                for (int i = 0; i + length <= forward.Length; i++)
                    if (Guide.Variants.TryGetValue(forward.Substring(i, length), out var mismatches))
                        Hits.Add((name, i + 1, '+', mismatches, forward.Substring(i, length)));
                if (s >= OtherStrand.Count)
                    continue;
                var reverse = OtherStrand[s];
                for (int i = 0; i + length <= reverse.Length; i++)
                    if (Guide.Variants.TryGetValue(reverse.Substring(i, length), out var mismatches))
                        Hits.Add((name, reverse.Length - i - length + 1, '-', mismatches, reverse.Substring(i, length)));
            }
        }

        public void ExportResults(string path)
        {
            using var writer = new StreamWriter(path);
            writer.WriteLine("Name\tPosition\tStrand\tMismatches\tSite");
            foreach (var hit in Hits)
                writer.WriteLine(hit.Name + "\t" + hit.Position + "\t" + hit.Strand + "\t" + hit.Mismatches + "\t" + hit.Site);
        }
    }
}
