/*
 * Reads zip archives through System.IO.Compression, always in read mode. OpenOnFile gives the
 * wrapper its own FileStream, while OpenOnStream leaves the caller's stream open after Dispose.
 * Files and GetFile wrap each entry in a ZipFileInfo, whose Name is the entry's full path and
 * whose GetStream opens that entry's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zip = System.IO.Compression;

namespace DownloadPatcher
{
	/// <summary>
	/// Reads a zip archive over System.IO.Compression. The callers only read, so it always opens for reading.
	/// </summary>
	public class ZipArchive : IDisposable
	{
		Zip.ZipArchive zip;

		ZipArchive(Stream stream, bool leaveOpen)
		{
			zip = new Zip.ZipArchive(stream, Zip.ZipArchiveMode.Read, leaveOpen);
		}

		public static ZipArchive OpenOnFile(string path, FileMode mode, FileAccess access, FileShare share, bool streaming)
		{
			// leaveOpen is false here, so Dispose also closes this FileStream.
			return new ZipArchive(new FileStream(path, mode, access, share), false);
		}

		// The stream stays the caller's.
		public static ZipArchive OpenOnStream(Stream stream, FileMode mode, FileAccess access, bool streaming)
		{
			return new ZipArchive(stream, true);
		}

		public IEnumerable<ZipFileInfo> Files
		{
			get { return zip.Entries.Select(e => new ZipFileInfo(e)); }
		}

		public ZipFileInfo GetFile(string name)
		{
			return new ZipFileInfo(zip.GetEntry(name));
		}

		public void Dispose()
		{
			zip.Dispose();
		}

		public class ZipFileInfo
		{
			Zip.ZipArchiveEntry entry;

			internal ZipFileInfo(Zip.ZipArchiveEntry entry)
			{
				this.entry = entry;
			}

			public string Name
			{
				get { return entry.FullName; }
			}

			public bool FolderFlag
			{
				// Directory entries in a zip have names ending in a slash.
				get { return entry.FullName.EndsWith("/"); }
			}

			public Stream GetStream(FileMode mode, FileAccess access)
			{
				return entry.Open();
			}
		}
	}
}
