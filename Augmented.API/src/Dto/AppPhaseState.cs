/*
 * Wraps a single EAppPhase value in a record with value equality.
 */
namespace Augmented.API.Dto;

public record AppPhaseState(EAppPhase Phase);
