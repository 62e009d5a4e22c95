/*
 * Holds the same two coefficients as TimeDegradationModel but defines no lap-time calculation.
 */
namespace Augmented.API.Dto;

public readonly record struct TimeDegradationScale(double BaseTime, double LinearWear);
