using System.Text.Json;

namespace Augmented.API;

/// <summary>
/// A request a page sends the host over the bridge.
/// </summary>
/// <remarks>
/// <para>
/// The id is chosen entirely by the page and is the only thing matching a
/// <see cref="Response"/> back to this request, so the host must never invent one.
/// </para>
/// <para>
/// Exactly one of <see cref="Channel"/> and <see cref="Command"/> names the request's <em>kind</em>,
/// and the rest depend on it: a <c>subscribe</c> carries a <see cref="Channel"/>; a
/// <c>host-command</c> carries a <see cref="Command"/>, plus whatever the wire protocol defines
/// for that command and nothing else.  Both ride the one envelope so the transport neither
/// special-cases one nor grows a second path — the host answers a request, whatever it asks for.
/// </para>
/// </remarks>
/// <param name="Id">The page-chosen correlation id, echoed verbatim on this request's response.</param>
/// <param name="Channel">The channel a <c>subscribe</c> adds; absent on any other request.</param>
/// <param name="Payload">The channel's normalisation digests; absent means the full snapshot.</param>
/// <param name="Command">The host capability a <c>host-command</c> invokes; absent on any other request.</param>
public sealed record Request(
    long Id,
    string? Channel,
    JsonElement? Payload,
    string? Command = null);
