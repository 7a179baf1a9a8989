// Stand-in for GoKit (Go, GoTween, GoTweenConfig, GoSpline, GoSplineCatmullRomSolver, GoKitTweenExtensions): tweens apply their end values at once; the Catmull-Rom solver does the real path math.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoLoopType { RestartFromBeginning }
public enum GoLookAtType { None, NextPathNode }

public class GoSplineCatmullRomSolver
{
	protected List<Vector3> _nodes;
	protected float _pathLength;
	// Path length reached at each sampled point, mapped to the path time of that point.
	protected Dictionary<float, float> _segmentTimeForDistance;

	public GoSplineCatmullRomSolver(List<Vector3> nodes) { _nodes = nodes; }

	// Measures the path in straight pieces, ten per section.
	public virtual void buildPath()
	{
		int steps = Math.Max(1, (_nodes.Count - 3) * 10);
		_segmentTimeForDistance = new Dictionary<float, float>(steps);
		_pathLength = 0f;
		Vector3 last = getPointOnPath(0f);
		for (int i = 1; i <= steps; i++)
		{
			float t = (float)i / steps;
			Vector3 p = getPointOnPath(t);
			_pathLength += Vector3.Distance(last, p);
			_segmentTimeForDistance[_pathLength] = t;
			last = p;
		}
	}

	// Point at time t (0..1) on the Catmull-Rom curve through nodes 1..n-2 (the end nodes steer it).
	public virtual Vector3 getPointOnPath(float t)
	{
		int sections = _nodes.Count - 3;
		if (sections < 1) return _nodes.Count > 0 ? _nodes[Mathf.Clamp(Mathf.RoundToInt(t * (_nodes.Count - 1)), 0, _nodes.Count - 1)] : Vector3.zero;
		int cur = Mathf.Min(Mathf.FloorToInt(Mathf.Clamp01(t) * sections), sections - 1);
		float u = Mathf.Clamp01(t) * sections - cur;
		Vector3 a = _nodes[cur], b = _nodes[cur + 1], c = _nodes[cur + 2], d = _nodes[cur + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u) + b;
	}
}

public class GoSpline
{
	public readonly List<Vector3> nodes;

	// Path assets are not shipped, so a named path has no nodes.
	public GoSpline(string pathAssetName, bool usesRuntimeInitialization = false) { nodes = new List<Vector3>(); }
}

public class GoTweenConfig
{
	internal readonly List<Action<object>> properties = new List<Action<object>>();
	internal int iterations = 1;
	internal GoLoopType loopType;

	public GoTweenConfig positionPath(GoSpline path, bool isRelative, GoLookAtType lookAtType, Transform lookTarget)
	{
		properties.Add(target =>
		{
			if (path.nodes.Count == 0) return;
			Transform t = (Transform)target;
			Vector3 end = path.nodes[path.nodes.Count - 1];
			t.position = isRelative ? t.position + end : end;
		});
		return this;
	}

	public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}
}

public class GoTween
{
	public readonly object target;
	public readonly float duration;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		foreach (Action<object> apply in config.properties) apply(target);
	}
}

public static class Go
{
	public static GoTween to(object target, float duration, GoTweenConfig config) { return new GoTween(target, duration, config); }
}

public static class GoKitTweenExtensions
{
	public static GoTween colorTo(this Material self, float duration, Color endValue)
	{
		GoTweenConfig c = new GoTweenConfig();
		c.properties.Add(m => ((Material)m).color = endValue);
		return Go.to(self, duration, c);
	}
}
