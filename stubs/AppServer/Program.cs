// Stand-in for the app's remote services, which can't be had here: the app's page, the
// installation sign-in api, the latest-version document and the telemetry ingestion.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using Augmented.API;

AppServer.Create(args).Run();

public static class AppServer
{
    private const string DefaultUrl = "http://localhost:5080";
    private static readonly TimeSpan s_challengeLifetime = TimeSpan.FromMinutes(2);

    private const string Page = """
        <!DOCTYPE html>
        <html><head><title>Augmented</title></head>
        <body><h1>Augmented</h1><p>The app's page.</p></body></html>
        """;

    /// <summary>
    /// The server, on http://localhost:5080 unless --urls says otherwise. --LatestVersion sets the
    /// version the latest-version document offers (1.0.0, the app's own, by default).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] is null)
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Services.AddSingleton<ReceivedTelemetry>();
        var app = builder.Build();

        var challenges = new ConcurrentDictionary<string, DateTimeOffset>();

        app.MapGet("/", () => Results.Content(Page, "text/html"));

        app.MapPost("/api/auth2/challenge", () =>
        {
            var challenge = new SignInChallenge(
                Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32)),
                DateTimeOffset.UtcNow + s_challengeLifetime);
            challenges[challenge.Nonce] = challenge.ExpiresAt;
            return challenge;
        });

        // The nonce is used up here; checking the signature needs the key, which this server does not hold.
        app.MapPost("/api/auth2", (HttpRequest request) =>
        {
            string nonce = request.Headers[InstallationSignInHeaders.Nonce].ToString();
            if (!challenges.TryRemove(nonce, out DateTimeOffset expiresAt) || expiresAt < DateTimeOffset.UtcNow)
                return Results.Unauthorized();

            return Results.Json(new Dictionary<string, string>
            {
                [InstallationSignInHeaders.Nonce] = nonce,
                [InstallationSignInHeaders.Installation] = request.Headers[InstallationSignInHeaders.Installation].ToString(),
                [InstallationSignInHeaders.Signature] = request.Headers[InstallationSignInHeaders.Signature].ToString(),
            });
        });

        app.MapGet("/api/app/latest", (HttpRequest request, IConfiguration configuration) =>
        {
            string version = configuration["LatestVersion"] ?? "1.0.0";
            return new { version, downloadUrl = $"{request.Scheme}://{request.Host}/download/augmented-{version}.msix" };
        });

        // Application Insights' ingestion: each item is kept and printed, as it arrived.
        app.MapPost("/v2/track", async (HttpRequest request, ReceivedTelemetry received) =>
        {
            Stream body = request.Headers.ContentEncoding == "gzip"
                ? new GZipStream(request.Body, CompressionMode.Decompress)
                : request.Body;
            using var reader = new StreamReader(body);
            while (await reader.ReadLineAsync() is { } item)
            {
                received.Items.Enqueue(item);
                Console.WriteLine($"telemetry: {item}");
            }
            return Results.Ok();
        });

        return app;
    }
}

/// <summary>The telemetry items the server has received.</summary>
public sealed class ReceivedTelemetry
{
    public ConcurrentQueue<string> Items { get; } = new();
}
