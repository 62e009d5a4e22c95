using Augmented.API;
using Augmented.API.Dto;
using Augmented.App.Telemetry;
using Microsoft.Extensions.Logging;
using AppInfo = Augmented.API.Dto.AppInfo;

namespace Augmented.App.Channels;

/// <summary>
/// Answers the web app's requests for channels and commands.
/// Reads the channels that the app holds and performs host commands,
/// and pushes the app phase to the web app when it changes.
/// </summary>
public sealed class ChannelServer
{
    /// <summary>
    /// Longest frame quoted when answering is impossible, to keep
    /// the log readable. A frame is not bounded otherwise.
    /// </summary>
    private const int UnreadableFrameLength = 200;

    private readonly ITransport _transport;
    private readonly AppBootstrap _bootstrap;
    private readonly HostCommands _commands;
    private readonly AppTelemetry _telemetry;
    private readonly ILogger<ChannelServer> _logger;
    private readonly Lock _gate = new();
    private bool _started;

    /// <summary>
    /// Creates the server.
    /// </summary>
    public ChannelServer(ITransport _transport, AppBootstrap _bootstrap, HostCommands _commands, AppTelemetry _telemetry, ILogger<ChannelServer> _logger)
    {
        this._transport = _transport;
        this._bootstrap = _bootstrap;
        this._commands = _commands;
        this._telemetry = _telemetry;
        this._logger = _logger;
    }

    /// <summary>
    /// Begins answering and pushes channels as they change.
    /// </summary>
    public void Start()
    {
        lock (_gate)
        {
            if (_started)
                return;
            _started = true;
        }
        // The flag is set under the gate but the handlers are attached outside it, so a second
        // Start returns before subscribing and each handler is attached at most once per start.
        _transport.Received += OnRequest;
        _bootstrap.PhaseChanged += OnPhaseChanged;
    }

    /// <summary>
    /// Stops answering and stops pushing channels. An answer already
    /// being made still completes.
    /// </summary>
    public void Stop()
    {
        lock (_gate)
        {
            if (!_started)
                return;
            _started = false;
        }
        // Unsubscribing mirrors Start in reverse; a request already inside OnRequest still runs to
        // its Send.
        _bootstrap.PhaseChanged -= OnPhaseChanged;
        _transport.Received -= OnRequest;
    }

    /// <summary>
    /// Answers a request from the web app.
    /// </summary>
    private void OnRequest(string message)
    {
        Request? request = Protocol.ParseRequest(message);
        // A frame that cannot be parsed has no request id, so no answer can be addressed to it and
        // it is only logged.
        if (request is null)
        {
            ChannelServerLog.RequestUnreadable(_logger, Summarize(message));
            return;
        }

        string response;
        try
        {
            // A request carrying a command is executed; otherwise it names a channel, which the
            // parser is relied on to supply.
            if (request.Command is not null)
                response = Protocol.MakeResponse(request.Id, Execute(request.Command), null);
            else
                response = Protocol.MakeResponse(request.Id, Read(request.Channel!), null);
        }
        catch (Exception ex)
        {
            ChannelServerLog.RequestFailed(_logger, ex, request.Command ?? request.Channel!);
            // Any failure, including an unknown command or channel, is answered on the same id
            // with the exception's message, so the web app never waits on an unanswered request.
            response = Protocol.MakeResponse(request.Id, null, ex.Message);
        }
        _transport.Send(response);
    }

    /// <summary>
    /// Quotes an unreadable frame for the log, cut short when it is
    /// large, to keep the log readable.
    /// </summary>
    private static string Summarize(string message)
    {
        string trimmed = message.Trim();
        // A frame of 500 characters is logged as its first 200 followed by "...".
        return trimmed.Length <= UnreadableFrameLength
            ? trimmed
            : $"{trimmed[..UnreadableFrameLength]}...";
    }


    /// <summary>
    /// Performs a command on the web app's behalf, with no answer.
    /// </summary>
    private object? Execute(string name)
    {
        if (!EHostCommandSerializer.TryParse(name, out EHostCommand command))
            throw new InvalidOperationException($"Unknown command '{name}'.");

        _commands.Execute(command);
        // Commands answer with a null result; only the error slot tells the web app whether the
        // command ran.
        return null;
    }


    /// <summary>
    /// Reads a channel that the app, and not the server, has in hand.
    /// </summary>
    private object? Read(string name)
    {
        if (!EChannelSerializer.TryParse(name, out EChannel value))
            throw new InvalidOperationException($"Unknown channel '{name}'.");

        // Only the phase and app info are answered here; every other known channel throws, so it
        // comes back as an error response.
        return value switch
        {
            EChannel.AppPhase => new AppPhaseState(_bootstrap.Phase),
            EChannel.App => ReadAppInfo(),
            _ => throw new InvalidOperationException($"Channel '{name}' is not the app's to answer: it is read from the server."),
        };
    }


    /// <summary>
    /// Describes the native app.
    /// </summary>
    private AppInfo ReadAppInfo()
    {
        return new AppInfo(
            AppVersion.Current,
            _telemetry.SessionId,
            _telemetry.InstallationId,
            System.Globalization.CultureInfo.CurrentUICulture.Name
        );
    }


    /// <summary>
    /// Pushes the app phase to the web app, when the transport is ready.
    /// </summary>
    private void OnPhaseChanged(EAppPhase phase)
    {
        // Before a WebView is attached the push is dropped rather than queued; the web app can
        // read the phase on request once it loads.
        if (!_transport.IsReady)
            return;

        try
        {
            _transport.Send(Protocol.MakePush(EChannel.AppPhase, new AppPhaseState(phase)));
        }
        catch (Exception ex)
        {
            // Push failures are logged and swallowed so a bad send cannot break whoever raised
            // PhaseChanged.
            ChannelServerLog.PushFailed(_logger, ex, EChannelSerializer.ToName(EChannel.AppPhase));
        }
    }
}
