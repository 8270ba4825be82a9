/*
 * Resolves the object value to the game object of the named tutorial character, falling back to
 * the stored base value when the match mode has no TutorialCharacters or no such character.
 * Setting writes only that base value.
 */
using TalviNix;

public class AITutorialCharacterProperty : AIObjectProperty
{
    public override UnityEngine.GameObject Value
    {
        get
        {
            TutorialCharacters characters = GameManagers.Match.Mode.GetComponent<TutorialCharacters>();
            if (characters)
            {
                PlayerEntity entity = characters.GetPlayerEntity(characterName);
                if (entity)
                {
                    return entity.gameObject;
                }
            }

            return base.Value;
        }

        set => base.Value = value;
    }

    public string characterName;
}
