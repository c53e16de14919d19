/*
 * Immutable progress snapshot holding a percentage, a message and a stage, which defaults to Idle
 * when omitted.
 */
namespace LibraryAligner.Core;

public sealed record AlignmentProgress(int Percent, string Message, AlignmentStage Stage = AlignmentStage.Idle);
