/*
 * Runs a cutting analysis. It validates the reference library and then the FASTQ folder, and
 * returns the first failure with its errors joined one per line. It then runs the alignment engine
 * in cutting mode and draws a plot from the cutting data left behind. The plot is written as
 * Cutting_Plot.png inside the FASTQ folder and is listed with the engine's generated files.
 * Services not passed to the constructor are created with their default implementations.
 */
using Library_Aligner;

namespace LibraryAligner.Core;

public sealed class CuttingService : ICuttingService {
    private readonly IReferenceLibraryService _referenceService;
    private readonly IFastqService _fastqService;
    private readonly AlignmentEngineRunner _engine;

    public CuttingService(
        IReferenceLibraryService? referenceService = null,
        IFastqService? fastqService = null) {
        _referenceService = referenceService ?? new ReferenceLibraryService();
        _fastqService = fastqService ?? new FastqService();
        _engine = new AlignmentEngineRunner();
    }

    public async Task<OperationResult> RunAsync(
        CuttingRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default) {
        ReferenceLibraryValidation libraryValidation = await _referenceService
            .ValidateAsync(request.ReferenceLibraryFile, progress, cancellationToken)
            .ConfigureAwait(false);
        if (!libraryValidation.IsValid)
            return OperationResult.Failure(string.Join(Environment.NewLine, libraryValidation.Errors));

        FastqFolderValidation fastqValidation = await _fastqService
            .ValidateFolderAsync(request.FastqFolder, progress, cancellationToken)
            .ConfigureAwait(false);
        if (!fastqValidation.IsValid)
            return OperationResult.Failure(string.Join(Environment.NewLine, fastqValidation.Errors));

        progress?.Report(new AlignmentProgress(0, "Calculating cutting outcomes from the FASTQ reads…", AlignmentStage.Cutting));
        (Store store, IReadOnlyList<string> generatedFiles) = await _engine
            .RunAsync(request.ReferenceLibraryFile, request.FastqFolder, request.Options, cutting: true, progress, cancellationToken)
            .ConfigureAwait(false);
        // The cutting data comes from a static member of Store, while the text check uses the
        // instance the engine returned. Both must be present, or the run fails before any plot is
        // drawn.
        Dictionary<string, Dictionary<string, object>>? cuttingData = Store._SpecModeCuttingData;
        if (cuttingData == null || cuttingData.Count == 0 || string.IsNullOrWhiteSpace(store._SpecModeCuttingText))
            return OperationResult.Failure("The cutting engine did not find enough mapped reads to calculate cutting outcomes.");

        string plotPath = Path.Combine(request.FastqFolder, "Cutting_Plot.png");
        CuttingPlotRenderer.Render(cuttingData, plotPath);
        // If the engine already listed the plot path, it appears only once, compared without
        // regard to case.
        string[] outputs = generatedFiles
            .Append(plotPath)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        progress?.Report(new AlignmentProgress(100, "Cutting analysis and plot complete.", AlignmentStage.Complete));
        return OperationResult.Success("Cutting analysis complete.", outputs);
    }
}
