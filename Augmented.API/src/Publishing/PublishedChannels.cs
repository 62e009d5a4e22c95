using System.Collections.Frozen;

namespace Augmented.API.Publishing;

/// Which channels the bridge publishes.
public static class PublishedChannels
{
  /// <summary>
  /// The channels the bridge exposes through this wire contract.
  /// </summary>
  public static FrozenSet<EChannel> All { get; } = new[]
  {
    EChannel.Event,
    EChannel.Track,
    EChannel.Drivers,
    EChannel.Teams,
    EChannel.Session,
    EChannel.CarStates,
    EChannel.RacePrediction,
    EChannel.Weather,
    EChannel.TrackPositions,
  }.ToFrozenSet();

  /// The channels a racing session requires.
  public static FrozenSet<EChannel> RequiredForRace { get; } = new[]
  {
    EChannel.Event,
    EChannel.Drivers,
    EChannel.Teams,
    EChannel.Session,
  }.ToFrozenSet();
}
