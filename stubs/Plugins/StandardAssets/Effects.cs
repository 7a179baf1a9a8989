// Stand-in for Unity Standard Assets (Pro) image effects and water (GlobalFog, SunShafts, Bloom, ..., Water, Water4's WaterBase/PlanarReflection/SpecularLighting): components that hold their settings and render nothing.
using UnityEngine;

public class GlobalFog : MonoBehaviour
{
	public enum FogMode { AbsoluteYAndDistance, AbsoluteY, Distance, RelativeYAndDistance }
	public FogMode fogMode = FogMode.AbsoluteYAndDistance;
	public float startDistance = 200f, globalDensity = 1f, heightScale = 100f, height;
	public Color globalFogColor = Color.grey;
}

public enum ShaftsScreenBlendMode { Screen, Add }

public class SunShafts : MonoBehaviour
{
	public Transform sunTransform;
	public ShaftsScreenBlendMode screenBlendMode = ShaftsScreenBlendMode.Screen;
}

/// <summary>
/// Like the six classes after it, an empty body: none of the real effect's settings exist, so
/// scripts can only add, find or toggle it.
/// </summary>
public class DepthOfFieldScatter : MonoBehaviour { }
public class MotionBlur : MonoBehaviour { }
public class Bloom : MonoBehaviour { }
public class SSAOEffect : MonoBehaviour { }
public class AntialiasingAsPostEffect : MonoBehaviour { }
public class Vignetting : MonoBehaviour { }
public class Tonemapping : MonoBehaviour { }

public class Water : MonoBehaviour
{
	public enum WaterMode { Simple, Reflective, Refractive }
	public WaterMode m_WaterMode = WaterMode.Refractive;
}

public enum WaterQuality { High, Medium, Low }

public class WaterBase : MonoBehaviour
{
	public WaterQuality waterQuality = WaterQuality.High;
}

public class PlanarReflection : MonoBehaviour
{
	public LayerMask reflectionMask;
	public bool UseOcclusionCulling = true;
}

public class SpecularLighting : MonoBehaviour { }
