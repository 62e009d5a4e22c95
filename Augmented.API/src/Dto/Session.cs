/*
 * Immutable snapshot of a session: the status must be given, while current lap, total laps and
 * remaining time may be null.
 */
using System.Text.Json.Serialization;

namespace Augmented.API.Dto;

public record Session(ESessionStatus Status)
{
    public int? CurrentLap { get; init; }

    public int? TotalLaps { get; init; }

    public TimeOnly? RemainingTime { get; init; }

    public ESessionType Type { get; init; }
}
