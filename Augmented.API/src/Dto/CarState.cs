/*
 * Record of one car's race status, position, gap, stints, tyres, laps and penalties.
 */
namespace Augmented.API.Dto;

/// <summary>
/// InPit defaults to false when omitted.
/// </summary>
public record CarState(
    /// <summary> Racing number </summary>
    string RacingNumber,
    Guid TeamId,
    ECarStatus Status,
    int Position,
    TimeSpan? GapToAhead,
    List<Stint> Stints,
    List<TyreSet> AvailableTyres,
    List<LapRecord> RecentLaps,
    List<PendingPenalty> PendingPenalties,
    bool InPit = false);
