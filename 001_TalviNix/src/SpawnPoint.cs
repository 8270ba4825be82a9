/*
 * Marks a spawn position for one faction and registers itself with the current match mode for as
 * long as it exists. After use it can be flagged busy for busyTime seconds.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class SpawnPoint : MonoBehaviour
    {
        public PlayerFaction playerType;
        public float busyTime = 4f;
        public bool ignorePositionOverlap;

        private bool _busy;
        private IGameRoomPlayer _player;
        private Coroutine _busyRoutine;

        public bool Busy => _busy;

        public IGameRoomPlayer Player
        {
            get => _player;
            set => _player = value;
        }

        private void Awake()
        {
            // Registers only if a match and its mode already exist at Awake; a spawn point created
            // earlier is not registered by this code.
            if (GameManagers.Match != null && GameManagers.Match.Mode)
                GameManagers.Match.Mode.RegisterPlayerSpawner(this);
        }

        private void OnDestroy()
        {
            if (GameManagers.Match != null && GameManagers.Match.Mode)
                GameManagers.Match.Mode.UnregisterPlayerSpawner(this);
        }

        private void OnDrawGizmosSelected()
        {
            switch (playerType)
            {
                case PlayerFaction.BOSS:
                    Gizmos.color = Color.yellow;
                    break;

                case PlayerFaction.HERO:
                    Gizmos.color = Color.white;
                    break;

                default:
                    Gizmos.color = Color.blue;
                    break;
            }

            Gizmos.DrawWireSphere(transform.position, 0.5f);
        }

        /// <summary>
        /// Restarts the busy timer rather than stacking routines, so repeated calls extend the busy
        /// period; e.g. calls at 0 s and 3 s keep it busy until 7 s with the default 4 s.
        /// </summary>
        public void MarkBusy()
        {
            if(_busyRoutine != null)
                StopCoroutine(_busyRoutine);

            _busyRoutine = StartCoroutine(_BusyRoutine());
        }

        private IEnumerator _BusyRoutine()
        {
            _busy = true;
            yield return new WaitForSeconds(busyTime);
            _busy = false;
        }
    }
}
