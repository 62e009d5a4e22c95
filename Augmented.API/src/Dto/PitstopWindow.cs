/*
 * Describes a pit stop window at one lap and position, listing cars with optional gap, gradient
 * and trend, plus optional optimal laps.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Augmented.API.Dto
{
	public sealed record PitstopWindowCar(
		string RacingNumber,
		TimeSpan? GapToAhead,
		TimeSpan? GapGradient,
		EGapTrend? GapTrend );

	public sealed record PitstopWindow(
		int Lap,
		int Position,
		List<PitstopWindowCar> Cars,
		LapRange? OptimalLaps = null );
}
