/*
 * Route component that, on Start, builds its MapPathSpline from the attached iTweenPath's nodes.
 */
using UnityEngine;

public class MapPathView : MonoBehaviour {

	public string townFrom;
	public string townTo;
	public PRIVIVAN.RouteType type;
	public PRIVIVAN.Model.TravelRoute route;
	public MapPathSpline spline;
	
	void Start()
	{
		initspline();
	}

	public void initspline () {
		spline = new MapPathSpline(GetComponent<iTweenPath>().nodes);
	}

	void Update () {
	
	}
}
