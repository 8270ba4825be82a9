namespace TalviNix.StatsAndAwards
{
    /// <summary>
    /// Stat keys. The values are the stored names and often differ from the constant names; for
    /// example c_ItemsConsumed is "ItemsDiscovered".
    /// </summary>
    public static class Stats
    {
        /// <summary>
        /// Combat counters and damage totals.
        /// </summary>
        public const string c_Death = "Deaths";                           // Number of times somebody has died
        public const string c_Upgrade = "Upgrade";                        // Number of times somebody has upgraded
        public const string c_Evade = "Evade";                            // Number of times somebody has dodged an attack
        public const string c_PerfectEvade = "PerfectEvade";              // Best time when somebody has dodged an attack (useful for awards?)
        public const string c_RangedAttack = "RangedAttack";              // Total ranged damage someone has dealt to anybody
        public const string c_MeleeAttack = "MeleeAttack";                // Total misc damage someone has dealt to anybody
        public const string c_RageAttack = "RageAttack";                  // Total misc damage someone has dealt to anybody
        public const string c_IndirectAttack = "IndirectDamage";          // Total indirect damage someone has dealt to anybody
        public const string c_CriticalAttack = "CritAttack";              // Total critical damage someone has dealt by someone to anybody
        public const string c_DirectDamageTaken = "DirectDamageTaken";    // Total critical damage taken by someone from anybody
        public const string c_MapHazardsDamageTaken = "HazardsDamageTaken";// Total critical damage someone has taken from map hazards
        public const string c_MinionsDamageTaken = "MinionDamageTaken";   // Total critical damage someone has taken from minions
        public const string c_PlayerKill = "KillCount";                   // Number of times somebody has killed anybody
        public const string c_RageKill = "RageKillCount";                 // Number of times somebody has ragekilled anybody
        public const string c_RagePointsLost = "RageLost";                // Number of rage points somebody has lost
        public const string c_RageActivation = "RageActivation";          // Number of rage activations for somebody
        public const string c_AbilityCdLost = "AbilityLost";              // Total ability CD someone has lost
        public const string c_AbilityActivation = "AbilityActivation";    // Number of ability activations for somebody
        public const string c_AbilityShutdown = "AbilityShutdown";        // Number of times somebody has been shutdown by somebody
        public const string c_RageShutdown = "RageShutdown";              // Number of times somebody activated rage causing another person's rage to go down
        public const string c_Multikill = "Multikill";                    // Number of times somebody killed more than 1 person
        public const string c_RageFail = "RageFail";                      // Number of times somebody hit a character but did not gain any rage
        public const string c_RageGainedMelee = "RageGainedMelee";        // Total rage gain from melee attacks
        public const string c_RageGainedRanged = "RageGainedRanged";      // Total rage gain from ranged attacks
        public const string c_HealDelivered = "HealDelivered";            // Amount of healing someone gave to anybody
        public const string c_RegenLost = "RegenLost";                    // Amount of regen someone has lost
        public const string c_ModifierDispel = "ModifierDispel";          // Number of times somebody has been dispelled by somebody

        /// <summary>
        /// Rage used together with a specific ability.
        /// </summary>
        public const string c_RageShield = "RageShield";                  // Number of times somebody has used shield and his rage
        public const string c_RageRope = "RageRope";                      // Number of times somebody has used rope and his rage
        public const string c_RageMightyBlow = "RageMightyBlow";          // Number of times somebody has used mighty blow and his rage
        public const string c_RagePoison = "RagePoison";                  // Number of times somebody has used poison and his rage
        public const string c_RageHeal = "RageHeal";                      // Number of times somebody has healed and used his rage
        public const string c_RageBerserk = "RageBerserk";                // Number of times somebody has used berserk and his rage

        /// <summary>
        /// Teamwork and combo counters.
        /// </summary>
        public const string c_ShieldTeamwork = "ShieldTeamwork";          // Number of times somebody has shielded a teammate
        public const string c_HealTeamwork = "HealTeamwork";              // Number of times somebody has healed a teammate
        public const string c_BerserkTeamwork = "BerserkTeamwork";        // Number of times somebody has berserked a teammate
        public const string c_RopeCombo = "RopeCombo";                    // Number of times somebody followed a rope with rage attack 1v1
        public const string c_PoisonCombo = "PoisonCombo";                // Number of times somebody followed a poison with rage attack 1v1
        public const string c_MightyBlowCombo = "BlowCombo";              // Number of times somebody followed a mighty blow with rage attack 1v1

        /// <summary>
        /// Level-up bonuses, personalised per player.
        /// </summary>
        public const string c_LevelUp_Rage = "LevelUpRage";               // Personalised amount of Rage Increase
        public const string c_LevelUp_Damage = "LevelUpDamage";           // Personalised amount of Damage Increase
        public const string c_LevelUp_Speed = "LevelUpSpeed";             // Personalised amount of Speed Increase
        public const string c_LevelUp_Health = "LevelUpHealth";           // Personalised amount of Health Increase

        /// <summary>
        /// Score totals and campaign chapter tallies.
        /// </summary>
        public const string c_TeamScore = "TeamScore";                    // The total score of a team player
        public const string c_PlayerScore = "PlayerScore";                // The score of a specific player
        public const string c_AwardsScore = "AwardsScore";                // The bonus score a player got based on the awards won
        public const string c_TotalMonstersKilled = "MonstersKilled";     // The number of all the monsters killed chapter1
        public const string c_ElitesKilled = "ElitesKilled";              // The number of all the monsters killed chapter1
        public const string c_BossKilled = "BossesKilled";                // The number of all the monsters killed chapter1
        public const string c_FireEssenceGathered = "FireEssence";        // The amount of fire essence gathered chapter1
        public const string c_GoldGathered = "GoldGathered";              // The amount of gold gathered chapter1
        public const string c_ItemsConsumed = "ItemsDiscovered";          // The amount of not gold items consumed chapter1
        public const string c_MatchDuration = "MatchDuration";           // MatchDuration chapter1
    }
}
