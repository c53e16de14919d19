using LibraryAligner.App;
using LibraryAligner.Core;

namespace LibraryAligner.Tests;

public class CuttingTests
{
    /// <summary>res_cutting.txt rows by guide name: total, intact, in-frame, out-of-frame, non-informative, nearby.</summary>
    static Dictionary<string, double[]> ReadTable(string path) =>
        File.ReadAllLines(path).Skip(1).Select(l => l.Split('\t'))
            .ToDictionary(f => f[0], f => f.Skip(2).Select(double.Parse).ToArray());

    [Fact]
    public async Task RunCuttingOnTheExampleSortsEveryGuidesReadsAndDrawsThePlot()
    {
        var examples = Examples.Copy();
        var viewModel = new MainWindowViewModel(examples);
        await viewModel.LoadCuttingExampleAsync();

        await viewModel.RunCuttingAsync();

        var fastq = Path.Combine(examples, "Cutting", "FastQ");
        Assert.StartsWith("Cutting analysis complete.", viewModel.ResultSummary);
        Assert.True(new FileInfo(Path.Combine(fastq, "Cutting_Plot.png")).Length > 0);
        var rows = ReadTable(Path.Combine(fastq, "res_cutting.txt"));
        // Built as intact, 3-base deletions, 1- and 2-base deletions, substitutions.
        Assert.Equal(new[] { 22, 10 / 20d, 4 / 20d, 6 / 20d, 2 / 22d, 10 }, rows["CUT_1"]);
        Assert.Equal(new[] { 20, 6 / 18d, 6 / 18d, 6 / 18d, 2 / 20d, 12 }, rows["CUT_2"]);
        Assert.Equal(new[] { 20, 12 / 18d, 2 / 18d, 4 / 18d, 2 / 20d, 6 }, rows["CUT_3"]);
    }

    [Fact]
    public async Task ReadsWithoutAnyGuideGiveTheServicesMessage()
    {
        var examples = Examples.Copy();
        var fastq = Examples.NewFolder();
        Examples.WriteFastq(Path.Combine(fastq, "S1.fastq"), "ACGTACGTACGTACGTACGTACGTACGTAAAA", "TTTTGGGGCCCCAAAATTTTGGGGCCCCAAAA");

        var result = await new CuttingService().RunAsync(new CuttingRequest(
            Path.Combine(examples, "Cutting", "ReferenceLibrary", "ExampleCuttingLibrary.txt"), fastq));

        Assert.Equal("The cutting engine did not find enough mapped reads to calculate cutting outcomes.", result.Summary);
    }

    [Fact]
    public async Task ReverseReadsInsertionsAndMissingWildTypesAreClassified()
    {
        var random = new Random(11);
        string Amplicon(out string guide)
        {
            guide = Examples.RandomBases(random, 20);
            return Examples.RandomBases(random, 25) + guide + Examples.RandomBases(random, 35);
        }
        var x = Amplicon(out var guideX);
        var y = Amplicon(out var guideY);
        const int cut = 25 + 17;
        var folder = Examples.NewFolder();
        var fastq = Path.Combine(folder, "reads");
        Directory.CreateDirectory(fastq);
        Examples.WriteFastq(Path.Combine(fastq, "S1.fastq"),
            x, x, Examples.ReverseComplement(x),
            x[..cut] + "GCA" + x[cut..],
            Examples.ReverseComplement(x[..cut] + x[(cut + 1)..]),
            y[..cut] + y[(cut + 1)..], y[..cut] + y[(cut + 1)..]);
        File.WriteAllText(Path.Combine(folder, "lib.txt"), $"rName\tSequence\nX_1\t{guideX}\nY_1\t{guideY}\n");

        var result = await new CuttingService().RunAsync(new CuttingRequest(Path.Combine(folder, "lib.txt"), fastq));

        Assert.True(result.Succeeded, result.Summary);
        var rows = ReadTable(Path.Combine(fastq, "res_cutting.txt"));
        Assert.Equal(new[] { 5, 0.6, 0.2, 0.2, 0, 2 }, rows["X_1"]);
        Assert.Equal(new[] { 2, 0, 0, 0, 1d, 0 }, rows["Y_1"]);
    }
}
