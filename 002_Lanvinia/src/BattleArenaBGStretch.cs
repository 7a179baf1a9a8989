/*
 * Resizes this object to cover the screen each time the screen size changes, in the editor too,
 * scaling its base size by the largest ratio found.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BattleArenaBGStretch : MonoBehaviour {

    int cW;
    int cH;
    public float globalDivider = 100;
    public float baseX = 1024;
    public float baseY = 640;
   // Use this for initialization
    void Start()
    {
    }
	
    // Update is called once per frame
    void Update()
    {
        if (cW != Screen.width || cH != Screen.height)
        {
            cW = Screen.width;
            cH = Screen.height;

            float scX = cW/baseX;
            float scY = cH/baseY;
            float sc16x9 = cW*1f/cH;
            float scLargest = scX;
            if (scY > scLargest) { scLargest = scY; }
            // Example: 1280x640 gives ratios 1.25, 1.0 and 2.0, so the aspect ratio wins and the
            // scale becomes 20.48 by 12.8.
            if (sc16x9 > scLargest) { scLargest = sc16x9; }
            transform.localScale = new Vector3(scLargest * baseX / globalDivider, scLargest * baseY / globalDivider, 1);
        }
    }
}
