/*
 * Checks the race data records. It covers lap-range arithmetic, how tyre sets match and when they
 * count as used, and the pit-stop margin. It also covers lookups indexed by compound, pace found
 * by racing number, linear degradation, and the dry or wet split. Last, it checks that reliability
 * is required when tyre characteristics are read with the protocol's serializer options.
 */
using System.Text.Json;
using Augmented.API.Dto;

namespace Augmented.API.Tests;

public class RaceRecordsTests
{
  [Fact]
  public void Lap_ranges_keep_start_before_end()
  {
    var range = new LapRange(5, 12);

    // From 5 to 12 the distance is 12 − 5 = 7. Skipping clamps the start at the end, so 5 + 10 =
    // 15 becomes 12. Trimming clamps the end at the start, so 12 − 10 = 2 becomes 5. The start
    // therefore never passes the end.
    Assert.Equal(7, range.Distance);
    Assert.Equal(new LapRange(8, 12), range.SkipFromStart(3));
    Assert.Equal(new LapRange(12, 12), range.SkipFromStart(10));
    Assert.Equal(new LapRange(5, 9), range.TrimFromEnd(3));
    Assert.Equal(new LapRange(5, 5), range.TrimFromEnd(10));
    // FromLapMin and ToLapMax only widen a range: 3 lowers the start from 5 but 8 does not raise
    // it, and 15 raises the end while 10 leaves it at 12. FromLap and ToLap set the bound
    // outright.
    Assert.Equal(new LapRange(3, 12), range.FromLapMin(3));
    Assert.Equal(new LapRange(5, 12), range.FromLapMin(8));
    Assert.Equal(new LapRange(5, 12), range.ToLapMax(10));
    Assert.Equal(new LapRange(5, 15), range.ToLapMax(15));
    Assert.Equal(new LapRange(8, 20), range.FromLap(8).ToLap(20));
  }

  [Fact]
  public void Tyre_sets_match_on_compound_and_starting_wear()
  {
    var set = new TyreSet(Guid.NewGuid(), ETyreCompound.Medium, 2, 2);

    // IsSimilar looks only at the compound and the third value. A new id and a fourth value of 9
    // instead of 2 still match, while a different compound or a different third value does not.
    Assert.True(set.IsSimilar(new TyreSet(Guid.NewGuid(), ETyreCompound.Medium, 2, 9)));
    Assert.False(set.IsSimilar(new TyreSet(set.Id, ETyreCompound.Hard, 2, 2)));
    Assert.False(set.IsSimilar(new TyreSet(set.Id, ETyreCompound.Medium, 3, 3)));
    Assert.False(set.IsUsed());
    // A set with 2 and 2 is not used, but it counts as used once TotalLapsUsed is set to 5.
    Assert.True((set with { TotalLapsUsed = 5 }).IsUsed());
  }

  [Fact]
  public void A_track_pit_stop_carries_a_five_percent_margin()
  {
    var track = new Track(Guid.NewGuid(), "Ring", 0.2, 0.1, TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(10));

    // Both time losses get 5% added: 20 s becomes 21 s, and the 10 s safety-car loss becomes 10.5
    // s.
    Assert.Equal(new PitstopTimes { PitTimeLoss = TimeSpan.FromSeconds(21), ScPitTimeLoss = TimeSpan.FromSeconds(10.5) },
      track.PitstopTimes);
  }

  [Fact]
  public void Compound_indexers_follow_the_enum_order()
  {
    // Each compound's entry carries its own enum number, so indexing by a compound must return
    // entry (int)compound. Intermediate gives 3 and Hard gives 2.
    List<CompoundPaceScales> scales = [.. Enum.GetValues<ETyreCompound>().Select(compound =>
      new CompoundPaceScales([new TimeDegradationScale((int)compound, 0)]))];
    List<TyreCompoundCharacteristics> characteristics = [.. Enum.GetValues<ETyreCompound>().Select(compound =>
      new TyreCompoundCharacteristics([], [], (int)compound))];

    Assert.Equal(ETyreCompoundExtensions.CompoundsCount, scales.Count);
    Assert.Equal(3, new DriverPace("44", scales)[ETyreCompound.Intermediate].Degradation[0].BaseTime);
    Assert.Equal(2, new TyresConfiguration(characteristics, 30, 0.1)[ETyreCompound.Hard].Reliability);
  }

  [Fact]
  public void Pace_is_found_by_racing_number()
  {
    var pace = new PaceConfiguration([new DriverPace("44", []), new DriverPace("1", [])]);

    Assert.Equal("1", pace.DriverOf("1").RacingNumber);
    // DriverOf matches the racing number string exactly and throws KeyNotFoundException when no
    // entry has it.
    Assert.Throws<KeyNotFoundException>(() => pace.DriverOf("99"));
  }

  [Fact]
  public void Degradation_grows_lap_time_linearly_with_tyre_age() =>
    Assert.Equal(90.5f, new TimeDegradationModel(90, 0.05).DegradationLapTime(10));

  [Theory]
  [InlineData(ETyreCompound.Soft, true, false)]
  [InlineData(ETyreCompound.Medium, true, false)]
  [InlineData(ETyreCompound.Hard, true, false)]
  [InlineData(ETyreCompound.Intermediate, false, true)]
  [InlineData(ETyreCompound.Wet, false, true)]
  public void Compounds_are_dry_or_wet(ETyreCompound compound, bool dry, bool wet) =>
    Assert.Equal((dry, wet), (compound.IsDry(), compound.IsWet()));

  [Fact]
  public void Compound_characteristics_need_their_reliability()
  {
    var read = JsonSerializer.Deserialize<TyreCompoundCharacteristics>(
      """{"degradation":[{"baseTime":90,"linearWear":0.1}],"warmupPenalty":[1.5],"reliability":0.98}""",
      Protocol.SerializerOptions);

    Assert.Equal(0.98, read!.Reliability);
    // Reliability has no default: an object without it fails with JsonException instead of reading
    // as zero.
    Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<TyreCompoundCharacteristics>(
      """{"degradation":[],"warmupPenalty":[]}""", Protocol.SerializerOptions));
  }
}
