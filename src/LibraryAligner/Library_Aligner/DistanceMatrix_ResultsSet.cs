    /*
     * Holds one node of a sequence-distance tree: a set of sequence names, the distances merged
     * into it, and child sets nested beneath it. The constructor seeds it from one measured pair.
     * ReStructure folds in another set that shares a sequence, either as a direct child or by
     * passing it down to the first child that overlaps it. Names are kept in insertion order in
     * _Seq and in _SeqDict, whose flag records whether each name is still an original member.
     */
    using System;
using System.Collections.Generic;
using System.Linq;

namespace Library_Aligner
{
    public class DistanceMatrix_ResultsSet
    {
        internal double _Inner;
        internal double _Outer;
        internal double _Distance;
        /// <summary>
        /// Set by ReStructure after a merge and cleared by Refresh, which the Inner, Outer and
        /// Distance getters call first; the constructor starts it false.
        /// </summary>
        internal bool _Dirty;

        internal List<DistanceMatrix_ResultsSet> _ChildSet;
        internal List<String> _Seq;
        /// <summary>
        /// Maps each sequence name to true while it is an original member of this set; ReStructure
        /// sets it to false once another set sharing the name is merged in.
        /// </summary>
        internal Dictionary<string, bool> _SeqDict;
        /// <summary>
        /// Starts with this pair's own distance; ReStructure appends every distance of each set
        /// merged in.
        /// </summary>
        internal List<double> _Distances;

        public List<double> Distances { get { return _Distances; } }

        public double Inner { get { this.Refresh(); return _Inner; }  }
        public double Outer { get { this.Refresh(); return _Outer; }  }
        public double Distance { get { this.Refresh(); return _Distance; }  }

        public List<String> SeqList { get { return _Seq; } }
        public List<DistanceMatrix_ResultsSet> ChildSet { get { return _ChildSet; } }

        public DistanceMatrix_ResultsSet this[int index]
        {
            get
            {
                return this.ChildSet[index];
            }
        }

        private void Init()
        {
            _Seq = new List<string>();
            _SeqDict = new Dictionary<string, bool>();
            _ChildSet = new List<DistanceMatrix_ResultsSet>();
            _Distances = new List<double>();
        }

        public DistanceMatrix_ResultsSet(string seq1, string seq2, double inner, double outer)
        {
            this.Init();

            AddSequence(seq1, true);
            AddSequence(seq2, true);

            _Inner = inner;
            _Outer = outer;

            // Distance is the complement of outer, so an outer of 0.8 gives a distance of 0.2, up
            // to floating-point rounding.
            _Distance = 1.0 - outer;

            _Distances.Add(_Distance);

            _Dirty = false;
        }

        /// <summary>
        /// Repeated names are ignored, so the first IsOriginal flag given for a name stands; if
        /// seq1 equals seq2, the set holds a single name.
        /// </summary>
        public void AddSequence(string Seq, bool IsOriginal)
        {
            if (!_SeqDict.ContainsKey(Seq))
            {
                _SeqDict.Add(Seq, IsOriginal);
                _Seq.Add(Seq);
            }
        }

        public void Refresh()
        {
            if (_Dirty)
            {
                double Total = 0;

                foreach (var X in _Distances)
                    Total += X;

                _Dirty = false;
            }
        }

        /// <summary>
        /// True when any one sequence of DMRP is in this set, not only when all of them are.
        /// </summary>
        public bool Contains(DistanceMatrix_ResultsSet DMRP)
        {
            for (int x = 0; x < DMRP.SeqList.Count; ++x)
            {
                if (this.Contains(DMRP.SeqList[x]))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Contains(string Sequence)
        {
            return _SeqDict.ContainsKey(Sequence);
        }

        /// <summary>
        /// Returns the first of DMRP's sequences, in DMRP's order, that this set also holds, or
        /// String.Empty when none is shared; SeqNotInCommon is the mirror and returns DMRP's first
        /// sequence absent from this set.
        /// </summary>
        public string SeqInCommon(DistanceMatrix_ResultsSet DMRP)
        {
            for (int x = 0; x < DMRP.SeqList.Count; ++x)
            {
                if (this.Contains(DMRP.SeqList[x]))
                {
                    return DMRP.SeqList[x];
                }
            }
            return String.Empty;
        }

        public string SeqNotInCommon(DistanceMatrix_ResultsSet DMRP)
        {
            for (int x = 0; x < DMRP.SeqList.Count; ++x)
            {
                if (!this.Contains(DMRP.SeqList[x]))
                {
                    return DMRP.SeqList[x];
                }
            }
            return String.Empty;
        }

        public void ReStructure(DistanceMatrix_ResultsSet DMRP, double SiblingVsChild)
        {
            var SequenceInCommon = SeqInCommon(DMRP);
            // Sets that share no sequence with this one are left unchanged.
            if (SequenceInCommon != String.Empty)
            {
                if (this.Distance <= SiblingVsChild)
                {
                    var NotSequenceInCommon = _SeqDict[SequenceInCommon];
                }

                // If the shared name is still an original member here, DMRP becomes a direct
                // child; otherwise it is handed to the first child that overlaps it, and later
                // overlapping children are not tried.
                if (_SeqDict[SequenceInCommon])
                {
                    _ChildSet.Add(DMRP);

                }
                else
                {
                    foreach (var X in _ChildSet)
                    {
                        if (X.Contains(DMRP))
                        {
                            X.ReStructure(DMRP, SiblingVsChild);
                            break;
                        }
                    }
                }

                _Distances.AddRange(DMRP.Distances);

                // Shared names lose their original flag and new names join as non-original, so a
                // later merge on either name goes down to the children instead of adding a child
                // here.
                foreach (var X in DMRP.SeqList)
                {
                    if (this.Contains(X))
                    {
                        _SeqDict[X] = false;
                    }
                    else
                    {
                        this.AddSequence(X, false);
                    }
                }

                _Dirty = true;
            }
        }
    }
}
