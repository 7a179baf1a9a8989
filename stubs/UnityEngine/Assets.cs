// Stand-in for Unity's asset types (textures, materials, meshes, clips, text): they hold their values and draw or play nothing.
using System;
using System.IO;

namespace UnityEngine {
	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		// Reads the size from PNG or JPEG data, as Unity resizes the texture to the image it loads.
		public bool LoadImage(byte[] data) {
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') { width = BE(data, 16, 4); height = BE(data, 20, 4); return true; }
			for (int i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + BE(data, i + 2, 2)) {
				if (data[i] != 0xFF) break;
				if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xCF && data[i + 1] != 0xC4 && data[i + 1] != 0xC8 && data[i + 1] != 0xCC) { height = BE(data, i + 5, 2); width = BE(data, i + 7, 2); return true; }
			}
			return false;
		}
		static int BE(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 8) | d[at + i]; return v; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public byte[] EncodeToPNG() { return new byte[0]; }
	}

	public class RenderTexture : Texture {
		public static RenderTexture active;
	}

	public class MovieTexture : Texture {
		public bool isReadyToPlay { get { return true; } }
		public bool isPlaying { get; private set; }
		public AudioClip audioClip { get; set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Material : Object {
		public Color color = Color.white;
		public Texture mainTexture;
	}

	public class Mesh : Object {
		public int blendShapeCount { get { return 0; } }
		public string GetBlendShapeName(int index) { throw new ArgumentOutOfRangeException("index"); }
	}

	public class AudioClip : Object {
		public float length { get; set; }
	}

	public class AnimationClip : Object {
		public float length { get; set; }
	}

	public class TextAsset : Object {
		public string text { get; set; }
	}

	// Stand-in for Unity's WWW: reads file:// URLs from disk at once; other URLs give an error.
	public class WWW : IDisposable {
		byte[] data;
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public WWW(string url) {
			try { data = File.ReadAllBytes(new Uri(url).LocalPath); } catch (Exception e) { error = e.Message; }
		}
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); if (data != null) t.LoadImage(data); return t; } }
		public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip(); }
		public void Dispose() { }
	}
}
