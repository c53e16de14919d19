using LibraryAligner.App;
using LibraryAligner.Core;
using Library_Aligner;

namespace LibraryAligner.Tests;

public class CountsTests
{
    static readonly string[] Guides = ["KRAS_1", "KRAS_2", "KRAS_3", "MYC_1", "MYC_2", "MYC_3", "TP53_1", "TP53_2"];
    static readonly int[] PlasmidReads = [12, 10, 11, 9, 10, 12, 8, 10];
    static readonly int[] Day14Reads = [3, 2, 4, 11, 13, 12, 10, 9];

    /// <summary>(guide, index) to Reads, from a ref_long.txt.</summary>
    internal static Dictionary<(string, string), double> ReadRefLong(string path)
    {
        var lines = File.ReadAllLines(path);
        var header = lines[0].Split('\t').ToList();
        return lines.Skip(1).Select(l => l.Split('\t')).Where(f => f[2] != "_Fake")
            .ToDictionary(f => (f[header.IndexOf("rName")], f[header.IndexOf("Index")]), f => double.Parse(f[header.IndexOf("Reads")]));
    }

    [Fact]
    public async Task RunCountsOnTheExampleCountsEveryGuideAndLoadsRefLong()
    {
        var examples = Examples.Copy();
        var viewModel = new MainWindowViewModel(examples);
        await viewModel.LoadCountsExampleAsync();

        await viewModel.RunCountsAsync();

        var fastq = Path.Combine(examples, "FastQ");
        Assert.StartsWith("Counts complete.", viewModel.ResultSummary);
        foreach (var name in new[] { "ref_long.txt", "ref_f.txt", "res_f.txt", "LA_Settings.xml" })
            Assert.True(File.Exists(Path.Combine(fastq, name)), name);
        Assert.Equal(Path.Combine(fastq, "ref_long.txt"), viewModel.CountTablePath);
        Assert.Equal("16 rows · 2 index(es) · 1 subpool(s)", viewModel.CountTableStatus);
        var reads = ReadRefLong(Path.Combine(fastq, "ref_long.txt"));
        for (int i = 0; i < Guides.Length; i++)
        {
            Assert.Equal(PlasmidReads[i], reads[(Guides[i], "PLASMID")]);
            Assert.Equal(Day14Reads[i], reads[(Guides[i], "DAY14")]);
        }

        await viewModel.RunCheckRepAsync();

        Assert.True(File.Exists(Path.Combine(fastq, "CheckRep", "ref_long_Representation_PLASMID.png")));
        Assert.True(File.Exists(Path.Combine(fastq, "CheckRep", "ref_long_Representation_DAY14.png")));
    }

    [Fact]
    public async Task CountsRefusesALibraryWithoutGuidesAndAFolderWithoutReads()
    {
        var folder = Examples.NewFolder();
        var library = Path.Combine(folder, "empty.txt");
        File.WriteAllText(library, "rName\tSequence\n");
        var examples = Examples.Copy();
        var service = new CountsService();

        var noGuides = await service.RunAsync(new CountsRequest(library, Path.Combine(examples, "FastQ")));
        var noReads = await service.RunAsync(new CountsRequest(Path.Combine(examples, "ReferenceLibrary", "ExampleLibrary.txt"), folder));

        Assert.Equal("No valid guide sequences were found.", noGuides.Summary);
        Assert.Equal("No FASTQ, FASTA, or compressed FASTQ files were found.", noReads.Summary);
    }

    [Fact]
    public async Task CountsThenQcWritesTheCountsAndTheGraphs()
    {
        var examples = Examples.Copy();
        var qc = Path.Combine(examples, "QC");
        var percents = new List<int>();

        var result = await new AlignmentWorkflowService().RunCountsAndQcAsync(
            new CountsQcWorkflowRequest(Path.Combine(examples, "ReferenceLibrary", "ExampleLibrary.txt"), Path.Combine(examples, "FastQ"), qc),
            new SyncProgress(p => percents.Add(p.Percent)));

        Assert.True(result.Succeeded, result.Summary);
        Assert.Contains(Path.Combine(examples, "FastQ", "ref_long.txt"), result.OutputFiles);
        Assert.Contains(Path.Combine(qc, "ref_long_Contamination.png"), result.OutputFiles);
        Assert.Contains(Path.Combine(qc, "ref_long_Representation_DAY14.png"), result.OutputFiles);
        Assert.Equal(100, percents[^1]);
    }

    [Fact]
    public void TheEngineRunsFromASettingsFile()
    {
        var examples = Examples.Copy();
        var store = Store.GetDefaults();
        store.PathReferenceList = Path.Combine(examples, "ReferenceLibrary");
        store.PathFastQToSearch = Path.Combine(examples, "FastQ");
        var settings = Path.Combine(examples, "settings.xml");
        store.Save(settings);

        Library_Aligner.Library_Aligner.Start_Library_Aligner(settings);

        foreach (var name in new[] { "ref_long.txt", "ref_f.txt", "res_f.txt" })
            Assert.True(File.Exists(Path.Combine(store.PathFastQToSearch, name)), name);
        Assert.Equal(12, ReadRefLong(Path.Combine(store.PathFastQToSearch, "ref_long.txt"))[("KRAS_1", "PLASMID")]);

        var messages = new List<string>();
        Library_Aligner.Library_Aligner.Start_Library_Aligner("", new SyncProgress(p => messages.Add(p.Message)));
        Assert.Contains("Couldn't find the folder where the sequences are supposed to be.", messages);

        // With two libraries, a read file is credited to the one whose file name its own name holds.
        var folder = Examples.NewFolder();
        store.PathReferenceList = Path.Combine(folder, "refs");
        store.PathFastQToSearch = Path.Combine(folder, "reads");
        Directory.CreateDirectory(store.PathReferenceList);
        Directory.CreateDirectory(store.PathFastQToSearch);
        File.WriteAllText(Path.Combine(store.PathReferenceList, "liba.txt"), "rName\tSequence\nA_1\tACGTTGCAACGGTACCTTGA\n");
        File.WriteAllText(Path.Combine(store.PathReferenceList, "libb.txt"), "rName\tSequence\nB_1\tTTGACCGTAAGCTAGGCATC\n");
        Examples.WriteFastq(Path.Combine(store.PathFastQToSearch, "liba_S1.fastq"), "ACGTTGCAACGGTACCTTGA");
        store.Save(settings);

        Library_Aligner.Library_Aligner.Start_Library_Aligner(settings);

        var row = File.ReadAllLines(Path.Combine(store.PathFastQToSearch, "ref_f.txt")).Select(l => l.Split('\t')).First(f => f[1] == "A_1");
        Assert.Equal("1", row[2]);
    }

    [Fact]
    public void SchemaPartsAndAlignedResultsStayInsideTheirSequence()
    {
        var schema = new Seq_Schema();
        schema.AddUnique();
        schema.AddStatic("AC");
        schema.AddUnique();
        schema.AddStatic("GT");
        schema.AddUnique();
        var pieces = new Seq_Piece();

        new Seq("GTAAACCCGTTT", schema, pieces, 0);

        Assert.Equal(["GTAA", "AC", "C", "GT", "T"], Enumerable.Range(0, pieces.Count).Select(i => pieces[i]));

        AlignResultsClass.Global_SpaceBeforeTargetSeq = -1;
        Assert.Equal(new string(' ', 60) + "ACGT", new AlignResultsClass("S1", 1, "ACGT", 4, 0, 1).AlignedSequence());
        Assert.Equal("", new AlignResultsClass("S1", 1, "ACGT", 4, 0, 1) { Location = 100 }.AlignedSequence());
    }

    [Fact]
    public async Task ReferencesLongerThanThePieceSizeAreCounted()
    {
        string[] refs = ["GACCTAGTCAAGTCGCATTGACTAGG", "TTAGCCGATCGTAACGGTCAGTCTGG", "CAGTTCGAACTGGCATAGCTTACCGG"];
        var folder = Examples.NewFolder();
        var library = Path.Combine(folder, "lib.tsv");
        File.WriteAllText(library, "rName\tSequence\n" + string.Join("", refs.Select((r, i) => $"L_{i}\t{r}\n")));
        var fastq = Path.Combine(folder, "reads");
        Directory.CreateDirectory(fastq);
        Examples.WriteFastq(Path.Combine(fastq, "S1.fastq"), [.. new[] { 0, 0, 0, 1, 1, 2 }.Select(i => "TTGTGGAAAGGACGAAACACCG" + refs[i] + "GTTTTAGAGCTAGAAATAGCAAGT")]);

        var result = await new CountsService().RunAsync(new CountsRequest(library, fastq));

        Assert.True(result.Succeeded, result.Summary);
        var reads = ReadRefLong(Path.Combine(fastq, "ref_long.txt"));
        Assert.Equal([3.0, 2.0, 1.0], new[] { "L_0", "L_1", "L_2" }.Select(name => reads[(name, "S1")]));
    }

    [Fact]
    public async Task FailedReadsGetNoRowTiesShareTheirReadsAndRepeatedIndexesPool()
    {
        const string a = "ACGTTGCAACGGTACCTTGA", b = "TTGACCGTAAGCTAGGCATC", junk = "GGGGGGGGGGCCCCCCCCCCAAAAAAAAAA";
        var folder = Examples.NewFolder();
        var library = Path.Combine(folder, "lib.tsv");
        File.WriteAllText(library, $"rName\tSequence\nA_1\t{a}\nB_1\t{b}\n");
        var fastq = Path.Combine(folder, "reads");
        Directory.CreateDirectory(Path.Combine(fastq, "lane1"));
        Directory.CreateDirectory(Path.Combine(fastq, "lane2"));
        Examples.WriteFastq(Path.Combine(fastq, "lane1", "S1.fastq"), "CC" + a + "GG", "CC" + a + "GG", a + b, a + b, junk);
        Examples.WriteFastq(Path.Combine(fastq, "lane2", "S1.fastq"), "T" + a, junk);

        var result = await new CountsService().RunAsync(new CountsRequest(library, fastq));

        Assert.True(result.Succeeded, result.Summary);
        var reads = ReadRefLong(Path.Combine(fastq, "ref_long.txt"));
        Assert.Equal(2, reads.Count);
        Assert.Equal(4, reads[("A_1", "S1")]);
        Assert.Equal(1, reads[("B_1", "S1")]);
        var refF = File.ReadAllLines(Path.Combine(fastq, "ref_f.txt"));
        Assert.EndsWith("Reads_Second\t\tS1\t", refF[2]);
        Assert.Equal("2", refF[0].Split('\t')[^2]);
        Assert.Equal("7", refF[1].Split('\t')[^2]);
        var rows = File.ReadAllLines(Path.Combine(fastq, "res_f.txt")).Skip(1).ToArray();
        Assert.Equal(3, rows.Length);
        Assert.DoesNotContain(rows, r => r.Contains(junk));
    }
}

/// <summary>Reports on the calling thread, so the list is complete when the call returns.</summary>
internal sealed class SyncProgress(Action<AlignmentProgress> report) : IProgress<AlignmentProgress>
{
    public void Report(AlignmentProgress value) => report(value);
}
