/*
 * Base drag receiver; its default OnDrag ignores forwarded drags.
 */
using UnityEngine;

public class ForwardDragReceiver : MonoBehaviour {
    public virtual void OnDrag(Vector2 delta,ForwardDrag sender) {
    }
}
