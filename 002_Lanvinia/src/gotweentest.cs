using UnityEngine;

public class gotweentest : MonoBehaviour {
	
	public GoTween _tween;
	
	// Use this for initialization
	void Start () 
	{
		// Moves this transform along the path named dragonboatroute over 800 seconds, restarting
		// from the beginning indefinitely.
		var path = new GoSpline("dragonboatroute", false);
        _tween = Go.to(transform, 800, new GoTweenConfig()
            .positionPath(path, false, GoLookAtType.NextPathNode, null)
            .setIterations(-1, GoLoopType.RestartFromBeginning));
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
