/*
 * Builds a lookup from every BitSize-long substring (window) of the sequence pieces to the library
 * sequences those pieces came from. The constructor passes each piece of a Seq_List, with its
 * source sequences, to BreakAdd, which cuts it into windows and hands each one to Add. Add fills
 * MainHash and keeps RefIndexHash's per-Reference_Index counts in step with it. Afterwards the
 * constructor records the sizes of the smallest and largest Reference_Index groups and the total
 * sequence count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Library_Aligner;

namespace Library_Aligner
{
    public class Ref_Index
    {

        /// <summary>
        /// Window to the Seqs whose pieces contain it, added once per occurrence, so a Seq can
        /// repeat.
        /// </summary>
        public Dictionary<string, List<Seq>> MainHash;
        /// <summary>
        /// Per window, how many MainHash entries came from each Reference_Index.
        /// </summary>
        public Dictionary<string, Dictionary<short, int>> RefIndexHash;

        public int BitSize;
        public int TotalSequence_Count;

        public const int LimitInList = 50000;    // keep at most 50000 sequences that contain the seqbit

        public int SmallestLibraryCount;
        public int LargestLibraryCount;

        public Ref_Index(Seq_List sList, int BitSize)
        {
            this.BitSize = BitSize;
            MainHash = new Dictionary<string, List<Seq>>();
            RefIndexHash = new Dictionary<string, Dictionary<short, int>>();

            for (var i = 0; i < sList.Pieces.Count; i++)
                BreakAdd(sList.Pieces[i], BitSize, sList.Pieces.GetSourceSeq(i));

            var RefIndexCounter = new Dictionary<short, int>();
            foreach (var a in sList.List)
            {
                if (!RefIndexCounter.ContainsKey(a.Reference_Index))
                    RefIndexCounter.Add(a.Reference_Index, 0);
                RefIndexCounter[a.Reference_Index]++;
            }
            // Keyed by group size, so groups of equal size keep only the first; the smallest and
            // largest keys are unaffected.
            var RefIndexSorter = new SortedList<int, short>();
            foreach (var kv in RefIndexCounter)
            {
                if (!RefIndexSorter.ContainsKey(kv.Value))
                    RefIndexSorter.Add(kv.Value, kv.Key);
            }
            // Keys are ascending, so index 0 is the smallest; an empty sequence list makes this
            // throw.
            SmallestLibraryCount = RefIndexSorter.Keys[0];
            LargestLibraryCount = RefIndexSorter.Keys.Last();

            TotalSequence_Count = sList.List.Count;
        }

        public void BreakAdd(string seq, int BitSize, List<Seq> SeqSource)
        {
            // Window starts run from 0 to Length - BitSize, so length 10 with BitSize 4 gives
            // 7 windows. A piece no longer than BitSize gives one window, the whole piece.
            for (int i = 0; i < Math.Max(seq.Length - BitSize + 1, 1); i++)
                Add(seq.Substring(i, Math.Min(BitSize, seq.Length)), SeqSource);
        }

        public void Add(string SeqBit, List<Seq> SeqSource)
        {
            if (!MainHash.ContainsKey(SeqBit))
            {
                MainHash.Add(SeqBit, new List<Seq>());
                RefIndexHash.Add(SeqBit, new Dictionary<short, int>());
            }
            // The cap is checked before adding, so a list holding 49,999 that receives 10 more
            // ends at 50,009.
            if (MainHash[SeqBit].Count >= LimitInList)  // already at the cap.  we're done here
                return;


            MainHash[SeqBit].AddRange(SeqSource);
            foreach(var a in SeqSource)
            {
                if (!RefIndexHash[SeqBit].ContainsKey(a.Reference_Index))
                {
                    RefIndexHash[SeqBit].Add(a.Reference_Index, 0);
                }
                RefIndexHash[SeqBit][a.Reference_Index]++;
            }


        }

        public void UpdateRefIndexTrack(string Seqbit, Dictionary<short, int> RefIndexTrack)
        {
            if (!RefIndexHash.ContainsKey(Seqbit))
                return;
            foreach(var a in RefIndexHash[Seqbit])
            {
            }
        }
    }
}
