// Stand-in for Unity's audio components: a source "plays" its clip for the clip's length and makes no sound.
namespace UnityEngine {
	public class AudioSource : Behaviour {
		float started = float.NegativeInfinity;
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;
		public bool isPlaying { get { return clip != null && (loop ? started > float.NegativeInfinity : Time.time < started + clip.length / pitch); } }
		public void Play() { started = Time.time; }
		public void Stop() { started = float.NegativeInfinity; }
		public void PlayOneShot(AudioClip clip) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
	}
}
