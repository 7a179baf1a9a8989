using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DownloadPatcher
{
	/// <summary>
	/// Big files are patched in pieces "name_0.m2hsplit", "name_1.m2hsplit", ... of splitSizeMB each.
	/// </summary>
	public static class UtilsPatcher
	{
		public static string diffmode = "bsdiff";
		// The patch generator must split with the same size.
		public static int splitSizeMB = 100;

		public static string GetRealFilenameFromSplitted(string path)
		{
			return Regex.Replace(path, @"_\d+\.m2hsplit$", "");
		}

		/// <summary>
		/// Copies the file into its pieces (at least _0) and keeps the original.
		/// </summary>
		public static void SplitFile(string path)
		{
			if (!File.Exists(path))
				return;
			long pieceSize = (long)splitSizeMB * 1024 * 1024;
			byte[] buffer = new byte[1024 * 1024];
			using (FileStream src = File.OpenRead(path))
			{
				int n = 0;
				do
				{
					using (FileStream dst = File.Create(path + "_" + n++ + ".m2hsplit"))
					{
						long left = pieceSize;
						int read;
						while (left > 0 && (read = src.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
						{
							dst.Write(buffer, 0, read);
							left -= read;
						}
					}
				} while (src.Position < src.Length);
			}
		}

		/// <summary>
		/// Joins every "name_0.m2hsplit", "name_1.m2hsplit", ... below folder into "name", up to the first missing piece.
		/// </summary>
		public static void MergeFiles(string folder, bool deletePieces)
		{
			foreach (string first in Directory.GetFiles(folder, "*_0.m2hsplit", SearchOption.AllDirectories))
			{
				string real = GetRealFilenameFromSplitted(first);
				using (FileStream dst = File.Create(real))
				{
					for (int n = 0; File.Exists(real + "_" + n + ".m2hsplit"); n++)
					{
						string piece = real + "_" + n + ".m2hsplit";
						using (FileStream src = File.OpenRead(piece))
							src.CopyTo(dst);
						if (deletePieces)
							File.Delete(piece);
					}
				}
			}
		}

		public static void DeleteSplittedFiles(string folder)
		{
			foreach (string piece in Directory.GetFiles(folder, "*.m2hsplit", SearchOption.AllDirectories))
				File.Delete(piece);
		}

		/// <summary>
		/// Total bytes of all files below folder.
		/// </summary>
		public static long DirectoryBytesRecursive(string folder)
		{
			return new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
		}
	}
}
