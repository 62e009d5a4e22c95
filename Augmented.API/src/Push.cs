namespace Augmented.API;

/// <summary>
/// An unsolicited telemetry frame: the host pushing a subscribed channel's normalised content
/// to the page.  It carries no correlation id, because no request asked for it — the page
/// subscribed once and the host keeps pushing until the generation ends or the page
/// unsubscribes.
/// </summary>
/// <param name="Channel">The channel this payload belongs to, in its camelCase protocol name.</param>
/// <param name="Payload">The channel's normalised content, as an object to be serialised.</param>
public sealed record Push(string Channel, object Payload)
{
  /// <summary>The frame discriminator; always <c>"push"</c>, which is what separates a push from a response.</summary>
  public string Type => "push";
}
