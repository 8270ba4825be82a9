/*
 * Fails the objective on any frame where the tracked avatar has no active modifiers left.
 */
using UnityEngine;

public class PlayerModifierCondition : TutorialObjectiveCondition
{
    void Update()
    {
        if (_avatarState)
        {
            if (_avatarState.ModifierStack.ModifiersCount == 0)
            {
                _Fail();
            }
        }
    }
}
