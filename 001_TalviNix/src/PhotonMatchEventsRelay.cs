/*
 * Keeps the match's event channels by id. Each incoming MatchRelayEvent is routed to the channel
 * named in it, and the payload token is unwrapped back into event data.
 */
using System.Collections.Generic;
using UdpKit;
using Bolt;
using UnityEngine;

namespace TalviNix
{
	public class PhotonMatchEventsRelay : Bolt.GlobalEventListener, IEventsRelay
	{
		public AvatarState avatarState;
		public PhotonPlayerEntity photonPlayer;

		protected Dictionary<int, IEventsRelayChannel> _channels = new Dictionary<int, IEventsRelayChannel>(); 

		private void Awake()
		{
			avatarState = GetComponent<AvatarState>();
		}

		public IEventsRelayChannel AddChannel(int id)
		{
			// A duplicate id returns null and leaves the existing channel in place.
			if (_channels.ContainsKey(id))
			{
				return null;
			}

			IEventsRelayChannel channel = new PhotonMatchEventsChannel(this, id);
			_channels.Add(id, channel);

			return channel;
		}

		public IEventsRelayChannel GetChannel(int id)
		{
			IEventsRelayChannel channel = null;

			_channels.TryGetValue(id, out channel);
			return channel;
		}

		public bool RemoveChannel(int id)
		{
			// Returns false when no channel has this id.
			if (!_channels.ContainsKey(id))
			{
				return false;
			}

			return _channels.Remove(id);
		}

		// invoked by Photon
		public override void OnEvent(MatchRelayEvent evnt)
		{
			base.OnEvent(evnt);

			IEventsRelayChannel channel = GetChannel(evnt.ChannelId);
			// Events for an unknown channel id are logged and dropped.
			if (channel == null)
			{
				Debug.LogErrorFormat("MatchEventRelay: Cannot find channel with id {0}", evnt.ChannelId);
				return;
			}

			// A payload is unwrapped through its token's GetData; an event without data reaches
			// the channel with null.
			if (evnt.Data != null)
			{
				IEventDataProtocolToken data = evnt.Data as IEventDataProtocolToken;
				(channel as PhotonMatchEventsChannel).EventResponse(evnt.EventId, data.GetData());
			}
			else
			{
				(channel as PhotonMatchEventsChannel).EventResponse(evnt.EventId, null);
			}
		}
	}
}
