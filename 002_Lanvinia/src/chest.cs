/*
 * Shows and animates a dungeon chest. At start it activates only the body and lid meshes of the
 * chosen layout out of five, gives both the material for the chosen texture, and caches the lid
 * animation. A click within range hands the chest to the dungeon view, which can then call
 * playOpen and later TrggerClose. Opening plays forward with an optional magic effect and a
 * callback, and auto-closing plays the same clip backwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]

public class Chest : DungeonInteractionObject {

    public enum Type { type1,type2,type3,type4,type5 };

    AnimationState anim;

    public AudioClip chestOpenSound;
    public AudioClip chestCloseSound;

    public delegate void cbanimdone();

	public int chestid = -1;
	public bool autoClose=true;
	public float autoCloseDelaySecs = 1.0f;

    public Type chestLayout;
    public Type chestTexture;
    public ParticleSystem magicOpen;
    
    //used by editor script:
    public List<Material> chestMaterials;

    bool opened=false;

    int[] materialCount;

    int chosenChest = -1;
    int chosenTex=-1;

    GameObject[] goChest;
    GameObject[] goLid;

    public void Start() {
        anim = animation["cp_lid_openclose"];

        // Number of materials per layout, in the order of chestMaterials; the fourth layout has
        // five of them.
        materialCount = new int[] { 3, 3, 3, 5, 3 };

        goChest = new GameObject[5];
        goLid = new GameObject[5];

        KGFUtility.SetChildrenActiveRecursively(gameObject, true);
        var cp = gameObject;


        var pivot = MCP.findInChildren(cp, "cp_lid_hinge", true);


        for (int i = 0; i < 5; i++) {
            goChest[i] = MCP.findInChildren(cp, string.Format("cp_chest_0{0}", i + 1), true);
            var lidnam = string.Format("cp_chest_0{0}_lid", i + 1);
            goLid[i] = MCP.findInChildren(pivot, lidnam, true);
            if ((int)chestLayout != i) {
                goChest[i].SetActive(false);
                goLid[i].SetActive(false);
            } else {
                goChest[i].SetActive(true);
                goLid[i].SetActive(true);
            }
        }

        chosenChest = (int)chestLayout;
        chosenTex = (int)chestTexture;

        int MatIdx = 0;
        for (int i = 0; i < chosenChest; i++)
            MatIdx += materialCount[i];

        // Example: layout type3 with texture type5 gives 3 + 3 + (4 % 3) = 7; the modulo wraps a
        // texture the layout does not have.
        MatIdx += chosenTex % materialCount[chosenChest];

        goChest[chosenChest].renderer.material = chestMaterials[MatIdx];
        goLid[chosenChest].renderer.material = chestMaterials[MatIdx];
    }

    public void Update() {

    }

    public void OnClick() {
		// Only pointer id -1 goes on; clicks from any other touch id are ignored.
		if (UICamera.currentTouchID != -1)
	  {
			return;
		}
        var plpos = MCP.cp.active().loc.coords;
        var dispos = plpos - transform.position;

        // clickDist is compared with the squared distance between the chest and the active party's
        // position.
        if (dispos.sqrMagnitude <= DungeonView.clickDist)
            (MCP.mInst.currentLocation as DungeonView).chestClicked(this);
        else
            Debug.Log("Chest too far with " + dispos.sqrMagnitude+" sqr");
    }

    IEnumerator playOpenDelayed(bool wasMagical,cbanimdone done) {
        if (wasMagical && magicOpen != null) {
            magicOpen.Play();
            yield return new WaitForSeconds(1);
        }
        Debug.Log("Playing chest opening "+internalname);
        animation.Play();
        if (chestOpenSound != null)
            audio.PlayOneShot(chestOpenSound);

        // The callback runs one second after the open animation starts.
        yield return new WaitForSeconds(1);
        if (done != null)
            done();
    }

    /// <summary>
    /// Opens only while closed; if the chest is already open, the callback runs at once.
    /// </summary>
    public void playOpen(bool wasMagical=false, cbanimdone done = null) {
        if (!opened) {
            anim.speed = 1;
            anim.normalizedTime = 0; //open

            StartCoroutine(playOpenDelayed(wasMagical, done));

            opened = true;
        } else
            if (done != null)
                done();
    }

    public void TrggerClose() {
        if (opened && autoClose) {
            // Unity's Invoke finds AutoClose by name and calls it after the delay.
            Invoke("AutoClose", autoCloseDelaySecs);
        } else {
            Debug.Log("Not closing Chest " + internalname+" opened "+opened+"/autoClose "+autoClose);
        }
    }

    void AutoClose() {
        Debug.Log("Handling chest AutoClose " + internalname);
        // A negative speed plays the lid clip backwards; normalizedTime is capped at 1 so the
        // reverse starts from the open pose rather than beyond it.
        anim.speed = -1;
        if (anim.normalizedTime > 1)
            anim.normalizedTime = 1;
        animation.Play();

        if (chestCloseSound != null)
            audio.PlayOneShot(chestCloseSound);

        opened = false;
    }
}
