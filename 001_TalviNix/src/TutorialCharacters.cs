/*
 * Adds nothing to CharacterCollection; tutorial code finds it by this type on the match mode.
 */
using UnityEngine;

using TalviNix;

public class TutorialCharacters : CharacterCollection
{

}
