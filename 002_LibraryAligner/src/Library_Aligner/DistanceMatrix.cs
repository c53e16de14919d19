using System;
using System.Collections.Generic;

namespace Library_Aligner
{
    /// <summary>
    /// Pairwise word-relationship distances. Placeholder until the distance issue writes it.
    /// </summary>
    public class DistanceMatrix
    {
        public List<string> Calculate_SeqDistances(List<string> sequences, int wordSize, int maxDistance)
        {
            throw new NotImplementedException();
        }

        public static void Export(List<string> rows, string path)
        {
            throw new NotImplementedException();
        }
    }
}
