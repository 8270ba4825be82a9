/*
 * A base hook run by PlayerObjective: Apply caches the player's entity on assignment, and
 * Terminate runs when the objective finishes.
 */
using UnityEngine;

namespace TalviNix {
    public class PlayerConfigurator : MonoBehaviour {
        protected PlayerEntity _playerEntity;

        public virtual void Apply(IGameRoomPlayer player) {
            _playerEntity = PlayerEntity.GetPlayerEntity(player);
        }

        public virtual void Terminate() { }
    }
}
