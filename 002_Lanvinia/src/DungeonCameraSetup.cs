/*
 * Holds one scene's lighting and camera look (render fog, ambient colour, skybox, a GlobalFog
 * effect and an Amplify Color lookup texture) and pushes it onto the global RenderSettings and a
 * target camera. At runtime a coroutine waits for a main camera if none is assigned, applies each
 * enabled setting, and disables camera effects whose flag is off. In the editor, OnValidate can
 * first copy the current scene and camera values into the fields once, then previews them without
 * enabling or disabling any component.
 */
using System.Collections;
using UnityEngine;

public class DungeonCameraSetup : MonoBehaviour
{
    /// <summary>
    /// If this is left empty, the coroutine fills it with the main camera once one exists, and
    /// later applies reuse that camera.
    /// </summary>
    public Camera targetCamera;

    public bool useRenderFog = false;
    public RenderFogSettings renderFog;

    public bool useAmbientColor = false;
    public Color colorAmbient;

    public bool useGlobalFog = false;
    public GlobalFogSettings globalFog;

    public bool useAmplifyTexture=false;
    public Texture2D amplifyTexture;

    public bool useSkybox = false;
    public Material skyboxMaterial;

    /// <summary>
    /// Clearing this in the inspector makes OnValidate capture the current scene and camera
    /// settings once, and OnValidate then sets it back to true.
    /// </summary>
    public bool copiedFromScene = true;

    private void Start()
    {
        ReapplySetup();
    }


    /// <summary>
    /// Awake and Start each start an apply coroutine, so the settings are written twice on startup,
    /// both times with the same values.
    /// </summary>
    private void Awake()
    {
        ReapplySetup();
    }

    public void ReapplySetup()
    {
        if (targetCamera == null)
        {
            StartCoroutine(applySettings());
        }
        else
        {
            StartCoroutine(applySettings());
        }

    }

    IEnumerator applySettings()
    {
        if (targetCamera == null)
        {
            // Polls at the end of each frame until a camera tagged main exists, so applying waits
            // for as long as none is present.
            while (Camera.main == null)
            {
                yield return new WaitForEndOfFrame();
            }
            targetCamera = Camera.main;
        }
        if (targetCamera != null)
        {
            Debug.Log("CamSetup: Applying Camera Settings from GO " + gameObject.name + " to Camera " + targetCamera.name, targetCamera);
        }
        else
        {
            Debug.Log("CamSetup: No Target Camera found for GO " + gameObject.name, this);
            yield break;
        }
        // Fog is turned on or off either way, but its parameters are written only when it is used,
        // so disabled fog keeps whatever values were there before.
        RenderSettings.fog = useRenderFog;

        if (useRenderFog)
        {
            RenderSettings.fogColor = renderFog.color;
            RenderSettings.fogDensity = renderFog.density;
            RenderSettings.fogMode = renderFog.mode;
            RenderSettings.fogStartDistance = renderFog.linearStart;
            RenderSettings.fogEndDistance = renderFog.linearEnd;
        }
        // Unlike fog, the skybox is cleared when unused; ambient light, by contrast, is left as it
        // was when its flag is off.
        if (useSkybox)
        {
            RenderSettings.skybox = skyboxMaterial;
        }
        else
        {
            RenderSettings.skybox = null;
        }
        if (useAmbientColor)
        {
            RenderSettings.ambientLight = colorAmbient;
        }
        // Each camera component is optional: a missing one is skipped, and a present one is
        // enabled when its flag is set and disabled otherwise.
        if (targetCamera != null)
        {
            GlobalFog fg = targetCamera.GetComponent<GlobalFog>();
            if (fg != null && useGlobalFog)
            {
                fg.enabled = true;
                fg.fogMode = globalFog.mode;
                fg.startDistance = globalFog.startDistance;
                fg.globalDensity = globalFog.globalDensity;
                fg.heightScale = globalFog.heightScale;
                fg.height = globalFog.height;
                fg.globalFogColor = globalFog.globalFogColor;

            }
            else if (fg != null)
            {
                fg.enabled = false;
            }

            AmplifyColorEffect ac = targetCamera.GetComponent<AmplifyColorEffect>();
            if (ac != null && useAmplifyTexture)
            {
                ac.enabled = true;
                ac.LutTexture = amplifyTexture;
            }
            else if (ac != null)
            {
                ac.enabled = false;
            }

            Skybox sb = targetCamera.GetComponent<Skybox>();
            if (sb != null && useSkybox)
            {
                sb.enabled = true;
                sb.material = skyboxMaterial;
            }
            else if (sb != null)
            {
                sb.enabled = false;
            }
        }
    }

    void OnValidate()
    {

        // One-time capture: the fields are filled from the live RenderSettings and camera, and
        // ambient is always marked as used.
        if (!copiedFromScene)
        {
            copiedFromScene = true;
            useRenderFog = RenderSettings.fog;
            renderFog.color = RenderSettings.fogColor;
            renderFog.density = RenderSettings.fogDensity;
            renderFog.mode = RenderSettings.fogMode;
            renderFog.linearStart = RenderSettings.fogStartDistance;
            renderFog.linearEnd = RenderSettings.fogEndDistance;

            useSkybox = RenderSettings.skybox != null;
            skyboxMaterial = RenderSettings.skybox;

            useAmbientColor = true;
            colorAmbient = RenderSettings.ambientLight;

            if (targetCamera != null)
            {
                GlobalFog fg = targetCamera.GetComponent<GlobalFog>();
                if (fg != null)
                {
                    globalFog.mode = fg.fogMode;
                    globalFog.startDistance = fg.startDistance;
                    globalFog.globalDensity = fg.globalDensity;
                    globalFog.heightScale = fg.heightScale;
                    globalFog.height = fg.height;
                    globalFog.globalFogColor = fg.globalFogColor;
                }
                // Finding an Amplify component turns its texture flag on, while the GlobalFog flag
                // keeps its earlier value.
                AmplifyColorEffect ac = targetCamera.GetComponent<AmplifyColorEffect>();
                if (ac != null)
                {
                    useAmplifyTexture = true;
                    amplifyTexture = ac.LutTexture;
                }
                Skybox sb = targetCamera.GetComponent<Skybox>();
                if (sb != null)
                {
                    skyboxMaterial = sb.material;
                }
            }
            else
            {
                // Without a camera, the camera-side effects can't be read, so both flags are
                // turned off; skyboxMaterial keeps the RenderSettings value.
                useGlobalFog = false;
                useAmplifyTexture = false;
            }


        }
        // Editor preview writes every fog parameter even when fog is off, and it never clears the
        // skybox or toggles components as the runtime path does.
        RenderSettings.fog = useRenderFog;

        RenderSettings.fogColor = renderFog.color;
        RenderSettings.fogDensity = renderFog.density;
        RenderSettings.fogMode = renderFog.mode;
        RenderSettings.fogStartDistance = renderFog.linearStart;
        RenderSettings.fogEndDistance = renderFog.linearEnd;

        if (useSkybox)
        {
            RenderSettings.skybox = skyboxMaterial;
        }
        if (useAmbientColor)
        {
            RenderSettings.ambientLight = colorAmbient;
        }

        if (targetCamera != null)
        {
            GlobalFog fg = targetCamera.GetComponent<GlobalFog>();
            if (fg != null && useGlobalFog)
            {
                fg.fogMode = globalFog.mode;
                fg.startDistance = globalFog.startDistance;
                fg.globalDensity = globalFog.globalDensity;
                fg.heightScale = globalFog.heightScale;
                fg.height = globalFog.height;
                fg.globalFogColor = globalFog.globalFogColor;
            }
            AmplifyColorEffect ac = targetCamera.GetComponent<AmplifyColorEffect>();
            if (ac != null && useAmplifyTexture)
            {
                ac.LutTexture = amplifyTexture;
            }
            Skybox sb = targetCamera.GetComponent<Skybox>();
            if (sb != null && useSkybox)
            {
                // In this preview path the material is pushed from the field to the camera, like
                // the other settings.
                sb.material = skyboxMaterial;
            }
        }
    }

    [System.Serializable]
    public class RenderFogSettings
    {
        public Color color;
        public FogMode mode;
        public float density;
        /// <summary>
        /// Linear fog start and end distances, which Unity uses only in Linear mode; density
        /// applies to the exponential modes.
        /// </summary>
        public float linearStart;
        public float linearEnd;
    }
    [System.Serializable]
    public class GlobalFogSettings
    {
        public GlobalFog.FogMode mode;
        public float startDistance;
        public float globalDensity;
        public float heightScale;
        public float height;
        public Color globalFogColor;

    }
}
