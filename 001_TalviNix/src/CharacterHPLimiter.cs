/*
 * Every frame, keeps the target character's hit points from dropping below percent of the maximum
 * (on a 0–100 scale). It restores them to full when regen is set, otherwise to that floor.
 */
using UnityEngine;

public class CharacterHPLimiter : TutorialCharacterModifier
{
    public float    percent;
    public bool     regen;

    public override void Apply()
    {
        base.Apply();
    }

    public override void Terminate()
    {
        base.Terminate();
    }

    void Update()
    {
        if(_targetPlayer)
        {
            // Example: percent 25, max 200: at 40 HP (0.2 < 0.25), HP becomes 200 with regen,
            // otherwise 50.
            if(_targetPlayer.AvatarState.HitPoints / _targetPlayer.AvatarState.MaxHitPoints < percent * 0.01f)
            {
                _targetPlayer.AvatarState.HitPoints = regen ? _targetPlayer.AvatarState.MaxHitPoints : _targetPlayer.AvatarState.MaxHitPoints * percent * 0.01f;
            }
        }
    }
}
