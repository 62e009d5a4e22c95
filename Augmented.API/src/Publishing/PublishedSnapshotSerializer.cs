using System.Text.Json;
using System.Text.Json.Serialization;

namespace Augmented.API.Publishing;

/// The <see cref="PublishedSnapshot"/> wire form: a producer of any language can build one.
public static class PublishedSnapshotSerializer
{
  /// <summary>Serialises <paramref name="snapshot"/> as a UTF-8 JSON <c>PublishedSnapshot</c> envelope.</summary>
  public static byte[] Write(PublishedSnapshot snapshot) =>
    JsonSerializer.SerializeToUtf8Bytes(snapshot, snapshot.GetType(), Protocol.SerializerOptions);

  /// <summary>
  /// Parses a <c>PublishedSnapshot</c> envelope, or <see langword="null"/> when
  /// <paramref name="envelope"/> is not one (never a fault: a producer that does not speak this
  /// protocol is not a defect to throw over).
  /// </summary>
  public static PublishedSnapshot? Read(ReadOnlySpan<byte> envelope)
  {
    // Any JsonException becomes null, including one caused by a wrong type or by Payload not being
    // valid Base64, since byte[] reads from a Base64 string.
    try
    {
      // An envelope that parses with no channel, or with no payload, is unusable either way.
      return JsonSerializer.Deserialize<PublishedSnapshot>(envelope, Protocol.SerializerOptions)
        is { Channel: not null, Payload: not null } snapshot
             ? snapshot
             : null;
    }
    catch (JsonException)
    {
      return null;
    }
  }
}
