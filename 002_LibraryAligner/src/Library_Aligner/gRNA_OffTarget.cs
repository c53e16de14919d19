using System;

namespace Library_Aligner.gRNA_OffTarget
{
    /// <summary>
    /// The guide's mismatch index. Placeholder until the off-target issue writes it.
    /// </summary>
    public class gRNA
    {
        public gRNA(string guide)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Finds off-target sites of a guide. Placeholder until the off-target issue writes it.
    /// </summary>
    public class Find_OffTargets
    {
        public Find_OffTargets(gRNA guide)
        {
            throw new NotImplementedException();
        }

        public void LoadSequences(string path, bool seriesOfSequences)
        {
            throw new NotImplementedException();
        }

        public void GenerateOtherStrand()
        {
            throw new NotImplementedException();
        }

        public void FindMatches()
        {
            throw new NotImplementedException();
        }

        public void ExportResults(string path)
        {
            throw new NotImplementedException();
        }
    }
}
