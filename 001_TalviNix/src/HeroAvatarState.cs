using static TalviNix.Events;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Gets instantiated when a hero is instantiated to handle all of the hero abilities.
	/// </summary>
	public class HeroAvatarState : AvatarState
	{
		/// <summary>
		/// A multiplier applied to incoming damage that is neither a rage attack nor a debuff.
		/// </summary>
		[HideInInspector]
		public float nonRageDamageTakenMultiplier = 1f;

		public GameFxAssetReference death        = null;

		private HeroController _controller       = null;

		[HideInInspector]
		public int megaDamageProtections         = 0;

		private int _fxId                        = 0;

		private HeroBehaviour_Translate.EventData _translateEventData        = null;
		private HeroBehaviour_MegaDamage.EventData _megaDamageData        = null;
		private HeroBehaviour_Teleport.EventData  _teleportData        = null;
		private System.Action<AvatarState, bool>  _teleportCallback          = null;

		/// <summary>
		/// The hero controller on the avatar object.
		/// </summary>
		public HeroController Controller
		{
			get { return _controller; }
		}

		/// <summary>
		/// The params of the hero prefab.
		/// </summary>
		public HeroParameters Params
		{
			get { return player.character.Parameters as HeroParameters; }
		}

		public override void OnStartMaster()
		{
			base.OnStartMaster();
			//Start off with maximum health.
			_hitPoints    = Params.hitPoints;
			_maxHitPoints = Params.hitPoints;

			//Initialise the rage points based upon the max rage level for the hero class.
			minRagePoints = Params.rageLevel_1;

			switch (Params.maxRageLevel)
			{
			case HeroRageLevel.Level1:
				maxRagePoints = Params.rageLevel_1;
				break;
			case HeroRageLevel.Level2:
				maxRagePoints = Params.rageLevel_2;
				break;
			case HeroRageLevel.Level3:
				maxRagePoints = Params.rageLevel_3;
				break;
			// An unknown rage level keeps the previous maximum and only logs an error.
			default:
				Debug.LogErrorFormat("Max Rage Level {0} not implemented in HeroAvatarState", Params.maxRageLevel.ToString());
				break;
			}

			// Listen for the end of the game.
			GameManagers.Match.OnStateChanged += Match_OnStateChanged;
		}

		protected void Match_OnStateChanged(MatchManager.State state)
		{
			if (state == MatchManager.State.END)
			{
				stateEventsChannel.TriggerEvent((int)StateEvents.EndGame);
			}
		}

		protected override void StartAsLocalPlayer()
		{
			base.StartAsLocalPlayer();

			// Hookup local avatar input/controller
			_controller = HeroController.Get(player.character);
			if (_controller)
			{
				_controller.AvatarState = this;

				avatar            = Avatar.CreateAndAttachAvatar(Config, _controller.transform, true);
				avatar.AvatarState = this;

				OnResourceChanged              += avatar.ResourceChangedHandler;
				_controller.OnControllerEvent  += avatar.ControllerEventHandler;
				avatar.OnTriggerItemEvent      += _RelayItemEvents;
				avatar.OnTriggerAvatarEvent    += _RelayControllerEvents;
				avatarEventsChannel.AddListener(_ReceiveAvatarEvents);
				itemEventsChannel.AddListener(_OnItemEvent);
				itemEffectEventsChannel.AddListener(_OnItemEffectEvent);
				avatar.LoadAvatar(player.character.RoomPlayer.Faction);

				_controller.RefreshConfigValues();
			}

			if (GameHUD.Instance)
			{
				GameHUD.Instance.Register(this);
			}

			// Set this for sure since the hero behaviour controller will have manipulated its parent
			if (_controller)
			{
				PlayerCollision.transform.SetParent(_controller.transform);
				PlayerCollision.transform.localPosition = Vector3.zero;
			}
		}

		protected override void StartAsNonLocalPlayer()
		{
			base.StartAsNonLocalPlayer();

			// Set the layer to RemoteLayer hero for the collider in particular because
			// the sword also triggers collisions with this collider so we want to filter on that layer.
			foreach (Collider playerCollider in PlayerCollision.Colliders)
			{
				// Remote heroes go on their own layer so sword collisions can be filtered by
				// layer.
				playerCollider.gameObject.layer = PhysicsUtils.c_layer_RemoteHero;
			}
		}

		protected override void _Die(EntityId issuingId, DamageType type)
		{
			CurrentState = State.Dead;
			//Store the time of death so that, when the time in the config file has elapsed, the player will respawn.
			_timeOfDeath = Time.time;
		}

		private void OnEntityDestroy()
		{
			// Because we register this FX on an entity we need to release the memory to prevent
			// having outstanding FX in memory.
			if (GameManagers.Fx != null)
			{
				GameManagers.Fx.UnregisterPlayer(this);
			}

			if (avatar)
			{
				avatar.OnTriggerItemEvent      -= _RelayItemEvents;
				avatar.OnTriggerAvatarEvent    -= _RelayControllerEvents;
				OnResourceChanged              -= avatar.ResourceChangedHandler;
				avatar.UnloadAvatar();
			}

			if (_controller)
			{
				// Relies on the avatar still being set, since the handler being removed belongs to
				// it.
				_controller.OnControllerEvent  -= avatar.ControllerEventHandler;
				Entity.Destroy(_controller.gameObject);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (GameManagers.Fx != null)
			{
				GameManagers.Fx.Stop(FxTarget.Local, _fxId);
			}

			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
			}
		}

		/// <summary>
		/// Handles events fired by the avatar state (and not the items).
		/// </summary>
		/// <param name="eventId"></param>
		/// <param name="data"></param>
		protected override void _OnStateEvent(int eventId, IEventData data)
		{
			var selectedStateEvent = (StateEvents)eventId;
			if (selectedStateEvent == StateEvents.State)
			{
				AvatarStateEventData stateData = data as AvatarStateEventData;
				if (null == stateData)
				{
					return;
				}

				// A resync carrying the state already held is ignored, so death effects and kill
				// reporting do not run twice for one death.
				if (stateData.resyncState && stateData.state == _avatarState)
				{
					return; // no change
				}

				if (OnStateChanged != null)
				{
					OnStateChanged(this);
				}

				switch (stateData.state)
				{
				case AvatarState.State.Dead:
					GameManagers.Fx.Play(FxTarget.Local, (int)death, new GameFxManager.PlayFxData(this.Id, this.transform.position), out _fxId);
					avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.Death, BoolEventData.c_True);

					if (isMaster)
					{
						// Only the master reports the kill to the match mode, so each death is
						// counted once across peers.
						GameManagers.Match.Mode.PlayerKilled(this);
					}
					break;
				default:
					// Update the controller so that the avatar object is back in its spawn position
					ResetControllerToSpawnPoint();
					GameManagers.Fx.Stop(FxTarget.Local, _fxId);
					break;
				}
			}

			// Process the data.
			base._OnStateEvent(eventId, data);

			// Do additional things for specific events if required
			switch (selectedStateEvent)
			{
			case StateEvents.Translate:
				if (!isController)
				{
					break;
				}
				avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.Translate, data);
				break;
			case StateEvents.Incapacitate:
				// The cast assumes every Incapacitate event carries mega damage data; any other
				// payload throws here.
				if (((HeroBehaviour_MegaDamage.EventData)data).disableDamageReceivers)
				{
					avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.SuperMegaDamage, data);
				}
				else
				{
					avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.MegaDamage, data);
				}
				break;
			case StateEvents.Teleport:
				if (_avatarResultEventData == null)
				{
					_avatarResultEventData = new AvatarStateResultEventData();
				}
				_avatarResultEventData.eventId = StateEvents.Teleport;
				_avatarResultEventData.result = avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.Teleport, data);
				if (!isController)
				{
					break;
				}
				// Only the controlling peer reports the teleport outcome back, so the master
				// receives one Result per teleport rather than one from every peer.
				stateEventsChannel.TriggerEvent((int)StateEvents.Result, _avatarResultEventData);
				break;
			case StateEvents.Result:
				if (!isMaster)
				{
					break;
				}
				AvatarStateResultEventData resultData = data as AvatarStateResultEventData;
				switch (resultData.eventId)
				{
				case StateEvents.Teleport:
					if (_teleportCallback != null)
					{
						// The callback fires on the master only and is cleared after use, so a
						// repeated Result for the same teleport does nothing.
						_teleportCallback(this, resultData.result);
					}
					_teleportCallback = null;
					break;
				default:
					break;
				}
				break;
			case StateEvents.EndGame:
				avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.EndGame, BoolEventData.c_False);
				break;
			}
		}

		protected override void _OnResyncReq(IEventData obj)
		{
			base._OnResyncReq(obj);

			// Update the avatar
			_OnStateEvent((int)StateEvents.Synchronise, null);
		}

		protected override void _ChangeHitpoints(float newHp)
		{
			float oldHp                     = _hitPoints;
			base._ChangeHitpoints(newHp);
			// Health is reported as a fraction of the prefab's hit points, not of the current
			// maximum; for example 150 of 200 gives 0.75 even if the maximum was changed.
			_hitPointsEventData.value       = newHp / Params.hitPoints;

			//Trigger different events depending if the hp has increased or decreased.
			if (newHp < oldHp)
			{
				avatarEventsChannel.TriggerEvent((int)HeroAvatar.AvatarEvent.DamageTaken, _hitPointsEventData);
			}
			else
			{
				avatarEventsChannel.TriggerEvent((int)HeroAvatar.AvatarEvent.HealthRestored, _hitPointsEventData);
			}
		}

		protected override void _ChangeMaxHitpoints(float newMaxHp)
		{
			_maxHitPoints = newMaxHp;
			// Re-applying the current health fires the events so listeners pick up the new
			// maximum.
			_ChangeHitpoints(_hitPoints);
		}

		protected override float _ApplyDamage(EntityId attacker, float damage, DamageType type, HeroRageLevel rageLevel)
		{
			// Rage attacks and debuffs bypass the multiplier; for example 40 melee damage at a
			// multiplier of 0.5 becomes 20.
			if (type != DamageType.RageAttack && type != DamageType.Debuff)
			{
				damage *= nonRageDamageTakenMultiplier;
			}
			return base._ApplyDamage(attacker, damage, type, rageLevel);
		}

		/// <summary>
		/// Adds the effect of rage to the hero.
		/// </summary>
		/// <param name="rage">The rage added.</param>
		public override void IncreaseRage(float rage)
		{
			base.IncreaseRage(rage);
			GameManagers.Events.Trigger("RageChanged", RageEventData.Create(player.character.RoomPlayer, rage, Params.classType == HeroClassType.melee ? HeroClassType.melee : HeroClassType.range));
		}

		/// <summary>
		/// Passes an event to the HeroController to reset its position in the collosium
		/// because it has traded (or died) - or for synchronisation purposes if 
		/// it doesn't have authority over the player (during play, the fixed position will drift so we are snapping it back).
		/// </summary>
		public override void ResetControllerToSpawnPoint()
		{
			avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.Respawn, null);
		}

		public void RequestRespawn()
		{
			if (isController)
			{
				stateEventsChannel.TriggerEvent((int)StateEvents.Spawn);
			}
		}

		protected override void _SetInvulnerability(bool toggle)
		{
			base._SetInvulnerability(toggle);
			avatar.ProcessAvatarEvent((int)HeroAvatar.AvatarEvent.Invulnerability, new BoolEventData(toggle));
		}

		protected override void _ProcessItemEvent(int eventId, int itemId, AvatarItem.EffectParamsEventData data)
		{
			base._ProcessItemEvent(eventId, itemId, data);

			switch ((AvatarItem.ItemEvent)eventId)
			{
			case AvatarItem.ItemEvent.SpecialAction:
				switch ((HeroWeapon.SpecialActionType)data.commandId)
				{
				case HeroWeapon.SpecialActionType.MassResurrection:
					// Both rage specials spend all rage and announce a level 3 ability before
					// adding their modifier.
					RagePoints = 0f;
					GameManagers.Events.Trigger("RageAbilityStart", HeroRageEventData.Create(player.character.RoomPlayer, HeroRageLevel.Level3));
					ModifierStack.AddModifier("HeroModifierParams_Resurrect", Id);
					break;
				case HeroWeapon.SpecialActionType.Berserker:
					RagePoints = 0f;
					GameManagers.Events.Trigger("RageAbilityStart", HeroRageEventData.Create(player.character.RoomPlayer, HeroRageLevel.Level3));
					ModifierStack.AddModifier("HeroModifierParams_Berserker", Id);
					break;
				}
				break; // custom item events
			}
		}

		/// <summary>
		/// Move the player to another position - this movement must be manually controlled by the client specifying a duration of
		/// movement (visually set by the animation duration) - other clients should just be able to show the smooth translation
		/// step over the duration.
		/// </summary>
		/// <param name="targetPos"></param>
		/// <param name="time"></param>
		public override void Translate(Vector3 targetPos, float time)
		{
			// Translate requests made while not alive are dropped without notice.
			if (CurrentState == State.Alive)
			{
				// Event data objects are created once and reused, so their contents are
				// overwritten on each request.
				if (_translateEventData == null)
				{
					_translateEventData = new HeroBehaviour_Translate.EventData();
				}
			   
				_translateEventData.pos = targetPos;
				_translateEventData.time = time;
				stateEventsChannel.TriggerEvent((int)StateEvents.Translate, _translateEventData);
			}
		}

		/// <summary>
		/// Make the target player "fall" in the given direction over the given throw time.
		/// </summary>
		/// <param name="direction"></param>
		/// <param name="throwTime"></param>
		/// <param name="disableDamageReceivers"></param>
		public override void Incapacitate(Vector3 direction, float throwTime, bool disableDamageReceivers)
		{
			if (CurrentState == State.Alive)
			{
				// A positive protection count blocks ordinary knock-downs, but a request that
				// disables damage receivers bypasses the protection.
				if (megaDamageProtections <= 0 || disableDamageReceivers)
				{
					if (_megaDamageData == null)
					{
						_megaDamageData = new HeroBehaviour_MegaDamage.EventData();
					}

					_megaDamageData.direction = direction;
					_megaDamageData.throwTime = throwTime;
					_megaDamageData.disableDamageReceivers = disableDamageReceivers;
					stateEventsChannel.TriggerEvent((int)StateEvents.Incapacitate, _megaDamageData);
				}
			}
		}

		/// <summary>
		/// Let the object use the trading/lobby area translate behaviour to move the avatar to a new position.
		/// </summary>
		/// <param name="origin"></param>
		/// <param name="destination"></param>
		/// <param name="callback"></param>
		public override void Teleport(Vector3 origin, Vector3 destination, System.Action<AvatarState, bool> callback = null)
		{
			// Teleport is refused while dead or while the weapon's Trigger action plays; the
			// callback then gets false at once, so a caller always hears back exactly once per
			// request.
			if (CurrentState == State.Alive && !((HeroAvatar)avatar).Weapon.IsActionPlaying(HeroWeapon.Action.Trigger))
			{
				// Only one callback is held, so a second teleport before the first result arrives
				// replaces the earlier callback and it is never invoked.
				_teleportCallback = callback;

				if (_teleportData == null)
				{
					_teleportData = new HeroBehaviour_Teleport.EventData();
				}
				_teleportData.origin       = origin;
				_teleportData.destination  = destination;
				stateEventsChannel.TriggerEvent((int)StateEvents.Teleport, _teleportData);
			}
			else if (callback != null)
			{
				callback(this, false);
			}
		}
	}
}
