/*
 * Exercises the download patcher on real files in temporary folders: each test writes a game
 * folder, a patch folder and often a PATCHDATA.MINEVEL list, then calls PatchAll, UtilsPatcher or
 * EvtaTra.Main and checks the files and messages they leave. Real patches are made with the bsdiff
 * and xdelta3 command-line tools, and the tool that applies them comes from the patcher assembly's
 * "bspatch" resource. Static settings and the current directory are restored in finally blocks.
 * Where the code under test shows an error box, a WinForms timer closes open forms so the call can
 * return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using DownloadPatcher;
using Xunit;

namespace Tests
{
	// One class, so that the tests run one after another: PatchAll.protocol and UtilsPatcher's settings are static.
	public class PatcherTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own root, and Dispose
		/// deletes it with everything under it.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "evtatra_" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		string NewDir()
		{
			// The trailing slash lets callers append relative paths such as "data/a.dat" directly.
			string dir = Path.Combine(root, Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// A fixed seed gives the same bytes on every run, so the expected contents can be compared
		/// exactly.
		/// </summary>
		static byte[] Bytes(int n, int seed)
		{
			byte[] b = new byte[n];
			new Random(seed).NextBytes(b);
			return b;
		}

		static void Write(string path, byte[] data)
		{
			PatchAll.EnsureFolders(path);
			File.WriteAllBytes(path, data);
		}

		static void Write(string path, string text)
		{
			Write(path, Encoding.ASCII.GetBytes(text));
		}

		/// <summary>
		/// Waits for the tool to finish and fails the test on any nonzero exit code.
		/// </summary>
		static void Run(string tool, string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo(tool, args);
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
			{
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}

		[Theory]
		[InlineData("bsdiff")]
		[InlineData("xdelta")]
		public void ProcessUpdateDataAppliesEveryLineKind(string mode)
		{
			string game = NewDir(), patch = NewDir(), work = NewDir();
			// newA drops the first 100 bytes of the 300000-byte oldA and appends 5000 others, so
			// a.dat must become 304900 bytes that only a real diff produces.
			byte[] oldA = Bytes(300000, 1), newA = oldA.Skip(100).Concat(Bytes(5000, 2)).ToArray();
			Write(game + "data/a.dat", oldA);
			Write(game + "data/old.txt", "old");
			Write(game + "data/olddir/sub/x.txt", "x");
			Write(work + "old", oldA);
			Write(work + "new", newA);
			PatchAll.EnsureFolders(patch + "data/");
			if (mode == "bsdiff")
				Run("bsdiff", work + "old " + work + "new " + patch + "data/a.dat_0.m2hsplit");
			else
				Run("xdelta3", "-e -s " + work + "old " + work + "new " + patch + "data/a.dat_0.m2hsplit");
			Write(patch + "data/new.txt", "new");
			Write(patch + "data/big.bin_0.m2hsplit", "big0");
			Write(patch + "data/big.bin_1.m2hsplit", "big1");
			// The asserts below show what each list line does: C makes a folder, E patches an
			// existing file from its piece, N copies a new file or split piece, and R removes a
			// file or a whole folder. Paths use backslashes and lines end in CRLF.
			Write(patch + "PATCHDATA.MINEVEL", "Cdata\\newdir\\\r\nEdata\\a.dat_0.m2hsplit\r\nNdata\\new.txt\r\n" +
				"Ndata\\big.bin_0.m2hsplit\r\nNdata\\big.bin_1.m2hsplit\r\nRdata\\old.txt\r\nRdata\\olddir\r\n");
			PatchAll pa = new PatchAll();
			// diffmode is static and picks the patch tool, so it is put back to "bsdiff" even when
			// the call throws.
			UtilsPatcher.diffmode = mode;
			try
			{
				pa.PlacePatcher(patch, (byte[])new ResourceManager("EvtaTra.Properties.Resources", typeof(PatchAll).Assembly).GetObject("bspatch"));
				pa.ProcessUpdateData(patch, game);
			}
			finally
			{
				UtilsPatcher.diffmode = "bsdiff";
			}
			// An empty errorText means that no step failed.
			Assert.Equal("", pa.errorText);
			Assert.Equal(newA, File.ReadAllBytes(game + "data/a.dat"));
			Assert.Equal("new", File.ReadAllText(game + "data/new.txt"));
			// The two split pieces are joined in index order into one file.
			Assert.Equal("big0big1", File.ReadAllText(game + "data/big.bin"));
			Assert.True(Directory.Exists(game + "data/newdir"));
			Assert.False(File.Exists(game + "data/old.txt"));
			Assert.False(Directory.Exists(game + "data/olddir"));
			// No split piece is left behind in the game folder.
			Assert.Empty(Directory.GetFiles(game, "*.m2hsplit", SearchOption.AllDirectories));
		}

		[Fact]
		public void APatchThatTheToolRefusesStopsTheUpdate()
		{
			string game = NewDir(), patch = NewDir();
			Write(game + "data/a.dat", "old");
			// This text is not a patch, so the tool exits with an error.
			Write(patch + "data/a.dat_0.m2hsplit", "no patch");
			Write(patch + "PATCHDATA.MINEVEL", "Edata\\a.dat_0.m2hsplit\r\n");
			PatchAll pa = new PatchAll();
			pa.PlacePatcher(patch, (byte[])new ResourceManager("EvtaTra.Properties.Resources", typeof(PatchAll).Assembly).GetObject("bspatch"));
			// Closes the error box.
			Timer close = new Timer { Interval = 100 };
			// ToArray takes a copy, because closing a form changes OpenForms while the loop runs.
			close.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); };
			close.Start();
			try
			{
				pa.ProcessUpdateData(patch, game);
			}
			finally
			{
				close.Dispose();
			}
			Assert.Equal("Konnte patch nicht anwenden", pa.errorText);
		}

		[Fact]
		public void CheckMD5FindsChangedAndMissingFiles()
		{
			string game = NewDir(), list = NewDir() + "patchmd5.txt";
			Write(game + "data/a.dat", "abc");
			// Each list line is "path:md5". With this single entry the first check passes.
			File.WriteAllText(list, "data/a.dat_0.m2hsplit:900150983cd24fb0d6963f7d28e17f72\n");
			Assert.True(new PatchAll().checkMD5(list, game));
			// a.dat is added again with a different hash, plus a file that does not exist; each
			// should be logged in protocol.
			File.AppendAllText(list, "data/a.dat:00000000000000000000000000000000\ndata/gone.dat:900150983cd24fb0d6963f7d28e17f72\n");
			// protocol is static, so it is cleared first and the Contains checks only see this
			// call's messages.
			PatchAll.resetProtocol();
			Assert.False(new PatchAll().checkMD5(list, game));
			Assert.Contains("Failed Checksum on " + game + "data/a.dat", PatchAll.protocol);
			Assert.Contains("Checksum File " + game + "data/gone.dat not found", PatchAll.protocol);
		}

		[Fact]
		public void SettingsVersionIsReadAndRewritten()
		{
			string game = NewDir();
			// The line without "=" is dropped on rewrite, and the other keys keep their order. A
			// file without thisVersion gives version 0.
			Write(game + "Launcher_data/patchsettings.txt", "universalPatchInfo=x\r\nthisVersion=5\r\nno setting\r\nlanguage=de\r\n");
			PatchAll pa = new PatchAll();
			Assert.Equal(5, pa.getSettingsVersion(game));
			pa.setAndWriteNewVersion("6", game);
			Assert.Equal(new[] { "universalPatchInfo=x", "thisVersion=6", "language=de" }, File.ReadAllLines(pa.getSettingsFilePath(game)));
			Write(game + "Launcher_data/patchsettings.txt", "universalPatchInfo=x\n");
			Assert.Equal(0, new PatchAll().getSettingsVersion(game));
		}

		[Fact]
		public void UnZipSkipsExistingAndOutsideEntries()
		{
			string dir = NewDir(), zipPath = dir + "t.zip", outDir = dir + "out/";
			foreach (string name in new[] { "sub/a.txt", "b.txt", "zz/evil.txt" })
				Write(dir + "src/" + name, name);
			Directory.CreateDirectory(dir + "src/empty");
			ZipFile.CreateFromDirectory(dir + "src", zipPath);
			// The entry's name is stored twice as plain text, and its CRC covers only the data.
			File.WriteAllText(zipPath, File.ReadAllText(zipPath, Encoding.GetEncoding(28591)).Replace("zz/evil", "../evil"), Encoding.GetEncoding(28591));
			Write(outDir + "b.txt", "old");
			// The listing includes the directory entry "empty/" and the "../" name as stored.
			Assert.Equal(new[] { "../evil.txt", "b.txt", "empty/", "sub/a.txt" }, PatchAll.getZipFileList(File.ReadAllBytes(zipPath)));
			// UnZip must leave the existing b.txt alone and must not write outside outDir.
			PatchAll.UnZip(zipPath, outDir);
			Assert.Equal("sub/a.txt", File.ReadAllText(outDir + "sub/a.txt"));
			Assert.Equal("old", File.ReadAllText(outDir + "b.txt"));
			// evil.txt would land in dir itself if the "../" entry were followed.
			Assert.False(File.Exists(dir + "evil.txt"));
		}

		[Fact]
		public void PretestsRefuseAGameLargerThanTheFreeSpace()
		{
			string game = NewDir(), cwd = Directory.GetCurrentDirectory();
			Write(game + "Launcher_data/patchsettings.txt", "thisVersion=5\r\n");
			// A sparse file: its length counts, the disk holds none of it.
			using (FileStream f = File.Create(game + "game.dat"))
				f.SetLength(DriveInfo.GetDrives().Max(d => d.AvailableFreeSpace) + (1L << 30));
			EvtaTra.Main main = new EvtaTra.Main();
			// runPretests and fromVer are private, so they are reached through reflection.
			typeof(EvtaTra.Main).GetField("fromVer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, "Patcher");
			// Closes the error box that the refusal shows.
			Timer close = new Timer { Interval = 100 };
			// Only the error box is closed. main is kept, because the test disposes it itself.
			close.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != main).ToArray()) f.Close(); };
			PatchAll.resetProtocol();
			// The current directory is pointed at the game folder for the call and restored
			// afterwards.
			Directory.SetCurrentDirectory(game);
			try
			{
				close.Start();
				Assert.False((bool)typeof(EvtaTra.Main).GetMethod("runPretests", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null));
			}
			finally
			{
				close.Dispose();
				main.Dispose();
				Directory.SetCurrentDirectory(cwd);
			}
			Assert.Contains("Nicht genügend freier Speicherplatz", PatchAll.protocol);
		}

		[Fact]
		public void SplitKeepsOriginalAndMergeJoinsThePieces()
		{
			string dir = NewDir(), f = dir + "d/f.bin";
			// 2 MiB + 10 bytes split at 1 MB gives pieces of 1048576, 1048576 and 10 bytes.
			byte[] data = Bytes(2 * 1024 * 1024 + 10, 3);
			Write(f, data);
			int size = UtilsPatcher.splitSizeMB;
			UtilsPatcher.splitSizeMB = 1;
			try
			{
				UtilsPatcher.SplitFile(f);
			}
			finally
			{
				UtilsPatcher.splitSizeMB = size;
			}
			Assert.Equal(new long[] { 1048576, 1048576, 10 }, Enumerable.Range(0, 3).Select(i => new FileInfo(f + "_" + i + ".m2hsplit").Length));
			// Four files: the original is kept next to its three pieces.
			Assert.Equal(4, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length);
			File.Delete(f);
			// Once the original is deleted, f can only be rebuilt from its pieces.
			UtilsPatcher.MergeFiles(dir, false);
			Assert.Equal(data, File.ReadAllBytes(f));
		}
	}
}
