/*
 * Relays trigger, click and tooltip events to target as messages whose method names are set per
 * event; an empty name turns that event off.
 */
using UnityEngine;

public class ForwardEvent : MonoBehaviour {
	public GameObject target;
	public string TriggerEnter=string.Empty;
	public string TriggerExit=string.Empty;
	public string Click=string.Empty;
	public string Tooltip = string.Empty;
	public void OnTriggerEnter (Collider other) {
		// Trigger events pass the other collider; OnClick passes this object instead.
		if(TriggerEnter != string.Empty && target != null )
			target.SendMessage(TriggerEnter, other, SendMessageOptions.DontRequireReceiver);
	}

	public void OnTriggerExit (Collider other) {
		if(TriggerExit != string.Empty && target != null )
			target.SendMessage(TriggerExit, other,SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnClick () {
		if(Click != string.Empty && target != null )
			target.SendMessage(Click, gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Tooltip state travels in a Container holding this object, the in/out flag and an integer
	/// fixed at 0.
	/// </summary>
	public void OnTooltip (bool isin) {
		if(Tooltip != string.Empty && target != null )
			try {
			target.SendMessage(Tooltip, new ForwardEvent.Container(gameObject, isin, 0), SendMessageOptions.DontRequireReceiver);
		} catch(System.MissingMethodException exc) {
			Debug.LogException(exc, gameObject);
		}
	}
	
	/// <summary>
	/// Bundles a sender with one bool and one int so they can go through SendMessage's single
	/// argument.
	/// </summary>
	public class Container : Object
	{
	 public GameObject sender;
	 public bool bvalue;
	 public int ivalue;

	  public Container( GameObject sen, bool b, int i)
	  {
		  bvalue = b;
		  ivalue = i;
		  sender = sen;
	  }
	}
}
