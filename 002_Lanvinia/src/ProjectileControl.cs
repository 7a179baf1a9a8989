/*
 * Runs a projectile: StartEffect aims at a point 0.9 above the destination and starts moving at
 * speed times the time factor. Update drives a state machine: 1 flying, 2 impact, 3 finishing, 4
 * done. On arrival or overshoot the caster's effectImpact is called and the impact effect and
 * sound play for impactDuration. After that the object is destroyed and effectDone is reported. A
 * timed Destroy set at launch also removes the object.
 */
using System;
using UnityEngine;

public class ProjectileControl : EffectControl {
	public GameObject mainEffect;
	public GameObject impactEffect;

	public AudioClip impactSound;

	public float impactDuration = 2f;
    public float speed = 1f;
	public bool deactivateMain = true;

	private Vector3 dir, dest;
	private float timeRemain, lastdist;
	private bool stillactive;
	private Transform cTrans;

	void Start() {
		state = 0;
		mainEffect.SetActive(false);
		if(impactEffect!=null) {
			impactEffect.SetActive(false);
		}
		// StartEffect relies on cTrans, which is assigned here.
		cTrans = this.transform;
	}

	public override void StartEffect(Vector3 destination, BattleCharBehaviour caster, float visualTimeFactor) {
		base.StartEffect (destination, caster, visualTimeFactor);
		state = 1;
		stillactive = true;
		dest = destination;
		dest.y = destination.y + 0.9f;
		cTrans.LookAt(dest);
		dir = (dest - cTrans.position);
		// The squared start distance is kept for the overshoot test in Update.
		lastdist = dir.sqrMagnitude;
		dir.Normalize();
		dir *= this.speed * timeFactor;
		
		// Example: distance 10, speed 5 and timeFactor 1 give 2 s of flight, plus 2 s of impact
		// and 0.2 s, so the object is destroyed after 4.2 s.
		float dur = Mathf.Sqrt(lastdist) / (this.speed * timeFactor) + impactDuration + 0.2f;
		Debug.Log("Destroying ProjectileEffect "+ this.name +" in "+ dur +"s");
		Destroy(gameObject, dur);
		mainEffect.SetActive(true);
	}

	void Update() {
	if(!stillactive) {
		return;
	}
	try{
		if(state == 1) {
			//move to new position
			cTrans.position += (dir * Time.deltaTime); 
			Vector3 dist = cTrans.position - dest;
			// Within a squared distance of 0.1 (about 0.32 units), or when the distance grew since
			// the last frame because the projectile passed the target.
			if(dist.sqrMagnitude < 0.1f || lastdist < dist.sqrMagnitude) { //close or gone too far
				try {
					origin.effectImpact(this);
				} catch (Exception e) {
					// Errors here are logged so the impact phase still starts.
					Debug.LogError("Projectile effectImpact Error: "+ origin.name +" / " + e.ToString(), origin);
				}

				state = 2;
				timeRemain = this.impactDuration;
				// The main effect stays visible only when deactivateMain is false.
				mainEffect.SetActive(!this.deactivateMain);
				if(impactEffect!=null) {
					impactEffect.SetActive(true);
				}
				if(impactSound!=null) {
					AudioSource.PlayClipAtPoint(impactSound, cTrans.position);
				}
			} else {
				lastdist = dist.sqrMagnitude;
			}
		} else if (state == 2) {
			timeRemain -= Time.deltaTime;
			if(timeRemain <= 0f) {
				state = 3;
				if(impactEffect!=null) {
					impactEffect.SetActive(false);
				}
			}
		}
		// Checked in the same frame state 3 is reached; Unity's Destroy takes effect after the
		// update, so effectDone still runs.
		if(state == 3) {
			//deactivate and phonehome
			Destroy(gameObject);
			try{
				origin.effectDone(this);
			} catch (Exception e) {
				Debug.LogError("Projectile phonehome failed: "+ origin +" / "+ e.ToString());
			}
			state = 4;
		}
	} catch (Exception e) {
		Debug.LogError("Projectile Update Error: "+ origin.name +" / " + e.ToString(), origin);
		// Any error stops further updates; the timed Destroy from StartEffect still removes the
		// object.
		stillactive = false;
	}
	}
}
