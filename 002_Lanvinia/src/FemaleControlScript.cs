/*
 * Drives an Animator from player input: Update latches jump presses, FixedUpdate writes the axes
 * to Speed and Direction and eases Run, and a coroutine pulses Jump as a short-lived bool.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]

public class FemaleControlScript : MonoBehaviour
{
    [System.NonSerialized]
    private Animator anim;
    private AnimatorStateInfo currentBaseState;
    public float I_Counter;
    public int I_Switcher = 1;
    public float animSpeed = 1.0f;
    public float lookSmoother = 3.0f;
    // A press is kept until the next fixed step, as a frame may pass without one.
    private bool jumpPressed;

    void Start ()
    {
        // RequireComponent guarantees this lookup finds an Animator, which FixedUpdate uses every
        // step.
        anim = GetComponent<Animator>();
    }

    void Update ()
    {
        if (Input.GetButtonDown("Jump"))
            jumpPressed = true;
    }

    void FixedUpdate ()
    {
        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");  
        anim.SetFloat("Speed", v);         
        anim.SetFloat("Direction", h);      
        anim.speed = animSpeed;             
        // Run changes by 0.05 per fixed step, so a full ramp from 0 to 1 takes about 20 steps.
        if (Input.GetKey(KeyCode.LeftShift) & anim.GetFloat("Run") < 1)
        {
            anim.SetFloat("Run", anim.GetFloat("Run") + 0.05f);
        }
        if (!Input.GetKey(KeyCode.LeftShift) & anim.GetFloat("Run") > 0)
        {
            anim.SetFloat("Run", anim.GetFloat("Run") - 0.05f);
        }
        if (jumpPressed)
        {
            jumpPressed = false;
            StartCoroutine(TriggerAnimatorBool("Jump")); //use this coroutine only for bool isn't used in AnyState state
        }
    }

    /// <summary>
    /// The bool stays true only until the coroutine resumes on the next frame after yield null.
    /// </summary>
    System.Collections.IEnumerator TriggerAnimatorBool(string ID)
    {
        anim.SetBool(ID, true);
        yield return null;
        anim.SetBool(ID, false);
    }
}
