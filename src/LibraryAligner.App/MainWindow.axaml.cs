using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;

namespace LibraryAligner.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Every handler forwards to this view model, and the view model also serves as the DataContext
    /// for bindings. Picker results are passed in as plain local path strings, never as storage
    /// items.
    /// </summary>
    private readonly MainWindowViewModel _viewModel;

    /// <summary>
    /// The parameterless constructor lets the window be created without arguments, such as from
    /// markup or the designer, with a fresh view model.
    /// </summary>
    public MainWindow()
        : this(new MainWindowViewModel())
    {
    }

    public MainWindow(MainWindowViewModel viewModel)
    {
        // Checked before InitializeComponent so a null view model fails before any control exists
        // or binding runs.
        ArgumentNullException.ThrowIfNull(viewModel);

        _viewModel = viewModel;
        InitializeComponent();
        CountsResultList.ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildCountsResultItem());
        AdvancedResultList.ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildAdvancedResultItem());
        // DataContext is set after InitializeComponent, once the controls loaded from markup exist
        // to receive it.
        DataContext = _viewModel;
    }

    /// <summary>
    /// async void is required by the event signature, so an exception thrown here is not returned
    /// to a caller and surfaces through the UI dispatcher instead. The same holds for every handler
    /// below that awaits the view model.
    /// </summary>
    private async void BrowseReference_Click(object? sender, RoutedEventArgs e)
    {
        // The picker returns an empty list when the user cancels, so FirstOrDefault yields null.
        // TryGetLocalPath also yields null for items with no file system path, and both cases end
        // in the null check below without loading anything.
        var file = (await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Load reference library",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("Reference libraries")
                {
                    // The reference library filter lists both tab-delimited and FASTA extensions.
                    // FilePickerFileTypes.All stays as a second entry so files with other
                    // extensions can still be picked.
                    Patterns = ["*.txt", "*.tsv", "*.fa", "*.fasta", "*.fna"]
                },
                FilePickerFileTypes.All
            ]
        })).FirstOrDefault()?.TryGetLocalPath();

        if (file is not null)
        {
            await _viewModel.LoadReferenceAsync(file);
        }
    }

    private async void BrowseFastq_Click(object? sender, RoutedEventArgs e)
    {
        // Null means the dialog was cancelled or the folder has no local path, and the load is
        // skipped.
        var folder = await PickFolderAsync("Load FASTQ folder");

        if (folder is not null)
        {
            await _viewModel.LoadFastqFolderAsync(folder);
        }
    }

    private async void BrowseCountTable_Click(object? sender, RoutedEventArgs e)
    {
        var file = (await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Load count table",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("Tab-delimited count tables")
                {
                    Patterns = ["*.txt", "*.tsv"]
                },
                FilePickerFileTypes.All
            ]
        })).FirstOrDefault()?.TryGetLocalPath();

        if (file is not null)
        {
            await _viewModel.LoadCountTableAsync(file);
        }
    }

    private async void LoadCountsExample_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.LoadCountsExampleAsync();
    }

    private async void LoadCuttingExample_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.LoadCuttingExampleAsync();
    }

    private async void RunCounts_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunCountsAsync();
    }

    private async void RunCheckRep_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunCheckRepAsync();
    }

    private async void RunCutting_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunCuttingAsync();
    }

    private async void PrepareFastq_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.PrepareFastqAsync();
    }

    private async void JoinReads_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.JoinReadsAsync();
    }

    private async void AcquireFastq_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.AcquireFastqAsync();
    }

    private async void BrowseAcquisitionDestination_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Choose FASTQ destination");

        if (folder is not null)
        {
            // Only the property is set here; nothing runs until acquisition is started separately.
            // The same applies to the other browse handlers that assign a property without
            // awaiting a view model call.
            _viewModel.AcquisitionDestination = folder;
        }
    }

    private async void Export_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Export Library Aligner results");

        if (folder is not null)
        {
            await _viewModel.ExportAsync(folder);
        }
    }

    private void OpenResultFolder_Click(object? sender, RoutedEventArgs e)
    {
        _viewModel.OpenResultFolder();
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        // Runs synchronously with no await, so a click here can be handled while another handler
        // is still awaiting a running job.
        _viewModel.Cancel();
    }

    private async void BrowseStarsResults_Click(object? sender, RoutedEventArgs e)
    {
        var file = await PickFileAsync("Load STARS result table", new FilePickerFileType("Tab-delimited result tables")
        {
            Patterns = ["*.txt", "*.tsv"]
        });

        if (file is not null)
        {
            _viewModel.StarsResultsFile = file;
        }
    }

    private async void BrowseProteinReference_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Choose protein reference folder");
        if (folder is not null)
        {
            _viewModel.ProteinReferenceFolder = folder;
        }
    }

    private async void BrowseProteinSequences_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Choose protein sequence folder");
        if (folder is not null)
        {
            _viewModel.ProteinSequenceFolder = folder;
        }
    }

    private async void BrowseDemultiplexSource_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Choose demultiplexing source folder");
        if (folder is not null)
        {
            _viewModel.DemultiplexSourceFolder = folder;
        }
    }

    private async void BrowseDemultiplexOutput_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Choose demultiplexing output folder");
        if (folder is not null)
        {
            _viewModel.DemultiplexOutputFolder = folder;
        }
    }

    private async void BrowseOffTargetSequence_Click(object? sender, RoutedEventArgs e)
    {
        var file = await PickFileAsync("Load off-target sequence file", new FilePickerFileType("Sequence files")
        {
            Patterns = ["*.fa", "*.fasta", "*.fna", "*.txt"]
        });

        if (file is not null)
        {
            _viewModel.OffTargetSequenceFile = file;
        }
    }

    private async void BrowseDistanceSequences_Click(object? sender, RoutedEventArgs e)
    {
        var file = await PickFileAsync("Load sequence list", new FilePickerFileType("Sequence lists")
        {
            Patterns = ["*.txt", "*.tsv"]
        });

        if (file is not null)
        {
            _viewModel.DistanceSequenceFile = file;
        }
    }

    private async void BrowseCombineResultsFolder_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Choose result folder to combine");
        if (folder is not null)
        {
            _viewModel.CombineResultsFolder = folder;
        }
    }

    private async void BrowseSplitResultsFile_Click(object? sender, RoutedEventArgs e)
    {
        var file = await PickFileAsync("Load aligned-results file", new FilePickerFileType("Aligned result tables")
        {
            Patterns = ["*.txt", "*.tsv"]
        });

        if (file is not null)
        {
            _viewModel.SplitResultsFile = file;
        }
    }

    private async void BrowseUmiInputFolder_Click(object? sender, RoutedEventArgs e)
    {
        var folder = await PickFolderAsync("Choose aligned-results folder for UMI counting");
        if (folder is not null)
        {
            _viewModel.UmiInputFolder = folder;
        }
    }

    private async void RunStars_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunStarsAsync();
    }

    private async void RunProteinAlignment_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunProteinAlignmentAsync();
    }

    private async void RunDemultiplexing_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunDemultiplexingAsync();
    }

    private async void RunOffTarget_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunOffTargetAnalysisAsync();
    }

    private async void RunDistanceClustering_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunDistanceClusteringAsync();
    }

    private async void RunCombineResults_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunCombineResultsAsync();
    }

    private async void RunSplitResults_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunSplitResultsAsync();
    }

    private async void RunUmiCounting_Click(object? sender, RoutedEventArgs e)
    {
        await _viewModel.RunUmiCountingAsync();
    }

    /// <summary>
    /// Shared by every folder browse handler. It returns a local path, or null when the dialog is
    /// cancelled, nothing is chosen, or the folder has no local path.
    /// </summary>
    private async Task<string?> PickFolderAsync(string title)
    {
        return (await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            AllowMultiple = false
        })).FirstOrDefault()?.TryGetLocalPath();
    }

    /// <summary>
    /// The given file type comes first so it is the listed filter, and All is always appended so
    /// any file stays selectable. It returns null on cancel or when the file has no local path.
    /// </summary>
    private async Task<string?> PickFileAsync(string title, FilePickerFileType fileType)
    {
        return (await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter =
            [
                fileType,
                FilePickerFileTypes.All
            ]
        })).FirstOrDefault()?.TryGetLocalPath();
    }
}
