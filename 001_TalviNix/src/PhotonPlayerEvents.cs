/*
 * Moves avatar events across the Bolt network. PhotonPlayerEventsRelay, attached to a player
 * object, keeps channels by id: the Controller category maps to the player's controller, and any
 * other id gets a PhotonPlayerEventsChannel. A channel's send methods check authority and
 * attachment, convert the IEventData into a protocol token through EventProtocolTokenFactory, and
 * send a Bolt event tagged with the channel and event ids. EventResponse hands received data to
 * the registered listeners. The token classes serialize each event data type to and from UdpKit
 * packets. RegisterTokens must run before any send, or GetToken finds no factory and the send
 * fails.
 */
using Bolt;
using TalviNix;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    // INSTANCE
    public class PhotonPlayerEventsChannel : IEventsRelayChannel
    {
        /// <summary>
        /// Channel id written into every outgoing event so the event names the channel it belongs
        /// to.
        /// </summary>
        protected int _id;
        protected PhotonPlayerEventsRelay _ownerRelay;

        /// <summary>
        /// Two separate listener lists: plain events go to _OnEvent, and events carrying a sender
        /// id go to _OnSenderEvent.
        /// </summary>
        protected System.Action<int, IEventData> _OnEvent;
        protected System.Action<int, int, IEventData> _OnSenderEvent;

        // PUBLIC
        public PhotonPlayerEventsChannel (PhotonPlayerEventsRelay owner, int id)
        {
            _id = id;
            _ownerRelay = owner;

        }

        /// <summary>
        /// Sends an event without a sender id. Only a master or controller peer may send. A null
        /// eventData is allowed and sends a null token.
        /// </summary>
        public bool TriggerEvent (int eventId, IEventData eventData, int destination)
        {
            if (!_ownerRelay.avatarState.isMaster && !_ownerRelay.avatarState.isController)
            {
                Debug.LogError("Canot trigger events from non-master and non-controller entities!");
                return false;
            }

            // Fails silently when the entity is missing or detached, unlike the authority check
            // above, which logs an error.
            if (_ownerRelay.photonPlayer.entity == null || !_ownerRelay.photonPlayer.entity.IsAttached)
            {
                return false;
            }

            IProtocolToken token = null;
            if (eventData != null)
            {
                // A type with no registered factory yields null. The method then logs the error
                // and returns false without sending anything.
                token = EventProtocolTokenFactory.GetToken(eventData);

                if (token == null)
                {
                    Debug.LogErrorFormat("PhotonEventRelay: Cannot obtain the protocol token for {0}", eventData.GetType());
                    return false;
                }
            }
            // A master broadcasts to Everyone, while a controller that is not master sends only to
            // the owner. A peer that is both counts as master and gets Everyone.
            EntityTargets targets = _ownerRelay.avatarState.isMaster ? EntityTargets.Everyone : EntityTargets.OnlyOwner;
            var evnt = PlayerRelayEvent.Create(_ownerRelay.photonPlayer.entity, targets);
            evnt.ChannelId = _id;
            evnt.EventId = eventId;
            evnt.Data = token;

            evnt.Send();

            return true;
        }

        /// <summary>
        /// Same checks and targeting as the overload above, but sends a PlayerRelaySenderEvent that
        /// also carries senderid.
        /// </summary>
        public bool TriggerEvent (int eventId, int senderid, IEventData eventData, int destination)
        {
            if (!_ownerRelay.avatarState.isMaster && !_ownerRelay.avatarState.isController)
            {
                Debug.LogError("Canot trigger events from non-master and non-controller entities!");
                return false;
            }

            if (_ownerRelay.photonPlayer.entity == null || !_ownerRelay.photonPlayer.entity.IsAttached)
            {
                return false;
            }

            IProtocolToken token = null;
            if (eventData != null)
            {
                token = EventProtocolTokenFactory.GetToken(eventData);
                if (token == null)
                {
                    Debug.LogErrorFormat("PhotonEventRelay: Cannot obtain the protocol token for {0}", eventData.GetType());
                    return false;
                }

           }
            EntityTargets targets = _ownerRelay.avatarState.isMaster ? EntityTargets.Everyone : EntityTargets.OnlyOwner;
            var evnt = PlayerRelaySenderEvent.Create(_ownerRelay.photonPlayer.entity, targets);
            evnt.ChannelId = _id;
            evnt.EventId = eventId;
            evnt.SenderId = senderid;
            evnt.Data = token;

            evnt.Send();

            return true;
        }

        /// <summary>
        /// Addresses the controlling side: a peer that is itself the controller targets OnlySelf,
        /// and any other peer targets OnlyController. dataId travels in the event's SenderId field.
        /// </summary>
        public bool SendToController(int eventId, int dataId, IEventData eventData, int destination)
        {
            if (!_ownerRelay.avatarState.isMaster && !_ownerRelay.avatarState.isController)
            {
                Debug.LogError("Canot trigger events from non-master and non-controller entities!");
                return false;
            }

            if (_ownerRelay.photonPlayer.entity == null || !_ownerRelay.photonPlayer.entity.IsAttached)
            {
                return false;
            }

            IProtocolToken token = null;
            if (eventData != null)
            {
                token = EventProtocolTokenFactory.GetToken(eventData);
                if (token == null)
                {
                    Debug.LogErrorFormat("PhotonEventRelay: Cannot obtain the protocol token for {0}", eventData.GetType());
                    return false;
                }

            }
            EntityTargets targets = _ownerRelay.avatarState.isController ? EntityTargets.OnlySelf : EntityTargets.OnlyController;
            var evnt = PlayerRelaySenderEvent.Create(_ownerRelay.photonPlayer.entity, targets);
            evnt.ChannelId = _id;
            evnt.EventId = eventId;
            evnt.SenderId = dataId;
            evnt.Data = token;

            evnt.Send();

            return true;
        }

        /// <summary>
        /// The two EventResponse overloads feed different lists, so a listener added with the
        /// three-argument signature hears only sender events.
        /// </summary>
        public void EventResponse(int eventId, IEventData data)
        {
            if (_OnEvent != null)
                _OnEvent(eventId, data);
        }

        public void EventResponse(int eventId, int senderId, IEventData data)
        {
            if (_OnSenderEvent != null)
                _OnSenderEvent(eventId, senderId, data);
        }

        public void AddListener(System.Action<int, IEventData> callback)
        {
            _OnEvent += callback;
        }

        public void AddListener(System.Action<int, int, IEventData> callback)
        {
            _OnSenderEvent += callback;
        }

        public void RemoveListener(System.Action<int, IEventData> callback)
        {
            _OnEvent -= callback;
        }

        public void RemoveListener(System.Action<int, int, IEventData> callback)
        {
            _OnSenderEvent -= callback;
        }
    }

    // MASTER
    public class PhotonPlayerEventsRelay : GlobalEventListener, IEventsRelay
    {
        /// <summary>
        /// Channels keyed by id. AddChannel refuses duplicate ids, and GetChannel returns null for
        /// unknown ones.
        /// </summary>
        protected Dictionary<int, IEventsRelayChannel> _channels = new Dictionary<int, IEventsRelayChannel>();
        public AvatarState avatarState;
        public PhotonPlayerEntity photonPlayer;
        /// <summary>
        /// Caches the AvatarState on the same GameObject; every authority check in the channels
        /// reads it.
        /// </summary>
        void Awake ()
        {
            avatarState = GetComponent<AvatarState>();
        }

        /// <summary>
        /// Returns null when the id is already registered, so use GetChannel to fetch an existing
        /// channel. For the Controller id the stored channel is photonPlayer.controller, so
        /// photonPlayer and its controller must be set first; otherwise a null is stored under that
        /// id.
        /// </summary>
        public IEventsRelayChannel AddChannel (int id)
        {
            if (_channels.ContainsKey(id))
                return null;

            IEventsRelayChannel newChannel = null;

            switch (id)
            {
                case (int)AvatarState.EventCategories.Controller:
                    newChannel = photonPlayer.controller;
                    break;
                default:
                    newChannel = new PhotonPlayerEventsChannel(this, id);
                    break;
            }

            _channels.Add(id, newChannel);

            return newChannel;
        }

        public IEventsRelayChannel GetChannel (int id)
        {
            IEventsRelayChannel channel = null;
            _channels.TryGetValue(id, out channel);
            return channel;
        }

        public bool RemoveChannel (int id)
        {
            if (!_channels.ContainsKey(id)) return false;
            return _channels.Remove(id);
        }

        /// <summary>
        /// Filters global PlayerActionEvents down to those whose Player is this relay's entity,
        /// then forwards the action id to the controller.
        /// </summary>
        public override void OnEvent(PlayerActionEvent evnt)
        {
            base.OnEvent(evnt);
            if (evnt.Player == photonPlayer.entity)
            {
                photonPlayer.controller.TriggerAction(evnt.Action);
            }
        }
    }

    // PROTOCOL
    public class BSONProtocolToken : IProtocolToken
    {
        /// <summary>
        /// Created lazily by AddProperty. HasKey returns false while it is still null.
        /// </summary>
        public TalviNix.Serialization.BSONObject bson;

        public bool HasKey(string key)
        {
            if (bson == null) return false;
            return bson.ContainsKey(key);
        }

        public void AddProperty(string key, TalviNix.Serialization.BSONValue value)
        {
            if (bson == null) bson = new TalviNix.Serialization.BSONObject();
            bson.Add(key, value);
        }
        /// <summary>
        /// A null or empty byte array leaves bson as it was, which on a fresh token is null.
        /// </summary>
        public void Read(UdpKit.UdpPacket packet)
        {
            byte[] bytes = packet.ReadByteArrayWithPrefix();

            if ((bytes == null) || (bytes.Length == 0))
                return;

            bson = TalviNix.Serialization.SimpleBSON.Load(bytes);
        }

        /// <summary>
        /// Writes the dumped bytes with a length prefix, matching the prefixed read in Read.
        /// </summary>
        public void Write(UdpKit.UdpPacket packet)
        {
            byte[] bytes = TalviNix.Serialization.SimpleBSON.Dump(bson);

            packet.WriteByteArrayWithPrefix(bytes);
        }
    }

    public class EventProtocolTokenFactory
    {
        /// <summary>
        /// Keyed by exact runtime type: the lookup uses GetType, so a subclass of a registered type
        /// finds no factory.
        /// </summary>
        static Dictionary<System.Type, System.Func<IEventData, IProtocolToken>> _typeFactories = new Dictionary<System.Type, System.Func<IEventData, IProtocolToken>>();
        /// <summary>
        /// data must not be null, because GetType is called on it; the channel send methods only
        /// call this for non-null data.
        /// </summary>
        public static IProtocolToken GetToken(IEventData data)
        {
            System.Func<IEventData, IProtocolToken> factory = null;
            if (_typeFactories.TryGetValue(data.GetType(), out factory))
            {
                return factory(data);
            }
            return null;
        }

        /// <summary>
        /// Each pair registers the factory used when sending and the matching token class with
        /// Bolt. Dictionary.Add throws on a duplicate key, so a second call without Reset throws
        /// ArgumentException.
        /// </summary>
        public static void RegisterTokens()
        {
            _typeFactories.Add(typeof(BoolEventData), BoolEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<BoolEventData_PT>();

            _typeFactories.Add(typeof(IntEventData), IntEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<IntEventData_PT>();

            _typeFactories.Add(typeof(FloatEventData), FloatEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<FloatEventData_PT>();

            _typeFactories.Add(typeof(Vector2EventData), Vector2EventData_PT.Create);
            BoltNetwork.RegisterTokenClass<Vector2EventData_PT>();

            _typeFactories.Add(typeof(Vector3EventData), Vector3EventData_PT.Create);
            BoltNetwork.RegisterTokenClass<Vector3EventData_PT>();

            _typeFactories.Add(typeof(IntArrayEventData), IntArrayEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<IntArrayEventData_PT>();

            _typeFactories.Add(typeof(AvatarStateEventData), AvatarStateEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<AvatarStateEventData_PT>();

            _typeFactories.Add(typeof(AvatarResourceEventData), AvatarResourceEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<AvatarResourceEventData_PT>();

            _typeFactories.Add(typeof(AvatarStateResultEventData), AvatarStateResultEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<AvatarStateResultEventData_PT>();

            _typeFactories.Add(typeof(ModifierStack.OperationEventData), ModifierOperationEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<ModifierOperationEventData_PT>();

            _typeFactories.Add(typeof(Modifier.CommandEventData), ModifierCommandEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<ModifierCommandEventData_PT>();

            _typeFactories.Add(typeof(Modifier.DamageModifierCommandData), DebuffDamageModifierCommandData_PT.Create);
            BoltNetwork.RegisterTokenClass<DebuffDamageModifierCommandData_PT>();

            _typeFactories.Add(typeof(AvatarItemEffect.EventData), AvatarItemEffectEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<AvatarItemEffectEventData_PT>();

            _typeFactories.Add(typeof(AvatarItem.EffectCommandEventData), AvatarItemCommandEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<AvatarItemCommandEventData_PT>();

            _typeFactories.Add(typeof(AvatarItem.EffectParamsEventData), AvatarItemParamsEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<AvatarItemParamsEventData_PT>();

            _typeFactories.Add(typeof(GameFxManager.PlayFxData), PlayFxData_PT.Create);
            BoltNetwork.RegisterTokenClass<PlayFxData_PT>();

            _typeFactories.Add(typeof(GameFxManager.StopFxData), StopFxData_PT.Create);
            BoltNetwork.RegisterTokenClass<StopFxData_PT>();

            _typeFactories.Add(typeof(GameFxManager.CommandFxData), CommandFxData_PT.Create);
            BoltNetwork.RegisterTokenClass<CommandFxData_PT>();

            _typeFactories.Add(typeof(HeroBehaviour_MegaDamage.EventData), HeroBehaviour_MegaDamage_PT.Create);
            BoltNetwork.RegisterTokenClass<HeroBehaviour_MegaDamage_PT>();

            _typeFactories.Add(typeof(HeroBehaviour_Teleport.EventData), HeroBehaviour_Teleport_PT.Create);
            BoltNetwork.RegisterTokenClass<HeroBehaviour_Teleport_PT>();

            _typeFactories.Add(typeof(HeroBehaviour_Translate.EventData), HeroBehaviour_Translate_PT.Create);
            BoltNetwork.RegisterTokenClass<HeroBehaviour_Translate_PT>();

            _typeFactories.Add(typeof(BossBehaviour_Teleport.EventData), BossBehaviour_Teleport_PT.Create);
            BoltNetwork.RegisterTokenClass<BossBehaviour_Teleport_PT>();

            _typeFactories.Add(typeof(BossUpgradeEventData), BossUpgradeEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<BossUpgradeEventData_PT>();

            _typeFactories.Add(typeof(Events.LevelUpEventData), LevelUpEventData_PT.Create);
            BoltNetwork.RegisterTokenClass<LevelUpEventData_PT>();

        }

        /// <summary>
        /// Empties only the local factory map; the token classes registered with Bolt are left as
        /// they are. Call this before running RegisterTokens again.
        /// </summary>
        public static void Reset ()
        {
            _typeFactories.Clear();
        }
    }

    /// <summary>
    /// Base for tokens that wrap one event data value. The default Read and Write do nothing, so a
    /// subclass must override both to carry its data. GetData returns the data whether it came from
    /// Create or from Read.
    /// </summary>
    public abstract class EventDataProtocolToken<T> : IProtocolToken, IEventDataProtocolToken where T : IEventData
    {
        public T data;
        public virtual void Read(UdpKit.UdpPacket p)
        {
        }

        public virtual void Write(UdpKit.UdpPacket p)
        {
        }

        public IEventData GetData()
        {
            return data;
        }
    }

    public class BoolEventData_PT : EventDataProtocolToken<BoolEventData>
    {
        public static IProtocolToken Create(IEventData eventData)
        {
            // The factory is looked up by exact type, so eventData is always a BoolEventData when
            // called through GetToken. A direct call with another type would leave data null, and
            // Write would then throw.
            return new BoolEventData_PT() { data = eventData as BoolEventData };
        }

        public override void Read(UdpKit.UdpPacket p)
        {
            // Read builds a new data object rather than filling an existing one. It must read
            // fields in the same order Write emits them.
            data = new BoolEventData(p.ReadBool());
        }

        public override void Write(UdpKit.UdpPacket p)
        {
            p.WriteBool(data.value);
        }
    }

    public class IntEventData_PT : EventDataProtocolToken<IntEventData>
    {
        public static IProtocolToken Create(IEventData eventData)
        {
            return new IntEventData_PT() { data = eventData as IntEventData };
        }

        public override void Read(UdpKit.UdpPacket p)
        {
            // One int is read, mirroring the single WriteInt in Write.
            data = new IntEventData(p.ReadInt());
        }

        public override void Write(UdpKit.UdpPacket p)
        {
            p.WriteInt(data.value);
        }
    }

    public class FloatEventData_PT : EventDataProtocolToken<FloatEventData>
    {
        public static IProtocolToken Create(IEventData eventData)
        {
            return new FloatEventData_PT() { data = eventData as FloatEventData };
        }

        public override void Read(UdpKit.UdpPacket p)
        {
            // One float is read, mirroring the single WriteFloat in Write.
            data = new FloatEventData(p.ReadFloat());
        }

        public override void Write(UdpKit.UdpPacket p)
        {
            p.WriteFloat(data.value);
        }
    }

    public class Vector2EventData_PT : EventDataProtocolToken<Vector2EventData>
    {
        public static IProtocolToken Create(IEventData eventData)
        {
            return new Vector2EventData_PT() { data = eventData as Vector2EventData };
        }

        public override void Read(UdpKit.UdpPacket p)
        {
            // The Vector2 is read and written through the BoltUtils helpers, so both sides use the
            // same encoding.
            data = new Vector2EventData(Bolt.Utils.BoltUtils.ReadVector2(p));
        }

        public override void Write(UdpKit.UdpPacket p)
        {
            Bolt.Utils.BoltUtils.WriteVector2(p, data.value);
        }
    }
}
