/*
 * Adds nothing to HazardGeometry; the spawner actor reaches its ShowMapRim through that base type.
 */
using UnityEngine;

namespace TalviNix
{
    public class CuteRabbitSpawnerGeometry : HazardGeometry
    {
    }
}
