/*
 * Links a Bolt networked entity to a local PlayerEntity and drives that player from network state.
 * When Bolt attaches the entity, Attached reads the spawn token, finds the matching room player
 * and creates a controller. If that room player's PlayerEntity already exists, Attached links it
 * through SetPlayer; otherwise SetPlayer is left for a later call. After linking, the Bolt
 * callbacks poll input, apply commands on the master, and move non-controlling copies to the
 * networked transform. Relay events are routed by channel id to the events relay that SetPlayer
 * attached to the player.
 */
using Bolt;

using UnityEngine;

namespace TalviNix
{
	public class PhotonPlayerEntity : EntityEventListener<IPlayerEntityState>
	{
		public IGameRoomPlayer roomPlayer;
		public PlayerEntity playerEntity;
		
		public PhotonPlayerController controller;
		private PhotonPlayerEventsRelay _eventsRelay;
		private Transform _transform;
		private uint _spawnEntityId;

		/// <summary>
		/// Links at most one player and returns false if one is already linked. _spawnEntityId is
		/// only set in Attached, so Entity.Initialize receives its default value if this runs
		/// before Attached.
		/// </summary>
		public bool SetPlayer(PlayerEntity player)
		{
			if (playerEntity != null)
			{
				return false;
			}

			player.transform.SetPositionAndRotation(transform.position, transform.rotation);
			playerEntity = player;
			player.NetworkEntity = this;

			// The relay component is added to the player's own object, and the controller reports
			// through it.
			_eventsRelay = player.gameObject.AddComponent<PhotonPlayerEventsRelay>();
			_eventsRelay.photonPlayer = this;
			controller.ownerRelay = _eventsRelay;
			Entity.Initialize(playerEntity.gameObject, BoltNetwork.IsServer, GameManagers.Room.IsLocal(roomPlayer), _spawnEntityId);

			PhotonCharacterManager mgr = GameManagers.Characters as PhotonCharacterManager;
			mgr.UpdateAttachedPlayers();

			return true;
		}
		
		#region Bolt
		
		private void Awake()
		{
			_transform = transform;
		}
		
		public override void Attached()
		{
			// Binds the networked Transform property to this object's cached transform.
			state.SetTransforms(state.Transform, _transform);

			if (entity.AttachToken == null)
			{
				Debug.LogError("Attach token should not be null for player entity!");
				return;
			}
			
			PlayerSpawnProtocolToken token = entity.AttachToken as PlayerSpawnProtocolToken;
			// The room player is matched on both group id and local id taken from the token.
			roomPlayer = GameManagers.Room.FindPlayer(p => p.GroupId == token.groupId && p.Description.localId == token.localId);
			if (roomPlayer == null)
			{
				Debug.LogError("Photon player entity could not find the target room player!");
				return;
			}

			_spawnEntityId = token.entityId;
			bool isLocal = GameManagers.Room.IsLocal(roomPlayer);
			
			if (isLocal)
			{
				Debug.LogWarningFormat("Player entity {0} has local control!", roomPlayer.Faction);
			}
			else
			{
				Debug.LogWarningFormat("Player entity {0} has remote control!", roomPlayer.Faction);
			}

			Debug.LogFormat("Photon player entity attached for {0} (entityId: {1})", roomPlayer.Faction, _spawnEntityId);

			controller = PhotonPlayerController.Create(roomPlayer.Faction);
			// Only remotely controlled entities get Setup; a local entity keeps its controller
			// without it.
			if (controller != null && !isLocal)
			{
				controller.Setup(this);
			}
			
			PlayerEntity photonPlayerEntity = PlayerEntity.GetPlayerEntity(roomPlayer);
			if (photonPlayerEntity)
			{
				SetPlayer(photonPlayerEntity);
			}
		}
		
		public override void Detached()
		{
			base.Detached();
			// Clearing the link makes every per-frame callback below skip its work.
			playerEntity = null;
		}

		public override void SimulateController()
		{
			base.SimulateController();

			if (playerEntity != null && controller != null)
			{
				controller.PollState();
			}
		}

		public override void MissingCommand(Command previous)
		{
			base.MissingCommand(previous);
		}

		public override void ExecuteCommand(Command command, bool resetState)
		{
			base.ExecuteCommand(command, resetState);

			// Commands change state only where the linked player is master.
			if (playerEntity == null || !playerEntity.isMaster)
			{
				return;
			}

			// Skips resimulation passes and repeat executions, so each command's state is applied
			// once.
			if (!resetState && command.IsFirstExecution && controller != null)
			{
				controller.SetState(command);
			}
		}
		
		/// Rendering.
		void Update()
		{
			// Apply state on clients that don't own this entity
			if (controller != null && playerEntity != null && !playerEntity.isController)
			{
				controller.Update();
			}
		}
		
		public void LateUpdate()
		{
			if (controller != null && playerEntity != null)
			{
				if (playerEntity.isMaster)
				{
					// Runs after all Update calls in the frame, and only for the master.
					controller.ResetMaster();
				}
			}
		}
		
		/// Physical update.
		private void FixedUpdate()
		{
			// On non controlling clients
			if (playerEntity != null && !playerEntity.isController)
			{
				// The rigidbody is moved to the networked pose on each physics step, so a
				// non-controlling copy follows the owner.
				playerEntity.Rigidbody.MovePosition(_transform.position);
				playerEntity.Rigidbody.MoveRotation(_transform.rotation);

				if (controller != null)
				{
					controller.ApplyState();
				}
			}
		}
		
		/// Events relay
		/// Client local events

		public override void OnEvent(PlayerRelayEvent evnt)
		{
			base.OnEvent(evnt);

			// Events that arrive before SetPlayer has created the relay are dropped.
			if (_eventsRelay == null)
			{
				return;
			}
			
			IEventsRelayChannel channel = _eventsRelay.GetChannel(evnt.ChannelId);
			if (channel == null)
			{
				Debug.LogErrorFormat("EventRelay: Cannot find channel with id {0}", evnt.ChannelId);
				return;
			}

			// A null payload is passed on as a default IEventData.
			if (evnt.Data != null)
			{
				IEventDataProtocolToken data = evnt.Data as IEventDataProtocolToken;
				(channel as PhotonPlayerEventsChannel).EventResponse(evnt.EventId, data.GetData());
			}
			else
			{
				(channel as PhotonPlayerEventsChannel).EventResponse(evnt.EventId, default(IEventData));
			}
		}

		public override void OnEvent(PlayerRelaySenderEvent evnt)
		{
			base.OnEvent(evnt);
			
			if (_eventsRelay == null)
			{
				return;
			}
			
			IEventsRelayChannel channel = _eventsRelay.GetChannel(evnt.ChannelId);
			if (channel == null)
			{
				Debug.LogErrorFormat("EventRelay: Cannot find channel with id {0}", evnt.ChannelId);
				return;
			}

			// Same routing as above, but the sender id is also passed to the channel.
			if (evnt.Data != null)
			{
				IEventDataProtocolToken data = evnt.Data as IEventDataProtocolToken;
				(channel as PhotonPlayerEventsChannel).EventResponse(evnt.EventId, evnt.SenderId, data.GetData());
			}
			else
			{
				(channel as PhotonPlayerEventsChannel).EventResponse(evnt.EventId, evnt.SenderId, default(IEventData));
			}
		}

		#endregion
	}
}
