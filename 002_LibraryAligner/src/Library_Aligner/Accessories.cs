using System;
using System.IO;

namespace Library_Aligner
{
    /// <summary>
    /// The engine's stand-alone utilities. Placeholder until the utility issues write them.
    /// </summary>
    public static class Accessories
    {
        public static void CombineFiles(string folder)
        {
            throw new NotImplementedException();
        }

        public static string Demux_gRNA_Sequences2Files(string resultsFile)
        {
            throw new NotImplementedException();
        }

        public static void CountUMIs_File(string file, StreamWriter writer)
        {
            throw new NotImplementedException();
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
