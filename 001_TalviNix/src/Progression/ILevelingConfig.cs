/*
 * Maps favor to levels and levels to favor thresholds, and reports the level count.
 */
namespace TalviNix.Progression
{
    public interface ILevelingConfig
    {
		int GetFavorThreshold(int level);
		bool IsMaxLevel(int level);

        int FindCurrentLevel(int favor);

        int GetLevelsCount();
    }
}
