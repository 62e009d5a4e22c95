/*
 * Bundles one car's prediction results, keyed by its racing number.
 */
using System.Collections.Generic;

namespace Augmented.API.Dto;

/// <summary>
/// Nullable fields may be absent, and equality compares Strategies by reference.
/// </summary>
public record CarPrediction(
    string RacingNumber,
    List<Strategy> Strategies,
    int? LapsToCatch,
    EGapTrend? GapTrend,
    bool IsAccurate,
    PitstopWindow CurrentPitstopWindow,
    TyreDegradation TyreDegradation,
    ETyreWearComparison? TyreWearComparison,
    NeutralisedPit NeutralisedPit,
    int? PaceRank);
