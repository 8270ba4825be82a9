/*
 * Fails the objective on any frame where the tracked avatar is not playing its rage attack. For
 * heroes this is the hero rage attack; for others it is the boss special attack.
 */
using UnityEngine;
using TalviNix;

public class PlayerRageCondition : TutorialObjectiveCondition
{
    // Methods
    void Update()
    {
        if (_avatarState)
        {
            int actionId = (_avatarState is HeroAvatarState) ? (int)HeroWeapon.WeaponAction.RageAttack_1 : (int)BossWeapon.WeaponAction.SpecialAttack;
            if (!_avatarState.avatar.Weapon.IsActionPlaying(actionId))
            {
                _Fail();
            }
        }
    }
}
