/*
 * Camera image effect that draws each frame through a material. On enable it flips the material's
 * invert value at random short intervals until the strobe time has passed, then clears the value
 * and disables itself.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class StrobeEffect : MonoBehaviour {
    
	const string param_invert = "_Invert";

    public Material mat;

    [Header("Strobe Effect")]
    public bool     strobeOnEnable             = true;
    public float    strobeTime            = 0.25f;
    public float    invertMinWaitTime  = 0.01f;
    public float    invertMaxWaitTime  = 0.06f;

    Coroutine _strobeRoutine;


    void OnEnable() {
        if (strobeOnEnable) {
            // The routine disables the component when it ends, so enabling it again starts a new
            // strobe.
            _strobeRoutine = StartCoroutine(StrobeRoutine());
        }
    }

    void OnDisable() {
        // Stopping early leaves the invert value where the last flip set it.
        if (_strobeRoutine != null) {
            StopCoroutine(_strobeRoutine);
        }
    }


    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (mat == null) {
            // Without a material, the frame is copied unchanged.
            Graphics.Blit(source, destination);
            return;
        }

        Graphics.Blit(source, destination, mat);
    }




    IEnumerator StrobeRoutine() {
        bool invert = false;
        float time = 0f;

        // Elapsed time is the sum of the random waits, e.g. waits of 0.05, 0.04, 0.06, 0.05 and
        // 0.06 reach 0.26 after five flips against the 0.25 default.
        while (time < strobeTime) {

            float waitTime = UnityEngine.Random.Range(invertMinWaitTime, invertMaxWaitTime);

            invert = !invert;
            mat.SetFloat(param_invert, (invert) ? 1 : 0);
            
            yield return new WaitForSeconds(waitTime);

            time += waitTime;
        }

        // An odd number of flips leaves the image inverted, so the value is reset here.
        mat.SetFloat(param_invert, 0f);
        this.enabled = false;
    }
}
