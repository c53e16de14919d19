using global::Library_Aligner;

namespace LibraryAligner.Core;

/// <summary>
/// Runs the engine over a staged copy of the reference library and returns the settings used plus
/// whichever expected output files actually exist.
/// </summary>
internal sealed class AlignmentEngineRunner
{
    public async Task<(Store Settings, IReadOnlyList<string> OutputFiles)> RunAsync(
        string referenceLibraryFile,
        string fastqFolder,
        AlignmentRunOptions options,
        bool cutting,
        IProgress<AlignmentProgress>? progress,
        CancellationToken cancellationToken)
    {
        // Only one engine run at a time across every caller sharing this gate; the release in
        // finally pairs with this wait, so the wait must stay outside the try.
        await LegacyOperationRunner.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // The engine is pointed at a folder, so the single library file is copied into a fresh
        // temp folder and that folder is given as the reference path. The copy is named .txt, the
        // only files the engine imports.
        string stagingFolder = Directory.CreateTempSubdirectory("LibraryAligner-reference-").FullName;

        try
        {
            string stagedReferenceLibrary = Path.Combine(
                stagingFolder,
                Path.ChangeExtension(Path.GetFileName(referenceLibraryFile), ".txt"));
            File.Copy(referenceLibraryFile, stagedReferenceLibrary, overwrite: true);

            var store = CreateStore(stagingFolder, fastqFolder, options, cutting);
            var completionStage = cutting ? AlignmentStage.Cutting : AlignmentStage.Counting;

            using (LegacyProgress.Begin(progress, cancellationToken, completionStage))
            {
                await Task.Run(
                        () => Library_Aligner.Library_Aligner.Start_Library_Aligner(
                            store,
                            progress,
                            cancellationToken),
                        cancellationToken)
                    .ConfigureAwait(false);

                // The engine may return early on cancellation, so this keeps a cancelled run from
                // saving settings or reporting partial outputs as results.
                cancellationToken.ThrowIfCancellationRequested();

                string settingsFile = Path.Combine(fastqFolder, "LA_Settings.xml");
                store.Save(settingsFile);

                string[] expected = cutting
                    ? [
                        Path.Combine(fastqFolder, "res_cutting.txt"),
                        Path.Combine(fastqFolder, "ref_long.txt"),
                        Path.Combine(fastqFolder, "ref_f.txt"),
                        Path.Combine(fastqFolder, "res_f.txt"),
                        settingsFile
                    ]
                    : [
                        Path.Combine(fastqFolder, "ref_long.txt"),
                        Path.Combine(fastqFolder, "ref_f.txt"),
                        Path.Combine(fastqFolder, "res_f.txt"),
                        settingsFile
                    ];

                // Missing files are dropped rather than treated as errors; callers must check for
                // the file they need themselves.
                return (store, expected.Where(File.Exists).ToArray());
            }
        }
        finally
        {
            // Runs on success, failure and cancellation alike, removing the staged copy before the
            // gate is released; a copy still in use is left behind, so the gate is always released
            // and the run's own error is not masked.
            try
            {
                Directory.Delete(stagingFolder, recursive: true);
            }
            catch (IOException)
            {
            }
            LegacyOperationRunner.Gate.Release();
        }
    }

    private static Store CreateStore(
        string referenceFolder,
        string fastqFolder,
        AlignmentRunOptions options,
        bool cutting)
    {
        // A null options argument falls back to the default option values.
        options ??= new AlignmentRunOptions();
        var store = Store.GetDefaults();

        store.PathReferenceList = referenceFolder;
        store.PathFastQToSearch = fastqFolder;

        store.PieceSize = options.PieceSize;
        store.AlignSize = options.AlignSize;
        store.Mismatches_Allowed = options.MismatchesAllowed;
        store.MinutesMaxPerIndex = options.MinutesMaxPerIndex;
        store.AttemptJoin = options.AttemptJoin;
        store.ReverseComp_IncomingRefSequence = options.ReverseComplementReference;

        store._SpecModeCutting = cutting;
        store._SpecModeCuttingText = string.Empty;
        // Static field, so resetting it affects every store instance, not just this one.
        Store._SpecModeCuttingData = null;

        return store;
    }
}
