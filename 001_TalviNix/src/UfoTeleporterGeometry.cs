/*
 * Turns the teleporter actor's pad indices into pad visuals: activating a pad opens it as a gate,
 * and a teleport closes the origin and briefly lights the destination.
 */
using UnityEngine;

namespace TalviNix
{
    public class UfoTeleporterGeometry : ActorGeometry
    {
        [Header("UFO Teleporter")]
        public UfoTeleporterPad[] pads;

        public void OnPlayerTeleported(int originPadIndex, int destinationPadIndex)
        {
            pads[originPadIndex].Close();
            pads[destinationPadIndex].SetDestination();
        }

        public void OnActivatePad(int padIndex)
        {
            pads[padIndex].SetGate();
        }
    }
}
