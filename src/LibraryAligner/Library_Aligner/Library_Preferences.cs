/*
 * Maps reference names and read-file index names to a shared short index, and chooses the index
 * for a read file from its name. Add gives each new reference/index pair the next index. AddB lets
 * several index names share one uppercased reference, and Get_orAdd_ReferenceIndex registers a
 * file the first time it is seen. GetIndexFrom_IndexFI then resolves a read file, first by its
 * name prefix and then by substring. SourceStats holds per-source read counts and common
 * sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Library_Aligner
{
    public class Library_Preference
    {
        public Dictionary<string, short> ReferenceName_rIndex_Hash;
        public Dictionary<string, short> IndexName_rIndex_Hash;

        public List<string> ReferenceName;
        public List<string> IndexName_StartsWith;
        public List<string> UnMatched { get; internal set; }

        public Library_Preference()
        {
            ReferenceName_rIndex_Hash = new Dictionary<string, short>();
            IndexName_rIndex_Hash = new Dictionary<string, short>();
            ReferenceName = new List<string>();
            IndexName_StartsWith = new List<string>();
            UnMatched = new List<string>();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated name, so each reference name and each index name can
        /// be added only once. The new index is the position in ReferenceName.
        /// </summary>
        public void Add(string referenceName, string indexName)
        {
            short idx = (short)ReferenceName.Count;
            ReferenceName.Add(referenceName);
            IndexName_StartsWith.Add(indexName);
            ReferenceName_rIndex_Hash.Add(referenceName, idx);
            IndexName_rIndex_Hash.Add(indexName, idx);
        }

        /// <summary>
        /// Reuses the index of an existing uppercased reference. The index name is stored as given,
        /// not uppercased, and the index list is extended even when no new reference is added.
        /// After this, positions in IndexName_StartsWith no longer follow positions in
        /// ReferenceName.
        /// </summary>
        public void AddB(string NGSindexName, string LibraryreferenceName)
        {
            short idx;
            if (ReferenceName_rIndex_Hash.ContainsKey(LibraryreferenceName.ToUpper()))
                idx = ReferenceName_rIndex_Hash[LibraryreferenceName.ToUpper()];
            else
            {
                idx = (short)ReferenceName.Count;
                ReferenceName.Add(LibraryreferenceName.ToUpper());
                ReferenceName_rIndex_Hash.Add(LibraryreferenceName.ToUpper(), idx);
            }

            IndexName_StartsWith.Add(NGSindexName);
            IndexName_rIndex_Hash.Add(NGSindexName, idx);
        }

        /// <summary>
        /// The key is the uppercased full name and the index name is the uppercased extension-less
        /// name, as GetIndexFrom_IndexFI matches against uppercased file names. Example: "lib1.txt"
        /// gives "LIB1.TXT" and "LIB1".
        /// </summary>
        public short Get_orAdd_ReferenceIndex(string FileName)
        {
            if (!ReferenceName_rIndex_Hash.ContainsKey(FileName.ToUpper()))
            {
                Add(FileName.ToUpper(), System.IO.Path.GetFileNameWithoutExtension(FileName).ToUpper());
            }
            return (ReferenceName_rIndex_Hash[FileName.ToUpper()]);
        }

        public int Count { get { return ReferenceName.Count; } }
        /// <summary>
        /// Returns -1 whenever no more than one reference is registered. The prefix length comes
        /// from the first index name. Example: with first index "LIB1", the file "LIB1_S1.FASTQ" is
        /// tested as "LIB1" and matches directly.
        /// </summary>
        public short GetIndexFrom_IndexFI(System.IO.FileInfo FI)
        {
            if (Count <= 1)
                return -1;
            string Name = FI.Name.ToUpper();
            int MaxLen = IndexName_StartsWith[0].Length;
            string TestAgainst = Name.Substring(0, Math.Min(Name.Length, MaxLen));
            if (IndexName_rIndex_Hash.ContainsKey(TestAgainst))
                return IndexName_rIndex_Hash[TestAgainst];

            //need to do all of them
            foreach (KeyValuePair<string, short> KVP in IndexName_rIndex_Hash)
            {
                
                if (Name.Contains(KVP.Key))
                    return KVP.Value;

            }


            return -1;
        }
        public string GetIndexShortName(System.IO.FileInfo FI)
        {
            // Each name is added to UnMatched once, however many files share it. Only one leading
            // '-' is removed.
            string FileName = FI.Name.ToUpper().Replace("ALPHA-PLATE","").Replace("_001.FASTQ","").Replace(".FASTQ","").Replace("FACILITY_PLATE","").Replace("FACILITY-PLATE","").Replace("BETA-PLATE","").Replace("BETA_PLATE","").Replace(".ASSEMBLED","");
            if (FileName.StartsWith("-")) FileName = FileName.Substring(1);
            if (!UnMatched.Contains(FileName)) UnMatched.Add(FileName);
            return FileName;
        }

    }


    /// <summary>
    /// The constructor sets only the four counts. The common-sequence strings start empty, and
    /// SortedSeq, being keyed by double, cannot hold two entries with the same key.
    /// </summary>
    public class SourceStats
    {
        #region "New Variables Shown in results"
        public int RefIndex;
        public int Sequences; //total read inputs
        public int Sequences_Unique;
        public int Sequences_Failed; //read inputs failed
        public double Sequences_Mapped;
        public string Common_F = "";
        public string Common_R = "";
        public string Common_wRef_F = "";
        public string Common_wRef_R = "";
        public string Nearby_Ref = "";
        public double Common_F_Freq;
        public double Common_R_Freq;
        public double Common_wRef_F_Freq;
        public double Common_wRef_R_Freq;
        public double Nearby_Ref_Freq;
        public int Amplicon_Len;
        public Seq Likely_Seq;
        public double Likely_Seq_Freq;

        public Dictionary<string, double> ReadDetailsDict = new Dictionary<string, double>();
        public SortedList<double, string> SortedSeq = new SortedList<double, string>();
        public SourceStats(int reft, int seq, int seq_uniq, int seq_failed)
        {
            RefIndex = reft;
            Sequences = seq;
            Sequences_Unique = seq_uniq;
            Sequences_Failed = seq_failed;
        }
        #endregion

    }
}
