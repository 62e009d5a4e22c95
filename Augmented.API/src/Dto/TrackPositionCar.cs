/*
 * Snapshot of one car's place, pit state and optional gap data.
 */
namespace Augmented.API.Dto;

public sealed record TrackPositionCar(
    string RacingNumber,
    double Fraction,
    int Position,
    bool InPit,
    TimeSpan? GapToAhead,
    TimeSpan? GapGradient,
    EGapTrend? GapTrend);
