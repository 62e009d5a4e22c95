/*
 * Indexes the driver pace entries by racing number once, at construction, so later lookups are
 * direct.
 */
using System.Collections.Generic;
using System.Linq;

namespace Augmented.API.Dto
{
	public sealed record PaceConfiguration( List<DriverPace> Drivers )
	{
		/// <summary>
		/// Duplicate racing numbers make construction throw.
		/// </summary>
		private readonly Dictionary<string, DriverPace> _drivers = Drivers.ToDictionary( driver => driver.RacingNumber );

		/// <summary>
		/// An unknown racing number throws KeyNotFoundException.
		/// </summary>
		public DriverPace DriverOf( string racingNumber ) => _drivers[racingNumber];
	}
}
