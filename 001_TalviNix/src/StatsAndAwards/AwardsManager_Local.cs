/*
 * Match-driven awards manager that registers itself as the global awards manager and as a dev
 * console provider. It follows the match state: INIT starts collection, RESET stops it and END
 * runs the awards pass. Callers request a player's award through GetAwardDataReadable, which waits
 * in a coroutine until the awards pass and the match end have both happened.
 */
using System.Collections;
using UnityEngine;
using TalviNix.DevCon;

namespace TalviNix.StatsAndAwards
{
    public class AwardsManager_Local : AwardsManager, IAwardsManager
    {
        /// <summary>
        /// Also needs END to have been handled, not only the base readiness flag.
        /// </summary>
        public override bool AwardsDataReady
        {
            get => base.AwardsDataReady && _matchEnded;
        }

        private bool _matchEnded = false;

        /// <summary>
        /// Dumps the current collector's stats without the callback EndCollector uses, so no awards
        /// are calculated here.
        /// </summary>
        [ConsoleCmd]
        public static void StatsDump()
        {
            ((AwardsManager_Local)GameManagers.Awards).Collector.StatsDump(null);
        }

        private void Awake()
        {
            GameManagers.Awards = this;
            DevConsole.Instance.RegisterProvider(this);
        }

        private void OnDestroy()
        {
            GameManagers.Awards = null;
            DevConsole.Instance.UnregisterProvider(this);
        }

        void Start()
        {
            GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
        }

        void _OnMatchStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.INIT:
                    StartCollector();
                    _matchEnded = false;
                    // Pending retrieval coroutines from an earlier match are dropped, so their
                    // callbacks never run.
                    StopAllCoroutines();
                    break;
                case MatchManager.State.RESET:
                    StopCollector();
                    break;
                case MatchManager.State.END:
                    EndCollector();
                    _matchEnded = true;
                    break;
                default:
                    break;
            }
        }

        public void GetAwardDataReadable(IGameRoomPlayer player, System.Action<AwardDataReadable> returnAction)
        {
            StartCoroutine(_AwardRetrieveRoutine(player, returnAction));
        }

        /// <summary>
        /// A player with no result yields index -1, and the callback then gets an empty
        /// AwardDataReadable.
        /// </summary>
        private IEnumerator _AwardRetrieveRoutine(IGameRoomPlayer player, System.Action<AwardDataReadable> returnAction)
        {
            yield return new WaitUntil(() => AwardsDataReady);
            int awardIdx = GetPlayerAwardIdx(player);
            AwardDataReadable data = GetAwardDataReadable(awardIdx);
            returnAction?.Invoke(data);
        }
    }
}
