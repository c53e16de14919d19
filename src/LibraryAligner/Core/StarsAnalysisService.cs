/*
 * Checks a STARS analysis request against its results table, then runs the STARS engine through
 * LegacyOperationRunner and returns the table the engine writes. Validation reads the header for
 * sample columns and scans the rows for the reference index before any engine work starts. The
 * engine call runs inside a delegate that is given the caller's progress and token, and the run
 * succeeds only if the output file exists afterwards.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LibraryAligner.Core;

public sealed class StarsAnalysisService : IStarsAnalysisService
{
    public async Task<OperationResult> RunAsync(
        StarsAnalysisRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var validationError = ValidateRequest(request);
        if (validationError != null)
        {
            return OperationResult.Failure(validationError);
        }

        // The suffix is appended to the whole path string, so "run/out.txt" yields
        // "run/out.txtSTARS.txt".
        var output = request.ResultsFile + "STARS.txt";
        return await LegacyOperationRunner.RunAsync(AlignmentStage.StarsAnalysis, progress, cancellationToken, () =>
        {
            LegacyProgress.Report("Running STARS depletion analysis…", 10);
            Library_Aligner.Accessories.Start_STARS_Analysis(
                request.ResultsFile,
                request.ReferenceIndex,
                request.SampleBefore,
                request.SampleAfter);
            // Cancellation is checked only after the engine call returns, so a cancelled run still
            // waits for the engine to finish.
            cancellationToken.ThrowIfCancellationRequested();

            // Success is judged by whether the output file exists, not by anything the engine call
            // returns.
            if (!File.Exists(output))
            {
                return OperationResult.Failure("The STARS engine completed without creating its result table.");
            }

            LegacyProgress.Report("STARS analysis complete.", 100);
            return OperationResult.Success("STARS analysis complete.", [output]);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when every check passes, otherwise the message of the first failing check; the
    /// field checks run before the table is opened.
    /// </summary>
    private static string? ValidateRequest(StarsAnalysisRequest request)
    {
        if (!File.Exists(request.ResultsFile))
        {
            return "The STARS results table does not exist.";
        }
        if (string.IsNullOrWhiteSpace(request.ReferenceIndex))
        {
            return "A reference index is required.";
        }
        if (string.IsNullOrWhiteSpace(request.SampleBefore) || string.IsNullOrWhiteSpace(request.SampleAfter))
        {
            return "Before and after sample names are required.";
        }
        if (request.SampleBefore.Equals(request.SampleAfter, StringComparison.Ordinal))
        {
            return "Before and after must identify different samples.";
        }

        using var reader = File.OpenText(request.ResultsFile);
        var header = (reader.ReadLine() ?? string.Empty).Split('\t');
        // Samples start at the eighth column, so a nine-column header yields two sample names from
        // columns eight and nine.
        if (header.Length <= 7)
        {
            return "The STARS table does not contain the expected result and sample columns.";
        }

        var samples = header[7..];
        if (!samples.Contains(request.SampleBefore, StringComparer.Ordinal))
        {
            return $"The before sample '{request.SampleBefore}' is not present in the table.";
        }
        if (!samples.Contains(request.SampleAfter, StringComparer.Ordinal))
        {
            return $"The after sample '{request.SampleAfter}' is not present in the table.";
        }

        var referenceFound = false;
        // Only the first field of each data row is compared, ordinally, and the scan stops at the
        // first match; a table with no data rows fails here.
        while (reader.ReadLine() is { } line)
        {
            var fields = line.Split('\t');
            if (fields.Length > 0 && fields[0].Equals(request.ReferenceIndex, StringComparison.Ordinal))
            {
                referenceFound = true;
                break;
            }
        }

        return referenceFound ? null : $"Reference index '{request.ReferenceIndex}' is not present in the table.";
    }
}
