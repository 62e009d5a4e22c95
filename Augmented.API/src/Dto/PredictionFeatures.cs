/*
 * Bundles the tyre, fuel, overtake and pace configurations into one set of prediction inputs.
 */
namespace Augmented.API.Dto
{
	public sealed record PredictionFeatures(
		TyresConfiguration TyreConfig,
		FuelConfiguration FuelConfig,
		OvertakeConfiguration OvertakeConfig,
		PaceConfiguration PaceConfig );
}
