/*
 * Named stages of an alignment run, with fixed numbers from Idle at 0 to Complete at 12.
 */
namespace LibraryAligner.Core;

public enum AlignmentStage
{
    Idle = 0,
    Validating = 1,
    PreparingFastq = 2,
    Counting = 3,
    CheckingRepresentation = 4,
    Cutting = 5,
    Exporting = 6,
    StarsAnalysis = 7,
    ProteinAlignment = 8,
    Demultiplexing = 9,
    OffTargetAnalysis = 10,
    DistanceClustering = 11,
    Complete = 12
}
