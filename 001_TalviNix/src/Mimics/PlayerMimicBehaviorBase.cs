/*
 * Abstract ScriptableObject config for a mimic player's behaviour, which builds a per-player
 * action; each action is handed its config when constructed and starts working once initialised.
 */
using UnityEngine;

namespace TalviNix.Mimics
{
    [CreateAssetMenu(fileName = "PlayerMimicBehavior", menuName = "TalviNix/Config/Game/Mimics/PlayerMimic")]
    public abstract class PlayerMimicBehaviorBase: ScriptableObject
    {
        public abstract PlayerActionBase GetAction(MimicPlayerData mimicPlayerData);
        public abstract bool ForHostOnly();
        public abstract bool IsUnique();
    }

    public abstract class PlayerActionBase
    {
        public PlayerActionBase(PlayerMimicBehaviorBase behaviorBase)
        {
            
        }
        public abstract void Initialise(MimicPlayerData mimicPlayerData);
    }
}
