/*
 * Record carrying version, session, installation identifiers and culture as strings.
 */
namespace Augmented.API.Dto;

public record AppInfo(
    string Version,
    string SessionId,
    string InstallationId,
    string Culture);
