/*
 * Enums for realtime channels and host commands, plus a transport that sends strings and reports
 * received ones.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Augmented.API;

public enum EChannel
{
    Event,
    Track,
    Drivers,
    Teams,
    Session,
    CarStates,
    RacePrediction,
    Weather,
    TrackPositions,
    AppPhase,
    App,
    Feed
}

public enum EHostCommand { Retry, DownloadUpdate, ContinueWithCurrentVersion }

public interface ITransport
{
    bool IsReady { get; }
    /// <summary>
    /// The event is null when it has no subscribers, so raise it with ?.Invoke.
    /// </summary>
    event Action<string>? Received;
    void Send(string message);
}
