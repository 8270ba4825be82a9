/*
 * Carries events for one relay channel in two forms, with or without a sender id. Each trigger
 * calls a delegate that the constructor subscribes to a private forwarder. The forwarder passes
 * the event to the listeners registered through AddListener and drops the destination group.
 * SendToController takes the same path as the sender form, with its data id passed as the sender.
 */
using System;

namespace TalviNix
{
	public class EventsRelayChannel : IEventsRelayChannel
	{
		protected EventsRelay _ownerRelay;
		protected Action<int, IEventData, int>				_OnTriggerEvent;
		protected Action<int, int, IEventData, int>			_OnTriggerSenderEvent;

		protected Action<int, IEventData>					_OnTriggerEventInternal;
		protected Action<int, int, IEventData>				_OnTriggerSenderEventInternal;

		public EventsRelayChannel(EventsRelay owner)
		{
			_ownerRelay = owner;
			
			// Overload resolution picks the forwarder whose signature matches each delegate.
			// Without these subscriptions, listeners added through AddListener would never be
			// called.
			_OnTriggerEvent				+= _InternalTriggerListener;
			_OnTriggerSenderEvent		+= _InternalTriggerListener;

		}

		public bool TriggerEvent(int eventId, IEventData eventData, int destinationGroup)
		{
			if(_OnTriggerEvent != null)
			{
				_OnTriggerEvent(eventId, eventData, destinationGroup);
			}

			// Returns true whether or not anything was subscribed.
			return true;
		}

		public bool TriggerEvent(int eventId, int senderid, IEventData eventData, int destinationGroup)
		{
			if (_OnTriggerSenderEvent != null)
			{
				_OnTriggerSenderEvent(eventId, senderid, eventData, destinationGroup);
			}

			return true;
		}

		public bool SendToController(int eventId, int dataId, IEventData eventData, int destinationGroup)
		{
			if(_OnTriggerSenderEvent != null)
			{
				_OnTriggerSenderEvent(eventId, dataId, eventData, destinationGroup);
			}

			return true;
		}

		public void AddListener(System.Action<int, IEventData> callback)
		{
			_OnTriggerEventInternal += callback;
		}

		public void AddListener(System.Action<int, int, IEventData> callback)
		{
			_OnTriggerSenderEventInternal += callback;
		}

		public void RemoveListener(System.Action<int, IEventData> callback)
		{
			_OnTriggerEventInternal -= callback;
		}

		public void RemoveListener(System.Action<int, int, IEventData> callback)
		{
			_OnTriggerSenderEventInternal -= callback;
		}


		private void _InternalTriggerListener(int id, IEventData data, int destination)
		{
			if(_OnTriggerEventInternal != null)
			{
				_OnTriggerEventInternal(id, data);
			}
		}

		private void _InternalTriggerListener(int id, int sender, IEventData data, int destination)
		{
			if (_OnTriggerSenderEventInternal != null)
			{
				_OnTriggerSenderEventInternal(id, sender, data);
			}
		}

	}
}
