/*
 * Outcome of a neutralised pit: whether to pit, where it rejoins, and the stint plan.
 */
namespace Augmented.API.Dto
{
    public sealed record class NeutralisedPit(
     bool WillPit,
     int RejoinPosition,
     TimeSpan? RejoinGapToAhead,
     List<Stint> NeutralizedStrategy
    );
}
