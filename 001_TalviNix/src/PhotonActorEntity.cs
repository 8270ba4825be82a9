/*
 * A Bolt entity that binds a network entity to a game Actor. On non-server peers, it waits for a
 * playable match state, instantiates the prefab named in the attach token, and binds the prefab's
 * Actor. Binding adds an events relay, initializes Entity, syncs the transform, and hooks the
 * State and HitPoints callbacks, which forward changes into the relay's Control channel. Relay
 * events received from the network are routed to the matching channel. Detaching stops any pending
 * attach and destroys the peer's own actor.
 */
using System;
using System.Collections;
using Bolt;
using UnityEngine;

namespace TalviNix
{
	public class PhotonActorEntity : EntityEventListener<IActorEntityState>
	{
		public Actor TargetActor {
			get {
				return _targetActor;
			}

			set {
				// Only the first assignment binds; later assignments are ignored. The explicit
				// cast requires the attach token to be an ActorSpawnProtocolToken.
				if (_targetActor == null) {
					_targetActor = value;
					_targetActor.NetworkEntity = this;

					_eventsRelay = _targetActor.gameObject.AddComponent<PhotonActorEventsRelay>();
					_eventsRelay.photonActor = this;
					
					var entityId = ((ActorSpawnProtocolToken)entity.AttachToken).entityId;
					Entity.Initialize(_targetActor.gameObject, BoltNetwork.IsServer, BoltNetwork.IsServer, entityId);

					state.SetTransforms(state.Transform, _targetActor.transform);
					state.AddCallback("State", _OnStateChanged);
					state.AddCallback("HitPoints", _OnHPChanged);
				}
			}
		}

		public override void Attached() {
			base.Attached();

			// Stopping an earlier wait means at most one pending attach callback exists per
			// entity.
			if (_attatchRoutine != null)
				StopCoroutine(_attatchRoutine);

			_attatchRoutine = StartCoroutine(_ClinetAttachingDelayRoutine(() =>
			{
				// The server does nothing here; the spawning code on the server assigns
				// TargetActor directly.
				if (!BoltNetwork.IsServer) {
					if (entity.AttachToken == null) {
						Debug.LogErrorFormat("PhotonActorEntity did not receive an attach token!");
						return;
					}

					ActorSpawnProtocolToken token = entity.AttachToken as ActorSpawnProtocolToken;
					if (token == null) {
						Debug.LogErrorFormat("PhotonActorEntity did no receive a correct protocol token on attach");
						return;
					}

					var prefab = GameObjectsLibrary.GetObject(token.prefabName);
					if (prefab) {
						var instance = Instantiate(prefab, entity.transform.position, entity.transform.rotation);

						if (instance) {
							var actor = instance.GetComponent<Actor>();

							if (actor) {
								actor.actorId = token.id;
								actor.ownerId = EntityIdentity.GetId(token.ownerEntityId);
								actor.hasSceneGeometry = token.sceneActor;

								TargetActor = actor;
							}
						}
					}
					else {
						Debug.LogErrorFormat("GameObjectsLibrary has recived no prefab for " + token.prefabName);
					}
				}

			}));
		}

		/// <summary>
		/// Checks the match state every frame and runs the callback once it is INIT, RESYNC_INIT or
		/// PLAY. If the state never gets there, the callback runs only if Detached has not stopped
		/// the wait.
		/// </summary>
		IEnumerator _ClinetAttachingDelayRoutine(Action attachRoutine) {
			yield return new WaitUntil(() => GameManagers.Match.GetState() == MatchManager.State.INIT ||
											 GameManagers.Match.GetState() == MatchManager.State.RESYNC_INIT	||
											 GameManagers.Match.GetState() == MatchManager.State.PLAY);

			attachRoutine();
		}

		public override void OnEvent(PlayerRelayEvent evnt) {
			base.OnEvent(evnt);

			// Events that arrive before an actor is bound, while the relay is still null, are
			// dropped.
			if (_eventsRelay == null) {
				return;
			}

			IEventsRelayChannel channel = _eventsRelay.GetChannel(evnt.ChannelId);
			if (channel == null) {
				Debug.LogErrorFormat("EventRelay: Cannot find channel with id {0}", evnt.ChannelId);
				return;
			}

			if (evnt.Data != null) {
				IEventDataProtocolToken dataToken = evnt.Data as IEventDataProtocolToken;
				(channel as PhotonActorEventsChannel).EventResponse(evnt.EventId, dataToken.GetData());
			} else {
				(channel as PhotonActorEventsChannel).EventResponse(evnt.EventId, null);
			}
		}

		/// <summary>
		/// Routes the same way as the other overload but passes the sender id, so only sender-style
		/// listeners receive it.
		/// </summary>
		public override void OnEvent(PlayerRelaySenderEvent evnt) {
			base.OnEvent(evnt);

			if (_eventsRelay == null) {
				return;
			}

			IEventsRelayChannel channel = _eventsRelay.GetChannel(evnt.ChannelId);
			if (channel == null) {
				Debug.LogErrorFormat("EventRelay: Cannot find channel with id {0}", evnt.ChannelId);
				return;
			}

			if (evnt.Data != null) {
				IEventDataProtocolToken dataToken = evnt.Data as IEventDataProtocolToken;
				(channel as PhotonActorEventsChannel).EventResponse(evnt.EventId, evnt.SenderId, dataToken.GetData());
			} else {
				(channel as PhotonActorEventsChannel).EventResponse(evnt.EventId, evnt.SenderId, null);
			}
		}

		public override void Detached() {
			base.Detached();
			if (_attatchRoutine != null)
				StopCoroutine(_attatchRoutine);

			// Only non-server peers destroy the actor, because only they instantiated it in
			// Attached.
			if (!BoltNetwork.IsServer && _targetActor) {
				Entity.Destroy(_targetActor.gameObject);
			}
		}

		/// <summary>
		/// Replicated state changes reach listeners as ordinary Control events; for example, state
		/// 3 arrives as EventResponse(e_state, IntEventData(3)).
		/// </summary>
		private void _OnStateChanged() {
			(_eventsRelay.GetChannel((int)Actor.EventCategories.Control) as PhotonActorEventsChannel).EventResponse(Actor.e_state, new IntEventData(state.State));
		}

		private void _OnHPChanged() {
			(_eventsRelay.GetChannel((int)Actor.EventCategories.Control) as PhotonActorEventsChannel).EventResponse(Actor.e_hitPoints, new FloatEventData(state.HitPoints));
		}

		private Actor _targetActor;
		private PhotonActorEventsRelay _eventsRelay;
		private Coroutine _attatchRoutine;
	}
}
