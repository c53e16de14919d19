using LibraryAligner.App;
using LibraryAligner.Core;

namespace LibraryAligner.Tests;

public class DemultiplexProteinTests
{
    [Fact]
    public async Task DemultiplexSortsReadsByBarcodeOnEitherStrandWithinTheMismatchesAllowed()
    {
        const string flank = "AAAAAAAAAA";
        string bc1 = "GCTAGCTG", bc2 = "TCGATGCG", bc3 = "CGCTCTAG";
        string Mismatch(string barcode) => barcode[..3] + (barcode[3] == 'G' ? 'C' : 'G') + barcode[4..];
        var source = Examples.NewFolder();
        File.WriteAllText(Path.Combine(source, "barcodes.txt"), $"Name\tSequence\nBC1\t{bc1}\nBC2\t{bc2}\nBC3\t{bc3}\n");
        Examples.WriteFastq(Path.Combine(source, "pool.fastq"),
            flank + bc1 + flank, flank + bc1 + flank, Examples.ReverseComplement(flank + bc1 + flank), flank + Mismatch(bc1) + flank,
            flank + bc2 + flank, Examples.ReverseComplement(flank + Mismatch(bc2) + flank),
            flank + bc3 + flank, flank + bc3 + flank,
            flank + flank + flank);
        var service = new DemultiplexingService();
        string out1 = Examples.NewFolder(), out0 = Examples.NewFolder();

        var oneMismatch = await service.RunAsync(new DemultiplexingRequest(source, out1, 1));
        var exact = await service.RunAsync(new DemultiplexingRequest(source, out0, 0));

        Assert.True(oneMismatch.Succeeded, oneMismatch.Summary);
        Assert.Equal(["BC1\t4", "BC2\t2", "BC3\t2", "Unmatched\t1"], File.ReadAllLines(Path.Combine(out1, "demux_track.txt")));
        Assert.Equal(16, File.ReadAllLines(Path.Combine(out1, "BC1.fastq")).Length);
        Assert.Equal(Examples.ReverseComplement(flank + Mismatch(bc2) + flank), File.ReadAllLines(Path.Combine(out1, "BC2.fastq"))[5]);
        Assert.Equal(["BC1\t3", "BC2\t1", "BC3\t2", "Unmatched\t3"], File.ReadAllLines(Path.Combine(out0, "demux_track.txt")));
        File.Delete(Path.Combine(source, "barcodes.txt"));
        var noBarcodes = await service.RunAsync(new DemultiplexingRequest(source, Examples.NewFolder(), 1));
        Assert.Equal("The source folder contains no tab-delimited reference files.", noBarcodes.Summary);
    }

    [Fact]
    public async Task ProteinAlignmentCreditsEachFragmentToItsProtein()
    {
        var random = new Random(6);
        string Protein() => "MSE" + new string(Enumerable.Range(0, 57).Select(_ => "ACDEFGHIKLMNPQRSTVWY"[random.Next(20)]).ToArray());
        var proteins = new[] { Protein(), Protein(), Protein() };
        var reference = Examples.NewFolder();
        File.WriteAllText(Path.Combine(reference, "proteins.txt"),
            $"Name\tSequence\nKINASE\t{proteins[0]}\nLIGASE\t{proteins[1]}\nPROTEASE\t{proteins[2]}\n");
        var sequences = Path.Combine(Examples.NewFolder(), "fragments");
        Directory.CreateDirectory(sequences);
        File.WriteAllText(Path.Combine(sequences, "frags.fa"),
            $">k1\n{proteins[0][5..25]}\n>k2\n{proteins[0][30..45]}\n{proteins[0][45..55]}\n>l1\n{proteins[1][10..30]}\n>p1\n{proteins[2][0..20]}\n>p2\n{proteins[2][20..40]}\n>p3\n{proteins[2][40..60]}\n");
        var viewModel = new MainWindowViewModel(Examples.Copy()) { ProteinReferenceFolder = reference, ProteinSequenceFolder = sequences };

        await viewModel.RunProteinAlignmentAsync();

        var table = File.ReadAllLines(Path.Combine(sequences, "ref_w_res.txt"));
        var column = table[2].Split('\t').ToList().IndexOf("FRAGS.FA");
        var reads = table.Skip(3).Select(l => l.Split('\t')).ToDictionary(f => f[1], f => f[column]);
        Assert.Equal(new Dictionary<string, string> { ["KINASE"] = "2", ["LIGASE"] = "1", ["PROTEASE"] = "3" }, reads);
        Assert.Equal(7, File.ReadAllLines(Path.Combine(reference, "res_1f.txt")).Length);
        Assert.Equal(6, File.ReadAllLines(sequences + "_SeqTableExport.txt").Length);
        var noSequences = await new ProteinAlignmentService().RunAsync(new ProteinAlignmentRequest(reference, reference));
        Assert.Equal("The protein sequence folder contains no FASTA, FASTQ, or FQ files.", noSequences.Summary);
    }
}
