namespace Augmented.API;

/// <summary>
/// The host's answer to one <see cref="Request"/>, carrying the same id.
/// </summary>
/// <remarks>
/// Exactly one of <see cref="Payload"/> and <see cref="Error"/> is meaningful on the page's
/// side, and <see cref="Error"/> is a small fixed vocabulary the page can switch on without
/// parsing English: <c>unknown-channel</c>, <c>no-app-key</c>,
/// <c>invalid-installation</c>, <c>invalid-signature</c>, <c>signature-unavailable</c>,
/// <c>challenge-unavailable</c>, <c>invalid-network-policy</c>, <c>unknown-command</c>, <c>command-failed</c>,
/// <c>invalid-request</c> and <c>credential-mismatch</c>.
/// </remarks>
/// <param name="Id">The id of the request this answers, echoed verbatim.</param>
/// <param name="Payload">The subscription snapshot, echoed request or sign-in nonce, as an object to be serialised; absent on an error.</param>
/// <param name="Error">The stable error code, absent on success.</param>
public sealed record Response(long Id, object? Payload, string? Error)
{
  /// <summary>The frame discriminator; always <c>"response"</c>.</summary>
  public string Type => "response";
}
