/*
 * Holds the channels of one actor, keyed by integer id. Each channel reaches the network entity
 * through photonActor, which PhotonActorEntity sets when it binds the actor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class PhotonActorEventsRelay : MonoBehaviour, IEventsRelay
	{
		/// <summary>
		/// Implements IEventsRelay->AddChannel
		/// </summary>
		public IEventsRelayChannel AddChannel(int id) {
			// A duplicate id returns null and leaves the existing channel in place.
			if (_channels.ContainsKey(id)) {
				return null;
			}

			PhotonActorEventsChannel channel = new PhotonActorEventsChannel(this, id);
			_channels.Add(id, channel);

			return channel;
		}

		/// <summary>
		/// Implements IEventsRelay->GetChannel
		/// </summary>
		public IEventsRelayChannel GetChannel(int id) {
			PhotonActorEventsChannel channel = null;
			// An unknown id yields null, which PhotonActorEntity logs as a missing channel.
			_channels.TryGetValue(id, out channel);

			return channel;
		}

		/// <summary>
		/// Implements IEventsRelay->RemoveChannel
		/// </summary>
		public bool RemoveChannel(int id) {
			if (!_channels.ContainsKey(id)) {
				return false;
			}

			return _channels.Remove(id);
		}

		public PhotonActorEntity photonActor;
		protected Dictionary<int, PhotonActorEventsChannel> _channels = new Dictionary<int, PhotonActorEventsChannel>();
	}
}
