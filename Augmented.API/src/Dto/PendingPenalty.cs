/*
 * Pairs a penalty kind with the time it carries.
 */
using System;

namespace Augmented.API.Dto
{
	public record PendingPenalty( EPenaltyKind Kind, TimeSpan Time );
}
