/*
 * Copies result files into a destination folder and returns the paths written. Paths that do not
 * exist, and duplicates differing only in case, are skipped. A name already in the destination
 * gets a numeric suffix instead of being overwritten.
 */
namespace LibraryAligner.Core;

public sealed class ExportService : IExportService {

    public async Task<OperationResult> ExportAsync(
        IEnumerable<string> sourceFiles,
        string destinationFolder,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default) {
        string[] existingFiles = sourceFiles.Where(File.Exists)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // With nothing to copy, the destination folder is not created.
        if (existingFiles.Length == 0)
            return OperationResult.Failure("There are no result files to export.");
        Directory.CreateDirectory(destinationFolder);

        List<string> exported = [];
        for (int index = 0; index < existingFiles.Length; index++) {
            // Cancellation is checked before each file starts, and files copied earlier stay in
            // the destination.
            cancellationToken.ThrowIfCancellationRequested();
            string source = existingFiles[index];
            string destination = GetNonCollidingPath(destinationFolder, Path.GetFileName(source));
            // Progress reports the share of files already started, so four files report 0, 25, 50
            // and 75 before the final 100.
            progress?.Report(new AlignmentProgress(
                (int)(100.0 * index / existingFiles.Length),
                $"Exporting {Path.GetFileName(source)}…",
                AlignmentStage.Exporting));
            await using FileStream sourceStream = File.OpenRead(source);
            await using FileStream destinationStream = File.Create(destination);
            await sourceStream.CopyToAsync(destinationStream, cancellationToken).ConfigureAwait(false);
            exported.Add(destination);
        }
        progress?.Report(new AlignmentProgress(100, $"Exported {exported.Count:N0} result file(s).", AlignmentStage.Complete));
        return OperationResult.Success("Results exported.", exported);
    }

    /// <summary>
    /// Tries stem_2, stem_3 and so on until an unused name turns up: report.csv becomes
    /// report_2.csv when report.csv exists, and report_3.csv when both exist.
    /// </summary>
    private static string GetNonCollidingPath(string folder, string fileName) {
        string path = Path.Combine(folder, fileName);
        if (!File.Exists(path)) return path;
        string stem = Path.GetFileNameWithoutExtension(fileName);
        string extension = Path.GetExtension(fileName);
        int counter = 2;
        while (true) {
            path = Path.Combine(folder, $"{stem}_{counter}{extension}");
            if (!File.Exists(path)) return path;
            counter++;
        }
    }
}
