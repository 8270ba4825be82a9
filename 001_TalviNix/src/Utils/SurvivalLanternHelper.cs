/*
 * Tints a colorable cluster between lowColor and highColor by the share of survival life duration
 * given by each match countdown tick. It only subscribes when the match mode is a survival mode.
 */
using UnityEngine;

namespace TalviNix.Utils
{
    public class SurvivalLanternHelper : MonoBehaviour
    {
        public Color lowColor = Color.black;
        public Color highColor = Color.white;

        public ColorableCluster colorableCluster;

        [Range(1f, 99f)]
        public float updatePercentage;

        private ISurvivalMode _survivalMode;
        /// <summary>
        /// Starting at -100 makes the first tick differ by more than any allowed updatePercentage
        /// (at most 99), so the colour is set at once.
        /// </summary>
        private float _lastUpdatePercentage = -100f;

        private void Start()
        {
            if(GameManagers.Match == null)
            {
                 return;
            }

            _survivalMode = GameManagers.Match.Mode as ISurvivalMode;
            if (_survivalMode == null)
            {
                return;
            }

            GameManagers.Match.Timer.OnSecondsTickCountdown += Timer_OnSecondsTickCountdown;
        }

        private void OnDestroy()
        {
            if(GameManagers.Match != null)
            {
                GameManagers.Match.Timer.OnSecondsTickCountdown -= Timer_OnSecondsTickCountdown;
            }
        }

        private void Timer_OnSecondsTickCountdown(float obj)
        {
            float percentage = (obj / _survivalMode.SurvivalParameters.lifeDuration) * 100;
            // Colour is reapplied only at 0, at 100, or after moving more than updatePercentage.
            // For example, lifeDuration 60 and a tick of 30 give 50%; with updatePercentage 10 the
            // next change waits until below 40% or above 60%.
            if (percentage == 0 || percentage == 100f || Mathf.Abs(percentage - _lastUpdatePercentage) > updatePercentage)
            {
                _lastUpdatePercentage = percentage;
                colorableCluster.ColorableColor = Color.Lerp(lowColor, highColor, _lastUpdatePercentage / 100f);
            }
        }
    }
}
