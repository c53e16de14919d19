using LibraryAligner.App;
using LibraryAligner.Core;

namespace LibraryAligner.Tests;

public class OffTargetDistanceTests
{
    const string Guide = "GACCTAGTCAGGTTCAGCAT";

    static string Mutate(string sequence, params int[] positions) =>
        new(sequence.Select((b, i) => positions.Contains(i) ? (b == 'A' ? 'C' : 'A') : b).ToArray());

    [Fact]
    public async Task OffTargetListsThePlantedSitesWithTheirStrandsPositionsAndMismatches()
    {
        var random = new Random(12);
        string Background() => Examples.RandomBases(random, 30);
        var folder = Examples.NewFolder();
        var records = Path.Combine(folder, "targets.fa");
        File.WriteAllText(records,
            $">exact\n{Background()}{Guide}{Background()}\n" +
            $">two\n{Background()}\n{Mutate(Guide, 3, 15)}{Background()}\n" +
            $">reverse\n{Background()}{Examples.ReverseComplement(Mutate(Guide, 8))}{Background()}{Mutate(Guide, 1, 5, 9, 13)}\n");
        var viewModel = new MainWindowViewModel(Examples.Copy()) { OffTargetSequenceFile = records, OffTargetGuideSequence = Guide.ToLowerInvariant() };

        await viewModel.RunOffTargetAnalysisAsync();

        Assert.Equal(
            ["Name\tPosition\tStrand\tMismatches\tSite",
             $"exact\t31\t+\t0\t{Guide}",
             $"two\t31\t+\t2\t{Mutate(Guide, 3, 15)}",
             $"reverse\t31\t-\t1\t{Mutate(Guide, 8)}"],
            File.ReadAllLines(Path.Combine(folder, "targets_OffTargets.txt")));

        var single = Path.Combine(folder, "chromosome.txt");
        File.WriteAllText(single, $">chr1\n{Background()}\n{Guide}\n>ignored\n{Background()}\n");
        var result = await new OffTargetAnalysisService().RunAsync(new OffTargetAnalysisRequest(single, Guide, SeriesOfSequences: false));
        Assert.True(result.Succeeded, result.Summary);
        Assert.Equal($"chr1\t31\t+\t0\t{Guide}", File.ReadAllLines(Path.Combine(folder, "chromosome_OffTargets.txt"))[1]);

        var withN = await new OffTargetAnalysisService().RunAsync(new OffTargetAnalysisRequest(records, "GACCTNGTCA"));
        Assert.Equal("The guide must contain at least five A, C, G, or T bases.", withN.Summary);
    }

    [Fact]
    public async Task DistanceClusteringGivesTheNearIdenticalPairTheHighestOuter()
    {
        var random = new Random(13);
        var near = Examples.RandomBases(random, 40);
        var sequences = new[] { near, Mutate(near, 20), Examples.RandomBases(random, 40), Examples.RandomBases(random, 36) };
        var list = Path.Combine(Examples.NewFolder(), "list.txt");
        File.WriteAllLines(list, sequences);
        var viewModel = new MainWindowViewModel(Examples.Copy()) { DistanceSequenceFile = list };

        await viewModel.RunDistanceClusteringAsync();

        var rows = File.ReadAllLines(list + "DP2.txt");
        Assert.Equal("Seq1\tSeq2\tInner\tOuter", rows[0]);
        Assert.Equal(6, rows.Length - 1);
        var best = rows.Skip(1).Select(r => r.Split('\t')).MaxBy(f => double.Parse(f[3]))!;
        Assert.Equal([near, Mutate(near, 20)], best[..2]);

        // The pair seeds the cluster, and each other sequence keeps its combined distance to it.
        var matrix = new Library_Aligner.DistanceMatrix();
        matrix.Calculate_SeqDistances([.. sequences], 3, 4);
        Assert.True(matrix.Heirachy.BigDistanceHash.ContainsKey(sequences[2]));
        Assert.True(matrix.Heirachy.BigDistanceHash.ContainsKey(sequences[3]));

        File.WriteAllLines(list, [near, near.ToLowerInvariant()]);
        var one = await new DistanceClusteringService().RunAsync(new DistanceClusteringRequest(list));
        Assert.Equal("At least two unique sequences are required for distance clustering.", one.Summary);
    }
}
