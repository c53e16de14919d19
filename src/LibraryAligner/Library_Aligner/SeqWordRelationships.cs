/*
 * Counts how often each pair of fixed-length words in a sequence occurs at each gap between their
 * start positions. BreakSeq first cuts every overlapping window of WordSize characters. It then
 * keys each ordered pair whose gap is at most MaxDistance as "first_second" and counts occurrences
 * per gap, with Elements totalling all counted pairs. The constructors store the inputs and build
 * the table at once, using WordSize 3 and MaxDistance 25 unless given.
 */
using System;
using System.Collections.Generic;

namespace Library_Aligner
{
    public class SeqWordRelationships
    {

        public Dictionary<string, Dictionary<int,int>> InternalHash;
        public string Sequence;
        public int WordSize;
        public int MaxDistance;
        public int Length;
        public int Elements;


        public SeqWordRelationships(string Sequence)
        {
            Init(Sequence, 3, 25);
        }

        public SeqWordRelationships(string Sequence, int WordSize)
        {
            Init(Sequence, WordSize, 25);
        }

        public SeqWordRelationships(string Sequence, int WordSize, int MaxDistance)
        {
            Init(Sequence, WordSize, MaxDistance);
        }



        private void Init(string Sequence, int WordSize, int MaxDistance)
        {
            this.Sequence = Sequence;
            this.WordSize = WordSize;
            this.MaxDistance = MaxDistance;
            Length = Sequence.Length;
            BreakSeq(Sequence, WordSize,MaxDistance, out InternalHash, out Elements);
        }

        public static void BreakSeq(string Seq, int WordSize, int MaxDistance, out Dictionary<string, Dictionary<int, int>> tHash, out int Elements)
        {
            tHash = new Dictionary<string, Dictionary<int, int>>();
            // The capacity is only a hint, one below the real window count, so the list grows as
            // needed. The clamp keeps a sequence shorter than WordSize from giving a negative
            // capacity.
            List<string> Pokes = new(Math.Max(0, Seq.Length - WordSize));
            string poke = "";

            Elements = 0;
            // Example: "ACGTA" with WordSize 3 gives ACG, CGT and GTA. The pairs are ACG_CGT at 1,
            // ACG_GTA at 2 and CGT_GTA at 1, so Elements is 3. A sequence shorter than WordSize
            // gives no windows and an empty table.
            for (int i = 0; i < Seq.Length - WordSize + 1; i++)
            {
                poke = Seq.Substring(i, WordSize);
                Pokes.Add(poke);
            }
            int Distance = 0;
            for (int i = 0; i < Pokes.Count - 1; i++)
            {
                for (int j = i + 1; j < Pokes.Count; j++)
                {
                    // Distance is measured in start positions, not in characters between words, so
                    // a value below WordSize means the two words overlap.
                    Distance = (j - i);
                    if (Distance <= MaxDistance)
                    {
                        poke = Pokes[i] + "_" + Pokes[j];
                        if(!tHash.ContainsKey(poke))
                            tHash.Add(poke, new Dictionary<int, int>());
                        if (!tHash[poke].ContainsKey(Distance))
                            tHash[poke].Add(Distance, 0);
                        tHash[poke][Distance]++;
                        Elements++;
                    }
                }
            }
        }
    }
}
