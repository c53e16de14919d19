/*
 * Builds the reverse complement of a DNA string. The input is uppercased and trimmed, then read
 * from the end, with each A, C, G and T swapped for its partner through HashComplement. Any other
 * character, such as N, is kept as it is. Example: " acgN" gives "NCGT".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Library_Aligner
{
    public static class SeqHelper
    {
        public static Dictionary<char, char> HashComplement = new Dictionary<char, char>(4)
        { { 'C', 'G' }, { 'G', 'C' }, { 'A', 'T' }, { 'T', 'A' } };

        public static string ReverseComplement(string Sequence)
        {
            StringBuilder RevComped = new StringBuilder();
            char ThisChar;

            char[] Arry = Sequence.ToUpper().Trim().ToCharArray();

            for (int i = Arry.Length - 1; i >= 0; i--)
            {
                ThisChar = Arry[i];
                if (HashComplement.ContainsKey(ThisChar))
                {
                    RevComped.Append(HashComplement[ThisChar]);
                }
                else
                {
                    RevComped.Append(ThisChar);
                }
            }
            return RevComped.ToString();
        }

    }

}
