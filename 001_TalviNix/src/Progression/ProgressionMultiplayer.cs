/*
 * Tracks multiplayer match statistics for one match mode at a time. StartMatch records the start
 * time. EndMatch then credits the saved progression with a victory and time units when a local
 * non-bot player is on the winning faction. It also updates in-memory streak and match counters.
 * EndMatch asks the active mode for the winner, so SetActiveMode must come first. Changing the
 * mode resets all counters.
 */
using Bolt;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Progression
{
    public class ProgressionMultiplayer : MonoBehaviour
    {
        public int matchTimeUnitLength = 180;

        MatchMode _activeMode;
        PlayerFaction _lastWinningFaction;
        int _victoryStreak;
        float _matchStartTime;
        int _consecutiveMatch;

        void Awake()
        {
            _activeMode = null;
            _Reset();
        }

        public void SetActiveMode(MatchMode mode)
        {
            _activeMode = mode;
            _Reset();
        }

        public void StartMatch()
        {
            _matchStartTime = Time.time;
        }

        public void EndMatch()
        {
            // Units round up: a 200-second match with 180-second units gives ceil(1.11) = 2.
            int units = Mathf.CeilToInt((Time.time - _matchStartTime) / matchTimeUnitLength);
            GameManagers.Analytics.SendMatchTimeUnitsIncresed(units);
            var winFaction = _activeMode.GetWinningFaction();
            if(GameManagers.Room.FindLocalPlayer(p => { return p.Faction == winFaction && !p.IsBot(); }) != null)
            {
                ProgressionManager.PlayerProgressionData.victories++;
                ProgressionManager.PlayerProgressionData.matchTimeUnits += units;
                PlatformManager.Instance.Storage.SaveProgression();
            }
            // The streak counts consecutive wins by the same faction, not by the local player; a
            // different winner restarts it at 1.
            if (winFaction != _lastWinningFaction)
            {
                _lastWinningFaction = winFaction;
                _victoryStreak = 1;
            }
            else
            {
                _victoryStreak++;
            }
            _consecutiveMatch++;
        }

        public int GetVictoryStreak()
        {
            return _victoryStreak;
        }

        public int GetConsecutiveMatch()
        {
            return _consecutiveMatch;
        }

        void _Reset()
        {
            _victoryStreak = 0;
            _lastWinningFaction = PlayerFaction.NONE;
            _matchStartTime = 0;
            _consecutiveMatch = 0;
        }
    }
}
