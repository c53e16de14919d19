using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Library_Aligner
{
    /// <summary>
    /// Pairwise distances between sequences from the word pairs they share
    /// (SeqWordRelationships), clustered through Seq_Heirachy.
    /// </summary>
    public class DistanceMatrix
    {
        /// <summary>
        /// The distance (1 - Outer) under which Seq_Heirachy joins a sequence to a cluster.
        /// </summary>
        public const double MaxDistanceSiblingVsChild = 0.5;

        public Seq_Heirachy Heirachy;

        /// <summary>
        /// For every pair, the shared count is the sum over each (word pair, distance) of the
        /// smaller of the two counts; Inner is it over the shorter sequence's elements, Outer over
        /// the longer's. Returns "seq1 \t seq2 \t inner \t outer" rows.
        /// </summary>
        public List<string> Calculate_SeqDistances(List<string> sequences, int wordSize, int maxDistance)
        {
            var words = sequences.Select(s => new SeqWordRelationships(s, wordSize, maxDistance)).ToList();
            var rows = new List<string>();
            Heirachy = new Seq_Heirachy(sequences.Count * sequences.Count / 2);
            for (int i = 0; i < words.Count; i++)
                for (int j = i + 1; j < words.Count; j++)
                {
                    var shared = 0;
                    foreach (var (key, distances) in words[i].InternalHash)
                        if (words[j].InternalHash.TryGetValue(key, out var other))
                            foreach (var (distance, count) in distances)
                                shared += Math.Min(count, other.GetValueOrDefault(distance));
                    var shorter = words[i].Length <= words[j].Length ? words[i] : words[j];
                    var longer = shorter == words[i] ? words[j] : words[i];
                    double inner = shorter.Elements == 0 ? 0 : (double)shared / shorter.Elements;
                    double outer = longer.Elements == 0 ? 0 : (double)shared / longer.Elements;
                    rows.Add(sequences[i] + "\t" + sequences[j] + "\t" + inner + "\t" + outer);
                    Heirachy.AddResultPair(sequences[i], sequences[j], inner, outer);
                }
            if (rows.Count > 0)
                Heirachy.Cluster_Sequences(MaxDistanceSiblingVsChild);
            return rows;
        }

        public static void Export(List<string> rows, string path)
        {
            File.WriteAllLines(path, rows.Prepend("Seq1\tSeq2\tInner\tOuter"));
        }
    }
}
