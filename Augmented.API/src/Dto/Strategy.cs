/*
 * Combines stints, per-lap predictions and the next pit window; race time and finish position may
 * be null.
 */
namespace Augmented.API.Dto;

public record Strategy(List<Stint> Stints, List<LapPrediction> Laps, PitstopWindow NextPitstopWindow, TimeSpan? RaceTime, int? FinishPosition);
