/*
 * Holds the desktop window's bindable state and runs analysis commands against the Core services.
 * The Load methods validate a reference library, FASTQ folder or count table and store validity
 * flags, and the CanRun properties combine those flags with IsBusy and, for the advanced tools,
 * with file-system checks on the bound paths. Every command goes through RunOperationAsync, which
 * allows one operation at a time and owns the cancellation source. On success it replaces
 * ResultFiles with the result's outputs, and on failure, cancellation or an exception it reports
 * to ActivityTitle, ResultSummary and the log. Some commands chain a follow-up load after success,
 * and progress reports flow through a fresh Progress instance per call.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LibraryAligner.Core;

namespace LibraryAligner.App;

/// <summary>
/// Presentation state and command orchestration for the platform-independent desktop shell.
/// UI controls supply paths and options, call asynchronous commands, and bind readiness,
/// progress, status, and result state so no operation blocks the Avalonia UI thread.
/// </summary>
public sealed class MainWindowViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Services are created in place, and the Counts and Cutting services built in the constructor
    /// receive these same reference and FASTQ service instances.
    /// </summary>
    private readonly IReferenceLibraryService _referenceService = new ReferenceLibraryService();
    private readonly IFastqService _fastqService = new FastqService(null);
    private readonly ICountsService _countsService;
    private readonly ICheckRepService _checkRepService = new CheckRepService();
    private readonly ICuttingService _cuttingService;
    private readonly IExportService _exportService = new ExportService();
    private readonly IStarsAnalysisService _starsService = new StarsAnalysisService();
    private readonly IProteinAlignmentService _proteinService = new ProteinAlignmentService();
    private readonly IDemultiplexingService _demultiplexingService = new DemultiplexingService();
    private readonly IOffTargetAnalysisService _offTargetService = new OffTargetAnalysisService();
    private readonly IDistanceClusteringService _distanceService = new DistanceClusteringService();
    private readonly ILegacyUtilityService _legacyUtilityService = new LegacyUtilityService();
    private readonly string _examplesRoot;
    /// <summary>
    /// Non-null only while RunOperationAsync is running an operation; it creates and disposes the
    /// source, so Cancel does nothing when idle.
    /// </summary>
    private CancellationTokenSource? _operationCancellation;
    /// <summary>
    /// These three flags are written only from validation results, without notification, so each
    /// writer calls RaiseAvailability afterwards to refresh the gates.
    /// </summary>
    private bool _referenceValid;
    private bool _fastqValid;
    private bool _countTableValid;
    private bool _isBusy;
    private int _progressPercent;
    private int _demultiplexMismatchesAllowed;
    private string _referenceLibraryPath = string.Empty;
    private string _referenceStatus = "No reference library loaded";
    private string _fastqFolderPath = string.Empty;
    private string _fastqStatus = "No FASTQ folder loaded";
    private string _countTablePath = string.Empty;
    private string _countTableStatus = "No count table loaded";
    private string _activityTitle = "Ready";
    private string _activityLog = "Load inputs to begin.\n";
    private string _resultSummary = "Completed result files will appear here.";
    private string _acquisitionUrl = string.Empty;
    private string _acquisitionDestination = string.Empty;
    private string _starsResultsFile = string.Empty;
    /// <summary>
    /// Starts as "0", so the reference-index check in CanRunStars already passes before the user
    /// types anything.
    /// </summary>
    private string _starsReferenceIndex = "0";
    private string _starsSampleBefore = string.Empty;
    private string _starsSampleAfter = string.Empty;
    private string _proteinReferenceFolder = string.Empty;
    private string _proteinSequenceFolder = string.Empty;
    private string _demultiplexSourceFolder = string.Empty;
    private string _demultiplexOutputFolder = string.Empty;
    private string _offTargetSequenceFile = string.Empty;
    private string _offTargetGuideSequence = string.Empty;
    private bool _offTargetSeriesOfSequences = true;
    private string _distanceSequenceFile = string.Empty;
    private string _combineResultsFolder = string.Empty;
    private string _splitResultsFile = string.Empty;
    private string _umiInputFolder = string.Empty;

    /// <summary>
    /// Replaced wholesale after each successful operation; Clear and Add do not raise CanExport, so
    /// RunOperationAsync raises it explicitly.
    /// </summary>
    public ObservableCollection<string> ResultFiles { get; } = [];

    public MainWindowViewModel(string? examplesRoot = null)
    {
        _countsService = new CountsService(_referenceService, _fastqService);
        _cuttingService = new CuttingService(_referenceService, _fastqService);
        // Without an argument, example inputs are looked up in an Examples folder beside the
        // application binaries.
        _examplesRoot = examplesRoot ?? Path.Combine(AppContext.BaseDirectory, "Examples");
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string ReferenceLibraryPath { get => _referenceLibraryPath; private set => Set(ref _referenceLibraryPath, value); }
    public string ReferenceStatus { get => _referenceStatus; private set => Set(ref _referenceStatus, value); }
    public string FastqFolderPath { get => _fastqFolderPath; private set => Set(ref _fastqFolderPath, value); }
    public string FastqStatus { get => _fastqStatus; private set => Set(ref _fastqStatus, value); }
    public string CountTablePath { get => _countTablePath; private set => Set(ref _countTablePath, value); }
    public string CountTableStatus { get => _countTableStatus; private set => Set(ref _countTableStatus, value); }
    /// <summary>
    /// Availability is re-announced only when the value actually changes, because Set returns false
    /// for an equal value.
    /// </summary>
    public bool IsBusy { get => _isBusy; private set { if (Set(ref _isBusy, value)) RaiseAvailability(); } }
    public int ProgressPercent { get => _progressPercent; private set => Set(ref _progressPercent, value); }
    public string ActivityTitle { get => _activityTitle; private set => Set(ref _activityTitle, value); }
    public string ActivityLog { get => _activityLog; private set => Set(ref _activityLog, value); }
    public string ResultSummary { get => _resultSummary; private set => Set(ref _resultSummary, value); }
    public string AcquisitionUrl { get => _acquisitionUrl; set => Set(ref _acquisitionUrl, value); }
    public string AcquisitionDestination { get => _acquisitionDestination; set => Set(ref _acquisitionDestination, value); }
    public string StarsResultsFile { get => _starsResultsFile; set => Set(ref _starsResultsFile, value); }
    public string StarsReferenceIndex { get => _starsReferenceIndex; set => Set(ref _starsReferenceIndex, value); }
    public string StarsSampleBefore { get => _starsSampleBefore; set => Set(ref _starsSampleBefore, value); }
    public string StarsSampleAfter { get => _starsSampleAfter; set => Set(ref _starsSampleAfter, value); }
    public string ProteinReferenceFolder { get => _proteinReferenceFolder; set => Set(ref _proteinReferenceFolder, value); }
    public string ProteinSequenceFolder { get => _proteinSequenceFolder; set => Set(ref _proteinSequenceFolder, value); }
    public string DemultiplexSourceFolder { get => _demultiplexSourceFolder; set => Set(ref _demultiplexSourceFolder, value); }
    public string DemultiplexOutputFolder { get => _demultiplexOutputFolder; set => Set(ref _demultiplexOutputFolder, value); }
    public int DemultiplexMismatchesAllowed
    {
        get => _demultiplexMismatchesAllowed;
        // The stored value is clamped before comparison, so 7 stores 5 and -2 stores 0; setting 9
        // while already 5 raises no notification.
        set => Set(ref _demultiplexMismatchesAllowed, Math.Clamp(value, 0, 5));
    }
    public string OffTargetSequenceFile { get => _offTargetSequenceFile; set => Set(ref _offTargetSequenceFile, value); }
    public string OffTargetGuideSequence { get => _offTargetGuideSequence; set => Set(ref _offTargetGuideSequence, value); }
    public bool OffTargetSeriesOfSequences { get => _offTargetSeriesOfSequences; set => Set(ref _offTargetSeriesOfSequences, value); }
    public string DistanceSequenceFile { get => _distanceSequenceFile; set => Set(ref _distanceSequenceFile, value); }
    public string CombineResultsFolder { get => _combineResultsFolder; set => Set(ref _combineResultsFolder, value); }
    public string SplitResultsFile { get => _splitResultsFile; set => Set(ref _splitResultsFile, value); }
    public string UmiInputFolder { get => _umiInputFolder; set => Set(ref _umiInputFolder, value); }
    /// <summary>
    /// Computed on every read with no backing field; bindings learn of changes only through
    /// RaiseAvailability, RaiseAdvancedAvailability or Set.
    /// </summary>
    public bool CanRunCounts => _referenceValid && _fastqValid && !IsBusy;
    public bool CanRunCutting => _referenceValid && _fastqValid && !IsBusy;
    public bool CanRunCheckRep => _countTableValid && !IsBusy;
    public bool CanCancel => IsBusy;
    public bool CanExport => ResultFiles.Count > 0 && !IsBusy;
    public bool CanUseFastqTools => _fastqValid && !IsBusy;
    public bool CanAcquire => !IsBusy
        && Uri.TryCreate(AcquisitionUrl, UriKind.Absolute, out _)
        && !string.IsNullOrWhiteSpace(AcquisitionDestination);
    /// <summary>
    /// File.Exists runs each time the gate is read, so a file created after the last notification
    /// is not seen until the next one.
    /// </summary>
    public bool CanRunStars => !IsBusy
        && File.Exists(StarsResultsFile)
        && !string.IsNullOrWhiteSpace(StarsReferenceIndex)
        && !string.IsNullOrWhiteSpace(StarsSampleBefore)
        && !string.IsNullOrWhiteSpace(StarsSampleAfter);
    public bool CanRunProteinAlignment => !IsBusy
        && Directory.Exists(ProteinReferenceFolder)
        && Directory.Exists(ProteinSequenceFolder);
    public bool CanRunDemultiplexing => !IsBusy
        && Directory.Exists(DemultiplexSourceFolder)
        && Directory.Exists(DemultiplexOutputFolder);
    public bool CanRunOffTarget => !IsBusy
        && File.Exists(OffTargetSequenceFile)
        && !string.IsNullOrWhiteSpace(OffTargetGuideSequence);
    public bool CanRunDistanceClustering => !IsBusy && File.Exists(DistanceSequenceFile);
    public bool CanRunCombineResults => !IsBusy && Directory.Exists(CombineResultsFolder);
    public bool CanRunSplitResults => !IsBusy && File.Exists(SplitResultsFile);
    public bool CanRunUmiCounting => !IsBusy && Directory.Exists(UmiInputFolder);

    public async Task LoadReferenceAsync(string? path)
    {
        // The path and a validating status are shown before the await, so the UI reflects the
        // selection while validation runs.
        ReferenceLibraryPath = path!;
        ReferenceStatus = "Validating…";
        var validation = await _referenceService.ValidateAsync(path!, CreateProgress());
        _referenceValid = validation.IsValid;
        // Valid libraries show an N0-formatted count, e.g. 12345 as "12,345" in an English
        // culture; otherwise the first reported error, or a generic message if none.
        ReferenceStatus = validation.IsValid
            ? $"{validation.SequenceCount:N0} valid guide sequences"
            : validation.Errors.FirstOrDefault() ?? "Reference library is invalid";
        RaiseAvailability();
    }

    public async Task LoadFastqFolderAsync(string? path)
    {
        FastqFolderPath = path!;
        FastqStatus = "Inspecting…";
        var validation = await _fastqService.ValidateFolderAsync(path!, CreateProgress());
        _fastqValid = validation.IsValid;
        FastqStatus = validation.IsValid ? $"{validation.Files.Count:N0} sequencing file(s)" : validation.Errors.FirstOrDefault() ?? "FASTQ folder is invalid";
        RaiseAvailability();
    }

    public async Task LoadCountTableAsync(string? path)
    {
        CountTablePath = path!;
        CountTableStatus = "Validating…";
        var validation = await _checkRepService.ValidateAsync(path!, CreateProgress());
        _countTableValid = validation.IsValid;
        // A valid table yields a line such as "480 rows · 2 index(es) · 3 subpool(s)", with each
        // count N0-formatted.
        CountTableStatus = validation.IsValid
            ? $"{validation.RowCount:N0} rows · {validation.IndexCount:N0} index(es) · {validation.SubpoolCount:N0} subpool(s)"
            : validation.Errors.FirstOrDefault() ?? "Count table is invalid";
        RaiseAvailability();
    }

    public async Task LoadCountsExampleAsync()
    {
        // Loads run one after another, so each status and flag is final before the next begins and
        // before the log entry is added.
        await LoadReferenceAsync(Path.Combine(_examplesRoot, "ReferenceLibrary", "ExampleLibrary.txt"));
        await LoadFastqFolderAsync(Path.Combine(_examplesRoot, "FastQ"));
        await LoadCountTableAsync(Path.Combine(_examplesRoot, "CountTable", "ExampleCountTable.txt"));
        AppendLog("Loaded the deterministic Counts workflow and multi-subpool QC examples.");
    }

    public async Task LoadCuttingExampleAsync()
    {
        var root = Path.Combine(_examplesRoot, "Cutting");
        await LoadReferenceAsync(Path.Combine(root, "ReferenceLibrary", "ExampleCuttingLibrary.txt"));
        await LoadFastqFolderAsync(Path.Combine(root, "FastQ"));
        // The cutting example ships no count table, so the current one is cleared and marked
        // invalid, keeping CheckRep disabled until Counts produces one.
        CountTablePath = string.Empty;
        CountTableStatus = "Run Counts to create a cutting count table";
        _countTableValid = false;
        RaiseAvailability();
        AppendLog("Loaded the deterministic cutting example.");
    }

    /// <summary>
    /// The success callback looks for an output named ref_long.txt, compared case-insensitively,
    /// and loads it as the count table, which can enable CheckRep; if none exists the current count
    /// table stays.
    /// </summary>
    public Task RunCountsAsync() => RunOperationAsync(
        "Counting reads",
        token => _countsService.RunAsync(new CountsRequest(ReferenceLibraryPath, FastqFolderPath, null), CreateProgress(), token),
        async result =>
        {
            var refLongPath = result.OutputFiles.FirstOrDefault(path =>
                Path.GetFileName(path).Equals("ref_long.txt", StringComparison.OrdinalIgnoreCase));
            if (refLongPath is not null) await LoadCountTableAsync(refLongPath);
        });

    public Task RunCheckRepAsync()
    {
        var output = Path.Combine(Path.GetDirectoryName(CountTablePath) ?? AppContext.BaseDirectory, "CheckRep");
        return RunOperationAsync(
            "Creating representation QC",
            token => _checkRepService.RunAsync(new CheckRepRequest(CountTablePath, output, null), CreateProgress(), token),
            null);
    }

    public Task RunCuttingAsync() => RunOperationAsync(
        "Calculating cutting outcomes",
        token => _cuttingService.RunAsync(new CuttingRequest(ReferenceLibraryPath, FastqFolderPath, null), CreateProgress(), token),
        null);

    public Task PrepareFastqAsync() => RunOperationAsync(
        "Preparing FASTQ files",
        async token =>
        {
            // The prepared file list is wrapped in a success result, so the prepared files become
            // the new ResultFiles.
            var files = await _fastqService.PrepareFolderAsync(FastqFolderPath, CreateProgress(), token);
            return OperationResult.Success("FASTQ preparation complete.", files);
        },
        async _ => await LoadFastqFolderAsync(FastqFolderPath));

    public Task JoinReadsAsync() => RunOperationAsync(
        "Joining paired reads",
        token => _fastqService.JoinPairedReadsAsync(FastqFolderPath, CreateProgress(), token),
        async _ => await LoadFastqFolderAsync(FastqFolderPath));

    public Task AcquireFastqAsync() => RunOperationAsync(
        "Retrieving FASTQ files",
        async token =>
        {
            // new Uri throws on text that is not a valid URI; because this runs inside the
            // operation delegate, RunOperationAsync reports it under "Needs attention".
            var request = new FastqAcquisitionRequest(new Uri(AcquisitionUrl), AcquisitionDestination);
            var acquisition = await _fastqService.AcquireAsync(request, CreateProgress(), token);
            return OperationResult.Success("FASTQ retrieval and preparation complete.", acquisition.PreparedFiles);
        },
        async result =>
        {
            // The FASTQ folder becomes the directory of the first prepared file; with no prepared
            // files the current folder is kept.
            var first = result.OutputFiles.FirstOrDefault();
            if (first is not null)
                await LoadFastqFolderAsync(Path.GetDirectoryName(first));
        });

    public Task ExportAsync(string destinationFolder) => RunOperationAsync(
        "Exporting results",
        token => _exportService.ExportAsync(ResultFiles, destinationFolder, CreateProgress(), token),
        null);

    public Task RunStarsAsync() => RunOperationAsync(
        "Running STARS analysis",
        token => _starsService.RunAsync(
            new StarsAnalysisRequest(StarsResultsFile, StarsReferenceIndex, StarsSampleBefore, StarsSampleAfter),
            CreateProgress(),
            token),
        null);

    public Task RunProteinAlignmentAsync() => RunOperationAsync(
        "Running protein alignment",
        token => _proteinService.RunAsync(
            new ProteinAlignmentRequest(ProteinReferenceFolder, ProteinSequenceFolder),
            CreateProgress(),
            token),
        null);

    public Task RunDemultiplexingAsync() => RunOperationAsync(
        "Demultiplexing FASTQ reads",
        token => _demultiplexingService.RunAsync(
            new DemultiplexingRequest(
                DemultiplexSourceFolder,
                DemultiplexOutputFolder,
                DemultiplexMismatchesAllowed),
            CreateProgress(),
            token),
        null);

    public Task RunOffTargetAnalysisAsync() => RunOperationAsync(
        "Running off-target analysis",
        token => _offTargetService.RunAsync(
            new OffTargetAnalysisRequest(
                OffTargetSequenceFile,
                OffTargetGuideSequence,
                OffTargetSeriesOfSequences,
                null),
            CreateProgress(),
            token),
        null);

    public Task RunDistanceClusteringAsync() => RunOperationAsync(
        "Calculating sequence distances",
        token => _distanceService.RunAsync(new DistanceClusteringRequest(DistanceSequenceFile, null), CreateProgress(), token),
        null);

    public Task RunCombineResultsAsync() => RunOperationAsync(
        "Combining result files",
        token => _legacyUtilityService.CombineResultFilesAsync(CombineResultsFolder, CreateProgress(), token),
        null);

    public Task RunSplitResultsAsync() => RunOperationAsync(
        "Splitting aligned results",
        token => _legacyUtilityService.SplitAlignedResultsAsync(SplitResultsFile, CreateProgress(), token),
        null);

    public Task RunUmiCountingAsync() => RunOperationAsync(
        "Counting UMIs",
        token => _legacyUtilityService.CountUmisAsync(UmiInputFolder, CreateProgress(), token),
        null);

    /// <summary>
    /// Only signals the token; the run ends as cancelled when the service observes it and throws
    /// OperationCanceledException.
    /// </summary>
    public void Cancel() => _operationCancellation?.Cancel();

    public void OpenResultFolder()
    {
        // Opens the folder holding the first result file through the shell, or the path itself
        // when it has no directory part.
        var first = ResultFiles.FirstOrDefault();
        if (first is null) return;
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.GetDirectoryName(first) ?? first)
        {
            UseShellExecute = true
        });
    }

    /// <summary>
    /// The central pipeline behind every command; onSuccess runs only for a succeeded result and
    /// inside the same try, so its exceptions are reported like the operation's.
    /// </summary>
    private async Task RunOperationAsync(
        string title,
        Func<CancellationToken, Task<OperationResult>> operation,
        Func<OperationResult, Task>? onSuccess = null)
    {
        // The check and the setting of IsBusy happen before the first await, so a second command
        // arriving meanwhile returns at once.
        if (IsBusy) return;
        // The source is created before IsBusy is set, so it already exists when CanCancel turns
        // true and a Cancel call can reach it.
        _operationCancellation = new CancellationTokenSource();
        IsBusy = true;
        ProgressPercent = 0;
        ActivityTitle = title;
        AppendLog($"{title} started.");
        try
        {
            // The delegate is invoked here, so any CreateProgress call inside it captures the
            // current synchronization context and its reports are posted back there.
            var result = await operation(_operationCancellation.Token);
            // On an unsuccessful result the previous ResultFiles are kept, and ActivityTitle keeps
            // the last progress message.
            if (!result.Succeeded)
            {
                ResultSummary = result.Summary;
                AppendLog($"Operation stopped: {result.Summary}");
                return;
            }
            ResultFiles.Clear();
            foreach (var path in result.OutputFiles) ResultFiles.Add(path);
            ResultSummary = $"{result.Summary} {result.OutputFiles.Count:N0} file(s) ready.";
            // CanExport depends on ResultFiles.Count, which the collection edits above do not
            // announce.
            OnPropertyChanged(nameof(CanExport));
            // IsBusy is still true here, so follow-up loads finish before any command can start
            // again.
            if (onSuccess is not null) await onSuccess(result);
        }
        catch (OperationCanceledException)
        {
            ActivityTitle = "Cancelled";
            AppendLog("Operation cancelled.");
        }
        catch (Exception exception)
        {
            ActivityTitle = "Needs attention";
            ResultSummary = exception.Message;
            AppendLog($"Error: {exception.Message}");
        }
        finally
        {
            // Clearing IsBusy re-announces every gate; the source is disposed and cleared so
            // Cancel becomes a no-op again.
            IsBusy = false;
            _operationCancellation!.Dispose();
            _operationCancellation = null;
        }
    }

    /// <summary>
    /// A new reporter per call; each update overwrites the percent and title and appends the
    /// message to the log.
    /// </summary>
    private IProgress<AlignmentProgress> CreateProgress() => new Progress<AlignmentProgress>(update =>
    {
        ProgressPercent = update.Percent;
        ActivityTitle = update.Message;
        AppendLog(update.Message);
    });

    private void AppendLog(string message)
    {
        // Each entry is prefixed with the local time as HH:mm:ss and ends with a newline.
        ActivityLog = $"{ActivityLog}[{DateTime.Now:HH:mm:ss}] {message}\n";
        // Keeps only the last 24,000 characters, so a 24,050-character log loses its first 50 and
        // may begin mid-line; this raises a second change notification.
        if (ActivityLog.Length > 24_000) ActivityLog = ActivityLog[^24_000..];
    }

    /// <summary>
    /// Called after validity flags or IsBusy change, since every gate below depends on one of them.
    /// </summary>
    private void RaiseAvailability()
    {
        OnPropertyChanged(nameof(CanRunCounts));
        OnPropertyChanged(nameof(CanRunCutting));
        OnPropertyChanged(nameof(CanRunCheckRep));
        OnPropertyChanged(nameof(CanCancel));
        OnPropertyChanged(nameof(CanExport));
        OnPropertyChanged(nameof(CanUseFastqTools));
        OnPropertyChanged(nameof(CanAcquire));
        RaiseAdvancedAvailability();
    }

    /// <summary>
    /// Split out so that edits to an advanced tool's input, handled in Set, refresh only these
    /// gates.
    /// </summary>
    private void RaiseAdvancedAvailability()
    {
        OnPropertyChanged(nameof(CanRunStars));
        OnPropertyChanged(nameof(CanRunProteinAlignment));
        OnPropertyChanged(nameof(CanRunDemultiplexing));
        OnPropertyChanged(nameof(CanRunOffTarget));
        OnPropertyChanged(nameof(CanRunDistanceClustering));
        OnPropertyChanged(nameof(CanRunCombineResults));
        OnPropertyChanged(nameof(CanRunSplitResults));
        OnPropertyChanged(nameof(CanRunUmiCounting));
    }

    private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null!)
    {
        // Equal values, compared by EqualityComparer default and therefore ordinally for strings,
        // return false and raise nothing.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        // CanAcquire depends on these two inputs, so it is re-announced whenever either changes.
        if (propertyName is nameof(AcquisitionUrl) or nameof(AcquisitionDestination))
            OnPropertyChanged(nameof(CanAcquire));
        // Only inputs that some advanced gate reads are listed; the mismatch count and the series
        // flag affect no gate.
        if (propertyName is nameof(StarsResultsFile) or nameof(StarsReferenceIndex)
            or nameof(StarsSampleBefore) or nameof(StarsSampleAfter)
            or nameof(ProteinReferenceFolder) or nameof(ProteinSequenceFolder)
            or nameof(DemultiplexSourceFolder) or nameof(DemultiplexOutputFolder)
            or nameof(OffTargetSequenceFile) or nameof(OffTargetGuideSequence)
            or nameof(DistanceSequenceFile)
            or nameof(CombineResultsFolder) or nameof(SplitResultsFile) or nameof(UmiInputFolder))
            RaiseAdvancedAvailability();
        return true;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
