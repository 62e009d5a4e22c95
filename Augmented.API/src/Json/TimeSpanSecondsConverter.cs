using System.Text.Json;
using System.Text.Json.Serialization;

namespace Augmented.API.Json;

/// <summary>
/// Serialises a <see cref="TimeSpan"/> as its length in seconds, the single unit of every lap
/// and predicted duration the bridge publishes.
/// </summary>
public sealed class TimeSpanSecondsConverter : JsonConverter<TimeSpan>
{
  /// <inheritdoc/>
  public override TimeSpan Read(
    ref Utf8JsonReader reader,
    Type typeToConvert,
    JsonSerializerOptions options) =>
    TimeSpan.FromSeconds(reader.GetDouble());

  /// <inheritdoc/>
  public override void Write(
    Utf8JsonWriter writer,
    TimeSpan value,
    JsonSerializerOptions options) =>
    writer.WriteNumberValue(value.TotalSeconds);
}
