/*
 * Gathers the string tags that identify tunable parameters as constants on an empty struct. They
 * are grouped as boss values, hero values, AI and lives settings, custom slot operations, bot and
 * map options, slot flags, and lobby locks.
 */
namespace TalviNix.CustomParameters
{
	public struct ParamTag
	{
		/// <summary>
		/// Being const, each tag is inlined wherever it is used. Changing a value changes the tag
		/// that every caller compiles against, so any string compared with the old tag no longer
		/// matches.
		/// </summary>
		public const string c_bossGadgetCd = "BossGadgetCd";
		public const string c_minHitPoints = "MinHitPoints";
		public const string c_maxBossRage = "MaxBossRage";
		public const string c_bossRageMultiplier = "BossRageGainMulty";
		public const string c_bossUpgradeRatio = "BossUpgradeHpRatio";

		public const string c_heroAbilityCd = "HeroAbilityCd";
		public const string c_heroAttackDmg = "HeroAtkDamage";
		public const string c_heroAttackRage = "HeroAtkRage";
		public const string c_heroHeavyAttackDamage = "HeroHeavyAtkDamage";
		public const string c_heroHeavyAttackRage = "HeroHeavyAtkRage";
		public const string c_hitPoints = "HitPoints";

		public const string c_bossAiLevel = "BossAiLevel";
		public const string c_heroAiLevel = "HeroAiLevel";
		public const string c_heroLivesCount = "HeroLivesCount";

		public const string c_cusSlotOp = "CusSlotOp";
		public const string c_cusSlotOpEx = "CusSlotOpEx";

		public const string c_autobots = "Autobots";
		public const string c_selectableMap = "SelectableMap";

		public const string c_openBotFlag = "BotFlag";
		public const string c_openPlayerFlag = "PlayerFlag";
		public const string c_onlyForBotsFlag = "OnlyForBots";
		public const string c_blockedSlot = "BlockedSlot";

		public const string c_lobbyLockBoss = "LLockBoss";
		public const string c_lobbyLockHero = "LLockHero";
	}
}
