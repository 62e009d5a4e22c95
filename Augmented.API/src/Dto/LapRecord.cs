/*
 * One observed lap for a car: position, gaps and an optional lap time.
 */
namespace Augmented.API.Dto
{
    public record class LapRecord(
     int Lap,
     int Position,
     TimeSpan GapToAhead,
     TimeSpan GapToLeader,
     TimeSpan? LapTime
    );
}
