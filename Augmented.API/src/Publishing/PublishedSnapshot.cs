namespace Augmented.API.Publishing;

/// <summary>
/// One channel's latest snapshot, stamped with who sent it and when.
/// </summary>
/// <param name="Channel">The channel this payload belongs to, in its camelCase wire name.</param>
/// <param name="RunId">The run the producer belonged to when it sent this; a later run is a different session.</param>
/// <param name="Version">The producer's monotonic version within <paramref name="RunId"/>; a lower one is a reorder, not news.</param>
/// <param name="Payload">The channel's content, already JSON-serialised.</param>
public sealed record PublishedSnapshot(string Channel, Guid RunId, long Version, byte[] Payload);
