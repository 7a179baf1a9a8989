/*
 * Forwards clicks, tooltips and scroll-wheel input from one listing entry to its group and its
 * scroll control.
 */
using UnityEngine;
using System;

public class CraftyListingItem : MonoBehaviour {

    public CraftyListingGroup mygroup;
    public CraftyScroll scrolla;
    protected int myid;

    void Awake() {
        // The index is the name after its first four characters, e.g. "Item12" gives 12, and it
        // must parse as an integer.
        myid = Convert.ToInt32(this.name.Substring(4));
    }

    public void OnScroll(float delta) {
        scrolla.OnScroll(delta);
    }

    void OnTooltip( bool isOver) {
        mygroup.OnTooltipForward(myid, isOver);
    }
    void OnClick() {
        mygroup.OnClickForward(myid);
    }
}
