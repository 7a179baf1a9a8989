// Stand-in for Unity's rendering components and settings (renderers, camera, light, skybox, quality, fog): they hold their values and draw nothing.
namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		public Material sharedMaterial { get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; } set { sharedMaterials = new Material[] { value }; } }
		/// <summary>
		/// In this stub the getter returns the shared material itself, creating one when none is
		/// set. Unity instead gives the renderer its own copy.
		/// </summary>
		public Material material { get { if (sharedMaterial == null) sharedMaterial = new Material(); return sharedMaterial; } set { sharedMaterial = value; } }
		/// <summary>
		/// In this stub the shared array itself is returned, where Unity returns per-renderer
		/// copies.
		/// </summary>
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh;
		/// <summary>
		/// The weight is dropped in this stub; Unity applies it to the mesh.
		/// </summary>
		public void SetBlendShapeWeight(int index, float value) { }
	}
	public class LineRenderer : Renderer {
		Vector3[] positions = new Vector3[0];
		public void SetVertexCount(int count) { System.Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}
	public class TrailRenderer : Renderer { public float time; }

	public class Camera : Behaviour {
		public float fieldOfView = 60f, orthographicSize = 5f;
		public bool orthographic, hdr, useOcclusionCulling = true, layerCullSpherical;
		public float[] layerCullDistances = new float[32];
		public Color backgroundColor;
		public RenderTexture targetTexture;
		public static Camera main { get { foreach (GameObject g in GameObject.FindGameObjectsWithTag("MainCamera")) { Camera c = g.camera; if (c && c.enabled) return c; } return null; } }
		/// <summary>
		/// In this stub the rect is always the whole screen. Unity scales it by the camera's
		/// viewport rect.
		/// </summary>
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		float HalfHeight(float depth) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * depth; }
		public Vector3 WorldToViewportPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(l.z), w = h * Screen.width / Screen.height;
			return new Vector3((l.x / w + 1f) / 2f, (l.y / h + 1f) / 2f, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			float h = HalfHeight(v.z), w = h * Screen.width / Screen.height;
			return transform.position + transform.rotation * new Vector3((v.x * 2f - 1f) * w, (v.y * 2f - 1f) * h, v.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z)); }
	}

	public class Light : Behaviour {
		public float intensity = 1f;
		public Color color = Color.white;
	}

	public class Skybox : Behaviour { public Material material; }

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	public static class RenderSettings {
		public static Color ambientLight, fogColor;
		public static bool fog;
		public static Material skybox;
		public static float fogDensity, fogStartDistance, fogEndDistance;
		public static FogMode fogMode = FogMode.ExponentialSquared;
	}

	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

	public static class QualitySettings {
		static int level;
		public static string[] names { get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { level = index; }
		public static AnisotropicFiltering anisotropicFiltering;
		public static int vSyncCount;
		public static float shadowDistance;
	}

	public static class Gizmos {
		public static Color color;
		/// <summary>
		/// Draws nothing here, where Unity draws in the editor's Scene view.
		/// </summary>
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}
}
