/*
 * Carries a progress sink, cancellation token and stage through the current async flow, so
 * parameterless code can still report progress and honor cancellation. Begin pushes a context and
 * returns a scope whose disposal restores the previous one. Report and
 * ThrowIfCancellationRequested read whichever context is current.
 */
using System.Threading;

namespace LibraryAligner.Core;

/// <summary>Converts the legacy static utility callbacks into structured aligner progress events.</summary>
public static class LegacyProgress
{
    private sealed record Context(
        IProgress<AlignmentProgress>? Progress,
        CancellationToken CancellationToken,
        AlignmentStage Stage);

    private static readonly AsyncLocal<Context?> Current = new();

    private sealed class Scope : IDisposable
    {
        private Context? _previous;
        private bool _disposed;

        public Scope(Context? previous) => _previous = previous;

        public void Dispose()
        {
            // A second Dispose is ignored, so it cannot restore a context that has since become
            // stale.
            if (_disposed) return;
            Current.Value = _previous;
            _disposed = true;
        }
    }

    public static IDisposable Begin(IProgress<AlignmentProgress>? progress, CancellationToken cancellationToken, AlignmentStage stage)
    {
        var previous = Current.Value;
        Current.Value = new Context(progress, cancellationToken, stage);
        return new Scope(previous);
    }

    public static void Report(string message, int percent = 0)
    {
        var context = Current.Value;
        context?.CancellationToken.ThrowIfCancellationRequested();
        // With no active scope nothing happens. Percent is clamped, so 150 becomes 100 and -5
        // becomes 0.
        context?.Progress?.Report(new AlignmentProgress(Math.Clamp(percent, 0, 100), message, context.Stage));
    }

    public static void ThrowIfCancellationRequested()
    {
        var context = Current.Value;
        if (context != null) context.CancellationToken.ThrowIfCancellationRequested();
    }
}
