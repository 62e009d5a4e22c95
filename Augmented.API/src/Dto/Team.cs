/*
 * Team identified by a Guid, with full and short names, a colour string and a constructor id.
 */
namespace Augmented.API.Dto;

public record Team(Guid Id, string Name, string ShortName, string Color, string ConstructorId);
