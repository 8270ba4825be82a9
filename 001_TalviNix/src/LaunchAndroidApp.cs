/*
 * Starts with XR rendering off. LaunchApp then loads the Oculus XR device and enables XR one frame
 * later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR;

public class LaunchAndroidApp : MonoBehaviour
{
    public string applicationId;
    public string parameters;
    
    private void Awake()
    {
        XRSettings.LoadDeviceByName("");
        XRSettings.enabled = false;
    }

    public void LaunchApp()
    {
        StartCoroutine(LoadAndEnableDevice());
    }

    private IEnumerator LoadAndEnableDevice()
    {
        XRSettings.LoadDeviceByName("Oculus");
        // The device switch applies at the end of the frame, so enabling XR waits one frame.
        yield return null;
        XRSettings.enabled = true;
    }
}
