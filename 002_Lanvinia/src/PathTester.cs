using UnityEngine;

public class PathTester : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		
	}
	public MapPathView path;
	public bool printLUT = false;
	public float timePosition = 0.5f;
	// Update is called once per frame
	void Update () {
		// A one-shot inspector toggle; resetting it prints the segment only once per tick.
		if(printLUT)
		{
			printLUT = false;
			path.spline.debugPrintSegment();  
		}
	}
}
