/*
 * Base for tutorial effects on one named character. Apply looks the character up in the match
 * mode's TutorialCharacters and stores it for subclasses; Terminate is an empty hook.
 */
using UnityEngine;
using TalviNix;

public class TutorialCharacterModifier : MonoBehaviour
{
    public string   characterName;

    protected PlayerEntity  _targetPlayer;

    public virtual void Apply()
    {
        TutorialCharacters characters = GameManagers.Match.Mode.GetComponent<TutorialCharacters>();
        if (characters)
        {
            _targetPlayer = characters.GetPlayerEntity(characterName);
        }
    }

    public virtual void Terminate()
    {

    }
}
