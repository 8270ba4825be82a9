/*
 * Versus mode parameters adding a hero life pool of 10 and a respawn invincibility time of 4 to
 * the base mode settings.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "BossVsVikings", menuName = "TalviNix/Config/Modes/BossVsVikings")]
    public class BossVsVikingsParameters : GameModeParameters
    {
        [Header("Hero General")]
        [Space]
        public int heroLifePoolCount = 10;
        public float heroRespawnInvincibilityTime = 4;
    }    
}
