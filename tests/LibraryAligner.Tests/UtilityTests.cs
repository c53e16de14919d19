using LibraryAligner.App;
using LibraryAligner.Core;

namespace LibraryAligner.Tests;

public class UtilityTests
{
    [Fact]
    public async Task CombineWritesOneHeaderAndEveryRowAndRefusesToRunTwice()
    {
        var folder = Examples.NewFolder();
        File.WriteAllText(Path.Combine(folder, "b.txt"), "Name\tReads\nB1\t2\nB2\t3\n");
        File.WriteAllText(Path.Combine(folder, "a.txt"), "Name\tReads\nA1\t1\n");
        File.WriteAllText(Path.Combine(folder, "c.txt"), "Name\tReads\nC1\t4\n");
        var viewModel = new MainWindowViewModel(Examples.Copy()) { CombineResultsFolder = folder };

        await viewModel.RunCombineResultsAsync();

        Assert.Equal(["Name\tReads", "A1\t1", "B1\t2", "B2\t3", "C1\t4"], File.ReadAllLines(Path.Combine(folder, "_Combined.txt")));
        var again = await new LegacyUtilityService().CombineResultFilesAsync(folder);
        Assert.Equal("_Combined.txt already exists. Move or rename it before combining again.", again.Summary);
    }

    [Fact]
    public async Task SplitWritesEachGuidesRowsOfRunCountsIntoSubs()
    {
        var examples = Examples.Copy();
        var viewModel = new MainWindowViewModel(examples);
        await viewModel.LoadCountsExampleAsync();
        await viewModel.RunCountsAsync();
        var resF = Path.Combine(examples, "FastQ", "res_f.txt");
        var lines = File.ReadAllLines(resF);
        viewModel.SplitResultsFile = resF;

        await viewModel.RunSplitResultsAsync();

        var subs = Path.Combine(examples, "FastQ", "Subs");
        var byGuide = lines.Skip(1).GroupBy(l => l.Split('\t')[6]).ToList();
        Assert.Equal(8, byGuide.Count);
        Assert.Equal(8, Directory.GetFiles(subs).Length);
        foreach (var guide in byGuide)
            Assert.Equal(guide.Prepend(lines[0]), File.ReadAllLines(Path.Combine(subs, guide.Key + ".txt")));
        var again = await new LegacyUtilityService().SplitAlignedResultsAsync(resF);
        Assert.Equal("The Subs output folder is not empty. Move or rename it before splitting again.", again.Summary);
    }

    [Fact]
    public async Task CountUmisListsEachIndexAndUmiWithItsReads()
    {
        const string guide = "ACGTTGCAACGGTACCTTGA";
        var folder = Examples.NewFolder();
        // Six UMIs a file, rotations of ACGTAC, so no base covers half of any UMI position.
        var umis = Enumerable.Range(0, 6).Select(i => "ACGTACACGTAC".Substring(i, 6)).ToList();
        var expected = new List<string>();
        foreach (var target in new[] { "G_1", "G_2" })
        {
            var rows = new List<string> { "Index\tOccurrences\tSequence\tLength\tRepresentsAll\tBest_Hits\tTarget" };
            foreach (var index in new[] { "S1", "S2" })
            {
                foreach (var umi in umis.Skip(index == "S1" ? 0 : 3).Take(3).OrderBy(u => u, StringComparer.Ordinal))
                {
                    rows.Add($"{index}\t2\t{umi}{guide}\t26\t0\t1\t{target}");
                    rows.Add($"{index}\t3\t{umi}{guide}T\t27\t0\t1\t{target}");
                    expected.Add($"{target}.txt\t{index}\t{umi}\t5");
                }
            }
            File.WriteAllLines(Path.Combine(folder, target + ".txt"), rows);
        }
        var viewModel = new MainWindowViewModel(Examples.Copy()) { UmiInputFolder = folder };

        await viewModel.RunUmiCountingAsync();

        Assert.Equal(expected, File.ReadAllLines(Path.Combine(folder, "UMI_Out.txt")));
    }
}
