/*
 * Gives the point and heading where something starts at this signpost. startoffset is rotated by
 * the object's rotation plus a yaw of startrotation, then added to the local or world position,
 * and getStartRot returns the matching yaw. When the signpost is selected in the editor, it draws
 * that point with a short ray and an icon.
 */
using UnityEngine;
using PRIVIVAN;

public class Signpost : BuildingData
{
	public float startrotation;
	public Vector3 startoffset = new Vector3(2f, 0f, 0f);

	public Signpost() { }
	public Vector3 getStartPos(bool local=true)
	{
		Quaternion oldrot = transform.rotation;
		Quaternion addrot = Quaternion.Euler(0,startrotation,0);
		oldrot = addrot * oldrot;
		
		Vector3 oldpos = startoffset;
		oldpos = oldrot * oldpos;
		if (local) return transform.localPosition+oldpos;
		else return transform.position+oldpos;
	}

	public float getStartRot()
	{
		return transform.rotation.eulerAngles.y+startrotation;
	}
	void OnDrawGizmosSelected()
	{
		Quaternion oldrot = transform.rotation;
		Quaternion addrot = Quaternion.Euler(0,startrotation,0);
		oldrot = addrot * oldrot;
		
		Vector3 oldpos = startoffset;
		oldpos = oldrot * oldpos;
		
		Vector3 pos = transform.position+oldpos;
		
		Debug.DrawRay(pos,oldpos.normalized*0.25f,Color.red);
		Gizmos.DrawIcon(pos,"gizmo_editor_entry.png");
	}

}
