using UnityEngine;

/// <summary>
/// The attribute ensures Start always finds an Animator on this object.
/// </summary>
[RequireComponent(typeof(Animator))]
public class testik : MonoBehaviour
{

	protected Animator animator;

	public bool ikActive = false;
	public Transform rightHandObj = null;


	void Start () 
	{
		animator = GetComponent<Animator>();
	}
	
    //a callback for calculating IK
    void OnAnimatorIK(int layerIndex)
    {
    	// Unity calls this only for layers with IK Pass enabled, and it logs on every call.
    	Debug.Log("called onanimatorik");
        if(animator) {
            //if the IK is active, set the position and rotation directly to the goal. 
            if(ikActive) {
                // Weight 1 makes the goal fully override the animated hand pose.
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand,1);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand,1);  
                // Set the right hand target position and rotation, if one has been assigned
                if(rightHandObj != null) {
                    // The goal is read each IK pass, so the hand follows a moving target.
                    animator.SetIKPosition(AvatarIKGoal.RightHand,rightHandObj.position);
                    animator.SetIKRotation(AvatarIKGoal.RightHand,rightHandObj.rotation);
                }                
            }
            //if the IK is not active, set the position and rotation weights of the hand back to zero
            else {          
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand,0);
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand,0); 
            }
        }
    }
}
