/*
 * Runs a whole alignment job from a settings Store. It loads the settings from XML or uses
 * defaults, checks the read folder and the reference folder, and imports the reference sequences.
 * It then fixes the alignment window size, aligns every read file in the folder, and writes the
 * result tables into that read folder before saving the settings. The static S is shared by
 * MinReads2Target, RunOptimizations and Save, so Start_Library_Aligner must assign it before any
 * of those are used. Store is a flat set of public fields saved with XmlSerializer; GetList and
 * UpdateFrom use reflection to turn those fields into name/value string pairs held in
 * Store_ParamsList and back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Linq;
using System.Xml.Serialization;
using static Library_Aligner.Aligner;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using static Library_Aligner.Seq_List;

namespace Library_Aligner
{
    public static class Library_Aligner
    {
        /// <summary>
        /// Starts in the temp folder, and every Load(path) call replaces it. Save falls back to
        /// this path when it cannot write next to the references.
        /// </summary>
        static string SavePath = Path.Combine(Path.GetTempPath(), "Aligner_Settings.xml");
        /// <summary>
        /// Set by Start_Library_Aligner before alignment, because MinReads2Target is computed from
        /// it.
        /// </summary>
        static int FinalAlignSize;

        public static Store S;

        /// <summary>
        /// An empty path selects the defaults. Any other path goes through Load, which records it
        /// as SavePath and still returns the defaults when the file does not exist.
        /// </summary>
        public static void Start_Library_Aligner(string XMLSettingsPath = "", System.IProgress<LibraryAligner.Core.AlignmentProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            Store SUse;
            if (XMLSettingsPath == "")
            {
                Message("Using Defaults since no settings file was specified.", false, false);
                SUse = Store.GetDefaults();
            }
            else
                SUse = Load(XMLSettingsPath);
            Start_Library_Aligner(SUse, progress, cancellationToken);
        }

        public static void Start_Library_Aligner(Store StoreToUse, System.IProgress<LibraryAligner.Core.AlignmentProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            // The progress scope is disposed when the method exits, including every early return.
            // The cutting flag decides which stage it reports.
            using var _ = LibraryAligner.Core.LegacyProgress.Begin(
                progress, cancellationToken,
                StoreToUse._SpecModeCutting
                    ? LibraryAligner.Core.AlignmentStage.Cutting
                    : LibraryAligner.Core.AlignmentStage.Counting);

            // S must be assigned first, since everything below, and MinReads2Target, reads the
            // settings through it.
            S = StoreToUse;
            // Set to true here, so the reranking step below runs only if the flag is cleared
            // somewhere in between.
            Seq_List.SkipRankings = true;
            LibraryAligner.Core.LegacyProgress.Report("Starting Library Aligner…", 0);

            Library_Preference lib = new Library_Preference();
            Aligner Aligner = null;
            Seq_List RefSeqs = new Seq_List();
            RefSeqs.Schema.AddUnique();

            SetupSchemas();

            // Each early return reports the problem through Message and then writes neither
            // results nor settings.
            if (!Directory.Exists(S.PathFastQToSearch))
            {
                Message("Couldn't find the folder where the sequences are supposed to be.", true, false, progress);
                return;
            }

            // PathReferenceList must be a folder. Every file in it is imported. An empty path, as in
            // the defaults, counts as missing.
            if (!Directory.Exists(S.PathReferenceList))
            {
                Message("Couldn't find sequences to search for. Make a tab-delimited text file with the identifier in column one and the sequence in column two.", true, true, progress);
                return;
            }
            // An empty string means the import succeeded; any other text is the error message to
            // show.
            string ErrorMessage = RefSeqs.ImportAllFilesInFolder(S.PathReferenceList, lib);
            if (ErrorMessage != "")
            {
                Message(ErrorMessage, true, false, progress);
                return;
            }
            if (RefSeqs.List.Count < 1)
            {
                Message("Didn't find any sequences. Please check the reference path provided.", true, false, progress);
                return;
            }
            progress?.Report(new LibraryAligner.Core.AlignmentProgress(8,
                "Found " + RefSeqs.List.Count.ToString("0,000") + " reference sequences. Libraries = " + string.Join(", ", RefSeqs.Libraries),
                StoreToUse._SpecModeCutting ? LibraryAligner.Core.AlignmentStage.Cutting : LibraryAligner.Core.AlignmentStage.Counting));
            cancellationToken.ThrowIfCancellationRequested();
            // Example: AlignSize -1, the default, takes RefSeqs.MeanAlignSize. If that mean is 15
            // and PieceSize is 20, the window is raised to 20, because the window is never smaller
            // than one piece.
            FinalAlignSize = S.AlignSize;
            if (FinalAlignSize < 0) FinalAlignSize = RefSeqs.MeanAlignSize;
            if (FinalAlignSize < S.PieceSize) FinalAlignSize = S.PieceSize;
            bool dev = false;
            if (dev)
            {
                Aligner = RunOptimizations(Aligner, RefSeqs);
            }

            //The main run
            Aligner = new Aligner(RefSeqs, S.PieceSize, S.PathFastQToSearch, S);
            Aligner.Preferences = lib;

            if (S.SplitLargeFiles == true)
                Aligner.SplitLargeFiles(S.PathFastQToSearch, 2000);

            // MinReads2Target is computed at this point, so it depends on FinalAlignSize having
            // been set above.
            Aligner.AlignFolder(S.PathFastQToSearch, MinReads2Target, S.MinutesMaxPerIndex, true, progress, cancellationToken);

            //optionally rerank seqs
            if (SkipRankings == false)
                RefSeqs.CalculateRanks(Aligner, lib);

            // The cutting table is written only in cutting mode. The three tables after it are
            // always written, into the same folder as the reads.
            if (S._SpecModeCutting == true)
                Aligner.ExportCuttingResults(Path.Combine(S.PathFastQToSearch, "res_cutting.txt"), progress, cancellationToken);

            progress?.Report(new LibraryAligner.Core.AlignmentProgress(80, "Exporting result tables…",
                StoreToUse._SpecModeCutting ? LibraryAligner.Core.AlignmentStage.Cutting : LibraryAligner.Core.AlignmentStage.Counting));
            Aligner.ExportResults(Path.Combine(S.PathFastQToSearch, "res_f.txt"));

            RefSeqs.Export_RefWithResults(Aligner, Path.Combine(S.PathFastQToSearch, "ref_f.txt"), lib);
            RefSeqs.Export_RefLong(Aligner, Path.Combine(S.PathFastQToSearch, "ref_long.txt"), lib);

            // The settings are saved only after a complete run, never after an early return.
            Save(); //last thing I do is save the settings
            LibraryAligner.Core.LegacyProgress.Report("Library Aligner finished.", 100);
            Aligner = null;
            RefSeqs = null;
        }

        /// <summary>
        /// Aligns the folder four times, once for each JoinRevType from 0 to 3, changing the static
        /// Aligner.s settings before each pass. Each pass writes a table named after Buffer and J,
        /// and the method returns the aligner from the last pass. Example: AlignSize 40 and
        /// PieceSize 20 give a Buffer of 17.
        /// </summary>
        private static Aligner RunOptimizations(Aligner A, Seq_List SL)
        {
            Aligner.s.MaxSequences = 15000;

            Aligner.s.AttemptJoin = true;
            Aligner.s.ExportLocation = false;
            Aligner.s.QualScoringSkip = true;

            int Buffer = S.AlignSize - S.PieceSize - 3;
            string FileAdd;
            for (byte J = 0; J <= 3; J++)
            {
                A = new Aligner(SL, S.PieceSize, S.PathFastQToSearch, S);
                A.Preferences = new Library_Preference();
                Aligner.s.JoinRevType = J;
                A.AlignFolder(S.PathFastQToSearch, Buffer, 1, true);
                FileAdd = Buffer + "-" + J + ".txt";
                A.ExportResults(S.PathFastQToSearch + "res_" + FileAdd, FileAdd);
            }
            return A;
        }
        /// <summary>
        /// Example: a window of 40 with PieceSize 20 gives 1 + 40 - 20 = 21 when no mismatch is
        /// allowed, and 1 + 40 - 40 = 1 when one mismatch is allowed. The result is then clamped to
        /// the range from 1 to FinalAlignSize - 1.
        /// </summary>
        public static int MinReads2Target
        {
            get
            {
                int x = 1 + FinalAlignSize - S.PieceSize * (S.Mismatches_Allowed + 1);
                x = Math.Max(1, x);
                x = Math.Min(FinalAlignSize - 1, x);
                return x;
            }
        }
        /// <summary>
        /// Reads the Store at SavePath into S, or the defaults if that file is missing.
        /// </summary>
        public static void Load()
        {
            S = Load(SavePath);
        }
        /// <summary>
        /// Changes SavePath as a side effect, so any later fallback save writes back to this file.
        /// </summary>
        public static Store Load(string LoadPath)
        {
            SavePath = LoadPath;
            return Store.Load(SavePath);
        }
        /// <summary>
        /// First tries the reference folder, with a name stamped with date and time such as
        /// 20240131_0945_Settings.xml. Any exception on that attempt falls back to SavePath.
        /// </summary>
        public static void Save()
        {
            try
            {

                Save(Path.Combine(S.PathReferenceList, DateTime.Now.ToString("yyyyMMdd_HHmm") + "_Settings.xml"));
            }
            catch
            {
                Save(SavePath);
            }
        }
        /// <summary>
        /// If no Store has been set, this writes a new Store() whose fields hold the type defaults
        /// (zero, false, null), not the values from GetDefaults.
        /// </summary>
        public static void Save(string SavePathThis)
        {

            if (S == null)
                S = new Store();
            S.Save(SavePathThis);
            LibraryAligner.Core.LegacyProgress.Report("Settings saved: " + SavePathThis, 0);
        }
        static void SetupSchemas()
        {
        }
        /// <summary>
        /// Only the message text is reported, through LegacyProgress at 0 percent.
        /// </summary>
        public static void Message(string Message, bool WaitForKey, bool DebugBreak, IProgress<LibraryAligner.Core.AlignmentProgress>? progress = null)
        {
            LibraryAligner.Core.LegacyProgress.Report(Message, 0);
        }


    }
    /// <summary>
    /// XmlSerializer saves every public instance field except the two marked [XmlIgnore]. The
    /// static _SpecModeCuttingData is not saved, because serialization covers instance members
    /// only.
    /// </summary>
    public class Store
    {
        public string PathReferenceList;
        public string PathFastQToSearch;
        public int PieceSize;
        public int AlignSize;
        public bool AttemptJoin;
        public byte JoinRevType;
        public bool FailedJoin_UseBestRead;
        public bool QualScoringSkip;

        public int Mismatches_Allowed;
        public int MaxSitesPerAmplicon;
        public bool ReverseComp_IncomingRefSequence;
        public int MinutesMaxPerIndex;
        public int MinSequencesForParallelAlignment;
        public int MaxSequences;
        public int Join_RegionSearch;
        public int Join_RegionSearchStep;
        public int Join_RegionSearchStart;

        public int Join_AttemptMatch_Longest;
        public int Join_AttemptMatch_Shortest;
        public int Join_AttemptMatch_Step;
        public bool ExportLocation;
        public bool Demux;

        public int NumberOfFastASeq;
        public int RefTopSeq_NumSeq;
        [Description("Testing this out to get the right metadata")]
        public bool SplitLargeFiles;

        /// <summary>
        /// Both paths start empty, so a run fails its folder checks until the paths are set.
        /// AlignSize -1 means the window size comes from the mean reference size.
        /// </summary>
        public static Store GetDefaults()
        {
            Store S = new Store()
            {
                PathReferenceList = string.Empty,
                PathFastQToSearch = string.Empty,

                SplitLargeFiles = false,
                ReverseComp_IncomingRefSequence = false,
                MinSequencesForParallelAlignment = 15000,

                Join_RegionSearch = 105,
                Join_RegionSearchStep = 4,
                Join_RegionSearchStart = 4,

                Join_AttemptMatch_Longest = 15,
                Join_AttemptMatch_Shortest = 12,
                Join_AttemptMatch_Step = 3,

                FailedJoin_UseBestRead = true,
                NumberOfFastASeq = 250,
                RefTopSeq_NumSeq = 25,

                MaxSitesPerAmplicon = 3,
                PieceSize = 20,
                AlignSize = -1,
                Mismatches_Allowed = 0,
                MinutesMaxPerIndex = 7,
                Demux = false

            };

            // ExportLocation copies Demux, which makes it false in the defaults.
            S.ExportLocation = S.Demux;
            S.QualScoringSkip = true;
            S.AttemptJoin = false;
            S.JoinRevType = 2;
            S.MaxSequences = -1;

            return S;
        }

        public static string DefaultSavePath
        {
            get
            {

                return Path.Combine(Path.GetTempPath(), "LA_StoreSettings.xml");
            }
        }
        public static Store Load()
        {
            return Load(DefaultSavePath);
        }
        /// <summary>
        /// A missing file returns the defaults instead of throwing; an existing file is
        /// deserialized as it stands.
        /// </summary>
        public static Store Load(string savePath)
        {
            FileInfo FI = new FileInfo(savePath);
            if (FI.Exists == false)
                return GetDefaults();
            else
            {
                using (FileStream fs = File.OpenRead(savePath))
                {
                    XmlSerializer xmlser = new XmlSerializer(typeof(Store));
                    return (Store)xmlser.Deserialize(fs);
                }
            }
        }


        public void Save()
        {
            Save(DefaultSavePath);
        }
        /// <summary>
        /// StreamWriter replaces any existing file at the path.
        /// </summary>
        public void Save(string savePath)
        {

            using (StreamWriter writer = new StreamWriter(savePath))
            {
                XmlSerializer x = new XmlSerializer(this.GetType());
                x.Serialize(writer, this);
                writer.Flush();
            }
        }

        /// <summary>
        /// These two fields are kept out of the XML, so the cutting mode and its text must be set
        /// again after each Load.
        /// </summary>
        [XmlIgnore]
        public bool _SpecModeCutting;
        [XmlIgnore]
        public string _SpecModeCuttingText = "";

        public Store()
        {
        }
        /// <summary>
        /// Type.GetFields() also returns this public static field. The '_' check in GetList is what
        /// keeps it, and the two [XmlIgnore] fields, out of the list.
        /// </summary>
        public static Dictionary<string, Dictionary<string, object>> _SpecModeCuttingData;
        public Store_ParamsList GetList()
        {
            Store_ParamsList SPL = new Store_ParamsList();
            foreach (FieldInfo Info in this.GetType().GetFields())
            {
                if (!Info.Name.StartsWith("_"))
                {
                    // ToString is called on every listed field value, so each of those fields must
                    // be non-null. A Store from GetDefaults meets this, because its two paths are
                    // empty strings.
                    KVP_PI KPV = new KVP_PI(Info.Name, Info.GetValue(this).ToString());
                    SPL.Add(KPV);
                }
                
            }
            return SPL;
        }
        /// <summary>
        /// Each key must name a public field of Store. The field's type name chooses the parser, so
        /// text such as "True" or "20" becomes the typed value, and string fields take the text
        /// unchanged.
        /// </summary>
        public void UpdateFrom(IEnumerable<KVP_PI> dataSource)
        {
            Store_ParamsList SPL = new Store_ParamsList(dataSource);

            Type Target = this.GetType();
            FieldInfo FI;
            foreach (KVP_PI Pair in SPL)
            {
                FI = Target.GetField(Pair.Key);
                switch (FI.FieldType.Name)
                {
                    case "Byte":
                        FI.SetValue(this, byte.Parse(Pair.Value));
                        break;
                    case "Int32":
                        FI.SetValue(this, int.Parse(Pair.Value));
                        break;
                    case "Double":
                        // Double.Parse uses the current culture, so the decimal separator must
                        // match it.
                        FI.SetValue(this, Double.Parse(Pair.Value));
                        break; 
                    case "Boolean":
                        FI.SetValue(this, bool.Parse(Pair.Value));
                        break;
                    default:
                        FI.SetValue(this, Pair.Value);
                        break;
                }
            }
        }
    }


    /// <summary>
    /// The key is fixed when the pair is created, while the value can be edited afterwards.
    /// </summary>
    public class KVP_PI
    {
        public string Key { get; }
        public string Value { get; set; }
        public KVP_PI(string k, string v)
        {
            Key = k;
            Value = v;
        }
    }
    public class Store_ParamsList : IEnumerable<KVP_PI>
    {
        List<KVP_PI> List;

        public Store_ParamsList()
        {
            List = new List<KVP_PI>();
        }
        public Store_ParamsList(IEnumerable<KVP_PI> dataSource)
        {
            // The pairs are copied into a new list, so later changes to the source sequence do not
            // reach this object.
            List = dataSource.ToList();
        }
        public void Add(KVP_PI Item)
        {
            List.Add(Item);
        }
        public int Count
        {
            get
            {
                return List.Count;
            }
        }
        /// <summary>
        /// Unlike UpdateFrom, this assigns each value as its raw string, with no parsing by field
        /// type.
        /// </summary>
        public Store GetParams()
        {
            Store P = new Store();
            Type Target = P.GetType();
            foreach (KVP_PI Pair in this.List)
            {
                Target.GetField(Pair.Key).SetValue(P, Pair.Value);
            }
            return P;
        }



        public IEnumerator<KVP_PI> GetEnumerator()
        {

            return List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }
}
