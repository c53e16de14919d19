using LibraryAligner.App;
using LibraryAligner.Core;

namespace LibraryAligner.Tests;

public class StarsTests
{
    [Fact]
    public async Task TheGeneWhoseGuidesLoseTheirReadsRanksFirst()
    {
        var table = Path.Combine(Examples.NewFolder(), "screen.txt");
        var rows = new List<string> { "Reference_Index\tName\tFraction_Correct\tReads_Correct\tIdentity_Second\tFraction_Second\tReads_Second\tPlasmid\tDay14" };
        var reads = new (string Guide, int Before, int After)[]
        {
            ("KEEP_1", 100, 110), ("KEEP_2", 100, 120), ("KEEP_3", 100, 105),
            ("LOST_1", 100, 10), ("LOST_2", 100, 5), ("LOST_3", 100, 12),
            ("FLAT_1", 100, 100), ("FLAT_2", 100, 95), ("FLAT_3", 100, 102),
        };
        rows.AddRange(reads.Select(r => $"0\t{r.Guide}\t0\t0\t\t0\t0\t{r.Before}\t{r.After}"));
        rows.Add("1\tOTHER_1\t0\t0\t\t0\t0\t100\t0");
        File.WriteAllLines(table, rows);
        var viewModel = new MainWindowViewModel(Examples.Copy())
        {
            StarsResultsFile = table,
            StarsSampleBefore = "Plasmid",
            StarsSampleAfter = "Day14"
        };

        await viewModel.RunStarsAsync();

        var result = File.ReadAllLines(table + "STARS.txt").Skip(1).Select(l => l.Split('\t')).ToList();
        Assert.Equal(9, result.Count);
        Assert.Equal(["LOST", "LOST", "LOST"], result.Take(3).Select(r => r[0]));
        Assert.Equal(["LOST_2", "1", "1"], new[] { result[0][1], result[0][5], result[0][6] });
        var geneScores = result.GroupBy(r => r[0]).ToDictionary(g => g.Key, g => double.Parse(g.First()[8]));
        Assert.Equal(-Math.Log10(1 / 27d), geneScores["LOST"], 9);
        Assert.True(geneScores["LOST"] > geneScores["FLAT"] && geneScores["LOST"] > geneScores["KEEP"]);

        var missing = await new StarsAnalysisService().RunAsync(new StarsAnalysisRequest(table, "0", "Day0", "Day14"));
        Assert.Equal("The before sample 'Day0' is not present in the table.", missing.Summary);
    }
}
