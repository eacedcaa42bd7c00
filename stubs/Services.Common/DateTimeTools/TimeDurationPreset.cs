/*
 * Replacement of the shared Services.Common library (not served by any registry): the units a
 * storage time is counted in.
 */
namespace Services.Common.DateTimeTools;

public enum TimeDurationPreset
{
    Day,
    Week,
    Month,
    Year,
}

public static class TimeDurationPresetExtensions
{
    /// <summary>
    /// Length of one unit: 1, 7, 30 or 365 days.
    /// </summary>
    public static TimeSpan GetTimePeriod(this TimeDurationPreset preset) => preset switch
    {
        TimeDurationPreset.Day => TimeSpan.FromDays(1),
        TimeDurationPreset.Week => TimeSpan.FromDays(7),
        TimeDurationPreset.Month => TimeSpan.FromDays(30),
        TimeDurationPreset.Year => TimeSpan.FromDays(365),
        _ => throw new ArgumentOutOfRangeException(nameof(preset), preset, null),
    };
}
