/*
 * Hero tuning data derived from PlayerParameters: it reports the HERO faction, uses heroName as
 * its localized name id, and holds movement, dash, class and rage settings; GetRageLevel turns a
 * rage value into a level using three hidden thresholds.
 */
using TalviNix.CustomParameters;
using UnityEngine;

namespace TalviNix
{

    [CreateAssetMenu(fileName = "HeroParameters", menuName = "TalviNix/Config/Hero/HeroParams")]
    public class HeroParameters : PlayerParameters
    {
        [Header("Formal name and description")]
        public string heroName="hero name";

        public override PlayerFaction Faction  { get { return PlayerFaction.HERO; } }


        /// <summary>
        /// Returns heroName itself, so that field serves as the text id.
        /// </summary>
        public override string LocalizedNameId { get { return heroName; } }


        [Header("Movement")]
        public float accelerationTime = 0.5f;
        public float deccelerationTime = 0.5f;       
        public float reverseSpeed = 10;
        public float strafeSpeed = 1;
        public float deadTime = 5;

        [Header("Evade")]       
        public float dashSpeed = 100;
        public float dashTime = 0.9f;

        [Header("Class Type")]
        public HeroClassType classType;
        public float dashVulnerableTime;

        [Header("Rage items")]
        public int[] rageItems;

        //VALUES ARE PERCENTAGES
        [HideInInspector]
        public int rageLevel_1 = 100;
        [HideInInspector]
        public int rageLevel_2 = 200;
        [HideInInspector]
        public int rageLevel_3 = 300;
        [HideInInspector]
        public HeroRageLevel maxRageLevel = HeroRageLevel.Level3;


        /// <summary>
        /// Thresholds of 100, 200 and 300 split rage into bands: 50 gives None, 150 gives Level1,
        /// 250 gives Level2, and 300 or more gives Level3.
        /// </summary>
        public HeroRageLevel GetRageLevel(float rage)
        {
            HeroRageLevel r = HeroRageLevel.None;
            if(rage >= rageLevel_1 && rage < rageLevel_2)
            {
                r = HeroRageLevel.Level1;
            }
            else if (rage >= rageLevel_2 && rage < rageLevel_3)
            {
                r = HeroRageLevel.Level2;
            }
            else if (rage >= rageLevel_3)
            {
                r = HeroRageLevel.Level3;
            }

            return r;
        }
    }
}
