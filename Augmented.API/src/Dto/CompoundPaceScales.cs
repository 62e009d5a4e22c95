namespace Augmented.API.Dto;

/// <summary>
/// Per-compound calibration for one driver: the degradation scales.
/// </summary>
public sealed record CompoundPaceScales(TimeDegradationScale[] Degradation);
