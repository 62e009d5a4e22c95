/*
 * Redis names for the snapshot channel and the latest-snapshots key.
 */
namespace Augmented.API.Publishing;

public static class RedisKeys
{
    public const string SnapshotsChannel = "augmented:snapshots";
    public const string LatestSnapshots = "augmented:snapshots:latest";
}
