/*
 * Each frame, turns this object to a fixed 270/45 tilt, with its z angle following the y rotation
 * of a target; by default that target is the object tagged "Player".
 */
using UnityEngine;

public class CompassUpdate : MonoBehaviour {
    public Transform rotationCopy = null;

    // Use this for initialization
    void Start () {
        // The tag search happens only once; if nothing is found, the object never rotates.
        if(rotationCopy == null) {
            GameObject player = GameObject.FindGameObjectWithTag ("Player");
            if(player != null) {
                rotationCopy = player.transform;
            }
        }
    }
	
	// Update is called once per frame
	void LateUpdate () {
        if(rotationCopy != null) {
            transform.eulerAngles = new Vector3(270f ,45f, rotationCopy.eulerAngles.y);
        }
    }

}
