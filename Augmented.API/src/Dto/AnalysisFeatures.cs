/*
 * Sealed immutable record grouping the tyre, fuel, overtake and pace configurations.
 */
namespace Augmented.API.Dto;

public sealed record AnalysisFeatures(
    TyresConfiguration TyreConfig,
    FuelConfiguration FuelConfig,
    OvertakeConfiguration OvertakeConfig,
    PaceConfiguration PaceConfig);
