// The engine keeps its settings in static fields, so tests that call it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LibraryAligner.Tests;

/// <summary>Temporary folders for one test, with a copy of the shipped examples.</summary>
internal static class Examples
{
    public static string NewFolder() => Directory.CreateTempSubdirectory("LibraryAligner-test-").FullName;

    /// <summary>A fresh copy of the Examples folder that the app ships, so a run never writes into the build output.</summary>
    public static string Copy()
    {
        var source = Path.Combine(AppContext.BaseDirectory, "Examples");
        var target = NewFolder();
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var destination = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            File.Copy(file, destination);
        }
        return target;
    }

    public static void WriteFastq(string path, params string[] reads) =>
        File.WriteAllLines(path, reads.SelectMany((read, i) => new[] { $"@r{i}", read, "+", new string('I', read.Length) }));

    public static string ReverseComplement(string read) =>
        new(read.Reverse().Select(b => b switch { 'A' => 'T', 'C' => 'G', 'G' => 'C', 'T' => 'A', _ => b }).ToArray());

    public static string RandomBases(Random random, int length) =>
        new(Enumerable.Range(0, length).Select(_ => "ACGT"[random.Next(4)]).ToArray());
}
