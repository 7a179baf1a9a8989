/*
 * Builds a Catmull-Rom path through a node list and exposes its total length; it can also log the
 * segment table.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class MapPathSpline : GoSplineCatmullRomSolver {

	public MapPathSpline(List<Vector3> nodes) : base(nodes) {

		// Copying the end nodes lets the curve reach the first and last nodes; needs at least two
		// nodes.
		if (_nodes[0] != _nodes[1]) {
			_nodes.Insert(0,_nodes[0]);
			_nodes.Add(_nodes[_nodes.Count-1]);
		}
		this.buildPath();

	}


	public float length {
		get { return _pathLength; }
	}

	public void debugPrintSegment () {

		string printstr = String.Empty;

		foreach(float dkist in _segmentTimeForDistance.Keys) {
			printstr += String.Format("{0}\t{1}\n", dkist, _segmentTimeForDistance[dkist]);
		}

		Debug.Log (printstr);
	}

}
