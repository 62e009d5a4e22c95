/*
 * Holds fuel-model settings: a per-sector time difference array and a tyre wear weighting
 * coefficient defaulting to 1e-6.
 */
namespace Augmented.API.Dto
{
    public sealed record class FuelConfiguration(TimeSpan[] SectorsTimeDifference, double TyreLinearWearWeighCoef = 1e-6){
    public TimeSpan[] SectorsTimeDifference { get; init; } = SectorsTimeDifference;
    public double TyreLinearWearWeighCoef { get; init; } = TyreLinearWearWeighCoef;
    }
}
