// Stand-in for Unity's physics: colliders and bodies hold their values; there is no physics world, so rays hit nothing.
namespace UnityEngine {
	public class Collider : Component {
		public bool enabled = true, isTrigger;
	}
	public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
	public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
	public class TerrainCollider : Collider { }
	public class CharacterController : Collider {
		public float height = 2f;
		public bool isGrounded { get; private set; }
		/// <summary>
		/// Unlike Unity, no gravity or collision applies: only x and z move, and isGrounded is
		/// never set, so this returns false.
		/// </summary>
		public bool SimpleMove(Vector3 speed) { transform.position += new Vector3(speed.x, 0f, speed.z) * Time.deltaTime; return isGrounded; }
	}

	public class Rigidbody : Component {
		public bool freezeRotation;
		public Vector3 centerOfMass;
		public float sleepAngularVelocity;
		public void AddForceAtPosition(Vector3 force, Vector3 position) { }
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit {
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	/// <summary>
	/// Every ray misses here and hitInfo stays default; Unity tests rays against the scene's
	/// colliders.
	/// </summary>
	public static class Physics {
		public static bool Raycast(Ray ray, float distance, int layerMask) { return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) { hitInfo = new RaycastHit(); return false; }
	}

	public struct LayerMask {
		static readonly System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		// The project's own layers get the user slots 8..31 in the order they are first named.
		public static int NameToLayer(string layerName) {
			// Unity gives -1 for a name not defined in the project; here such a name takes the
			// next free slot, and -1 comes only after 32 names.
			int i = names.IndexOf(layerName);
			if (i < 0 && names.Count < 32) { i = names.Count; names.Add(layerName); }
			return i;
		}
	}

	public class ParticleSystem : Component {
		public void Play() { }
	}
	public class ParticleEmitter : Component { public void Emit() { } }
	public class InteractiveCloth : Component { public bool enabled = true; }

	public class Terrain : Behaviour {
		public static Terrain activeTerrain { get { Object[] a = Engine.FindComponents(typeof(Terrain)); return a.Length > 0 ? (Terrain)a[0] : null; } }
		public TerrainData terrainData;
		public float detailObjectDensity = 1f, detailObjectDistance = 80f;
		public int treeMaximumFullLODCount = 50;
	}
	public class TerrainData : Object {
		public Vector3 size;
		public int alphamapWidth, alphamapHeight, alphamapLayers = 1;
		public float[,,] GetAlphamaps(int x, int y, int width, int height) { return new float[height, width, alphamapLayers]; }
	}
}
