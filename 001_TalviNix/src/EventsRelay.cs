/*
 * Keeps the event channels of one object, keyed by integer id, and creates each one with this
 * relay as its owner. AddChannel returns null rather than replacing an existing id, and
 * RemoveChannel returns false when the id is absent.
 */
using System.Collections.Generic;

using UnityEngine;


namespace TalviNix
{
	public class EventsRelay : MonoBehaviour, IEventsRelay
	{
		protected Dictionary<int, EventsRelayChannel> _channels = new Dictionary<int, EventsRelayChannel>();

		public IEventsRelayChannel AddChannel(int id)
		{
			if(_channels.ContainsKey(id) == true)
			{
				return null;
			}
			var newChannel = new EventsRelayChannel(this);
			_channels.Add(id, newChannel);
			return newChannel;
		}

		public IEventsRelayChannel GetChannel(int id)
		{
			EventsRelayChannel result = null;
			_channels.TryGetValue(id, out result);
			return result;
		}

		public bool RemoveChannel(int id)
		{
			if (_channels.ContainsKey(id) == false)
			{
				return false;
			}
			return _channels.Remove(id);
		}


	}
}
