/*
 * Deploys a shredder trap actor for the master avatar. A spawnShredder command carrying a
 * direction spawns the actor on the floor ahead. The effect then tracks the actor until it dies,
 * is killed on request, or is dismantled when a far or boss teleport encounter starts. Power
 * reports from the actor and changes to the active state go out as item effect events for
 * AbilityItem_Shredder.
 */
using System;
using System.Collections;
using TalviNix.Assets;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
  public class AbilityItemEffect_Shredder : AbilityItemEffect
  {
    private bool _shredderActive;
    private bool _powerStatus;
    /// <summary>
    /// The current actor; SetPowerStatus ignores reports from any other instance.
    /// </summary>
    private ShredderTrapActor _shredderActor;
    private AbilityItemParams_Shredder _shredderParams;
    private HeroWeaponEffect _heroWeaponEffect;
    public PrefabAssetReference shredderActor;
    public LayerMask floorMask;
    
    public enum ItemEvents
    {
      spawnShredder,
      killShredder,
      rShredderActive,
      rShredderInactive,
      rShredderPowerOn,
      rShredderPowerOff
    }

    public override void Setup(AvatarState owner, int itemId, string paramsKey)
    {
      base.Setup(owner, itemId, paramsKey);
      this._shredderParams = this._parameters as AbilityItemParams_Shredder;
      this.AvatarState.maxCooldown = this._shredderParams.cooldown;
      this.AvatarState.CooldownRemaining = _shredderParams.cooldown;
      // Registered here and unregistered in OnDestroy, which also kills any live shredder.
      GameManagers.Events.RegisterCallback("GEnc", this._OnEncounterStart);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      GameManagers.Events?.UnregisterCallback("GEnc", this._OnEncounterStart);
      this.KillShredder();
    }

    private void _OnEncounterStart(IEventData data)
    {
      // Only string events naming one of the two teleport encounters dismantle the shredder; all
      // other events are ignored.
      if (!(data is StringEventData stringEventData) ||
          !stringEventData.value.Equals("FarTeleportation") &&
          !stringEventData.value.Equals("BossTeleportation"))
        return;
      this.DismantleShredder();
    }

    private void Update()
    {
      if (this.AvatarState == null || !this.AvatarState.isMaster ||
          GameManagers.Match == null ||
          GameManagers.Match.GetState() != MatchManager.State.PLAY ||
          this._ownerState.CurrentState == AvatarState.State.Dead || this._shredderActive)
        return;
      this.AvatarState.CooldownRemaining = Mathf.Clamp(this.AvatarState.CooldownRemaining - Time.deltaTime, 0,
        this.AvatarState.maxCooldown);
    }

    public void SetPowerStatus(bool active, ShredderTrapActor shredder)
    {
      // Repeated reports of the same status send nothing, so each broadcast marks a real change.
      if (shredder !=this._shredderActor || this._powerStatus == active)
        return;
      this._powerStatus = active;
      this.AvatarState.TriggerItemEffectEvent(this.itemId, active
        ? (int) ItemEvents.rShredderPowerOn
        : (int) ItemEvents.rShredderPowerOff);
    }

    public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
    {
      base.EffectCommandHandler(data);
      switch ((ItemEvents) data.commandId)
      {
        case ItemEvents.spawnShredder:
          if (AvatarState.CooldownRemaining > 0)
          {
            this._RecheckCooldown();
          }
          else
          {
            // Cooldown is consumed before the active and data checks, so a request refused by
            // those checks still restarts the cooldown.
            AvatarState.CooldownRemaining = this.AvatarState.maxCooldown;
            if (this._shredderActive)
              break;
            if (!(data is AvatarItem.EffectParamsEventData effectParamsEventData))
              break;
            GameManagers.Events.Trigger("ClassAbilityStart",
              Events.AbillityEventData.Create(this._ownerState.player.character.RoomPlayer));
            // The three floats come from AbilityItem_Shredder.PlayAction as the controller
            // direction.
            this.StartCoroutine(this.SpawnRoutine(new Vector3(effectParamsEventData.data[0],
              effectParamsEventData.data[1], effectParamsEventData.data[2])));
            this._shredderActive = true;
            this._powerStatus = true;
          }

          break;
        case ItemEvents.killShredder:
          if (!this._shredderActive)
            break;
          this.KillShredder();
          break;
      }
    }

    public void KillShredder()
    {
      if (!this._shredderActive)
        return;
      this._shredderActive = false;
      if (this._shredderActor)
        this._shredderActor.DestroyActor(2f);
      this.AvatarState.TriggerItemEffectEvent(this.itemId, (int) ItemEvents.rShredderInactive);
      // Stopping SpawnRoutine here keeps it from sending rShredderInactive again when the actor
      // dies.
      this.StopAllCoroutines();
    }

    public void DismantleShredder()
    {
      this.KillShredder();
      // Dismantling replaces the full cooldown with dismatleCooldownOverride, 5 s by default; this
      // applies even when no shredder was active.
      this.AvatarState.CooldownRemaining = this._shredderParams.dismatleCooldownOverride;
    }

    private IEnumerator SpawnRoutine(Vector3 direction)
    {
      GameObject prefab = shredderActor.GetPrefab();
      GameObject actor = GameManagers.Actors.Spawn(this._ownerState.Id, prefab,
        this._GetPlacement(this.transform.position + direction * 5f), Quaternion.LookRotation(direction), null);
      this._shredderActor = actor.GetComponent<ShredderTrapActor>();
      this._shredderActive = true;
      this.AvatarState.TriggerItemEffectEvent(this.itemId, (int) ItemEvents.rShredderActive);
      // The wait checks once per frame until the actor reports Dead.
      yield return new WaitUntil(() => this._shredderActor.State == Actor.States.Dead);
      this.AvatarState.TriggerItemEffectEvent(this.itemId, (int) ItemEvents.rShredderInactive);
      this._shredderActive = false;
    }

    private Vector3 _GetPlacement(Vector3 targetPlacement)
    {
      Vector3 position = targetPlacement;
      NavMeshHit navMeshHit;
      // NavMesh.Raycast returns true when the straight path is blocked, so the spot moves back to
      // where the path stops; an area mask of -1 allows all areas.
      if (NavMesh.Raycast(this.transform.position, position, out navMeshHit, -1))
        position = navMeshHit.position;
      RaycastHit raycastHit;
      // A vertical line from 5 units above to 5 units below snaps the spot onto floorMask
      // geometry; with no hit, the unsnapped spot is kept.
      if (Physics.Linecast(position + Vector3.up * 5f, position - Vector3.up * 5f, out raycastHit, floorMask))
        position = raycastHit.point;
      return position;
    }
  }
}
