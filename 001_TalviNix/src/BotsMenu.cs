/*
 * Edits the AI level of hero and boss bots, with the choice applied or reverted when the menu
 * closes. OnActivate caches the current levels from MatchMode.Parameters. The sliders then write
 * changes straight into MatchMode.Parameters. OnApply removes the bots of any faction whose level
 * changed. Back restores the cached levels.
 */
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class BotsMenu : SimpleMenu<BotsMenu>
    {
        [Header("Parameters")]
        public int minLevel = 1;
        public int maxLevel = 3;
        public Slider bossAiLevel;
        public Slider vikingAiLevel;
        public GameObject panelBoss;

        private int _vikLevCache;
        private int _bossLevCache;

        public override void AutoSelect(bool state)
        {
            base.AutoSelect(state);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            bossAiLevel.minValue = minLevel;
            bossAiLevel.maxValue = maxLevel;
            vikingAiLevel.minValue = minLevel;
            vikingAiLevel.maxValue = maxLevel;

            bossAiLevel.onValueChanged.AddListener(OnBossLevelChanged);
            vikingAiLevel.onValueChanged.AddListener(OnVikingsLevelChanged);
            // The levels are cached before the slider values are set. Setting a value can raise
            // the listeners, which overwrite MatchMode.Parameters.
            _vikLevCache = MatchMode.Parameters.heroAiLevel;
            _bossLevCache = MatchMode.Parameters.bossAiLevel;
            bossAiLevel.value = _bossLevCache;
            vikingAiLevel.value = _vikLevCache;

            // The boss slider panel is shown only when the current match mode implements
            // IMatchVersusBoss.
            bool isVsBoss = GameManagers.Match.Mode as IMatchVersusBoss != null;
            panelBoss.SetActive(isVsBoss);
        }

        public void OnApply()
        {
            if (_vikLevCache != MatchMode.Parameters.heroAiLevel)
            {
                // Bots of a faction are removed only when its level differs from the cached one.
                // For example, a hero level moved from 1 to 3 removes hero bots and leaves boss
                // bots alone.
                Menu<LobbyMenu>.Instance.RemoveBots((int)PlayerFaction.HERO);
            }
            if (_bossLevCache != MatchMode.Parameters.bossAiLevel)
            {
                Menu<LobbyMenu>.Instance.RemoveBots((int)PlayerFaction.BOSS);
            }
            
            // Calls the base method directly, skipping this class's override, so the applied
            // levels are not reset to the cache.
            base.OnBackPressed();
        }

        public override void OnBackPressed()
        {
            MatchMode.Parameters.bossAiLevel = _bossLevCache;
            MatchMode.Parameters.heroAiLevel = _vikLevCache;

            base.OnBackPressed();
        }

        public void OnBossLevelChanged(float level)
        {
            // The slider's float is cast to int, which drops any fraction.
            MatchMode.Parameters.bossAiLevel = (int)level;
        }

        public void OnVikingsLevelChanged(float level)
        {
            MatchMode.Parameters.heroAiLevel = (int)level;
        }
    }
}
