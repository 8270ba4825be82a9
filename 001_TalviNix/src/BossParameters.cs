/*
 * Boss tuning data derived from PlayerParameters: it reports the BOSS faction, uses nameTextId as
 * its localized name id, and holds text ids, hit points, rage, upgrade, mega damage, icon and
 * controller settings edited in the inspector.
 */
using TalviNix.CustomParameters;
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "BossParameters", menuName = "TalviNix/Config/Boss/BossParams")]
    public class BossParameters : PlayerParameters
    {
        public override PlayerFaction Faction { get { return PlayerFaction.BOSS; } }

        [Header("Nickname")]
        public string nickname;


        /// <summary>
        /// Returns nameTextId, so the localized name comes from that text id rather than from the
        /// nickname.
        /// </summary>
        public override string LocalizedNameId { get { return nameTextId; } }


        [Header("Description Text Ids")]
        public string nameTextId;
        public string descriptionTextId;
        public string primaryTextId;
        public string secondaryTextId;
        public string rageTextId;
        public string regenTextId;

        [Header("Boss Life")]
        [FloatModifiableParam("MinHitPoints", 1, 1000000, 1)]
        public float minHitPoints = 1000;
        public int minHpHeroCount = 1;
        public int maxHpHeroCount = 4;

        [Header("Rage")]       
        [FloatModifiableParam("MaxBossRage", 1,1e+6f, 1)]
        public float maxRage = 100;
        public float minRage = 100;

        [Header("Upgrade")]
        [FloatModifiableParam("BossUpgradeHpRatio", 0, 1, 0.01f)]
        [Range(0, 1)]
        public float upgradeAtPercentage = 0.5f;
        public float upgradeDuration = 3;
        public bool upgradeDisablesColliders = true;
        public bool upgradeFaceCamera;

        [Header("Mega Damage")]
        public float megaDamageDuration = 3;
        public float megaDamageTimeFrame = 3;
        [Tooltip("How much rage others get by hitting the boss. Normalized (0, 1) value.")]
        [Range(0, 1)]
        public float megaDamageRageMultiplier = 0.2f;
       
        [Header("Custom icons")]
        public Sprite bossIcon;
        public Sprite upgradeBossIcon;
        public Sprite lobbyBossIcon;

        [Header("Controller")]
        public Vector2 followTargetDistThresholds = new Vector2(1, 4);
        public Vector2 turnAngleThresholds = new Vector2(5, 25);
    }
}
