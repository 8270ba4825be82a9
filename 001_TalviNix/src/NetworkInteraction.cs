/*
 * Ties an interaction to one player at a time and turns start and end commands into events for
 * listeners. The player's network entity id is passed to handlers named as RPCs. Lock succeeds
 * only while no player holds the interaction, and Unlock releases it only for the holding player.
 * When a command carries a player, its event fires only where that player is not the controller.
 * When the player is null, the event fires unconditionally.
 */
namespace TalviNix
{
	public class NetworkInteraction : Actor
	{
		public event System.Action OnLockInteraction;
		public event System.Action<int> OnEndInteractionCommand;
		public event System.Action<int> OnStartInteractionCommand;

		protected PlayerEntity _runningPlayer;

		/// <summary>
		/// A null player or an already-held lock changes nothing. If the player has no Entity
		/// component, the lock is still recorded, but no lock notification is sent.
		/// </summary>
		public virtual void Lock(PlayerEntity player) {
			if (player && _runningPlayer == null) {
				_runningPlayer = player;
				var playerEntity = player.GetComponent<Entity>();
				if (playerEntity) {
					RpcLockInteraction(playerEntity.Id);
				}
			}
		}

		public virtual void Unlock(PlayerEntity player) {
			if (_runningPlayer == player) {
				_runningPlayer = null;
			}
		}

		/// <summary>
		/// A null player selects the broadcast handler instead of the per-player one.
		/// </summary>
		public virtual void CommandStart(PlayerEntity player, int commandId) {
			if (player) {
				var playerEntity = player.GetComponent<Entity>();
				if (playerEntity) {
					RpcStartInteractionCommand(playerEntity.Id, commandId);
				}
			} else {
				RpcStartInteractionCommandAll(commandId);
			}
		}

		/// <summary>
		/// Follows the same null-player split as CommandStart, but raises the end event.
		/// </summary>
		public virtual void CommandEnd(PlayerEntity player, int commandId) {
			if (player) {
				var playerEntity = player.GetComponent<Entity>();
				if (playerEntity) {
					RpcEndInteractionCommand(playerEntity.Id, commandId);
				}
			} else {
				RpcEndInteractionCommandAll(commandId);
			}
		}

		void RpcLockInteraction(EntityId playerNetId) {
			// If no PlayerEntity matches the id, no event is raised.
			var player = Entity.FindEntityObject<PlayerEntity>(playerNetId);
			// only ask the owning client who has authority to send commands to us, to lock the interaction
			if (player != null && player.isController) {
				if (OnLockInteraction != null) {
					OnLockInteraction();
				}
			}
		}

		void RpcStartInteractionCommandAll(int commandId) {
			if (OnStartInteractionCommand != null) {
				OnStartInteractionCommand(commandId);
			}
		}

		void RpcStartInteractionCommand(EntityId fromPlayerNetId, int commandId) {
			var player = Entity.FindEntityObject<PlayerEntity>(fromPlayerNetId);
			// only perform the interaction on all other clients so as not to cause double interactions
			if (player != null && !player.isController) {
				if (OnStartInteractionCommand != null) {
					OnStartInteractionCommand(commandId);
				}
			}
		}

		void RpcEndInteractionCommandAll(int commandId) {
			if (OnEndInteractionCommand != null) {
				OnEndInteractionCommand(commandId);
			}
		}

		void RpcEndInteractionCommand(EntityId fromPlayerNetId, int commandId) {
			var player = Entity.FindEntityObject<PlayerEntity>(fromPlayerNetId);
			// only perform the interaction on all other clients so as not to cause double interactions
			if (player != null && !player.isController) {
				if (OnEndInteractionCommand != null) {
					OnEndInteractionCommand(commandId);
				}
			}
		}
	}
}
