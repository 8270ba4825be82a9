/*
 * Asset holding per-boss experience tables and XP tuning values. GetBossExpConfig picks one boss's
 * BossXpConfig by avatar id. That config turns raw XP into a level with FindCurrentLevel and turns
 * a level back into its XP threshold: level L (1 to Count) needs bossExpLevels[L-1] XP, and level
 * 0 needs none.
 */
namespace TalviNix.Progression
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Manager for favors based on roles: boss, viking
	/// </summary>
	[CreateAssetMenu(fileName = "GodsFavorConfig", menuName = "TalviNix/Config/Progression/BossesConfig")]
	public class BossesConfig : ScriptableObject
	{
		// Favor (Level, Threshold) Matrix
		public List<BossXpConfig> bossExpConfigs;
		public float baseXp;
		public Color bossXpColor = Color.gray;

		// Values
		public float baseWinMultiplier = 3.0f;
		public float battleStatsMultiplier = 5.0f;

		// Values
		public float antagonistBaseXp = 300.0f;

		public BossXpConfig GetBossExpConfig(int bossAvatarType)
		{
			// Scans from the end, so when two entries share an id the later one wins; returns null
			// when none matches.
			for (int i = bossExpConfigs.Count - 1; i >= 0; --i)
			{
				if (bossExpConfigs[i].bossAvatarId == bossAvatarType)
				{
					return bossExpConfigs[i];
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Experience config
	/// </summary>
	[System.Serializable]
	public class BossXpConfig : ILevelingConfig
	{
		/// <summary>
		/// Identity
		/// </summary>
		[Header("Identity")]
		public int bossAvatarId;
		public List<int> bossExpLevels;

		/// <summary>
		/// Rage bonuses -> goal: discourage players from presenting the same boss several time
		/// </summary>
		[Header("Rage bonuses")]

		[Range(0.0f, 1.0f)]
		public float antiFreyjaRatio = 0.1f;

		[Range(0.0f, 1.0f)]
		public float antiOdinRatio = 0.1f;

		[Range(0.0f, 1.0f)]
		public float antiLokiRatio = 0.1f;

		[Range(0.0f, 1.0f)]
		public float antiThorRatio = 0.1f;

		[Range(0.0f, 1.0f)]
		public float antiIdunRatio = 0.1f;

		[Range(0.0f, 1.0f)]
		public float antiHelRatio = 0.1f;

		public int FindCurrentLevel(int value)
		{
			// Returns the index of the first threshold above value, which for ascending thresholds
			// is the number of levels reached: with [100, 250, 500], 120 gives 1, and 500 or more
			// gives 3, the max level.
			for (int i = 0; i < bossExpLevels.Count; ++i)
			{
				if (bossExpLevels[i] > value)
				{
					return i;
				}
			}

			return bossExpLevels.Count;
		}

		//ILevelingConfig implementation

		public int GetXpThreshold(int level)
		{
			if (level == 0)
			{
				return 0;
			}
			else if (level == bossExpLevels.Count)
			{
				return bossExpLevels[bossExpLevels.Count - 1];
			}
			else if (level > bossExpLevels.Count)
			{
				// Levels past the table return int.MaxValue so no XP total reaches them; a
				// negative level falls through to the indexer and throws.
				return int.MaxValue;
			}
			return bossExpLevels[level - 1];
		}
		public int GetMaxLevel()
		{
			return bossExpLevels.Count;
		}
		public bool IsMaxLevel(int level)
		{
			// Only an exact match counts, so a level above Count is not reported as max.
			if (level == bossExpLevels.Count)
				return true;

			return false;
		}
		public int GetFavorThreshold(int level)
		{
			if (level == 0)
			{
				return 0;
			}
			else if (level == bossExpLevels.Count)
			{
				return bossExpLevels[bossExpLevels.Count - 1];
			}
			else if (level > bossExpLevels.Count)
			{
				return int.MaxValue;
			}
			return bossExpLevels[level - 1];
		}

		public int GetLevelsCount()
		{
			return bossExpLevels.Count;
		}
	}
}
