/*
 * Shows the lake object while inside a trigger and the ocean object otherwise, starting with the
 * ocean.
 */
using UnityEngine;

public class PremWaterToggle : MonoBehaviour {
	
    public GameObject lakeObject;
    public GameObject oceanObject;
	
	void Start() {
		OnTriggerExit();
	}

    void OnTriggerEnter() {
        oceanObject.SetActive(false);
        lakeObject.SetActive(true);
    }

    void OnTriggerExit() {
        lakeObject.SetActive(false);
        oceanObject.SetActive(true);
    }
}
