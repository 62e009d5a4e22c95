/*
 * Predicted standing for a lap; position and gap ahead are optional, defaulting to null.
 */
namespace Augmented.API.Dto
{
    public record class LapPrediction(
     int LapNumber,
     TimeSpan PredictedGapToLeader,
     int? PredictedPosition = null,
     TimeSpan? PredictedGapToAhead = null
    );
}
