/*
 * Draws a yellow frame-time and frames-per-second readout at the top left, from a frame duration
 * that Update smooths and OnGUI reads.
 */
using UnityEngine;

public class CameraDebug : MonoBehaviour {

    float   deltaTime;


	//fps display
    public bool fpsDisplay = true;




    void Start () {
	}
	
	void Update() {
        if (fpsDisplay) {
            // Each frame moves the average 10% toward the latest frame time, e.g. 0.02 with a 0.01
            // frame becomes 0.019.
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        }
    }

    void OnGUI () {
		int w = Screen.width, h = Screen.height;
		
		GUIStyle style = new GUIStyle();    
		
		// Strip and font height are 2% of screen height, with integer division, e.g. 1080 gives 21
		// pixels.
		Rect rect = new Rect(0, 0, w, h * 2 / 100);
		style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(1.0f, 1.0f, 0.0f, 1.0f);
		
        //fps timer
        if (fpsDisplay) {
            float msec = deltaTime * 1000.0f;
            float fps = 1.0f / deltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            GUI.Label(rect, text, style);
        }

    }
}
