/*
 * One numbered channel of a match events relay over Bolt. TriggerEvent wraps the payload in a
 * protocol token and broadcasts a MatchRelayEvent. The owning relay then calls EventResponse on
 * every peer, the sender included, which fires the listeners.
 */
using System;
using UdpKit;
using Bolt;
using UnityEngine;

namespace TalviNix
{
	public class PhotonMatchEventsChannel : IEventsRelayChannel
	{
		protected int _id;
		protected PhotonMatchEventsRelay _ownerRelay;
		protected Action<int, IEventData> _OnEvent;

		public PhotonMatchEventsChannel(PhotonMatchEventsRelay owner, int id)
		{
			_id = id;
			_ownerRelay = owner;
		}

		public bool TriggerEvent(int eventId, IEventData eventData, int destination)
		{
			Bolt.IProtocolToken token = null;



			// Null event data is sent without a token. Data the factory cannot wrap makes the call
			// return false, and nothing is sent.
			if (eventData != null)
			{
				token = EventProtocolTokenFactory.GetToken(eventData);
				if(token == null)
				{
					Debug.LogErrorFormat("PhotonEventRelay: Cannot obtain the protocol token for {0}", eventData.GetType());
					return false;
				}
			}

			// Everyone includes this peer, so local listeners fire when the event comes back
			// through the relay rather than directly here.
			MatchRelayEvent evnt = MatchRelayEvent.Create(GlobalTargets.Everyone);

			evnt.ChannelId = _id;
			evnt.EventId = eventId;
			evnt.Data = token;

			evnt.Send();
			return true;
		}

		// not used in Photon
		public bool TriggerEvent(int eventId, int senderid,IEventData eventData, int destination)
		{
			return false;
		}

		public bool SendToController(int eventId, int dataId, IEventData eventData = null, int destinationGroup = -1)
		{
			return false;
		}

		/// <summary>
		/// Called by PhotonMatchEventsRelay with the unwrapped payload; does nothing when no
		/// listener is registered.
		/// </summary>
		public void EventResponse(int eventId, IEventData data)
		{
			if(_OnEvent != null)
			{
				_OnEvent(eventId, data);
			}
		}

		public void AddListener(Action<int, IEventData> callback)
		{
			_OnEvent += callback;
		}

		public void RemoveListener(Action<int, IEventData> callback)
		{
			_OnEvent -= callback;
		}


		public void AddListener(Action<int, int, IEventData> callback)
		{
			// not used in Photon
		}

		public void RemoveListener(Action<int, int, IEventData> callback)
		{
			// not used in Photon
		}
	}
}
