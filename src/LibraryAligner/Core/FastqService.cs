/*
 * Finds, downloads and decompresses sequencing read files under a folder, and runs the paired-read
 * join. AcquireAsync reads an HTML page, collects links that name read files, saves each into
 * FastQ_gz or FastQ below the destination, and then hands the whole destination to
 * PrepareFolderAsync. PrepareFolderAsync unpacks every .gz outside the FastQ subfolder into FastQ
 * and then adds the uncompressed read files already present. JoinPairedReadsAsync sets join
 * options on Aligner's static settings before it constructs and runs the engine, then reports the
 * files found in the JoinedRT folder.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using Library_Aligner;

namespace LibraryAligner.Core;

/// <summary>Discovers and prepares FASTQ files for alignment.</summary>
public sealed partial class FastqService : IFastqService
{
    /// <summary>
    /// Used both for fetching the index page and for streaming every download.
    /// </summary>
    private readonly HttpClient _httpClient;

    public FastqService(HttpClient? httpClient = null)
    {
        // When no client is injected, an own instance is created and kept for the object's
        // lifetime.
        _httpClient = httpClient ?? new HttpClient();
    }

    public Task<FastqFolderValidation> ValidateFolderAsync(
        string folderPath,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The scan is synchronous, so it runs on the thread pool; the token only stops a run that
        // has not started, and ValidateFolder checks it again once, after enumeration.
        return Task.Run(() => ValidateFolder(folderPath, progress, cancellationToken), cancellationToken);
    }

    public async Task<FastqAcquisitionResult> AcquireAsync(
        FastqAcquisitionRequest request,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        progress?.Report(new AlignmentProgress(0, "Inspecting the sequencing download page…", AlignmentStage.PreparingFastq));
        var html = await _httpClient.GetStringAsync(request.IndexPage, cancellationToken).ConfigureAwait(false);
        // Links come back de-duplicated and sorted, so the download order is stable between runs.
        var links = FindFastqLinks(request.IndexPage, html);
        if (links.Count == 0)
        {
            throw new InvalidDataException("The page did not contain links to .fastq.gz, .fq.gz, .fastq, or .fq files.");
        }

        var compressedFolder = Path.Combine(request.DestinationFolder, "FastQ_gz");
        var fastqFolder = Path.Combine(request.DestinationFolder, "FastQ");
        Directory.CreateDirectory(compressedFolder);
        Directory.CreateDirectory(fastqFolder);
        var downloaded = new List<string>();

        for (var index = 0; index < links.Count; index++)
        {
            // Cancellation is checked only between files; files already downloaded stay on disk.
            cancellationToken.ThrowIfCancellationRequested();
            var uri = links[index];
            // The decoded path's last segment names the file, e.g. "/runs/S1%20A.fastq.gz" becomes
            // "S1 A.fastq.gz".
            var fileName = Path.GetFileName(WebUtility.UrlDecode(uri.LocalPath));
            // Links that share one endpoint and pick their file in the query string, such as
            // "get?file=a.fastq.gz", are named after the query value that names the read file.
            if (!NamesReadFile(fileName))
            {
                // For "?id=7&file=a.fastq.gz" the split gives "", "id", "7", "file", "a.fastq.gz",
                // and the last part naming a read file wins; with no match the path name is kept.
                fileName = Path.GetFileName(uri.Query.Split('?', '&', '=').Select(WebUtility.UrlDecode)
                    .LastOrDefault(part => NamesReadFile(part!)) ?? fileName);
            }
            // Gzip files go to FastQ_gz and others to FastQ; two links with the same file name
            // write to the same path, and the later download replaces the earlier one.
            var destination = Path.Combine(IsGzip(fileName) ? compressedFolder : fastqFolder, fileName);
            // Downloads take the 0–70 part of the progress range; with 3 links the second reports
            // 70 * 1 / 3 = 23.
            progress?.Report(new AlignmentProgress((int)(70d * index / links.Count), $"Downloading {fileName}…", AlignmentStage.PreparingFastq));
            // The response stream lives until the end of this loop iteration, while the file is
            // closed before its path is recorded.
            await using var source = await _httpClient.GetStreamAsync(uri, cancellationToken).ConfigureAwait(false);
            await using (var target = File.Create(destination))
            {
                await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
            }

            downloaded.Add(destination);
        }

        // The whole destination folder is prepared, so any .gz already there is unpacked too; its
        // 0–100 progress is mapped onto 70–100.
        var prepared = await PrepareFolderAsync(request.DestinationFolder, new ScaledProgress(progress, 70, 100), cancellationToken)
            .ConfigureAwait(false);
        // The downloaded list holds paths as saved, compressed ones included, while prepared holds
        // the uncompressed files.
        return new FastqAcquisitionResult(fastqFolder, downloaded, prepared);
    }

    public async Task<IReadOnlyList<string>> PrepareFolderAsync(
        string folderPath,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!Directory.Exists(folderPath))
        {
            throw new DirectoryNotFoundException(folderPath);
        }

        var outputFolder = Path.Combine(folderPath, "FastQ");
        Directory.CreateDirectory(outputFolder);
        // The trailing separator keeps a sibling folder such as "FastQ2" from being excluded; only
        // files inside FastQ are skipped, so output from earlier runs is not unpacked again.
        var outputPrefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(outputFolder)) + Path.DirectorySeparatorChar;
        var gzipFiles = Directory
            .EnumerateFiles(folderPath, "*.gz", SearchOption.AllDirectories)
            .Where(path => !Path.GetFullPath(path).StartsWith(outputPrefix, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        var prepared = new List<string>();
        for (var index = 0; index < gzipFiles.Length; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var sourcePath = gzipFiles[index];
            // Only the last extension is removed, so "a.fastq.gz" becomes "a.fastq"; same-named
            // archives in different subfolders end up in one output file.
            var destinationName = Path.GetFileNameWithoutExtension(sourcePath);
            var destinationPath = Path.Combine(outputFolder, destinationName);
            progress?.Report(new AlignmentProgress(
                gzipFiles.Length == 0 ? 100 : (int)(100d * index / gzipFiles.Length),
                $"Decompressing {Path.GetFileName(sourcePath)}…",
                AlignmentStage.PreparingFastq));

            await using var source = File.OpenRead(sourcePath);
            await using (var gzip = new GZipStream(source, CompressionMode.Decompress))
            {
                await using var target = File.Create(destinationPath);
                await gzip.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
                // Recorded only after the copy completes without an exception.
                prepared.Add(destinationPath);
            }
        }

        // The recursive scan also finds the files just unpacked, so the case-insensitive check
        // keeps each path once; .fa and .fasta files are included as well.
        foreach (var file in EnumerateFastqFiles(folderPath).Where(path => !IsGzip(path)))
        {
            if (!prepared.Contains(file, StringComparer.OrdinalIgnoreCase))
            {
                prepared.Add(file);
            }
        }

        progress?.Report(new AlignmentProgress(
            100,
            gzipFiles.Length == 0 ? "FASTQ folder is already prepared." : $"Prepared {gzipFiles.Length:N0} compressed FASTQ file(s).",
            AlignmentStage.PreparingFastq));
        return prepared;
    }

    public Task<OperationResult> JoinPairedReadsAsync(
        string folderPath,
        IProgress<AlignmentProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        return LegacyOperationRunner.RunAsync(AlignmentStage.PreparingFastq, progress, cancellationToken, () =>
        {
            LegacyProgress.Report("Joining paired FASTQ reads…", 0);
            // Pairs need an uncompressed file whose name contains "_R1" (case-sensitive) and for
            // which Find_Cognate_Reads_File returns a non-empty result.
            var hasPairs = EnumerateFastqFiles(folderPath)
                .Where(path => !IsGzip(path))
                .Where(path => Path.GetFileName(path).Contains("_R1", StringComparison.Ordinal))
                .Any(path => !string.IsNullOrEmpty(Aligner.Find_Cognate_Reads_File(path)));
            if (!hasPairs)
            {
                return OperationResult.Failure("No paired FASTQ reads were found to join. Expected matching R1 and R2 file names.");
            }

            // The defaults are changed to request a join with JoinRevType 2 and assigned to
            // Aligner.s before the engine is constructed and run.
            var defaults = Store.GetDefaults();
            defaults.AttemptJoin = true;
            defaults.JoinRevType = 2;
            Aligner.s = defaults;
            var engine = new Aligner(null!, null!, folderPath);
            try
            {
                engine.OnlyJoin(folderPath);
                // The token is checked only after OnlyJoin returns, so a running join is not
                // interrupted here.
                cancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                // The result files are closed even when the join throws.
                engine.AResultsManager.CloseFiles();
            }

            // The output folder name follows JoinRevType, here "JoinedRT2"; any file at its top
            // level counts as output.
            var joinedFolder = Path.Combine(folderPath, $"JoinedRT{defaults.JoinRevType}");
            var output = Directory.Exists(joinedFolder)
                ? Directory.GetFiles(joinedFolder, "*", SearchOption.TopDirectoryOnly)
                : Array.Empty<string>();
            if (output.Length == 0)
            {
                return OperationResult.Failure("The paired-read engine completed without creating joined FASTQ output.");
            }

            LegacyProgress.Report($"Finished joining paired reads ({output.Length:N0} output file(s)).", 100);
            return OperationResult.Success("Paired reads joined.", output);
        });
    }

    private static FastqFolderValidation ValidateFolder(
        string folderPath,
        IProgress<AlignmentProgress>? progress,
        CancellationToken cancellationToken)
    {
        var messages = new List<string>();
        // A blank or missing path gives an invalid result with no files, zero bytes and the path
        // left as given.
        if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
        {
            messages.Add("The FASTQ folder does not exist.");
            return new FastqFolderValidation(folderPath, false, Array.Empty<string>(), 0, messages);
        }

        // Compressed files count only as .fastq.gz or .fq.gz; other .gz files are ignored.
        var files = EnumerateFastqFiles(folderPath).ToArray();
        cancellationToken.ThrowIfCancellationRequested();
        if (files.Length == 0)
        {
            messages.Add("No FASTQ, FASTA, or compressed FASTQ files were found.");
        }

        var totalBytes = files.Sum(file => new FileInfo(file).Length);
        progress?.Report(new AlignmentProgress(
            100,
            messages.Count == 0 ? $"Found {files.Length:N0} sequencing file(s), {FormatBytes(totalBytes)}." : messages[0],
            AlignmentStage.Validating));
        // The folder is valid only when no message was added, so an empty folder is invalid but
        // still reports its path.
        return new FastqFolderValidation(Path.GetFullPath(folderPath), messages.Count == 0, files, totalBytes, messages);
    }

    private static IEnumerable<string> EnumerateFastqFiles(string folderPath)
    {
        // The search is recursive, so files in FastQ and other subfolders count too.
        return Directory.EnumerateFiles(folderPath, "*", SearchOption.AllDirectories)
            .Where(path =>
            {
                var name = Path.GetFileName(path);
                return name.EndsWith(".fastq", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith(".fq", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith(".fa", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith(".fasta", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith(".fastq.gz", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith(".fq.gz", StringComparison.OrdinalIgnoreCase);
            });
    }

    private static IReadOnlyList<Uri> FindFastqLinks(Uri page, string html)
    {
        var uris = new HashSet<Uri>();
        foreach (Match match in Href().Matches(html))
        {
            // HTML entities are decoded first, so "&amp;" in a query string becomes "&" before the
            // URI is built.
            var raw = WebUtility.HtmlDecode(match.Groups["url"].Value);
            if (!NamesReadFile(raw))
            {
                continue;
            }

            // Relative links are resolved against the page address; ones that cannot form a URI
            // are dropped.
            if (Uri.TryCreate(page, raw, out var uri))
            {
                uris.Add(uri);
            }
        }

        return uris.OrderBy(uri => uri.AbsoluteUri, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// The substrings may occur anywhere, case-insensitively, so a name like "reads.fastq.gz.md5"
    /// or a query value also counts.
    /// </summary>
    private static bool NamesReadFile(string text) =>
        text.Contains(".fastq", StringComparison.OrdinalIgnoreCase) || text.Contains(".fq", StringComparison.OrdinalIgnoreCase);

    private static bool IsGzip(string path) => path.EndsWith(".gz", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Binary units with one decimal: 1536 bytes gives "1.5 KB", 500 gives "500 bytes".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        return bytes switch
        {
            >= 1024L * 1024 * 1024 => $"{bytes / 1024d / 1024 / 1024:0.0} GB",
            >= 1024L * 1024 => $"{bytes / 1024d / 1024:0.0} MB",
            >= 1024L => $"{bytes / 1024d:0.0} KB",
            _ => $"{bytes:N0} bytes"
        };
    }

    /// <summary>
    /// Only quoted href values match; a value containing '#' fails to match at all, because the
    /// class stops there and a closing quote must follow.
    /// </summary>
    [GeneratedRegex("href\\s*=\\s*[\"'](?<url>[^\"'#]+)[\"']", RegexOptions.IgnoreCase)]
    private static partial Regex Href();

    /// <summary>
    /// Maps a 0–100 report onto the range from start to end, keeping the message and stage.
    /// </summary>
    private sealed class ScaledProgress : IProgress<AlignmentProgress>
    {
        private readonly IProgress<AlignmentProgress>? _inner;
        private readonly int _start;
        private readonly int _end;

        public ScaledProgress(IProgress<AlignmentProgress>? inner, int start, int end)
        {
            _inner = inner;
            _start = start;
            _end = end;
        }

        public void Report(AlignmentProgress value)
        {
            // With start 70 and end 100, a report of 50 gives 70 + (int)(30 * 0.5) = 85.
            var scaled = _start + (int)((_end - _start) * (value.Percent / 100d));
            _inner?.Report(value with { Percent = scaled });
        }
    }
}
