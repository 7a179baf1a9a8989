/*
 * Stages an interior view: the camera and its look-at target are placed at the start or end of two
 * iTween paths, animated forward by EnterScene or along "Reverse"-prefixed paths by ExitScene, and
 * snapped to the matching end if the player clicks mid-animation. ResetCam always ends by calling
 * animationComplete, which clears animationActive and reports animDone to the controller, so both
 * natural tween completion and a skip reach the controller the same way. animationEndInside
 * records the direction of the running animation and is read by StopAnimation and Update.
 * UpdateQuality toggles camera post effects from a bit mask in PlayerPrefs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class InsideScene : MonoBehaviour
{
    public Color ambient = new Color(0.4f,0.4f,0.4f);
    public Camera cam;
    public Transform camTarget;
    public InsideSceneController controller;
    public iTweenEvent twCam;
    public iTweenEvent twCamTarget;
    public iTweenPath pCam;
    public iTweenPath pCamTarget;
    public bool fog;
    public bool playAnim;
    /// <summary>
    /// True when at least one path is assigned, though EnterScene and ExitScene only animate when
    /// both paths and both tween events are set.
    /// </summary>
    public bool hasAnimation { get {return pCam != null || pCamTarget != null;} }
    public bool animationActive
    {
        get;
        private set;
    }
    public bool showgui = true;
    public GameObject[] objects;
    public int requiredid;

    void Start()
    {
        // ResetCam also calls animationComplete, so the controller gets animDone once at start-up.
        ResetCam(true);
        // The completion callback is hooked only to the camera tween, so the camera path's end,
        // not the target's, finishes the animation; the key check keeps a second Start from adding
        // duplicate keys.
        if(twCam != null && !twCam.Values.ContainsKey("oncomplete"))
        {
            twCam.Values.Add("oncomplete", "animationComplete");
            twCam.Values.Add("oncompletetarget", gameObject);
        }
        animationActive = false;
    }

    bool animationEndInside;

    void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            if(animationActive)
            {
                StopAnimation();
                // StopAnimation does not change animationEndInside, so this still reads the
                // direction of the animation that was just cut short; skipping an exit also leaves
                // the scene at once.
                if (!animationEndInside)
                {
                    MCP.consumeClick = true;
                    controller.LeaveNow();
                }
            }
        }
        
        if(Input.GetMouseButtonUp(0))
        {
            // The click stays consumed from the button press that skipped the exit until the
            // button is released.
            MCP.consumeClick = false;
        }
    }

    public void ResetCam(bool toBeginning = true)
    {
        if(toBeginning)
        {
            if(pCam != null && cam != null)
            {
                cam.transform.position = pCam.nodes[0];
            }
            if(pCamTarget != null)
            {
                if(cam != null)
                    cam.transform.LookAt(pCamTarget.nodes[0]);
                if(camTarget != null)
                    camTarget.position = pCamTarget.nodes[0];
            }
        }
        else
        {
            if(pCam != null && cam != null)
            {
                cam.transform.position = pCam.nodes[pCam.nodeCount - 1];
            }
            if(pCamTarget != null)
            {
                if(cam != null)
                    cam.transform.LookAt(pCamTarget.nodes[pCamTarget.nodeCount - 1]);
                if(camTarget != null)
                    camTarget.position = pCamTarget.nodes[pCamTarget.nodeCount - 1];
            }
        }
        
        // Also runs when no path is set, so the controller is notified even without any animation.
        animationComplete();
    }

    public void EnterScene()
    {
        if (pCam != null && twCam != null && twCamTarget != null && pCamTarget != null)
        {
            twCam.Values["path"] = pCam.pathName;
            twCamTarget.Values["path"] = pCamTarget.pathName;

            twCamTarget.Play();
            twCam.Play();
            animationActive = true;
            // An entry ends inside the scene, so a skip must jump to the last path nodes.
            animationEndInside = true;
        }
    }

    public void ExitScene()
    {
        if (pCam != null && twCam != null && twCamTarget != null && pCamTarget != null)
        {
            // The reverse route is looked up by name, so a path named "Reverse" plus the forward
            // path name must exist.
            twCam.Values["path"] = "Reverse" + pCam.pathName;
            twCamTarget.Values["path"] = "Reverse" + pCamTarget.pathName;

            twCam.Play();
            twCamTarget.Play();
            animationActive = true;
            animationEndInside = false;
        }
    }

    public void animationComplete()
    {
        if (animationActive)
            animationActive = false;
        if (controller != null)
            controller.animDone();
    }

    public void StopAnimation()
    {
        if (twCam != null)
            twCam.Stop();
        if (twCamTarget != null)
            twCamTarget.Stop();

        // Entering (animationEndInside true) jumps to the last nodes via ResetCam(false); exiting
        // jumps back to the first nodes, where the reverse path ends.
        if (animationActive)
        {
            // end position depends on direction of animation
            ResetCam(!animationEndInside);
        }
    }

    public virtual void OnClick()
    {
        if (controller != null)
            controller.OnClick ();
    }

    public virtual void OnTooltip(ForwardEvent.Container c)
    {
        if (controller != null)
            controller.OnTooltip (c.bvalue);
    }
    
    private void SetCamEnabled<T>(bool doit) where T : Component
    {
        if (cam == null)
            return;
        // Only components deriving from Behaviour have an enabled flag; other component types are
        // left as they are.
        var x = cam.GetComponent<T>();
        if (x != null && x is Behaviour)
        {
            (x as Behaviour).enabled = doit;
        }
    }

    public virtual void UpdateQuality()
    {
        // The default 127 sets the low seven bits, so with no stored preference every effect flag
        // below tests as set.
        int graphic_effects = PlayerPrefs.GetInt("graphic_effects", 127);
        if (cam == null)
        {
            Debug.LogWarning("InsideScene: Cannot apply Quality settings, cam is null");
            return;
        }

        SetCamEnabled<AntialiasingAsPostEffect>((graphic_effects &  SettingsScreen.GraphicSettings2.fsaa) > 0);
        SetCamEnabled<SSAOEffect>((graphic_effects &  SettingsScreen.GraphicSettings2.ssao) > 0);
        SetCamEnabled<DepthOfFieldScatter>((graphic_effects &  SettingsScreen.GraphicSettings2.dof) > 0);
        SetCamEnabled<Vignetting>((graphic_effects &  SettingsScreen.GraphicSettings2.vig) > 0);
        SetCamEnabled<Bloom>((graphic_effects &  SettingsScreen.GraphicSettings2.bloom) > 0);
    }

    void OnGUI()
    {
    }
}
