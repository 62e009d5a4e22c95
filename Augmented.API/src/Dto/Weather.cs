/*
 * Immutable record of air, track, humidity, pressure, rain and wind readings.
 */
namespace Augmented.API.Dto;

public record Weather(float AirTemp, float Humidity, float Pressure, bool Rainfall, float TrackTemp, float WindDirection, float WindSpeed);
