using LibraryAligner.App;
using LibraryAligner.Core;
using Library_Aligner;

namespace LibraryAligner.Tests;

public class JoinTests
{
    /// <summary>An R1 / R2 pair of 80-base reads from each fragment, overlapping by 40 bases.</summary>
    static void WritePairs(string folder, IReadOnlyList<string> fragments)
    {
        Examples.WriteFastq(Path.Combine(folder, "S1_R1_001.fastq"), fragments.Select(f => f[..80]).ToArray());
        Examples.WriteFastq(Path.Combine(folder, "S1_R2_001.fastq"), fragments.Select(f => Examples.ReverseComplement(f[^80..])).ToArray());
    }

    [Fact]
    public async Task JoinReadsWritesEachPairAsItsFragmentReverseComplemented()
    {
        var random = new Random(4);
        var fragments = Enumerable.Range(0, 5).Select(_ => Examples.RandomBases(random, 120)).ToArray();
        var folder = Examples.NewFolder();
        WritePairs(folder, fragments);
        var viewModel = new MainWindowViewModel(Examples.Copy());
        await viewModel.LoadFastqFolderAsync(folder);

        await viewModel.JoinReadsAsync();

        var joined = File.ReadAllLines(Path.Combine(folder, "JoinedRT2", "S1_R1_001.fastq"));
        Assert.Equal(fragments.Length * 4, joined.Length);
        Assert.Equal(fragments.Select(Examples.ReverseComplement), joined.Where((_, i) => i % 4 == 1));
        Assert.Equal("@r0", joined[0]);
        Assert.Equal("3 sequencing file(s)", viewModel.FastqStatus);
    }

    [Fact]
    public async Task JoinReadsWithoutMatesSaysSo()
    {
        var folder = Examples.NewFolder();
        Examples.WriteFastq(Path.Combine(folder, "S1_R1_001.fastq"), "ACGTACGTACGT");

        var result = await new FastqService().JoinPairedReadsAsync(folder);

        Assert.Equal("No paired FASTQ reads were found to join. Expected matching R1 and R2 file names.", result.Summary);
    }

    [Fact]
    public async Task CountsWithAttemptJoinCountsEachGuideOncePerPair()
    {
        const string guide = "GATTACAGGCTTAACCGTAG";
        var random = new Random(9);
        var fragments = Enumerable.Range(0, 6)
            .Select(_ => Examples.ReverseComplement(Examples.RandomBases(random, 50) + guide + Examples.RandomBases(random, 50)))
            .ToArray();
        var folder = Examples.NewFolder();
        var fastq = Path.Combine(folder, "reads");
        Directory.CreateDirectory(fastq);
        WritePairs(fastq, fragments);
        File.WriteAllText(Path.Combine(folder, "lib.txt"), $"rName\tSequence\nG_1\t{guide}\n");

        var result = await new CountsService().RunAsync(
            new CountsRequest(Path.Combine(folder, "lib.txt"), fastq, new AlignmentRunOptions { AttemptJoin = true }));

        Assert.True(result.Succeeded, result.Summary);
        var reads = CountsTests.ReadRefLong(Path.Combine(fastq, "ref_long.txt"));
        Assert.Equal(6, Assert.Single(reads).Value);
    }

    [Fact]
    public void APairWithoutOverlapFollowsFailedJoinUseBestRead()
    {
        var random = new Random(2);
        string read1 = Examples.RandomBases(random, 40), read2 = Examples.RandomBases(random, 40);
        var folder = Examples.NewFolder();
        File.WriteAllText(Path.Combine(folder, "S1_R1.fastq"), $"@p\n{read1}\n+\n{new string('5', 40)}\n");
        File.WriteAllText(Path.Combine(folder, "S1_R2.fastq"), $"@p\n{read2}\n+\n{new string('I', 40)}\n");

        foreach (var useBestRead in new[] { true, false })
        {
            var store = Store.GetDefaults();
            store.JoinRevType = 0;
            store.FailedJoin_UseBestRead = useBestRead;
            Aligner.s = store;
            new Aligner(null!, null!, folder).OnlyJoin(folder);

            var joined = File.ReadAllLines(Path.Combine(folder, "JoinedRT0", "S1_R1.fastq"))[1];
            Assert.Equal(useBestRead ? Examples.ReverseComplement(read2) : read1 + "NNN" + Examples.ReverseComplement(read2), joined);
        }
    }

    [Fact]
    public void TheOverlapTakesTheBaseOfHigherQuality()
    {
        var fragment = Examples.RandomBases(new Random(5), 100);
        var read1 = fragment[..70].ToCharArray();
        var quality1 = new string('I', 70).ToCharArray();
        read1[60] = 'N';
        quality1[60] = '#';
        var mate = fragment[30..].ToCharArray();
        var mateQuality = new string('I', 70).ToCharArray();
        mate[35] = mate[35] == 'A' ? 'C' : 'A';   // fragment position 65
        mateQuality[35] = '#';
        var read2 = Examples.ReverseComplement(new string(mate));
        var quality2 = new string(mateQuality.Reverse().ToArray());
        var folder = Examples.NewFolder();
        File.WriteAllText(Path.Combine(folder, "S1_R1.fastq"), $"@p\n{new string(read1)}\n+\n{new string(quality1)}\n");
        File.WriteAllText(Path.Combine(folder, "S1_R2.fastq"), $"@p\n{read2}\n+\n{quality2}\n");
        var store = Store.GetDefaults();
        store.JoinRevType = 0;
        Aligner.s = store;

        new Aligner(null!, null!, folder).OnlyJoin(folder);

        var joined = File.ReadAllLines(Path.Combine(folder, "JoinedRT0", "S1_R1.fastq"));
        Assert.Equal(fragment, joined[1]);
        Assert.Equal(new string('I', 100), joined[3]);
    }
}
