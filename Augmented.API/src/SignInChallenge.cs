namespace Augmented.API;

/// <summary>
/// A nonce the host has handed out and not yet consumed, and the window the page has to come
/// back with it.
/// </summary>
/// <param name="Nonce">The host-issued, single-use challenge the page signs.</param>
/// <param name="ExpiresAt">The moment the host stops accepting a response to <paramref name="Nonce"/>.</param>
public sealed record SignInChallenge(string Nonce, DateTimeOffset ExpiresAt);
