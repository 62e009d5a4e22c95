/*
 * Record of a driver's identity, team link and line type.
 */
namespace Augmented.API.Dto;
public record Driver(
    Guid Id,
    string RacingNumber,
    string Abbr,
    string FirstName,
    string SecondName,
    Guid TeamId,
    ELineType LineType);
