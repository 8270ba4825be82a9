/*
 * One numbered channel of an actor's relay. On the owning peer, TriggerEvent either writes
 * Control-channel state and hit-point events into the entity's replicated state, or wraps the data
 * in a protocol token and sends a relay event to everyone except the owner. On receiving peers,
 * PhotonActorEntity calls EventResponse, which invokes the listeners registered through
 * AddListener. The overloads that take a sender id use a separate listener list and a separate
 * event type.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class PhotonActorEventsChannel : IEventsRelayChannel
	{
		public PhotonActorEventsChannel(PhotonActorEventsRelay owner, int id) {
			_id = id;
			_ownerRelay = owner;
		}

		public bool TriggerEvent(int eventId, IEventData eventData, int destinationGroup) {
			// Only the owning peer may trigger; other peers get false and an error log. An entity
			// that is not attached also returns false.
			if (!_ownerRelay.photonActor.entity.IsOwner) {
				Debug.LogError("Canot trigger events from non-master and non-controller entities!");
				return false;
			}

			if (_ownerRelay.photonActor.entity == null || !_ownerRelay.photonActor.entity.IsAttached) {
				return false;
			}

			bool wasInternal = false;
			// On the Control channel, e_state and e_hitPoints are stored in replicated state
			// instead of being sent as events. Other peers see them through PhotonActorEntity's
			// state callbacks. The data must be IntEventData and FloatEventData respectively.
			if (_id == (int)Actor.EventCategories.Control) {
				switch (eventId) {
					case Actor.e_state:
						_ownerRelay.photonActor.state.State = (eventData as IntEventData).value;
						wasInternal = true;
						break;
					case Actor.e_hitPoints:
						_ownerRelay.photonActor.state.HitPoints = (eventData as FloatEventData).value;
						wasInternal = true;
						break;
				}
			}

			if (!wasInternal) {
				Bolt.IProtocolToken dataToken = null;
				// Null data sends the event with no token, and receivers then get null. Data the
				// factory cannot turn into a token aborts the call with false.
				if (eventData != null) {
					dataToken = EventProtocolTokenFactory.GetToken(eventData);
					if (dataToken == null) {
						Debug.LogErrorFormat("PhotonEventRelay: Cannot obtain the protocol token for {0}", eventData.GetType());
						return false;
					}
				}

				// EveryoneExceptOwner means the owner's own listeners are not called by this send.
				PlayerRelayEvent _evnt = PlayerRelayEvent.Create(_ownerRelay.photonActor.entity, Bolt.EntityTargets.EveryoneExceptOwner);
				_evnt.ChannelId = _id;
				_evnt.EventId = eventId;
				_evnt.Data = dataToken;
				_evnt.Send();
			}

			return true;
		}

		/// <summary>
		/// This overload has no Control-state shortcut and always sends a sender event carrying
		/// senderid.
		/// </summary>
		public bool TriggerEvent(int eventId, int senderid, IEventData eventData, int destination) {
			if (!_ownerRelay.photonActor.entity.IsOwner) {
				Debug.LogError("Canot trigger events from non-master and non-controller entities!");
				return false;
			}

			if (_ownerRelay.photonActor.entity == null || !_ownerRelay.photonActor.entity.IsAttached) {
				return false;
			}

			Bolt.IProtocolToken dataToken = null;
			if (eventData != null) {
				dataToken = EventProtocolTokenFactory.GetToken(eventData);
				if (dataToken == null) {
					Debug.LogErrorFormat("PhotonEventRelay: Cannot obtain the protocol token for {0}", eventData.GetType());
					return false;
				}
			}

			PlayerRelaySenderEvent _evnt = PlayerRelaySenderEvent.Create(_ownerRelay.photonActor.entity, Bolt.EntityTargets.EveryoneExceptOwner);
			_evnt.ChannelId = _id;
			_evnt.EventId = eventId;
			_evnt.SenderId = senderid;
			_evnt.Data = dataToken;
			_evnt.Send();

			return true;
		}

		public bool SendToController(int eventId, int dataId, IEventData eventData = null, int destinationGroup = -1) {
			// Always returns false and sends nothing.
			return false;
		}

		public void EventResponse(int eventId, IEventData data) {
			// With no listeners registered, the response is ignored.
			if (_OnEvent != null) {
				_OnEvent(eventId, data);
			}
		}

		public void EventResponse(int eventId, int senderId, IEventData data) {
			if (_OnSenderEvent != null) {
				_OnSenderEvent(eventId, senderId, data);
			}
		}

		public void AddListener(Action<int, IEventData> callback) {
			_OnEvent += callback;
		}

		public void AddListener(Action<int, int, IEventData> callback) {
			_OnSenderEvent += callback;
		}

		public void RemoveListener(Action<int, IEventData> callback) {
			_OnEvent -= callback;
		}

		public void RemoveListener(Action<int, int, IEventData> callback) {
			_OnSenderEvent -= callback;
		}

		protected int _id;
		protected PhotonActorEventsRelay _ownerRelay;
		protected Action<int, IEventData> _OnEvent;
		protected Action<int, int, IEventData > _OnSenderEvent;
	}
}
