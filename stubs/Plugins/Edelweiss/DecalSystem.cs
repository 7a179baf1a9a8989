// Stand-in for the Edelweiss decal system (projected decals cut onto terrain): keeps the projectors of a decals mesh and builds no geometry.
using System.Collections.Generic;
using UnityEngine;

namespace Edelweiss.DecalSystem
{
	public class DS_Decals : MonoBehaviour
	{
		public readonly List<DS_DecalProjector> projectors = new List<DS_DecalProjector>();

		public void UpdateDecalsMeshes(DecalsMesh mesh)
		{
			projectors.Clear();
			foreach (WrappedDecalProjector p in mesh.projectors) projectors.Add(p.projector);
		}
	}

	public class DS_DecalProjector : MonoBehaviour
	{
		public int uv1RectangleIndex;
	}

	public class WrappedDecalProjector
	{
		public readonly DS_DecalProjector projector;
		public WrappedDecalProjector(DS_DecalProjector projector) { this.projector = projector; }
	}

	public class DecalsMesh
	{
		public readonly DS_Decals decals;
		internal readonly List<WrappedDecalProjector> projectors = new List<WrappedDecalProjector>();

		public DecalsMesh(DS_Decals decals) { this.decals = decals; }
		public void AddProjector(WrappedDecalProjector projector) { projectors.Add(projector); }
		// The terrain's triangles would be projected here; there is no mesh data to project.
		public void Add(Terrain terrain, Matrix4x4 terrainToDecalsMatrix) { }
		public void OffsetActiveProjectorVertices() { }
		public void ClearAll() { projectors.Clear(); }
	}

	public class DecalsMeshCutter
	{
		public void CutDecalsPlanes(DecalsMesh mesh) { }
	}
}
