/*
 * Holds colour and drawing toggles for a box collider, with no behaviour of its own.
 */
using UnityEngine;

public class ShowBoxCollider : MonoBehaviour
{
    public bool drawCaption =false;
    public Color colliderColor = Color.cyan;
    public bool drawCollider = true; 
    public bool drawWire = true;
}
