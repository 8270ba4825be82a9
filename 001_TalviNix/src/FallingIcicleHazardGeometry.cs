/*
 * A hazard geometry for the falling-icicle hazard with no behaviour of its own.
 */
using UnityEngine;

namespace TalviNix
{
    public class FallingIcicleHazardGeometry : HazardGeometry
    {
    }
}
