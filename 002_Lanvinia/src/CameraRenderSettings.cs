using UnityEngine;

/// <summary>
/// Ambient light of one camera: set while this camera renders, the scene's own afterwards.
/// </summary>
public class CameraRenderSettings : MonoBehaviour {
	public Color ambientLight;

	private Color mOld;

	void OnPreRender() {
		mOld = RenderSettings.ambientLight;
		RenderSettings.ambientLight = ambientLight;
	}

	void OnPostRender() {
		RenderSettings.ambientLight = mOld;
	}
}
