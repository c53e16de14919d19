/*
 * Serializes legacy operations behind one shared gate, opens an ambient progress scope for the
 * given stage, and runs the synchronous operation on the thread pool. The gate is released even if
 * the operation throws.
 */
namespace LibraryAligner.Core;

internal static class LegacyOperationRunner
{
    internal static SemaphoreSlim Gate { get; } = new(1, 1);

    internal static async Task<T> RunAsync<T>(
        AlignmentStage stage,
        IProgress<AlignmentProgress>? progress,
        CancellationToken cancellationToken,
        Func<T> operation)
    {
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Task.Run captures this async-local context, so the operation sees this stage's
            // progress sink and token.
            using var scope = LegacyProgress.Begin(progress, cancellationToken, stage);
            cancellationToken.ThrowIfCancellationRequested();
            return await Task.Run(operation, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }
}
