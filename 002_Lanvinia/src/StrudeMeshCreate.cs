using UnityEngine;

/// <summary>
/// The road mesh along a map path; for a sea route its object name is the harbour's ship key.
/// </summary>
public class StrudeMeshCreate : MonoBehaviour {
}
