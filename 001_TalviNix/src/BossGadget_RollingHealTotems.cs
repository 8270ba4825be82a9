/*
 * Client side of the rolling heal totems gadget, which cannot start while the secondary attack
 * plays. When the effect reports r_start to the local player, a coroutine stops avatar events
 * until the weapon stops playing, resumes them and sends command 5. It then requests a number of
 * bulb spawns scaled by the hero count, spread round-robin over the dice geometry's side weapon
 * slots with a pause between rounds. r_refresh replays the gadget animation event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class BossGadget_RollingHealTotems : BossGadget_Base
    {
        public override bool CanBeUsed
        {
            get
            {
                return base.CanBeUsed && !_avatar.Weapon.IsActionPlaying((int)BossWeapon.WeaponAction.SecondaryAttack);
            }
            protected set
            {
                base.CanBeUsed = value;
            }
        }

        private BossGadgetParams_RollingHealTotems _cfg;
        private List<AvatarItem.EffectParamsEventData> _spawnBulbEventDataPool = new List<AvatarItem.EffectParamsEventData>();
        private BossGeometry_Dice _diceGeo;
        private int _bulbEventIdx = 0;

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            _cfg = Parameters as BossGadgetParams_RollingHealTotems;
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            base.ItemEffectEventHandler(effectEvent, data);
            switch (effectEvent)
            {
                case (int)BossGadgetEffect_Base.GadgetActions.r_start:
                    if (!_avatar.IsLocalPlayer)
                        break;

                    StartCoroutine(_ActivationRoutine());
                    break;
                case (int)BossGadgetEffect_Base.GadgetActions.r_refresh:
                    _avatar.Geometry.AnimationEventHandler((int)BossGeometry.AnimationEvent.Gadget, null);
                    break;
            }
        }

        IEnumerator _ActivationRoutine()
        {
            BossController.instance.SendAvatarEvents = false;
            yield return new WaitUntil(() =>
                !_avatar.Weapon.IsPlaying()
            );
            BossController.instance.SendAvatarEvents = true;
            _commandIdEventData.commandId = 5;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _commandIdEventData);
            // The geometry must be BossGeometry_Dice, or the slot lookup below throws.
            _diceGeo = _avatar.Geometry as BossGeometry_Dice;

            List<BossGeometry_Dice.WeaponSlots> slots = _diceGeo.GetSideWeaponSlots();

            // The totem count scales with heroes: minTotems 2, maxTotems 6 and a hero range of 1
            // to 5 give 4 for 3 heroes. Counts outside the range clamp to 2 or 6, and fractions
            // round up, so 4.2 becomes 5.
            int totemCount = Mathf.CeilToInt(Mathf.Lerp(_cfg.minTotems, _cfg.maxTotems, Mathf.InverseLerp(_cfg.minTotemsVikingsCount, _cfg.maxTotemsVikingsCount, PlayerEntity.allHeroPlayers.Count)));

            int maxLength = 0;
            foreach (var hardPoints in slots)
            {
                if (hardPoints.points.Length > maxLength)
                {
                    maxLength = hardPoints.points.Length;
                }
            }
            // Round i takes point i from every slot that has one: slots of 3, 1 and 2 points spawn
            // three, then two, then one, stopping early once totemCount reaches zero.
            for (int i = 0; i < maxLength; i++)
            {
                foreach (var hardPoints in slots)
                {
                    if (hardPoints.points.Length > i)
                    {
                        // This break only leaves the slot loop; the check after that loop ends the
                        // rounds.
                        if (totemCount <= 0)
                            break;

                        Vector3 pos = hardPoints.points[i];

                        AvatarItem.EffectParamsEventData eventData = _GetSpawnBulbEventData();
                        eventData.data[0] = pos.x;
                        eventData.data[1] = pos.y;
                        eventData.data[2] = pos.z;

                        _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, id, eventData);
                        --totemCount;
                    }
                }
                if (totemCount <= 0)
                    break;

                // Dividing by the round count spreads the whole sequence over about
                // spawnTotemInterval: 1.5 s over 3 rounds waits 0.5 s each. With no slots the loop
                // never runs, so nothing is divided by zero.
                yield return new WaitForSeconds(_cfg.spawnTotemInterval / maxLength);
            }
            BossController.instance.SendAvatarEvents = true;
        }

        AvatarItem.EffectParamsEventData _GetSpawnBulbEventData()
        {
            AvatarItem.EffectParamsEventData eventData = null;
            // Pool entries are handed out by an advancing index; once the index passes the pool
            // size, a new entry with the spawn-bulb command is created and kept.
            if (_bulbEventIdx >= _spawnBulbEventDataPool.Count)
            {
                eventData = new AvatarItem.EffectParamsEventData(1, 3) { commandId = BossGadgetEffect_RollingHealTotems.c_spawnBulb };
                _spawnBulbEventDataPool.Add(eventData);
            }
            else
            {
                eventData = _spawnBulbEventDataPool[_bulbEventIdx];
            }

            ++_bulbEventIdx;
            return eventData;
        }
    }
}
