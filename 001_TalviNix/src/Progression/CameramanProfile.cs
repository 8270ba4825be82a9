/*
 * Asset wrapper holding one CameraParameters set, creatable from the editor's asset menu.
 */
using UnityEngine;

namespace TalviNix.Progression
{
    [CreateAssetMenu(fileName = "CameramanProfile", menuName = "TalviNix/Config/HallsOfFavor/Camera/CameramanProfile")]
    public class CameramanProfile : ScriptableObject
    {
        public CameraParameters cameraParameters;
    }
}
