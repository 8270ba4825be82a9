using UnityEngine;

public class CameraFacingHelper : MonoBehaviour {
    public Transform target;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // The target's height is replaced by this object's own, so it only turns about the
        // vertical axis and never tilts.
        Vector3 lookPos = new Vector3(this.target.transform.position.x, this.transform.position.y, this.target.transform.position.z);

        this.transform.LookAt(lookPos);
    }
}
