/*
 * Each frame, moves, scales and turns a label to follow a target. The label is offset from the
 * target, can be kept inside the main camera's viewport borders, can be blended toward a second
 * transform, is sized by its distance from the camera and faces the camera's forward direction.
 */
using UnityEngine;

public class TextLabel3D : MonoBehaviour {
    public Vector3  offset = Vector3.up;
    public Transform        target;
    public bool             orientateToTarget;
    public bool             clampToScreen = true;
    /// <summary>
    /// Margins as a viewport fraction per side, e.g. 0.1 keeps x between 0.1 and 0.9.
    /// </summary>
    public Vector2		clampBorderSize = new Vector2(0.1f, 0.05f);
    public float scaleFactor = 0.5f;

    // Optional secondary target the label position blends towards
    public Transform        target2 = null;
    // value from 0.0 to 1.0
    public float            targetWeight = 0.0f;

    // Internal
    protected Vector3 _lastViewPos;

    // Use this for initialization
    void Start() {


    }

    void OnEnable() {
    }

    void Update () {
        Camera cam = Camera.main;

        Vector3 newPos;
        if (orientateToTarget) {
            // The offset turns with the target, so Vector3.up follows the target's own up axis.
            newPos = target.position + target.rotation * offset;
        }
        else {
            newPos = target.position + offset;
        }


        if (clampToScreen) {
            // Viewport x and y run from 0 to 1 across the screen, and z is the distance from the
            // camera in world units.
            newPos = cam.WorldToViewportPoint(newPos);
            newPos = new Vector3(
                Mathf.Clamp(newPos.x, clampBorderSize.x, 1.0f - clampBorderSize.x),
                Mathf.Clamp(newPos.y, clampBorderSize.y, 1.0f - clampBorderSize.y),
                newPos.z
            );

            // A point behind or very near the camera reuses the last good viewport point, which
            // starts as zero.
            if (newPos.z <= 2.0f * cam.nearClipPlane) {
                // reset the position because we are behind the camera
                newPos = _lastViewPos;
            }
            else {
                _lastViewPos = newPos;
            }
            newPos = cam.ViewportToWorldPoint(newPos);
        }

        // blend to the secondary target (if we have one)
        if (target2) {
            // A weight of 0 keeps the computed position, and 1 puts the label on target2.
            newPos = Vector3.Lerp(newPos, target2.position, targetWeight);
        }
        
        transform.position = newPos;
        // Scale grows with distance so the on-screen size stays about the same, e.g. factor 0.5 at
        // 10 units gives scale 5.
        float distance = scaleFactor * Vector3.Distance(newPos, cam.transform.position);
        transform.localScale = new Vector3(distance, distance, distance);

        // Copying the camera's forward, rather than looking at the camera, keeps the label
        // parallel to the screen.
        transform.rotation = Quaternion.LookRotation(cam.transform.forward);
    }

}
