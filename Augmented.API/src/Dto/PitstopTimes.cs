/*
 * Holds two pit time losses, each scaled up by a fixed ratio only when set through the
 * constructor.
 */
using System;

namespace Augmented.API.Dto
{
	public record struct PitstopTimes
	{
		private const double RiskPenaltyRatio = 1.05;

		public TimeSpan PitTimeLoss { get; init; }

		public TimeSpan ScPitTimeLoss { get; init; }

		public PitstopTimes( TimeSpan pitTimeLoss, TimeSpan scPitTimeLoss )
		{
			// For example, a 20 s loss is stored as 21 s.
			PitTimeLoss = pitTimeLoss * RiskPenaltyRatio;
			ScPitTimeLoss = scPitTimeLoss * RiskPenaltyRatio;
		}
	}
}
