/*
 * Pairs a player faction with a game sequence chain and has no behaviour of its own.
 */
using UnityEngine;
using TalviNix;

public class TutorialFaction : MonoBehaviour
{
    public PlayerFaction faction;
    public GameSequenceChain sequenceChain;
}
