/*
 * Record of a season round at a track; names default to empty.
 */
namespace Augmented.API.Dto;

public record Event(
    Guid Id,
    int RoundId,
    string Season,
    Guid TrackId,
    string Name = "",
    string ShortName = "");
