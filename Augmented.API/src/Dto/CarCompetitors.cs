/*
 * Pairs a racing number with a list of racing numbers, whose contents remain mutable.
 */
using System.Collections.Generic;

namespace Augmented.API.Dto;

public record CarCompetitors(string RacingNumber, List<string> RacingNumbers);
