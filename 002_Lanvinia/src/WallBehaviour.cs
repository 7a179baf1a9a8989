using UnityEngine;

public class WallBehaviour : MonoBehaviour {
	
	public GameObject big, small;
	
	public void updateUsedWallElement(float camangle) {
		if(big==null || small==null) {
			return;
		}
		float wangle = transform.localRotation.eulerAngles.y;

		// Big only when wall and camera angle differ by over 90 degrees. The +360 and -360 terms
		// handle wrap: wall 10 and camera 350, or wall 350 and camera 10, give small.
		bool isBig = Mathf.Abs(wangle - camangle) > 90.0f && Mathf.Abs(wangle - camangle + 360f) > 90.0f && Mathf.Abs(wangle - camangle - 360f) > 90.0f; 
		if(big.activeInHierarchy != isBig || small.activeInHierarchy != !isBig) {
			big.SetActive(isBig);
			small.SetActive(!isBig);
		}
	}
}
