    /*
     * Collects pairwise sequence distances and groups sequences into a cluster around the closest
     * pair. AddResultPair, the only method that takes thisLock, records each pair in a list, in an
     * index from each sequence to its pairs, and in two maps keyed by an order-independent pair
     * key built from each sequence's first-seen position. Cluster_Sequences reads those structures
     * without locking, so all pairs must be added first. It seeds a ClusterNode from the
     * lowest-distance pair and adds nearby sequences as children. It then folds the distances of
     * sequences outside the node into single entries of BigDistanceHash, removing the pair entries
     * it uses.
     */
    using System;
using System.Collections.Generic;
using System.Linq;

namespace Library_Aligner
{
    public class Seq_Heirachy
    {
        public Dictionary<string, double> BigDistanceHash;
        public Dictionary<string, DistanceMatrix_ResultsSet> BigDMRPHash;
        public List<DistanceMatrix_ResultsSet> DMResPairs;
        public Dictionary<string, List<DistanceMatrix_ResultsSet>> PairHash;
        public Dictionary<string, ClusterNode> Nodes;

        /// <summary>
        /// Gives each sequence the position at which it first appeared in any added pair;
        /// BigDistHashKey depends on it, and _SequenceOrderTrack holds the next position to hand
        /// out.
        /// </summary>
        Dictionary<string, int> _SequenceOrderHash;
        int _SequenceOrderTrack;

        public object thisLock = new Object();

        public Seq_Heirachy(int Capacity)
        {
            DMResPairs = new List<DistanceMatrix_ResultsSet>(Capacity);
            BigDistanceHash = new Dictionary<string, double>(Capacity);
            BigDMRPHash = new Dictionary<string, DistanceMatrix_ResultsSet>(Capacity);
            PairHash = new Dictionary<string, List<DistanceMatrix_ResultsSet>>();
            _SequenceOrderHash = new Dictionary<string, int>();
            _SequenceOrderTrack = 0;
        }

        public void AddResultPair(string Seq1, string Seq2, double inner_min, double outer_max)
        {
            var dmrp = new DistanceMatrix_ResultsSet(Seq1, Seq2, inner_min, outer_max);

            lock (thisLock)
            {
                DMResPairs.Add(dmrp);

                foreach (var x in dmrp.SeqList)
                {
                    if (!PairHash.ContainsKey(x))
                        PairHash.Add(x, new List<DistanceMatrix_ResultsSet>());

                    PairHash[x].Add(dmrp);

                    if (!_SequenceOrderHash.ContainsKey(x))
                        _SequenceOrderHash.Add(x, _SequenceOrderTrack++);
                }

                var pairKey = BigDistHashKey(dmrp.SeqList[0], dmrp.SeqList[1]);

                // Only the first pair seen for a key is kept in both maps; later duplicates still
                // go into DMResPairs and PairHash.
                if (!BigDistanceHash.ContainsKey(pairKey))
                    BigDistanceHash.Add(pairKey, dmrp.Distance);

                if (!BigDMRPHash.ContainsKey(pairKey))
                    BigDMRPHash.Add(pairKey, dmrp);
            }
        }


        /// <summary>
        /// Orders the two names by first-seen position so either argument order gives the same key:
        /// if A was seen first as 0 and B as 1, both (A, B) and (B, A) give "A_B". A name that was
        /// never added throws KeyNotFoundException.
        /// </summary>
        public string BigDistHashKey(string Seq1, string Seq2)
        {
            if (_SequenceOrderHash[Seq1] < _SequenceOrderHash[Seq2])
                return Seq1 + "_" + Seq2;
            else
                return Seq2 + "_" + Seq1;
        }


        /// <summary>
        /// Requires at least one added pair, because taking [0] from the lowest-distance list
        /// throws on an empty list; ties are broken by list order.
        /// </summary>
        public void Cluster_Sequences(double MaxDistanceSiblingVsChild)
        {
            //Step 2: Take it under advisement we have a crunchy center and then begin looking for similar distance metrics.
            var Lowest = LowestDistance(DMResPairs)[0];

            ClusterNode cn = ClusterNode.NewBranch(Lowest);



            for (int n = 0; n < Lowest.SeqList.Count; n++)
            {
                foreach (var x in PairHash[Lowest.SeqList[n]])
                {
                    // Skips the seed pair itself and any pair already wholly inside the node.
                    if (x != Lowest && !cn.ContainsAllSequences(x))
                    {
                        if (x.Distance < MaxDistanceSiblingVsChild)
                        {
                            // With Lowest = (A, B) and x = (B, C), s1 is C, the sequence of x
                            // outside Lowest, and s2 is A, the sequence of Lowest outside x. So d
                            // is the recorded A to C distance, and C is added as a child when both
                            // the distance of x and d are under the limit.
                            var s1 = Lowest.SeqNotInCommon(x);
                            var s2 = x.SeqNotInCommon(Lowest);

                            var hashKey = BigDistHashKey(s1, s2);

                            // The indexer throws KeyNotFoundException when no pair for s1 and s2
                            // was ever added, so this step expects the distance between them to be
                            // present.
                            var d = BigDistanceHash[hashKey];


                            if (d < MaxDistanceSiblingVsChild)
                            {
                                cn.AddChild(s1, d, x.Distance);
                            }
                        }
                    }
                }
            }

            foreach (var x in cn.SeqHash)
            {
                foreach (var pair in PairHash[x.Key]) //try to find the missing matches
                {
                    // missingSequence is a sequence from pair that is not yet in the node. It is
                    // empty when pair lies wholly inside the node.
                    var missingSequence = cn.SeqNotInCommon(pair);
                    if (missingSequence != String.Empty)
                    {
                        var distances = new List<double>(cn.SeqHash.Count);
                        double sumdist = 0.0;
                        //Calculate from B to All the other sequences in the hash.
                        foreach (var y in cn.SeqHash)
                        {
                            var hashKey = BigDistHashKey(missingSequence, y.Key);
                            if (BigDistanceHash.ContainsKey(hashKey))
                            {
                                distances.Add(BigDistanceHash[hashKey]);
                                sumdist += Math.Pow(BigDistanceHash[hashKey], 2.0);
                                // Once the pair entry is removed, a later missing sequence no
                                // longer sees this distance.
                                BigDistanceHash.Remove(hashKey);
                            }
                        }
                        // Combines the distances as a Euclidean norm. For example, 0.3 and 0.4
                        // give sqrt(0.09 + 0.16) = 0.5.
                        // Each missing sequence keeps the distance from its first visit, when all its
                        // distances to the node are still there.
                        sumdist = Math.Sqrt(sumdist);
                        // The result is stored under the bare sequence name rather than under a
                        // pair key.
                        BigDistanceHash.TryAdd(missingSequence, sumdist);
                    }
                }
            }
        }
#region OLD shit
        /// <summary>
        /// Returns every pair tied at the minimum distance, in input order; for distances 0.3, 0.1
        /// and 0.1 it returns the two 0.1 pairs, and an empty input gives an empty list.
        /// </summary>
        public List<DistanceMatrix_ResultsSet> LowestDistance(List<DistanceMatrix_ResultsSet> Check)
        {
            var _check_ = new List<DistanceMatrix_ResultsSet>();
            double lowestdist = double.MaxValue;

            foreach (var x in Check)
            {
                if (x.Distance < lowestdist)
                {
                    lowestdist = x.Distance;
                    // A new minimum discards earlier ties; the equality check below then adds the
                    // current pair.
                    _check_ = new List<DistanceMatrix_ResultsSet>();
                }
                if (x.Distance == lowestdist)
                {
                    _check_.Add(x);
                }
            }

            return _check_;
        }

        /// <summary>
        /// Each pass removes the current lowest pair from DMResPairs and merges it into every
        /// remaining pair that shares a sequence with it, passing Param1 as the
        /// sibling-versus-child limit. One pair leaves per pass, so the loop stops once four or
        /// fewer remain.
        /// </summary>
        public void Cluster_Sequences_PoorMethod(double Param1)
        {
            //Take the smallest distance Seq pair generate the parent group move all the other Seqs off that pair into the parent group.

            while (DMResPairs.Count > 4)
            {
                var _check_ = LowestDistance(DMResPairs);

                var Lowest = _check_[0];

                DMResPairs.Remove(Lowest);

                int itemCount = 0;
                foreach (var x in DMResPairs)
                {
                    if (x.Contains(Lowest))
                    {
                        x.ReStructure(Lowest, Param1);
                        ++itemCount;
                    }
                }
            }
        }
#endregion
    }
}
