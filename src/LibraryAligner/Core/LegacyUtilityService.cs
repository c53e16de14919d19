/*
 * Wraps three legacy file utilities as cancellable background tasks that return an
 * OperationResult. Each method validates its inputs and refuses to overwrite earlier output. It
 * then opens an Exporting progress scope around the legacy call and inspects the disk afterward to
 * decide between success and failure. Precondition problems come back as failure results, while
 * cancellation surfaces as an exception.
 */
namespace LibraryAligner.Core;

/// <summary>Provides file-output utilities from the legacy command-line program without process launch.</summary>
public sealed class LegacyUtilityService : ILegacyUtilityService
{
    /// <summary>
    /// Success is judged only by whether _Combined.txt exists once the legacy call returns.
    /// </summary>
    public Task<OperationResult> CombineResultFilesAsync(string folderPath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default) =>
        Task.Run(() =>
        {
            if (!Directory.Exists(folderPath)) return OperationResult.Failure("The result folder does not exist.");

            var outputPath = Path.Combine(folderPath, "_Combined.txt");
            // Without this check, a leftover _Combined.txt would make the final existence test
            // report success even though nothing new was written.
            if (File.Exists(outputPath)) return OperationResult.Failure("_Combined.txt already exists. Move or rename it before combining again.");

            // The list only drives the empty check and the progress message. The legacy call
            // receives the folder path, not this list.
            var inputFiles = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly);
            if (inputFiles.Length == 0) return OperationResult.Failure("The result folder contains no files to combine.");

            using var _ = LegacyProgress.Begin(progress, cancellationToken, AlignmentStage.Exporting);
            LegacyProgress.Report($"Combining {inputFiles.Length:N0} result file(s)…", 0);
            Library_Aligner.Accessories.CombineFiles(folderPath);
            // This method checks the token only after the legacy call has returned.
            cancellationToken.ThrowIfCancellationRequested();

            return File.Exists(outputPath)
                ? OperationResult.Success("Result files combined.", [outputPath])
                : OperationResult.Failure("The combine utility did not create _Combined.txt.");
        }, cancellationToken);

    public Task<OperationResult> SplitAlignedResultsAsync(string resultsFile, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default) =>
        Task.Run(() =>
        {
            if (!File.Exists(resultsFile)) return OperationResult.Failure("The aligned-results file does not exist.");

            // A relative path resolves against the current directory, so Subs sits beside the
            // results file.
            string baseFolder = Path.GetDirectoryName(Path.GetFullPath(resultsFile)) ?? Directory.GetCurrentDirectory();
            string outputFolder = Path.Combine(baseFolder, "Subs");
            // Validate the complete input before beginning the legacy splitter's partial file writes.
            string? validationError = ValidateSplitTargets(resultsFile, cancellationToken);
            if (validationError is not null) return OperationResult.Failure(validationError);

            // A non-empty Subs folder is refused so that leftover files are not mixed with the
            // output of this split.
            if (Directory.Exists(outputFolder) && Directory.EnumerateFileSystemEntries(outputFolder).Any())
                return OperationResult.Failure("The Subs output folder is not empty. Move or rename it before splitting again.");

            using var _ = LegacyProgress.Begin(progress, cancellationToken, AlignmentStage.Exporting);
            LegacyProgress.Report("Splitting aligned results by target…", 0);
            string folder = Library_Aligner.Accessories.Demux_gRNA_Sequences2Files(resultsFile);
            cancellationToken.ThrowIfCancellationRequested();
            // Outputs are read from the folder the legacy splitter returns, not from outputFolder.
            // A missing folder counts as no output.
            string[] outputs = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly)
                : Array.Empty<string>();
            return outputs.Length > 0
                ? OperationResult.Success("Aligned results split by target.", outputs)
                : OperationResult.Failure("No target result files were created.");
        }, cancellationToken);

    public Task<OperationResult> CountUmisAsync(string folderPath, IProgress<AlignmentProgress>? progress = null, CancellationToken cancellationToken = default) =>
        Task.Run(() =>
        {
            if (!Directory.Exists(folderPath)) return OperationResult.Failure("The UMI input folder does not exist.");

            string outputPath = Path.Combine(folderPath, "UMI_Out.txt");
            if (File.Exists(outputPath)) return OperationResult.Failure("UMI_Out.txt already exists. Move or rename it before counting again.");

            // Files are listed before the temporary file is created, so that file is never counted
            // as an input.
            string[] files = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly);
            if (files.Length == 0) return OperationResult.Failure("The UMI input folder contains no files.");

            // Writing to a uniquely named hidden temporary file and then moving it means
            // UMI_Out.txt appears only after every input has been processed.
            string temporaryPath = Path.Combine(folderPath, $".UMI_Out.{Guid.NewGuid():N}.tmp");
            try
            {
                using var _ = LegacyProgress.Begin(progress, cancellationToken, AlignmentStage.Exporting);
                using (var writer = new StreamWriter(temporaryPath))
                {
                    for (int index = 0; index < files.Length; index++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Percent is the share of files already started. With 4 files the reports
                        // read 0, 25, 50 and 75, then 100 after the loop.
                        LegacyProgress.Report($"Counting UMIs in {Path.GetFileName(files[index])}…", (int)(100d * index / files.Length));
                        Library_Aligner.Accessories.CountUMIs_File(files[index], writer);
                    }
                    // Closing releases the handle so File.Move can rename the file. After a
                    // successful move the temporary path no longer exists, so the finally block
                    // deletes nothing.
                    writer.Close();
                    File.Move(temporaryPath, outputPath);
                    LegacyProgress.Report("UMI counting complete.", 100);
                    return OperationResult.Success("UMIs counted.", [outputPath]);
                }
            }
            finally
            {
                // On cancellation or an exception, the partial temporary file is removed and no
                // UMI_Out.txt is left behind.
                if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
            }
        }, cancellationToken);

    private static string? ValidateSplitTargets(string resultsFile, CancellationToken cancellationToken)
    {
        using var reader = File.OpenText(resultsFile);
        _ = reader.ReadLine(); // result header
        int line = 1;
        string? row;

        while ((row = reader.ReadLine()) != null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            line++;
            string[] fields = row.Split('\t');
            // Any row with fewer than seven tab-separated fields fails here, including a blank
            // line.
            if (fields.Length < 7) return $"Line {line} does not contain the expected aligned-result columns.";
            // Index 6 names the target file. It must be non-blank, have no directory part and
            // contain no invalid file-name characters. For example, "../x" fails because
            // GetFileName returns "x".
            string gRnaName = fields[6];
            if (string.IsNullOrWhiteSpace(gRnaName)
                || !Path.GetFileName(gRnaName).Equals(gRnaName, StringComparison.Ordinal)
                || gRnaName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return $"Line {line} contains an unsafe target file name.";
        }

        return null;
    }
}
