// Stand-in for Unity's asset types (textures, materials, meshes, clips, text): they hold their values and draw or play nothing.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		// Resources.Load's blank placeholder.
		Texture2D() { }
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
		// A PNG of the texture's size (RGBA, 8 bits); nothing draws into textures here, so every pixel is transparent black.
		public byte[] EncodeToPNG() {
			byte[] rows = new byte[(width * 4 + 1) * height];
			MemoryStream z = new MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x9C);
			using (DeflateStream d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(rows, 0, rows.Length);
			uint a = 1, b = 0;
			foreach (byte x in rows) { a = (a + x) % 65521; b = (b + a) % 65521; }
			Put(z, b << 16 | a);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10 }, 0, 8);
			MemoryStream ihdr = new MemoryStream();
			Put(ihdr, (uint)width); Put(ihdr, (uint)height); ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(png, "IHDR", ihdr.ToArray()); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Put(Stream s, uint v) { for (int i = 24; i >= 0; i -= 8) s.WriteByte((byte)(v >> i)); }
		static void Chunk(Stream s, string type, byte[] data) {
			byte[] td = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
			data.CopyTo(td, 4);
			uint crc = 0xFFFFFFFF;
			foreach (byte x in td) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
			Put(s, (uint)data.Length); s.Write(td, 0, td.Length); Put(s, ~crc);
		}
	}

	public class RenderTexture : Texture {
		public static RenderTexture active;
	}

	// A movie whose art is missing is blank and has no frames: its playback ends as soon as it starts.
	public class MovieTexture : Texture {
		public bool isReadyToPlay { get { return true; } }
		public bool isPlaying { get { return false; } }
		public AudioClip audioClip { get; set; }
		public void Play() { }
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
		public WWW(string url) {
			try { data = File.ReadAllBytes(new Uri(url).LocalPath); } catch (Exception e) { error = e.Message; }
		}
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); if (data != null) t.LoadImage(data); return t; } }
		// The clip's length from Ogg Vorbis data: the last page's granule position (samples) over the sample rate.
		public AudioClip GetAudioClip(bool threeD, bool stream) {
			AudioClip clip = new AudioClip();
			string s = data == null ? "" : System.Text.Encoding.GetEncoding(28591).GetString(data);
			int id = s.IndexOf("\x01vorbis"), last = s.LastIndexOf("OggS");
			if (id >= 0 && id + 16 <= s.Length && last >= 0 && last + 14 <= s.Length) {
				uint rate = BitConverter.ToUInt32(data, id + 12);
				if (rate > 0) clip.length = (float)((double)BitConverter.ToInt64(data, last + 6) / rate);
			}
			return clip;
		}
		public void Dispose() { }
	}
}
