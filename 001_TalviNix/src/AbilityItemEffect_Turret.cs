/*
 * Runs a deployable turret ability on the avatar's master instance. A spawn command is refused
 * while cooling down. Otherwise it restarts the cooldown and starts a coroutine that places a
 * turret minion ahead of the hero and watches it until it dies. The cooldown only ticks while no
 * turret is alive. Kill commands, owner destruction and teleport encounters remove the turret
 * early, and teleports also override the cooldown. The shared _turretIsAlive flag blocks double
 * spawns and double kills.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.AI;
    using Utils;
    using Assets;

	public class AbilityItemEffect_Turret : AbilityItemEffect
    {
	    public enum ItemEvents
	    {
	        spawnTurret,
	        killTurret,
	        rTurretActive,
	        rTurretInactive,
            rTurretPowerOn,
	        rTurretPowerOff
	    }

        public PrefabAssetReference turretActor;
        public LayerMask floorMask;

        private bool _turretIsAlive;
        private TurretMinion _turretMinion;
        public TurretMinion ActiveTurret { get { return _turretIsAlive ? _turretMinion : null; } }
        private BaseMinionSpawner _turretSpawner;
        private AbilityItemParams_Turret _config;

        private bool _turretPowerStatus;
        private HeroWeaponEffect _heroWeaponEffect;

        /// <summary>
        /// Only the master ticks the cooldown, and only during play with a living owner; because it
        /// pauses while a turret exists, the cooldown resumes only once the turret is gone.
        /// </summary>
        void Update()
        {
            if(AvatarState == null || !AvatarState.isMaster)
                return;

            if(GameManagers.Match == null || GameManagers.Match.GetState() != MatchManager.State.PLAY || _ownerState.CurrentState == AvatarState.State.Dead)
                return;

            if(!_turretIsAlive)
                AvatarState.CooldownRemaining = Mathf.Clamp(AvatarState.CooldownRemaining - Time.deltaTime, 0, AvatarState.maxCooldown);
        }

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
	    {
            _turretSpawner = gameObject.AddComponent<BaseMinionSpawner>();

			base.Setup(owner, itemId, paramsKey);
	        // The parameters asset must be an AbilityItemParams_Turret; the as-cast yields null
	        // otherwise, and the next line dereferences it.
	        _config = _parameters as AbilityItemParams_Turret;
	        AvatarState.maxCooldown = _config.cooldown;
	        AvatarState.CooldownRemaining = AvatarState.maxCooldown;

	        AvatarState.stateEventsChannel.AddListener(OnAvatarStateEvent);

	        // The type comparison is exact, so only a HeroWeaponEffect_Melee itself matches, not a
	        // subclass; the first match wins.
	        foreach(var avatarItemEffect in owner.ItemEffects.Values)
	            if(avatarItemEffect.GetType() == typeof(HeroWeaponEffect_Melee))
	            {
                    _heroWeaponEffect = avatarItemEffect as HeroWeaponEffect;
                    break;
                }
                
            GameManagers.Events.RegisterCallback("GEnc", _OnEncounterStart);
        }

	    protected override void OnDestroy()
	    {
	        base.OnDestroy();

            GameManagers.Events?.UnregisterCallback("GEnc", _OnEncounterStart);
            AvatarState.stateEventsChannel.RemoveListener(OnAvatarStateEvent);
	        KillTurret();
	    }

	    void _OnEncounterStart(IEventData data)
	    {
	        // Non-string event data is ignored; either teleport encounter dismantles the turret,
	        // which also applies the override cooldown.
	        var stringEventData = data as StringEventData;
	        if(stringEventData != null)
	            if(stringEventData.value.Equals("FarTeleportation") || stringEventData.value.Equals("BossTeleportation"))
	                DismantleTurret();
	    }

	    public void SetPowerStatus(bool active, TurretMinion minion)
	    {
	        // Reports from any minion other than the current turret are dropped, and an unchanged
	        // status sends no event, so listeners only see on/off transitions.
	        if(minion != _turretMinion)
                return;

	        if(_turretPowerStatus == active)
	            return;

	        _turretPowerStatus = active;
	        AvatarState.TriggerItemEffectEvent(itemId, (int) (active ? ItemEvents.rTurretPowerOn : ItemEvents.rTurretPowerOff));
	    }

        private void OnAvatarStateEvent(int eventId, IEventData eventData)
        {
            AvatarState.StateEvents stateEvent = (AvatarState.StateEvents)eventId;
            if(!_turretIsAlive)
                return;

            // Incapacitate events are assumed to carry HeroBehaviour_MegaDamage.EventData; when
            // damage receivers are disabled, the turret stops firing for the throw time.
            if(stateEvent == AvatarState.StateEvents.Incapacitate && ((HeroBehaviour_MegaDamage.EventData) eventData).disableDamageReceivers)
                StartCoroutine(TimeoutRoutine(((HeroBehaviour_MegaDamage.EventData) eventData).throwTime));
        }

        public override void EffectCommandHandler (AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler (data);

            if(data.commandId == (int)ItemEvents.killTurret && _turretIsAlive)
				KillTurret ();

	        if(data.commandId == (int)ItemEvents.spawnTurret)
	        {
	            // While cooling down, the command is refused and the remaining time is sent back
	            // as a refresh-cooldown event.
	            if(AvatarState.CooldownRemaining > 0f)
	            {
	                _RecheckCooldown();
	                return;
	            }
                
                // The cooldown restarts even when a turret is already alive, though no second
                // turret spawns; it then stays frozen until that turret is gone.
                AvatarState.CooldownRemaining = AvatarState.maxCooldown;

                if(!_turretIsAlive)
				{
                    GameManagers.Events.Trigger("ClassAbilityStart", Events.AbillityEventData.Create(_ownerState.player.character.RoomPlayer));
                    StartCoroutine (SpawnRoutine ());
                    _turretIsAlive = true;
					_turretPowerStatus = true;
                    return;
                }
            }
		}

		public void KillTurret()
		{
			if(!_turretIsAlive)
				return;

            _turretIsAlive = false;
		    _turretSpawner.KillMinions();

            AvatarState.TriggerItemEffectEvent(itemId, (int) ItemEvents.rTurretInactive);
            // This also cancels SpawnRoutine's wait, so its own inactive event is not sent a
            // second time, and it cancels any pending TimeoutRoutine.
            StopAllCoroutines ();
        }

	    public void DismantleTurret()
	    {
            KillTurret();
            // This applies even when no turret was alive; with the default asset value, the next
            // spawn waits 5 seconds.
            AvatarState.CooldownRemaining = _config.dismatledOverrideCooldown;
        }

        private IEnumerator TimeoutRoutine(float time)
        {
            if(_turretMinion != null)
                _turretMinion.FireControlActive = false;
            
            yield return new WaitForSeconds(time);

            if(_turretMinion != null)
                _turretMinion.FireControlActive = true;
        }

        private IEnumerator SpawnRoutine ()
		{
		    _turretSpawner.owner = AvatarState.Id;
		    // The turret spawns turretSpawnDistance ahead along the hero's facing, adjusted by
		    // _GetPlacement; the prefab must produce a TurretMinion for the color cast below.
		    _turretMinion = _turretSpawner.AddMinion(turretActor.GetPrefab(), _GetPlacement(transform.position + transform.forward * _config.turretSpawnDistance), transform.rotation) as TurretMinion;
		    _turretIsAlive = true;

            AvatarState.TriggerItemEffectEvent(itemId, (int) ItemEvents.rTurretActive);
            ((IColorable) _turretMinion).ColorableColor = AvatarState.player.character.RoomPlayer.Description.color;

            // Polled each frame; when the turret dies other than through KillTurret, the inactive
            // event is sent and the cooldown resumes ticking.
            yield return new WaitUntil(() => _turretMinion.State == Actor.States.Dead);
            AvatarState.TriggerItemEffectEvent(itemId, (int) ItemEvents.rTurretInactive);
            _turretIsAlive = false;
		}

		private Vector3 _GetPlacement(Vector3 targetPlacement)
		{
		    var result = targetPlacement;

            NavMeshHit navhit;
            // NavMesh.Raycast returns true when a navmesh edge blocks the path from the hero to
            // the target, so the turret is pulled back to the hit; e.g. a target 5 units ahead
            // with an edge at 3 lands at 3.
            if(NavMesh.Raycast(transform.position, result, out navhit, NavMesh.AllAreas))
		        result = navhit.position;

	        RaycastHit hit;
	        // The position then snaps onto the floorMask surface found within 5 units above or
	        // below it; with no hit, the position is kept.
	        if(Physics.Linecast(result + Vector3.up * 5f, result - Vector3.up * 5f, out hit, floorMask))
	            result = hit.point;

		    return result;
		}
	}
}
