/*
 * Declares a JSON conversion for a stat, taking a single prettyPaint flag.
 */
namespace TalviNix.StatsAndAwards
{
    public interface ISerializableStat
    {
        string ToJson(bool prettyPaint);
    }
}
