using System.Text.Json;
using System.Text.Json.Serialization;
using Augmented.API.Json;

namespace Augmented.API;

public static class Protocol
{
  /// <summary>
  /// Explicit rather than relying on a serializer's default casing policy.
  /// </summary>
  public static JsonSerializerOptions SerializerOptions { get; }
    = new(JsonSerializerDefaults.Web)
    {
      DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
      Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase), new TimeSpanSecondsConverter() }
    };

  /// <summary>
  /// Parses one request message, or reports that it is malformed.  A malformed
  /// message is never fatal to the bridge — the dispatcher counts it and discards
  /// it, because a confused page must not be able to take the host down, and there
  /// is no request id to echo an error against in any case.
  /// </summary>
  public static Request? ParseRequest(string message)
  {
    // Checked before deserializing, because the serializer throws on an empty input rather than
    // returning null.
    if (string.IsNullOrWhiteSpace(message))
    {
      return null;
    }

    try
    {
      // A JSON "null" document deserializes to null rather than throwing, and the pattern on the
      // next line rejects it too.
      var request = JsonSerializer.Deserialize<Request>(message, SerializerOptions);
      // Ids of zero or less are discarded because a missing Id reads as 0, which would otherwise
      // match no request the page sent.
      return request is { Id: > 0 } ? request : null;
    }
    catch (JsonException)
    {
      return null;
    }
  }

  /// <summary>
  /// Reads a request's payload as the shape its command defines — the one boundary the wire
  /// protocol crosses as an untyped element, and the only place any operation reads one.  A
  /// later version's command handler reads its request the same way, out of the same envelope,
  /// with no change to the codec or the dispatcher.
  /// </summary>
  /// <typeparam name="T">The shape the command defines for its request.</typeparam>
  /// <param name="payload">The request's payload, as <see cref="Request"/> carries it.</param>
  /// <returns>The request's payload as a <typeparamref name="T"/>.</returns>
  /// <exception cref="InvalidOperationException">The command names no request payload, or names the wrong shape.</exception>
  /// <remarks>
  /// <para>
  /// <see cref="JsonElement"/>'s own accessors throw for a kind they do not hold, so the reader
  /// names the frame instead: the command never received the shape it defines.  Only an object
  /// or an array is a shape.
  /// </para>
  /// <para>
  /// Deserialisation runs against the bridge's <see cref="SerializerOptions">own options</see>,
  /// not the serializer's defaults — a command's record is read against the very serializer
  /// the reply is written with, because a document read by one rule and written by another
  /// rejects its own output.
  /// <see cref="JsonValueKind.Null"/> is rejected before that: a frame with no payload is a
  /// defect a reader should see named.
  /// </para>
  /// </remarks>
  public static T ParsePayload<T>(JsonElement? payload)
  {
    // Undefined covers a default JsonElement, and Null covers a literal "payload": null; both mean
    // no payload was sent.
    if (payload is null or { ValueKind: JsonValueKind.Undefined or JsonValueKind.Null })
    {
      throw new InvalidOperationException("The frame carries no payload to read.");
    }

    JsonElement element = payload.Value;
    // A string, number or boolean payload is refused here, so a scalar never reaches Deserialize
    // and fails there with a less specific message.
    if (element.ValueKind is not (JsonValueKind.Object or JsonValueKind.Array))
    {
      // Produces the lowercase kind, for example "a string" or "a number", in the message.
      string kind = element.ValueKind.ToString().ToLowerInvariant();
      throw new InvalidOperationException($"The frame's payload is a {kind}, not a shape.");
    }

    try
    {
      // A JSON null cannot reach this point, so the null branch fires only if T's converter
      // returns null for an object or array.
      return element.Deserialize<T>(SerializerOptions)
             ?? throw new InvalidOperationException($"The frame's payload read as no {typeof(T).Name} at all.");
    }
    catch (JsonException exception)
    {
      // Every failure to read the payload is rethrown as InvalidOperationException, so callers
      // catch one exception type; the JSON error stays as the inner exception.
      throw new InvalidOperationException(
        $"The frame's payload is not a readable {typeof(T).Name}.", exception);
    }
  }

  /// <summary>Serialises one response for the page, echoing the request's id.</summary>
  public static string MakeResponse(long id, object? payload = null, string? error = null) =>
    JsonSerializer.Serialize(new Response(id, payload, error), SerializerOptions);

  /// <summary>
  /// Serialises one telemetry push for the page.  <paramref name="channel"/> is the schema's own
  /// channel (<see cref="EChannel"/>), rendered with its single wire name so a channel can be
  /// neither unnamed nor named two ways.
  /// </summary>
  public static string MakePush(EChannel channel, object? payload = null) =>
    JsonSerializer.Serialize(new Push(EChannelSerializer.ToName(channel), payload!), SerializerOptions);
}
