using UnityEngine;
using TalviNix;

/// <summary>
/// Fails the step as soon as the character's special-attack animation stops playing.
/// </summary>
public class PlayerRageCondition : TutorialObjectiveCondition
{
    // Methods
    void Update()
    {
        if (_avatarState)
        {
            int actionId = (_avatarState is HeroAvatarState) ? (int)HeroAvatar.AnimationActions.SpecialAttack : (int)BossAvatar.AnimationActions.SpecialAttack;
            if (!_avatarState.avatar.Weapon.IsActionPlaying(actionId))
            {
                _Fail();
            }
        }
    }
}
