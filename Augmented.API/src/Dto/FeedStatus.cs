namespace Augmented.API.Dto;

/// <summary>
/// What the feed currently carries.
/// </summary>
public record FeedStatus(bool HasRace);
