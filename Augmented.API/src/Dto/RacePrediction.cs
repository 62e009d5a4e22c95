/*
 * Groups car predictions and competitor entries into one race prediction result.
 */
using System.Collections.Generic;

namespace Augmented.API.Dto
{
	public record RacePrediction(List<CarPrediction> Cars, List<CarCompetitors> Competitors);
}
