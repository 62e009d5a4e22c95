using System.Collections.Frozen;
using System.Text.Json;

namespace Augmented.API;

/// <summary>
/// Bridges <see cref="EHostCommand"/> to the names a <c>host-command</c> request carries.
/// </summary>
/// <remarks>
/// The names are resolved once per enum value into a frozen dictionary, exactly as
/// <see cref="EChannelSerializer"/> does for channels.
/// </remarks>
public static class EHostCommandSerializer
{
  /// <summary>
  /// Resolves a command name a page carried on a <c>host-command</c> request back to its
  /// <see cref="EHostCommand"/>.
  /// </summary>
  /// <param name="name">The name to resolve.</param>
  /// <param name="command">The resolved command, or the default when nothing matches.</param>
  /// <returns><c>true</c> when <paramref name="name"/> names a known command; otherwise <c>false</c>.</returns>
  public static bool TryParse(string? name, out EHostCommand command)
  {
    // Matched ordinally, like channel names, so only the exact camelCase form of a command parses.
    if (name is not null && s_commands.TryGetValue(name, out command))
    {
      return true;
    }

    // A name that fails to resolve still yields the default command, so a caller that ignores the
    // return value would run it.
    command = default;
    return false;
  }

  /// <summary>
  /// Two commands whose names camelCase alike would make ToFrozenDictionary throw at type
  /// initialization, breaking every parse.
  /// </summary>
  private static readonly FrozenDictionary<string, EHostCommand> s_commands =
    Enum.GetValues<EHostCommand>().ToFrozenDictionary(
      command => JsonNamingPolicy.CamelCase.ConvertName(command.ToString()),
      command => command,
      StringComparer.Ordinal);
}
