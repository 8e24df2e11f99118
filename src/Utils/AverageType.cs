/*
 * Kinds of summary period: a week, month, year or day.
 */
namespace ActivityPulse.Utils;

public enum AverageType
{
    Week,
    Month,
    Year,
    Day
}
