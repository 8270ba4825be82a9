/*
 * Keeps the number of wisp animators with "Whisping" set in step with the room's unassigned player
 * count while the game is online. Offline, it sets the count to zero and disables itself so Update
 * stops.
 */
using UnityEngine;

namespace TalviNix.Utils
{
    public class LobbyWispManager : MonoBehaviour
    {
        private int _wispCount;

        [Header("Wisps")]
        public Animator[] wisps;

        public int SetWispCount
        {
            get => _wispCount;
            // Only the difference between the old and new counts is toggled, scanning in array
            // order: going from 2 to 5 sets the flag on the first three unset animators. The new
            // value is stored even if fewer animators could be changed.
            set
            {
                if (value > _wispCount)
                {
                    int numWispsToEnable = Mathf.Abs(value - _wispCount);
                    for (int i=0; i < wisps.Length; ++i)
                        if (numWispsToEnable > 0 && !wisps[i].GetBool("Whisping"))
                        {
                            --numWispsToEnable;
                            wisps[i].SetBool("Whisping", true);
                        }
                    _wispCount = value;
                }
                else if (value < _wispCount)
                {
                    int numWispsToDisable = Mathf.Abs(value - _wispCount);
                    for (int i=0; i < wisps.Length; ++i)
                        if (numWispsToDisable > 0 && wisps[i].GetBool("Whisping"))
                        {
                            --numWispsToDisable;
                            wisps[i].SetBool("Whisping", false);
                        }
                    _wispCount = value;
                }
            }
        }

        void Start()
        {
            if (!GameManagers.ModeManager.IsOnlineMode())
            {
                SetWispCount = 0;
                enabled = false;
            }
        }

        protected virtual void Update()
        {
            // This is polled every frame. The setter ignores an unchanged value, so no animator is
            // touched while the count stays the same.
            if (GameManagers.ModeManager.IsOnlineMode() && GameManagers.Room != null)
            {
                SetWispCount = GameManagers.Room.GetUnassignedPlayersCount();
            }
        }
    }
}
