using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using LibraryAligner.App;
using LibraryAligner.Core;

[assembly: AvaloniaTestApplication(typeof(LibraryAligner.Tests.HeadlessApp))]

namespace LibraryAligner.Tests;

public static class HeadlessApp
{
    public static Avalonia.AppBuilder BuildAvaloniaApp() =>
        Avalonia.AppBuilder.Configure<App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

public class WindowTests
{
    [AvaloniaFact]
    public async Task MainWindowOpensWithBothTabsAndItsButtonsFollowTheViewModel()
    {
        var viewModel = new MainWindowViewModel(Examples.Copy());
        var window = new MainWindow(viewModel);
        window.Show();

        Assert.Equal(2, window.GetLogicalDescendants().OfType<TabItem>().Count());
        var runCounts = window.GetLogicalDescendants().OfType<Button>().First(b => (string?)b.Content == "Run Counts");
        Assert.False(runCounts.IsEnabled);

        await viewModel.LoadCountsExampleAsync();

        Assert.True(runCounts.IsEnabled);
        window.Close();
    }
}

public class ViewModelTests
{
    [Fact]
    public async Task LoadingEachInputShowsItsCountOrItsFirstError()
    {
        var examples = Examples.Copy();
        var viewModel = new MainWindowViewModel(examples);

        await viewModel.LoadReferenceAsync(Path.Combine(examples, "ReferenceLibrary", "ExampleLibrary.txt"));
        await viewModel.LoadFastqFolderAsync(Path.Combine(examples, "FastQ"));
        await viewModel.LoadCountTableAsync(Path.Combine(examples, "CountTable", "ExampleCountTable.txt"));
        Assert.Equal("8 valid guide sequences", viewModel.ReferenceStatus);
        Assert.Equal("2 sequencing file(s)", viewModel.FastqStatus);
        Assert.Equal("24 rows · 2 index(es) · 2 subpool(s)", viewModel.CountTableStatus);
        Assert.True(viewModel.CanRunCounts && viewModel.CanRunCheckRep);

        await viewModel.LoadReferenceAsync(Path.Combine(examples, "missing.txt"));
        await viewModel.LoadFastqFolderAsync(Path.Combine(examples, "missing"));
        await viewModel.LoadCountTableAsync(Path.Combine(examples, "missing.txt"));
        Assert.Equal("The reference library file does not exist.", viewModel.ReferenceStatus);
        Assert.Equal("The FASTQ folder does not exist.", viewModel.FastqStatus);
        Assert.Equal("The count table file does not exist.", viewModel.CountTableStatus);
        Assert.False(viewModel.CanRunCounts || viewModel.CanRunCheckRep);

        var commaDecimals = Path.Combine(Examples.NewFolder(), "comma.txt");
        File.WriteAllText(commaDecimals, "rSubPool\trName\tIndex\tReads\nP\tg1\tS1\t2,5\nP\tg2\tS1\t7,5\n");
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(10, CountTable.Load(commaDecimals).TotalReadsByIndex["S1"]);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task CheckRepOnTheExampleCountTableDrawsItsGraphsAndExportNeverOverwrites()
    {
        var examples = Examples.Copy();
        var viewModel = new MainWindowViewModel(examples);
        await viewModel.LoadCountsExampleAsync();

        await viewModel.RunCheckRepAsync();

        var checkRep = Path.Combine(examples, "CountTable", "CheckRep");
        Assert.True(File.Exists(Path.Combine(checkRep, "ExampleCountTable_Contamination.png")));
        Assert.True(File.Exists(Path.Combine(checkRep, "ExampleCountTable_Representation_Plasmid.png")));
        Assert.True(File.Exists(Path.Combine(checkRep, "ExampleCountTable_Representation_Day14.png")));
        Assert.Equal(3, viewModel.ResultFiles.Count);

        var destination = Examples.NewFolder();
        File.WriteAllText(Path.Combine(destination, "ExampleCountTable_Contamination.png"), "kept");
        await viewModel.ExportAsync(destination);

        Assert.Equal("kept", File.ReadAllText(Path.Combine(destination, "ExampleCountTable_Contamination.png")));
        Assert.True(File.Exists(Path.Combine(destination, "ExampleCountTable_Contamination_2.png")));
        Assert.Equal(4, Directory.GetFiles(destination).Length);

        var workingDirectory = Environment.CurrentDirectory;
        Environment.CurrentDirectory = destination;
        try
        {
            CheckRepPlotRenderer.RenderContamination(CountTable.Load(Path.Combine(examples, "CountTable", "ExampleCountTable.txt")), "bare.png");
        }
        finally
        {
            Environment.CurrentDirectory = workingDirectory;
        }
        Assert.True(File.Exists(Path.Combine(destination, "bare.png")));
    }

    [Fact]
    public async Task PrepareFastqDecompressesIntoFastQ()
    {
        var folder = Examples.NewFolder();
        await using (var gzip = new GZipStream(File.Create(Path.Combine(folder, "S1.fastq.gz")), CompressionLevel.Fastest))
        await using (var writer = new StreamWriter(gzip))
            await writer.WriteAsync("@r1\nACGTACGT\n+\nIIIIIIII\n");
        var viewModel = new MainWindowViewModel(Examples.Copy());
        await viewModel.LoadFastqFolderAsync(folder);

        await viewModel.PrepareFastqAsync();

        Assert.Equal("@r1\nACGTACGT\n+\nIIIIIIII\n", File.ReadAllText(Path.Combine(folder, "FastQ", "S1.fastq")));
        Assert.Equal("2 sequencing file(s)", viewModel.FastqStatus);
    }

    [Fact]
    public async Task RetrieveDownloadsTheLinkedReadFilesAndLoadsTheirFolder()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://localhost:{port}/");
        server.Start();
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                var body = context.Request.Url!.AbsolutePath switch
                {
                    "/run/" => "<a href=\"A_R1.fastq.gz\">A</a> <a href='B_R1.fastq'>B</a> <a href=\"notes.txt\">notes</a> <a href='get?file=C_R1.fastq'>C</a> <a href='get?file=D_R1.fastq'>D</a>"u8.ToArray(),
                    "/run/A_R1.fastq.gz" => Gzip("@a\nACGT\n+\nIIII\n"),
                    "/run/get" => System.Text.Encoding.ASCII.GetBytes($"@{context.Request.QueryString["file"]}\nGGGG\n+\nIIII\n"),
                    _ => "@b\nTTTT\n+\nIIII\n"u8.ToArray()
                };
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        var destination = Examples.NewFolder();
        var viewModel = new MainWindowViewModel(Examples.Copy())
        {
            AcquisitionUrl = $"http://localhost:{port}/run/",
            AcquisitionDestination = destination
        };
        Assert.True(viewModel.CanAcquire);

        await viewModel.AcquireFastqAsync();

        Assert.Equal("@a\nACGT\n+\nIIII\n", File.ReadAllText(Path.Combine(destination, "FastQ", "A_R1.fastq")));
        Assert.Equal("@b\nTTTT\n+\nIIII\n", File.ReadAllText(Path.Combine(destination, "FastQ", "B_R1.fastq")));
        Assert.Equal("@D_R1.fastq\nGGGG\n+\nIIII\n", File.ReadAllText(Path.Combine(destination, "FastQ", "D_R1.fastq")));
        Assert.Equal(Path.Combine(destination, "FastQ"), viewModel.FastqFolderPath);
        Assert.Equal("4 sequencing file(s)", viewModel.FastqStatus);
    }

    [AvaloniaFact]
    public async Task CancelStopsTheRunningJobAndKeepsThePreviousResults()
    {
        var viewModel = new MainWindowViewModel(Examples.Copy());
        await viewModel.LoadCountsExampleAsync();
        await viewModel.RunCheckRepAsync();
        var previous = viewModel.ResultFiles.ToArray();

        var counts = viewModel.RunCountsAsync();
        Assert.True(viewModel.CanCancel);
        viewModel.Cancel();
        await counts;

        Assert.Contains("Operation cancelled.", viewModel.ActivityLog);
        Assert.Equal(previous, viewModel.ResultFiles);
    }

    private static byte[] Gzip(string text)
    {
        var memory = new MemoryStream();
        using (var gzip = new GZipStream(memory, CompressionLevel.Fastest))
            gzip.Write(System.Text.Encoding.ASCII.GetBytes(text));
        return memory.ToArray();
    }
}
