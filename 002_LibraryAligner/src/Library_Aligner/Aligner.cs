using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LibraryAligner.Core;

namespace Library_Aligner
{
    /// <summary>
    /// The alignment engine. Placeholder until the engine issue writes it.
    /// </summary>
    public class Aligner
    {
        public static Store s;

        public Library_Preference Preferences;
        public Dictionary<string, SourceStats> SourceStats;
        public AResultsManager AResultsManager;

        public Aligner(Seq_List refSeqs, int pieceSize, string folder, Store store)
        {
            throw new NotImplementedException();
        }

        public Aligner(Ref_Index reference, Seq_List refSeqs, string folder)
        {
            throw new NotImplementedException();
        }

        public static string Find_Cognate_Reads_File(string path)
        {
            throw new NotImplementedException();
        }

        public void AlignFolder(string folder, int minReadsToTarget, int minutesMaxPerFile, bool allowMultipleMatches, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            throw new NotImplementedException();
        }

        public void SplitLargeFiles(string folder, int megabytes)
        {
            throw new NotImplementedException();
        }

        public void OnlyJoin(string folder)
        {
            throw new NotImplementedException();
        }

        public void ExportResults(string fullName)
        {
            throw new NotImplementedException();
        }

        public void ExportResults(string fullName, string prefix)
        {
            throw new NotImplementedException();
        }

        public void ExportCuttingResults(string path, IProgress<AlignmentProgress>? progress, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Holds the per-read result rows of a run. Placeholder until the engine issue writes it.
    /// </summary>
    public class AResultsManager
    {
        public void CloseFiles()
        {
            throw new NotImplementedException();
        }
    }
}
