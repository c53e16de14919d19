using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LibraryAligner.Core;

namespace Library_Aligner
{
    /// <summary>
    /// A class containing a list of Seq class
    /// a seq is a sequence to be aligned against it.
    /// To be aligned in the direction of 3' to 5'
    /// it is assumed that all the sequences in a library have the same order as described by schema, parts
    /// </summary>
    public class Seq_List
    {
        public Seq_Schema Schema;
        public Seq_Piece Pieces;
        public List<Seq> List;

        private double SumAlignSize;
        /// <summary>
        /// Truncated mean of stored lengths, measured after '.' and '-' removal: lengths 20 and 21
        /// give 20.
        /// </summary>
        public int MeanAlignSize { get { return (int)(SumAlignSize / List.Count); } }

        /// <summary>
        /// When set, ResultsExportLong writes -1 as the rank instead of reading
        /// ResultsSource_RankPercent, so CalculateRanks need not have run.
        /// </summary>
        internal static Boolean SkipRankings = false;

        public HashSet<string> Libraries;


        public Seq_List()
        {
            Schema = new Seq_Schema();
            Pieces = new Seq_Piece();
            List = new List<Seq>();
            Libraries = new HashSet<string>();
        }

        public void AddSeq(string Name, string seq, short ReferenceIndex, String[] metadata = null, string LibraryName="")
        {
            // don't add the header from a fasta file
            if (seq == "GRNA" || seq == "SEQ")
                return;
            // The reverse complement is taken before the schema cuts the sequence, so statics must
            // match the complemented strand.
            var s = new Seq(Library_Aligner.S.ReverseComp_IncomingRefSequence ? SeqHelper.ReverseComplement(seq) : seq, Schema, Pieces, ReferenceIndex);
            s.Name = Name;
            s.Library = LibraryName;
            // Skips the first two columns (name and sequence) and joins the rest with ";".
            s.ExtraMetaData = metadata == null ? "" : string.Join(";", metadata.Skip(2));
            List.Add(s);
            SumAlignSize += s.OriginalSeq.Length;
        }

        public void ImportFromFile(string FilePath, Library_Preference Prefs,   StreamWriter SW)
        {
            var delim = new[] { "\t" };
            var FileAsFile = new FileInfo(FilePath);
            var LibraryName = Path.GetFileNameWithoutExtension(FileAsFile.Name).Trim();
            Libraries.Add(LibraryName);
            // The reference index is keyed by the file name including its extension.
            var fileRefInt = Prefs.Get_orAdd_ReferenceIndex(FileAsFile.Name);

            using var sr = new StreamReader(FilePath);
            // This line is not discarded; it goes through the loop and is dropped only by the
            // header tests below.
            var line = sr.ReadLine();   // read the header line
            var isFirstLine = true;
            var goOn = true;
            // seqIndex carries over between rows: a name without "_" gets the last index parsed,
            // or 0 before any, not fileRefInt.
            var seqIndex = (short)0;
            while (goOn)
            {
                if (line == null)
                    break;
                if (line.StartsWith(">"))    // fasta format
                {
                    var FastaHeader = line;
                    // Each '>' header needs a line after it; a header on the last line leaves line
                    // null and StartsWith throws.
                    line = sr.ReadLine();
                    var fastaSeq = "";
                    while (!line.StartsWith(">"))
                    {
                        fastaSeq += line;
                        if (sr.EndOfStream)
                            break;
                        if (!sr.EndOfStream)
                            line = sr.ReadLine();
                        else
                            goOn = false;
                    }
                    // FASTA records get the file's reference index, no metadata and an empty
                    // library name.
                    AddSeq(FastaHeader, fastaSeq.ToUpper(), fileRefInt);
                    SW?.WriteLine(FilePath + "\t" + FastaHeader + "\t" + fastaSeq.ToUpper());
                }
                else                        // tab into pieces 
                {
                    var seqInfo = line.Split(delim, StringSplitOptions.None);
                    if (seqInfo.Length >= 2 && seqInfo[0].Trim() != "")
                    {
                        // On the file's first line only, an upper-case S or E in the second column
                        // marks the row as a header; later rows are sequences, so protein
                        // sequences holding S or E are kept.
                        if (isFirstLine && (seqInfo[1].Contains("S") || seqInfo[1].Contains("E")))
                        {
                            // header line
                        }
                        else
                        {
                            // Text before the first "_" is parsed as the reference index, so
                            // "12_x" gives 12; a non-numeric prefix falls back to the file's
                            // index.
                            if (seqInfo[0].Contains("_"))   // PleX Style.  pXx_YY
                            {
                                if (!short.TryParse(seqInfo[0].Substring(0, seqInfo[0].IndexOf("_")), out seqIndex))
                                    seqIndex = fileRefInt;
                            }
                            AddSeq(seqInfo[0], seqInfo[1].ToUpper(), seqIndex, seqInfo, LibraryName);
                        }
                    }
                    isFirstLine = false;
                    if (!sr.EndOfStream)
                        line = sr.ReadLine();
                    else
                        goOn = false;
                }
            }
            sr.Close();
        }

        /// <summary>
        /// loads all the text files in the folder and adds them
        /// </summary>
        /// <param name="FolderPath"></param>
        /// <param name="LibraryPref"></param>
        /// <returns></returns>
        public string ImportAllFilesInFolder(string FolderPath, 
            Library_Preference LibraryPref = null,  string ExportPath_Table="")
        {
            if (LibraryPref == null)
                LibraryPref = new Library_Preference();

            // Any failure returns its message instead of throwing, and "" means success. Sequences
            // from files read before the failure stay in List.
            try
            {
                LegacyProgress.Report("Importing sequences…", 0);
                // Disposed when the try block is left, so a failed import still closes the table.
                using StreamWriter SW = ExportPath_Table != "" ? new StreamWriter(ExportPath_Table) : null;

                var DirAsDir = new DirectoryInfo(FolderPath);
                var files = DirAsDir.GetFiles("*.txt");
                for (int i = 0; i < files.Length; i++)
                {
                    // Files with these prefixes are never imported; the checks are case-sensitive.
                    if (files[i].Name.StartsWith("res_"))
                        continue;
                    if (files[i].Name.StartsWith("."))
                        continue;
                    if (files[i].Name.StartsWith("ref_"))
                        continue;
                    if (files[i].Name.StartsWith("Report"))
                        continue;
                    ImportFromFile(files[i].FullName, LibraryPref, SW);
                }
                if (ExportPath_Table != "")
                    SW.Close();
                return "";
            }
            catch (Exception e)
            {
                return "Error importing reference library: " + e.Message;
            }
        }

        public void Export_RefWithResults(Aligner A, string FullName, Library_Preference LibraryPref, 
            string Postfix = "")
        {

            var SW = new StreamWriter(FullName);
            var IndicesToReport = LibraryPref.IndexName_StartsWith;
            IndicesToReport.AddRange(LibraryPref.UnMatched);
            // Three header rows: failures per index, then counts, then column names.
            SW.WriteLine(Seq.ResultsForExport_Headers(A, IndicesToReport, false, true));
            SW.WriteLine(Seq.ResultsForExport_Headers(A, IndicesToReport, true, false));
            SW.WriteLine(Seq.ResultsForExport_Headers(A, IndicesToReport, false, false));
            for (var i = 0; i < List.Count; i++)
            {
                // ResultsBySource already ends in a tab, so an empty column sits before Postfix.
                SW.WriteLine(List[i].ResultsForExport(IndicesToReport) + "\t" + Postfix);
            }
            SW.Close();
        }

        internal void Export_RefLong(Aligner A, string FullName, Library_Preference LibraryPref)
        {
            using var SW = new StreamWriter(FullName);
            var IndicesToReport = LibraryPref.UnMatched; // IndexToReport to include in "wide" format
            // Writes the header and a placeholder row; RefSeq may be null because that path
            // returns before using it. List must not be empty.
            List[0].ResultsExportLong(SW, A, null, IndicesToReport, true);
            for (var i = 0; i < List.Count; i++)
            {
                List[i].ResultsExportLong(SW, A, List[i], IndicesToReport, false);
            }
            SW.Close();
        }

        internal void CalculateRanks(Aligner a, Library_Preference lP)
        {
            LegacyProgress.Report("Calculating ranks…", 0);
            var SortedLists = new Dictionary<string, SortedList<double, Seq>>();
            var key = "";
            var v = 0.0;
            var ran = new Random();
            foreach (var IndexName in lP.UnMatched)
            {
                for (var j = 0; j < List.Count; j++)
                {
                    // Seqs are ranked only against others with the same Reference_Index. This key
                    // format must match the lookup in ResultsExportLong.
                    key = List[j].Reference_Index + " " + IndexName;
                    if (!SortedLists.ContainsKey(key))
                        SortedLists.Add(key, new SortedList<double, Seq>());
                    if (List[j].ResultsSource_Reads.ContainsKey(IndexName))
                        v = List[j].ResultsSource_Reads[IndexName];
                    else
                        v = 0.0;
                    // Equal read counts are split by random nudges under 0.000001, so tied Seqs
                    // rank in an arbitrary order that can change between runs.
                    while (SortedLists[key].ContainsKey(v))
                        v += ran.NextDouble() * 0.000001;
                    SortedLists[key].Add(v, List[j]);
                }
                for (var j = 0; j < List.Count; j++)
                {
                    key = List[j].Reference_Index + " " + IndexName;
                    // Positions ascend by reads, so the most reads give the smallest value: in a
                    // group of 4, lowest reads give 1.0 and highest 0.25. Add throws if ranks are
                    // calculated twice or UnMatched repeats a name.
                    List[j].ResultsSource_RankPercent.Add(key, 1.0 - SortedLists[key].IndexOfValue(List[j]) / (1.0 * SortedLists[key].Count));
                }
            }
        }
    }

    /// <summary>
    /// describes how to go from seq list to a read seq
    /// </summary>
    public class Seq_Schema
    {
        public List<string> ListStatics;
        public List<int> ListFull;
        
        public const int eRedundantBlock = -1;
        public const int eUnique = -2;
        
        public int Count { get { return ListFull.Count; } }

        public Seq_Schema()
        {
            ListStatics = new List<string>(2);
            ListFull = new List<int>(5);
        }

        public void AddUnique()
        {
            ListFull.Add(eUnique);
        }

        public void AddRedundantBlock()
        {
            ListFull.Add(eRedundantBlock);
        }

        public void AddStatic(string seq)
        {
            ListStatics.Add(seq);
            ListFull.Add(ListStatics.Count - 1);
        }
     }

    /// <summary>
    /// Describes the seq
    /// </summary>
    public class Seq
    {
        private object thisLock = new object();

        public string Name;
        public string Library;
        public bool RepresentsAll;                            // denotes the sequence represents all others (eg - NNN...)

        /// <summary>
        /// three pieces of info to describe the order of the seqPieces
        /// </summary>
        List<int> Parts;                                    // a list of seqpiece index numbers in order of the build 
        List<string> Uniques;
        public string ExtraMetaData;                            // derives from columns 2 onwards of reader

        public string OriginalSeq;
        public short Reference_Index;

        public string FullName { get { return Library + "." + Name; } }

        public Dictionary<short, double> Result_Reads;                              // number of reads aligned
        public Dictionary<string, double> ResultsSource_Reads;                       // number of reads aligned to the source library
        public Dictionary<string, double> ResultsSource_RankPercent;                 // rank in list of .ResultsSource_Reads
        public string Prefix { get { return Library + "\t" + Reference_Index + "\t" + Name + "\t"; } }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Placeholder Seq for static pieces. Its result dictionaries start null, and AddResults
        /// and the exports create them when needed.
        /// </summary>
        public Seq()
        {
            RepresentsAll = true;
            Name = "!All";
            OriginalSeq = "";
            Reference_Index = -1;
        }

        /// <summary>
        /// Cuts seq into parts by the schema; step k finds where part k-1 ends and stores it.
        /// "AAACGTTT" with [Unique, Static "CG", Unique] gives "AAA", "CG", "TT", and because of
        /// the +1 skip the T at index 5 is in no part.
        /// </summary>
        public Seq(string seq, Seq_Schema Schema, Seq_Piece sPieces, short ReferenceIndex)
        {
            ResultsSource_RankPercent = new Dictionary<string, double>();
            ResultsSource_Reads = new Dictionary<string, double>();

            seq = seq.Replace(".", "");  // remove the 'stop' points. 
            seq = seq.Replace("-", "");  // remove the 'stop' points. 
            OriginalSeq = seq;
            Reference_Index = ReferenceIndex;

            Parts = new List<int>();
            Uniques = new List<string>();
            RepresentsAll = false;
            var iStart = 0;
            var iEnd = 0;
            var iMovingStart = 0;
            for (var iSchemaPartIndex = 0; iSchemaPartIndex < Schema.Count + 1; iSchemaPartIndex++)
            {
                // if this is the last part, then representKind is max, with no searching
                if (iSchemaPartIndex >= Schema.Count)
                    iEnd = seq.Length;
                else
                {
                    var representKind = Schema.ListFull[iSchemaPartIndex];
                    // if representKind is Unique, or Redundant Block start doing a search
                    //   unique finds the first Sequence else,Redundant block finds in the rest.
                    if (representKind == Seq_Schema.eUnique || representKind == Seq_Schema.eRedundantBlock)
                        iStart = iMovingStart;
                    else
                    {
                        var SearchText = Schema.ListStatics[Schema.ListFull[iSchemaPartIndex]];
                        // IndexOf searches from iMovingStart, so an occurrence inside an earlier
                        // part is not taken.
                        iEnd = seq.IndexOf(SearchText, iMovingStart);
                        // if this is supposed to be in the sequence, but does not exist, 
                        if (iEnd < 0)
                        {
                            // this matters if it is the last in the schema, and this is a redundant block.
                            // which endpoint is correct? iEnd = -1, or last part of string?
                            iEnd = seq.Length;
                            iMovingStart = iEnd;    // !!! KEY !!! subvert all subsequent searches for the next parts
                            // Reads the schema entry before this static, so a static first in the
                            // schema must always be found. A missing static makes the part before
                            // it run to the end of seq, and the static and all later parts are
                            // dropped.
                            if (Schema.ListFull[iSchemaPartIndex - 1] == Seq_Schema.eRedundantBlock)
                            {
                                var useful = seq.Substring(iStart, iEnd - iStart);
                                Uniques.Add(useful);
                                Parts.Add(sPieces.AddOrGetIndex(useful, this));
                                return;
                            }
                        }
                        else     // normal progression assumed
                            iMovingStart = iEnd + SearchText.Length + 1;   // add one so that the next search does NOT contain the match
                    }
                }

                if (iSchemaPartIndex > 0)       // obviously, the first part not done
                {
                    switch (Schema.ListFull[iSchemaPartIndex-1])
                    {
                        case Seq_Schema.eUnique:
                            var useful = seq.Substring(iStart, iEnd - iStart);
                            // unique - each one has its own.  
                            Uniques.Add(useful);
                            // don't match by index even though it is unique because
                            // the schema indicates that this is not RedundantBlock style
                            Parts.Add(sPieces.AddOrGetIndex(useful, this));
                            break;
                        case Seq_Schema.eRedundantBlock:
                            useful = seq.Substring(iStart, iEnd - iStart);
                            Parts.Add(sPieces.AddOrGetIndex(useful, this));
                            break;
                        default:        // static, always loaded into sPieces
                            Parts.Add(sPieces.AddOrGetIndex_InAllSeq(Schema.ListStatics[Schema.ListFull[iSchemaPartIndex - 1]]));
                            break;
                    }
                }

                // A static ending at the last character leaves iMovingStart one past the end, and
                // without this break the next part's Substring would throw. Later schema parts get
                // no entry, so Parts can be shorter than the schema.
                if (iMovingStart >= seq.Length)
                    break;
            }
        }
        /// <summary>
        /// Locked per Seq so concurrent callers can add reads. Totals are kept both per read
        /// reference index and per source name.
        /// </summary>
        public void AddResults(short ReferenceIndex_Read, double Adjusted_Reads, string Source)
        {
            lock (thisLock)
            {
                if (Result_Reads == null)
                    Result_Reads = new Dictionary<short, double>(2);
                if (Result_Reads.ContainsKey(ReferenceIndex_Read))
                    Result_Reads[ReferenceIndex_Read] += Adjusted_Reads;
                else
                    Result_Reads.Add(ReferenceIndex_Read, Adjusted_Reads);

                if (ResultsSource_Reads == null)
                    ResultsSource_Reads = new Dictionary<string, double>();
                if (ResultsSource_Reads.ContainsKey(Source))
                    ResultsSource_Reads[Source] += Adjusted_Reads;
                else
                    ResultsSource_Reads.Add(Source, Adjusted_Reads);
            }
        }

        /// <summary>
        /// Correct_Reads ends as the total over all reference indices. {3: 80, 5: 15, 7: 5} with
        /// own index 3 gives Fraction_Correct 0.8, and second "5" with 15 reads and fraction 0.15.
        /// </summary>
        public string ResultsForExport(List<string> IndicesToReport)
        {
            // keys highest to lowest - top entry should have index = this library index
            var Fraction_Correct = 0.0;
            var Correct_Reads = 0.0;
            var Fraction_TopMisAlign = 0.0;
            var Matching_Reads = 0.0;
            var TopMisAlignIndex = "";
            var TopMisAlignReads = 0.0;
            // get totals for comparison 

            if (Result_Reads != null)
            {
                if (Result_Reads.ContainsKey(Reference_Index))
                {
                    Matching_Reads = Result_Reads[Reference_Index];
                    Correct_Reads += Matching_Reads;
                }
                // With only the own index present there is no second identity, and the sort is
                // skipped.
                if (Result_Reads.Count > 1 || Correct_Reads == 0.0)
                {
                    var SL = new SortedList<double, short>(Result_Reads.Count);
                    foreach (KeyValuePair<short, double> kv in Result_Reads)
                    {
                        if (kv.Key == Reference_Index)
                            continue;
                        var v = kv.Value;
                        Correct_Reads += v;
                        // Keys are negated so the largest count sorts first. A tie is nudged, so
                        // the one met first keeps the top place and its exact count.
                        while (SL.ContainsKey(-v))
                            v -= 0.000001;                                  // this give the uniquness without changing the value significantly
                        SL.Add(-v, kv.Key);
                    }
                    if (SL.Count >= 1)
                    {
                        TopMisAlignIndex = SL.Values[0].ToString();
                        TopMisAlignReads = -SL.Keys[0];
                        Fraction_TopMisAlign = TopMisAlignReads / Correct_Reads;
                    }
                }
            }
            // No reads gives 0 rather than a division by zero.
            if (Correct_Reads == 0.0)
                Fraction_Correct = 0;
            else
                Fraction_Correct = Matching_Reads / Correct_Reads;
            // reads Correct column

            var ResultsBySource = new StringBuilder();
            if (ResultsSource_Reads == null)
                ResultsSource_Reads = new Dictionary<string, double>();
            for (var i = 0; i < IndicesToReport.Count; i++)
            {
                if (ResultsSource_Reads.ContainsKey(IndicesToReport[i]))
                    ResultsBySource.Append(ResultsSource_Reads[IndicesToReport[i]] + "\t");
                else
                    ResultsBySource.Append("0\t");
            }
            // Column order matches Columns in ResultsForExport_Headers: seven fixed fields, then
            // one per reported index.
            return Reference_Index + "\t" + Name + "\t" + Fraction_Correct + "\t"
                + Matching_Reads + "\t"
                + TopMisAlignIndex + "\t" + Fraction_TopMisAlign + "\t" + TopMisAlignReads + "\t"
                // source
                + ResultsBySource;
        }

        /// <summary>
        /// Counts wins when both flags are set. Six leading tabs plus the label fill the seven
        /// fixed columns, and a name absent from SourceStats gets an empty cell.
        /// </summary>
        public static string ResultsForExport_Headers(Aligner A, 
            List<string> IndicesToReport,
            bool Counts, bool Failures)
        {
            var AlignStats = new StringBuilder();
            for (var i = 0; i < IndicesToReport.Count; i++)
            {
                var IndexName = IndicesToReport[i];
                string s;
                if (!A.SourceStats.ContainsKey(IndexName))
                    s = "";
                else if (Counts)
                    s = "" + A.SourceStats[IndexName].Sequences;
                else if (Failures)
                    s = "" + A.SourceStats[IndexName].Sequences_Failed;
                else
                    s = IndexName;
                AlignStats.Append(s + "\t");
            }
            var Columns = "Reference_Index\tName\tFraction_Correct\tReads_Correct\tIdentity_Second\tFraction_Second\tReads_Second";
            var ColumnsStats = "\t\t\t\t\t\t"
                + (Counts ? "Counts" : "Failures");
            return (Counts || Failures ? ColumnsStats : Columns) + "\t" + AlignStats;
        }

        internal void ResultsExportLong(StreamWriter SW, Aligner A, Seq RefSeq, List<string> IndicesToReport, bool ExportHeaders)
        {
            if (ExportHeaders)
            {
                SW.WriteLine("rLibrary\trSubPool\trName\trFullName\trMeta\t"
                    + PlateWellMeta("") + "\t"
                    +"Reads\t%Reads\tLogNormReads\t%Reads of Mapped\tMapped Reads\tTotalReads\t%Rank");
                SW.WriteLine("L0\t0\t_Fake\t_Fake\tNA\t"
                    + PlateWellMeta("1-A01-Nada") + "\t"
                    +"0.1\t0.1\t0.1\t0.1\t0.1\t0.1\t0.1");
                if (ResultsSource_Reads == null)
                    ResultsSource_Reads = new Dictionary<string, double>();
                return;
            }
            // otherwise export a single seq for each index.  No need for fraction correct;

            var RefPrefix = RefSeq.Prefix + RefSeq.FullName + "\t" + RefSeq.ExtraMetaData + "\t";
            // reads Correct column
            for (var i = 0; i < IndicesToReport.Count; i++)
            {
                var Reads = 0.0;
                var logReads = 0.0;
                // Every reported name must be in A.SourceStats; unlike in the headers, a missing
                // one throws here.
                var TotalReads = (double)A.SourceStats[IndicesToReport[i]].Sequences;
                var TotalReads_Failures = (double)A.SourceStats[IndicesToReport[i]].Sequences_Failed;
                var MappedReads = A.SourceStats[IndicesToReport[i]].Sequences_Mapped;
                // Without SkipRankings, CalculateRanks must have run with these names, or the
                // lookup throws.
                var Rank_Percent = (Seq_List.SkipRankings) ? -1.0 : ResultsSource_RankPercent[Reference_Index + " " + IndicesToReport[i]];
                if (ResultsSource_Reads.ContainsKey(IndicesToReport[i]))
                {
                    Reads = ResultsSource_Reads[IndicesToReport[i]];
                    // log2(1 + reads per 10,000 total reads). 50 reads of 1,000,000 give
                    // log2(1.5), about 0.585, and no reads give 0.
                    logReads = Math.Log(1.0 + (10000 * Reads / TotalReads), 2);
                }
                SW.WriteLine(RefPrefix
                    + PlateWellMeta(IndicesToReport[i])
                    + "\t"
                    + Reads + "\t" + (Reads/TotalReads) + "\t" + (logReads) + "\t" + (Reads/MappedReads) + "\t" + MappedReads + "\t" + TotalReads
                    + "\t" +  Rank_Percent)
;
            }

        }
        /// <summary>
        /// Splits on '-' or '_' and reads only the first two parts. "3_B12" gives plate 3, well
        /// B12, row B, column 12, and "1-A05" gives A5 and A05. A second part not three characters
        /// long gives no row and column 0. An empty name returns the header names.
        /// </summary>
        private static string PlateWellMeta(string IndexName)
        {
            if (IndexName == "")
                return "Index\tiPlate\tiWell\tiWellProper\tiRow\tiCol";
            var parts = IndexName.Replace("_","-").Split('-');
            var row = parts.Length==1 ? "" :  (parts[1].Length == 3 ? parts[1].Substring(0, 1) : "");
            var colStr = parts.Length == 1 ? "0" : (parts[1].Length == 3 ? parts[1].Substring(1, 2) : "0");
            int.TryParse(colStr, out int col);
            return IndexName + "\t"
                + parts[0] + "\t"
                + row + col.ToString() + "\t"
                + row + col.ToString("00") + "\t"
                + row + "\t"
                + col.ToString();
        }
    }
    /// <summary>
    /// a list of possible library sequences. 
    /// seperated into "pieces" of sequence, and broken appart according to schema
    /// </summary>
    public class Seq_Piece
    {
        Dictionary<string, int> PieceHash;
        List<string> Pieces;
        List<List<Seq>> SourceList;

        public List<Seq> GetSourceSeq(int index) { return SourceList[index]; }
        public int Count { get { return Pieces.Count; } }
        public string this[int index]
        {
            get
            {
                return Pieces[index];
            }
        }
        public Seq_Piece()
        {
            PieceHash = new Dictionary<string, int>();
            Pieces = new List<string>();
            SourceList = new List<List<Seq>>();
        }
        /// <summary>
        /// for static sequences as the SeqSource is always 
        /// the same each seq has a piece pointer to only one instance of 
        /// the seq
        /// </summary>
        /// <param name="SeqPiece"></param>
        /// <returns>SeqPieceIndex</returns>
        public int AddOrGetIndex_InAllSeq(string SeqPiece)
        {
            int i;
            if (PieceHash.ContainsKey(SeqPiece))
                i = PieceHash[SeqPiece];
            else            // not in hash, add it to both tables
            {
                Pieces.Add(SeqPiece);
                // Static pieces point at one placeholder Seq instead of the Seqs holding them.
                SourceList.Add(new List<Seq>(1){ new Seq()});
                i = Pieces.Count - 1;
                PieceHash.Add(SeqPiece, i);
            }
            return i;
        }
        /// <summary>
        /// for pieces in the seqlist
        /// keeps track of seqPiece and 
        /// returns the index of theSeqPiece
        /// </summary>
        /// <param name="SeqPiece"></param>
        /// <returns>SeqPieceIndex</returns>
        public int AddOrGetIndex(string SeqPiece, Seq SeqSource)
        {
            int i;
            if (PieceHash.ContainsKey(SeqPiece))
                i = PieceHash[SeqPiece];
            else            // not in hash, add it to both tables
            {
                Pieces.Add(SeqPiece);
                SourceList.Add(new List<Seq>());
                i = Pieces.Count - 1;
                PieceHash.Add(SeqPiece, i);
            }
            // No duplicate check: a Seq whose sequence holds the same piece twice is listed twice.
            SourceList[i].Add(SeqSource);
            return i;
        }
    }
}
