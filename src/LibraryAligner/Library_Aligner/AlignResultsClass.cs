/*
 * Holds one aligned result and renders it either as a tab-separated row or as a string padded with
 * spaces so that it lines up in a shared column. That column is a static field set only once, by
 * the first result that computes it, as Global_Buffer plus that result's Location. Every later
 * result is therefore placed relative to the first one, and the value stays fixed until the field
 * is reset to -1.
 */
using System.Collections.Generic;

namespace Library_Aligner
{
    public class AlignResultsClass
    {
        public List<string> TargetList;
        /// <summary>
        /// Gives the first entry of TargetList, or an empty string when no target has been added.
        /// </summary>
        public string Target { get { return TargetList.Count > 0 ? TargetList[0] : ""; } }
        public string Prefix;
        public double occurences;
        public string seq;
        public int seqLength;
        public int RepresentsAllCount;
        public double Max;
        public int Location;
        public static int Global_SpaceBeforeTargetSeq= -1;
        public static int Global_Buffer = 60;
        public int PositionInAligned
        {
            get
            {
                if (Global_SpaceBeforeTargetSeq == -1)
                    Global_SpaceBeforeTargetSeq = Global_Buffer + Location;
                return Global_SpaceBeforeTargetSeq;
            }
        }

        public AlignResultsClass(string Prefix, double occurences, string seq, int seqLength, int RepresentsAllCount, double Max)
        {
            this.TargetList = new List<string>();
            this.Prefix = Prefix;
            this.occurences = occurences;
            this.seq = seq;
            this.seqLength = seqLength;
            this.RepresentsAllCount = RepresentsAllCount;
            this.Max = Max;
        }
        public string ExportOld()
        {
            return this.Prefix + "\t" + occurences + "\t" + seq + "\t" + seqLength + "\t" + RepresentsAllCount + "\t" + Max + "\t" + Target;
        }

        public string AlignedSequence()
        {
            if (Global_SpaceBeforeTargetSeq == -1)
                Global_SpaceBeforeTargetSeq = Global_Buffer + Location;
            // Example: with a buffer of 60 and a first Location of 10, the column is 70. A result
            // at Location 15 then gets 55 leading spaces, and a result at Location 80 loses its
            // first 10 characters.
            int SpaceDifference = Global_SpaceBeforeTargetSeq - Location;
            if (SpaceDifference < 0)
            {
                // A Location right of the shared start trims leading characters instead of
                // padding, all of them when it lies past the sequence's end.
                return seq.Substring(System.Math.Min(-SpaceDifference, seq.Length));
            }
            else
                return new string(' ', SpaceDifference) + seq;
        }
    }


}
