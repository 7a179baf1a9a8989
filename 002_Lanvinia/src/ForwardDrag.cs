/*
 * Passes each drag delta to a receiver, with this object as sender.
 */
using UnityEngine;

public class ForwardDrag : MonoBehaviour {
    public ForwardDragReceiver receiver;

    void OnDrag(Vector2 delta) {
        receiver.OnDrag(delta,this);
    }
}
