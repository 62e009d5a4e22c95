/*
 * Builds the proof-of-possession headers for one request. It posts to the origin's challenge URL
 * for a fresh nonce, then returns the nonce, the installation id and a signature over both made
 * with the key from AppKey. A refused challenge or any thrown error is logged and yields an empty
 * list rather than an exception, so the caller's request path never fails here.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Augmented.API;
using Augmented.App.Hosting;
using Microsoft.Extensions.Logging;

namespace Augmented.App.Auth;

// Stamps allow-listed requests with the proof-of-possession headers.
//
// The nonce is fetched per request rather than cached because it is single
// use.
sealed internal class InstallationSignIn
{
    // The challenge cookie must not be stored.
    // A bounded client so a stalled challenge cannot hang the caller.
    static readonly HttpClient s_http = new(new HttpClientHandler
    {
        UseCookies = false,
        AllowAutoRedirect = false,
    })
    { Timeout = TimeSpan.FromSeconds(10) };

    public InstallationSignIn(
        AppOrigin _origin,
        AppInstallation _installation,
        ILogger _logger)
    {
        origin = _origin;
        installation = _installation;
        logger = _logger;
    }

    /// <summary>
    /// Returns exactly three headers in a fixed order, or an empty list. Cancellation and the
    /// 10-second client timeout surface as exceptions, so the catch turns them into an empty list
    /// too.
    /// </summary>
    public async Task<IReadOnlyList<KeyValuePair<string, string>>> HeadersAsync(
        CancellationToken cancellationToken
    )
    {
        try
        {
            var challenge = await ChallengeAsync(cancellationToken);
            if (challenge is null)
            {
                MainPageLog.SignInChallengeRefused(logger);
                return [];
            }

            // The same nonce value goes into both the header and the signature, which binds that
            // nonce to this installation id.
            return
            [
                new KeyValuePair<string, string>(InstallationSignInHeaders.Nonce, challenge.Nonce),
                new KeyValuePair<string, string>(InstallationSignInHeaders.Installation, installation.Id),
                new KeyValuePair<string, string>(
                    InstallationSignInHeaders.Signature,
                    InstallationSignature.Sign(AppKey.Read(), challenge.Nonce, installation.Id)
                ),
            ];
        }
        catch (Exception error)
        {
            MainPageLog.SignInHeadersFailed(logger, error);
            return [];
        }
    }

    /// <summary>
    /// A non-success status gives null without reading the body, and a success body that
    /// deserializes to null also gives null; the caller treats both as a refusal.
    /// </summary>
    async Task<SignInChallenge?> ChallengeAsync(CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, origin.ChallengeUrl);
        using var response = await s_http
            .SendAsync(request, cancellationToken)
            .ConfigureAwait(false);
        return response.IsSuccessStatusCode
            ? await response.Content
                .ReadFromJsonAsync<SignInChallenge>(cancellationToken)
                .ConfigureAwait(false)
            : null;
    }

    readonly AppOrigin origin;
    readonly AppInstallation installation;
    readonly ILogger logger;
}
