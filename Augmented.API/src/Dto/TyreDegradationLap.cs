/*
 * Immutable positional record for one lap's tyre age, time and weight.
 */
namespace Augmented.API.Dto;

public sealed record TyreDegradationLap(int Lap, int TyreAge, TimeSpan LapTime, double Weight);
