// Stand-in for Amplify Color's AmplifyColorEffect camera effect (colour grading by a lookup texture): holds its settings.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	public float BlendAmount;
	public Texture2D LutTexture;
}
