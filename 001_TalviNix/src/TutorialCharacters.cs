using UnityEngine;

using TalviNix.Match;

/// <summary>
/// Character collection for the tutorial mode, looked up by name.
/// </summary>
public class TutorialCharacters : CharacterCollection
{

}
