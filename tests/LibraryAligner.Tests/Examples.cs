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
}
