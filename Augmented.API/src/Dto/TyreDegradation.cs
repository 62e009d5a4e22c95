/*
 * Groups one tyre compound with its per-lap data and a degradation model.
 */
namespace Augmented.API.Dto;

public sealed record TyreDegradation(
    ETyreCompound Compound,
    List<TyreDegradationLap> Laps,
    TimeDegradationModel Model);
