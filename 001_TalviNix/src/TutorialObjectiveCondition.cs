/*
 * Base for tutorial objective conditions that watch one named character. On enable, when an
 * objective is set, it caches that character's avatar state from the match mode's
 * TutorialCharacters. Disabling clears it, which stops the subclasses' per-frame checks.
 */
using UnityEngine;
using TalviNix;

public class TutorialObjectiveCondition : ObjectiveCondition
{
    public string   characterName;
    public int      restartStepIndex;
    public float    failMessageTime = 2f;
    public string   failMessageId;

    protected AvatarState   _avatarState;

    private void OnEnable()
    {
        if(objective != null)
        {
            TutorialCharacters characters = GameManagers.Match.Mode.GetComponent<TutorialCharacters>();
            if( characters )
            {
                PlayerEntity entity = characters.GetPlayerEntity(characterName);
                if(entity)
                {
                    _avatarState = entity.AvatarState;
                }
            }
        }
    }

    private void OnDisable()
    {
        _avatarState = null;
    }
}
