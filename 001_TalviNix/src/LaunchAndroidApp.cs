using UnityEngine;
using UnityEngine.XR;

public class LaunchAndroidApp : MonoBehaviour
{
    public string applicationId;
    public string parameters;
    
    /// <summary>
    /// VR stays off from start until LaunchApp loads the Oculus device and enables it.
    /// </summary>
    private void Awake()
    {
        XRSettings.LoadDeviceByName("");
        XRSettings.enabled = false;
    }

    public void LaunchApp()
    {
        XRSettings.LoadDeviceByName("Oculus");
        XRSettings.enabled = true;
    }
}
