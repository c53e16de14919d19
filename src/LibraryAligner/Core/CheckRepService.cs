/*
 * Checks that a count table loads and has rows, then renders QC graphs from it. RunAsync awaits
 * ValidateAsync, which runs Validate on the thread pool, and returns a failure with every error
 * joined by newlines if the table is invalid. Otherwise it creates the output folder and, on a
 * background task, reloads the table with the requested pool merging, renders a contamination PNG
 * and then the representation graphs. The returned file list puts the contamination graph first.
 */
namespace LibraryAligner.Core;

public sealed class CheckRepService : ICheckRepService
{
    /// <summary>
    /// If the token is already cancelled before the task starts, Task.Run returns a cancelled task
    /// without calling Validate.
    /// </summary>
    public Task<CountTableValidation> ValidateAsync(
        string filePath,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default) =>
        Task.Run(() => Validate(filePath, progress, cancellationToken), cancellationToken);

    public async Task<OperationResult> RunAsync(
        CheckRepRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var validation = await ValidateAsync(request.CountTableFile, progress, cancellationToken)
            .ConfigureAwait(false);

        if (!validation.IsValid)
        {
            return OperationResult.Failure(string.Join(Environment.NewLine, validation.Errors));
        }

        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(request.OutputFolder);

        return await Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            progress?.Report(new AlignmentProgress(
                10, "Loading the count table…", AlignmentStage.CheckingRepresentation));

            // Null options fall back to a default CheckRepOptions.
            var options = request.Options ?? new CheckRepOptions();

            // The table is loaded a second time because validation loads it with pools unmerged,
            // while rendering uses options.MergePools.
            var data = CountTable.Load(request.CountTableFile, options.MergePools);
            string baseName = Path.GetFileNameWithoutExtension(request.CountTableFile);
            string contaminationFile = Path.Combine(
                request.OutputFolder, $"{baseName}_Contamination.png");
            // Passed as a base path without an extension.
            string representationBase = Path.Combine(
                request.OutputFolder, $"{baseName}_Representation");

            progress?.Report(new AlignmentProgress(
                30, "Creating the contamination graph…", AlignmentStage.CheckingRepresentation));

            CheckRepPlotRenderer.RenderContamination(data, contaminationFile);

            progress?.Report(new AlignmentProgress(
                55, "Creating representation graph(s)…",
                AlignmentStage.CheckingRepresentation));

            // Prepending the contamination file makes the count in the final message include that
            // graph.
            string[] representationFiles = CheckRepPlotRenderer.RenderRepresentation(
                    data, representationBase, options, cancellationToken)
                .Prepend(contaminationFile)
                .ToArray();

            progress?.Report(new AlignmentProgress(
                100, $"Created {representationFiles.Length:N0} QC graph(s).",
                AlignmentStage.Complete));

            return OperationResult.Success("Representation QC complete.", representationFiles);
        }, cancellationToken).ConfigureAwait(false);
    }

    private static CountTableValidation Validate(
        string filePath,
        IProgress<AlignmentProgress>? progress,
        CancellationToken cancellationToken)
    {
        var errors = new List<string>();

        // A blank or missing path gives an invalid result with zero counts and no load attempt;
        // the path is returned as given rather than made absolute.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            errors.Add("The count table file does not exist.");
            return new CountTableValidation(
                filePath, false, 0, 0, 0, errors);
        }

        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            var data = CountTable.Load(filePath, mergePools: false);

            // An empty table is an error, but indexes and subpools are still counted and returned.
            if (data.Entries.Count == 0)
            {
                errors.Add("The count table contains no data rows.");
            }

            int indexes = data.TotalReadsByIndex.Count;
            int subpools = data.ReferenceNamesBySubpool.Count;

            if (progress is not null)
            {
                // The report is at 100 either way; when invalid its message is the first error.
                progress.Report(new AlignmentProgress(
                    100,
                    errors.Count == 0
                        ? $"Validated {data.Entries.Count:N0} count rows across " +
                          $"{indexes:N0} index(es)."
                        : errors[0],
                    AlignmentStage.Validating));
            }

            return new CountTableValidation(
                Path.GetFullPath(filePath),
                errors.Count == 0,
                data.Entries.Count,
                indexes,
                subpools,
                errors);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or FormatException)
        {
            // Only IO, invalid-data and format exceptions become validation errors; cancellation
            // and any other exception propagate to the caller.
            errors.Add(ex.Message);
            return new CountTableValidation(
                filePath, false, 0, 0, 0, errors);
        }
    }
}
