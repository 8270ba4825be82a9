/*
 * Marks whether a score is a percentage or an absolute value.
 */
namespace TalviNix.StatsAndAwards
{
    public enum ScoreType
    {
        percentage,
        absolute
    }
}
