/*
 * One stint: a lap range on a tyre set, flagged when forecast, with optional first and last lap
 * times.
 */
namespace Augmented.API.Dto;

public record Stint(LapRange LapRange, TyreSet Tyre, bool IsForecast = false, TimeSpan? FirstLapTime = null, TimeSpan? LastLapTime = null);
