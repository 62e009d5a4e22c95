/*
 * Immutable lap interval; each helper returns an adjusted copy and Distance is End minus Start.
 */
namespace Augmented.API.Dto
{
    public readonly record struct LapRange(int Start, int End) {
     public int Distance => End - Start;
     public LapRange FromLap(int newStart) => new() {
      End = End,
      Start = newStart
     };
     public LapRange FromLapMin(int newStart) => new() {
      End = End,
      Start = Math.Min(Start, newStart)
     };
     public LapRange ToLap(int newEnd) => new(){
      Start = Start,
      End = newEnd
     };
     public LapRange ToLapMax(int newEnd) => new() {
      Start = Start,
      End = Math.Max(End, newEnd)
     };
     /// <summary>
     /// Start is clamped to End: (3,5) skipped by 4 gives (5,5).
     /// </summary>
     public LapRange SkipFromStart(int cnt) => new() {
      Start = Math.Min(Start + cnt, End),
      End = End,
     };
     /// <summary>
     /// End never drops below Start: (3,5) trimmed by 4 gives (3,3).
     /// </summary>
     public LapRange TrimFromEnd(int cnt) => new() {
      Start = Start,
      End = Math.Max(Start, End - cnt),
     };
    }
 }
