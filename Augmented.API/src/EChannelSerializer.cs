using System.Collections.Frozen;
using System.Text.Json;

namespace Augmented.API;

/// <summary>
/// Bridges <see cref="EChannel"/> to the camelCase name under which subscriptions and telemetry
/// frames carry it.
/// </summary>
/// <remarks>
/// The names are resolved once per enum value into a frozen dictionary, so an unexpected
/// channel fails loudly here instead of silently shipping a mangled name to the page.
/// </remarks>
public static class EChannelSerializer
{
  /// <summary>
  /// The camelCase name carried on the wire for <paramref name="channel"/>: the name under
  /// which subscriptions name it and under which telemetry frames carry it.
  /// </summary>
  /// <param name="channel">The channel to name.</param>
  /// <returns>The channel's wire name.</returns>
  public static string ToName(this EChannel channel) =>
    s_names.TryGetValue(channel, out string? name) ? name : throw new ArgumentOutOfRangeException(nameof(channel));

  /// <summary>
  /// Resolves a wire name read off an admission blob or a subscribe request back to its
  /// <see cref="EChannel"/>.
  /// </summary>
  /// <param name="name">The wire name to resolve.</param>
  /// <param name="channel">The resolved channel, or the default when nothing matches.</param>
  /// <returns><c>true</c> when <paramref name="name"/> names a known channel; otherwise <c>false</c>.</returns>
  public static bool TryParse(string? name, out EChannel channel)
  {
    // Ordinal lookup: "carStates" resolves but "CarStates" does not, so a page must send the exact
    // camelCase name ToName produces.
    if (name is not null && s_channels.TryGetValue(name, out channel))
    {
      return true;
    }

    // The default is still written on failure, as an out parameter requires; callers must check
    // the return value rather than the channel.
    channel = default;
    return false;
  }

  /// <summary>
  /// Built from every enum value, so ToName throws only for a value outside the enum, such as a
  /// cast integer. Two members that camelCase to the same name would make this initializer throw.
  /// </summary>
  private static readonly FrozenDictionary<EChannel, string> s_names =
    Enum.GetValues<EChannel>().ToFrozenDictionary(
      channel => channel,
      channel => JsonNamingPolicy.CamelCase.ConvertName(channel.ToString()));

  /// <summary>
  /// Declared after s_names on purpose: static initializers run in textual order, and moving this
  /// above would read a null s_names.
  /// </summary>
  private static readonly FrozenDictionary<string, EChannel> s_channels =
    s_names.ToFrozenDictionary(
      entry => entry.Value,
      entry => entry.Key,
      StringComparer.Ordinal);
}
