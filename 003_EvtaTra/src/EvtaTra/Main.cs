/*
 * Patches an installed game folder from a Start button and reports progress and errors through a
 * progress bar, a status box and message boxes. The click handler runs runPretests, which finds
 * the target folder, checks its version and free disk space and creates the PatchAll instance;
 * then executeInstallation hands PatchAll the progress callbacks and applies the patch data found
 * beside the executable. runPretests must run first, because it sets targetpath and pa, which
 * every later step uses. Protocol lines are collected throughout, and one protocol file is written
 * at the end of each run.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DownloadPatcher;
using System.IO;
using System.Reflection;

namespace EvtaTra
{
    public partial class Main : Form
    {
        string targetpath = "";
        /// <summary>
        /// Defaults come from resources; the constructor may replace all three from the command
        /// line, and the value "Patcher" for fromVer skips both the version check and the version
        /// update.
        /// </summary>
        string fromVer = Properties.Resources.fromVersion;
        string toVer = Properties.Resources.toVersion;
        string fromVer2 = Properties.Resources.fromVersion2;
        PatchAll pa;
        public Main()
        {
            InitializeComponent();
			// args[0] is the program path, so the arguments are read by position and each only if
			// the one before it exists; for example "EvtaTra.exe 5 6" sets fromVer to 5 and toVer
			// to 6 and keeps fromVer2 from resources.
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length > 1) {
				fromVer = args[1];
				if (args.Length > 2) {
					toVer = args[2];
					if (args.Length > 3) {
						fromVer2 = args[3];
					}
				}
			}
			this.Text += " " + fromVer + " => " + toVer;
		}
        private  void showError(string msg)
        {
            // Logging before the dialog puts every shown error into the protocol that is written
            // later.
            PatchAll.AddProtocolLine(msg);
            MessageBox.Show(msg, "Fehler beim Patch", MessageBoxButtons.OK, MessageBoxIcon.Error);

        }
        static UnmanagedMemoryStream GetResourceStream(string name)
        {
            // Determine path
            var assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames();
                // SingleOrDefault throws if more than one resource name ends with the given text,
                // and returns null if none does, which leads to the ArgumentException below.
                var resourceName =
                    resourceNames.SingleOrDefault(r => r.EndsWith(name, StringComparison.CurrentCultureIgnoreCase));
            if (resourceName == null)
            {
                throw new ArgumentException("The specified resource does not exist in the assembly manifest.", "name");
            }
            return (UnmanagedMemoryStream) assembly.GetManifestResourceStream(resourceName);
        }

        private bool runPretests()
        {
			// welches Ausgangsverzeichnis für Installation ?
			targetpath = PatchAll.sanitizePath(Directory.GetCurrentDirectory());
			this.pa = new PatchAll();
			// Repeats until the chosen folder holds the settings file; each choice is checked
			// again, and cancelling the dialog ends the pretests with false.
			while (!File.Exists(pa.getSettingsFilePath(targetpath)))
			{
				fbd.SelectedPath = targetpath;

				var r = fbd.ShowDialog();
				if (r == DialogResult.OK)
				{
					targetpath = PatchAll.sanitizePath(fbd.SelectedPath);
				}
				else
				{
					return false; // abgebrochen
				}
			}
			// passende Version?
			if (fromVer != "Patcher")
			{
				int localVersion = pa.getSettingsVersion(targetpath);
				int forVersion = -1;
				// TryParse writes 0 on failure, so a non-numeric fromVer is compared as version 0.
				Int32.TryParse(fromVer, out forVersion);
				if (localVersion != forVersion)
				{
					bool doShowError = true;
					if (!string.IsNullOrEmpty(fromVer2))
					{
						// This overwrites forVersion, but the single-version message below runs
						// only when fromVer2 is empty, so it still shows the fromVer value.
						Int32.TryParse(fromVer2, out forVersion);
						if (localVersion == forVersion)
							doShowError = false;
					}
					if (doShowError)
					{
						if (string.IsNullOrEmpty(fromVer2))
							showError(String.Format("Die installierte Version {0} stimmt nicht mit der Version {1} überein, für die dieser Patch bestimmt ist", localVersion, forVersion));
						else
							showError(String.Format("Die installierte Version {0} stimmt nicht mit Version {1} oder {2} überein, für die dieser Patch bestimmt ist", localVersion, fromVer, fromVer2));
						return false;
					}
				}
			}
			// genügend freier Platz? zumindest back + neue hashes
            long totalSpaceNeeded = UtilsPatcher.DirectoryBytesRecursive(targetpath);
            totalSpaceNeeded += UtilsPatcher.DirectoryBytesRecursive(Directory.GetCurrentDirectory());
            // Drives are matched by the first character of the path only.
            string targetDrive = targetpath.Substring(0, 1).ToUpper();
            string tempDrive = PatchAll.TMPFolder("test", true).Substring(0, 1).ToUpper();
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (var driveInfo in allDrives)
            {
                var curLetter = driveInfo.Name.Substring(0, 1).ToUpper();
                            // The check uses <=, so free space exactly equal to the need also
                            // fails.
                            if ((curLetter == targetDrive || curLetter == tempDrive) && driveInfo.AvailableFreeSpace <= totalSpaceNeeded)
                            {
                                showError(String.Format("Nicht genügend freier Speicherplatz auf {2}, benötige mindestens {0}Mb, frei {1}Mb",
                                                        totalSpaceNeeded/1024/1024, driveInfo.AvailableFreeSpace/1024/1024,
                                                        driveInfo.Name));
                    return false;
                }
            }
            Console.WriteLine("Memory right before return " + GC.GetTotalMemory(false));
			return true;
        }

        private void resetProgress()
        {
            this.pb1.Value = 0;
            this.pb1.Refresh();
            Application.DoEvents();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
				button1.Enabled = false; // bis alles geschafft wurde
			    UtilsPatcher.diffmode = Properties.Resources.diffmode;
			    if (UtilsPatcher.diffmode == "xdelta")
			        UtilsPatcher.splitSizeMB = 1000;
				// Resetting first makes each run's protocol start with the header line below.
				PatchAll.resetProtocol();

				PatchAll.AddProtocolLine(String.Format("Installation MelretraPatcher {0} -> {1}, {2}",fromVer,toVer,DateTime.Now.ToString("yyyyMMdd HH:mm:ss")));

				if (!this.runPretests())
				{
					this.resetProgress();
					// On pretest failure targetpath may not be a valid install, so the protocol
					// goes to the current directory.
					PatchAll.writeProtocol(Directory.GetCurrentDirectory() , fromVer + "-" + toVer);
					button1.Enabled = true;
					return; // nope!
				}
				if (this.executeInstallation())
				{
					if (fromVer != "Patcher")
						this.updateLocalVersion();
					setStatus("Installation abgeschlossen!");
                    var rslt = MessageBox.Show("Installation erfolgreich abgeschlossen! Soll das Protokoll gespeichert werden?", "Patch erfolgreich",
                         MessageBoxButtons.YesNo,
                         MessageBoxIcon.Information);
					if (rslt == System.Windows.Forms.DialogResult.Yes)
						PatchAll.writeProtocol(targetpath , fromVer + "-" + toVer);
				}
				else
				{
					showError("Fehler bei der Installation, siehe Protokolldatei im Schicksalsklinge-Ordner!");
					PatchAll.writeProtocol(targetpath , fromVer + "-" + toVer);
				}
				button1.Enabled = true;
			}
			catch (FileNotFoundException fnfx)
            {
				button1.Enabled = true;
				MessageBox.Show("Filenotfound: " + fnfx.Message);
            }
        }
        private void updateLocalVersion()
        {
            // The extra PerformStep fills one of the four spare steps that setMax adds.
            pa.setAndWriteNewVersion(toVer, targetpath);
            this.pb1.PerformStep();
        }
        private void makeProgress()
        {
            this.pb1.PerformStep();
            // Application.DoEvents keeps the window repainting while the patch work blocks the UI
            // thread.
            Application.DoEvents();
        }

        private void setStatus(string text)
        {
            this.tb1.Text = text;
            this.tb1.Refresh();
            Application.DoEvents();
        }
        private void setMax(int v)
        {
            // Value is reset because a new maximum starts a fresh count.
            this.pb1.Maximum = v;
            this.pb1.Value=0;
            this.pb1.Refresh();
            Application.DoEvents();
        }

        private bool executeInstallation()
        {
			string PATCHPATH = Path.GetDirectoryName(Application.ExecutablePath);
			this.Cursor = Cursors.WaitCursor;
			// The patch tool is put in place before the patch data is read from the same folder.
			pa.PlacePatcher(PATCHPATH , Properties.Resources.bspatch);
			string[] zipfiles = pa.readPatchData(PATCHPATH);
			// The callbacks are set before the MD5 check and ProcessUpdateData, so both can report
			// progress.
			pa.makestep = makeProgress;
			pa.upstatus = setStatus;
			pa.setstepmaximum = setMax;

			// The MD5 check runs only when patchmd5.txt exists; on failure the cleanup runs before
			// the error is shown.
			if (File.Exists(PATCHPATH + "/patchmd5.txt"))
			{
				this.setStatus("Prüfe MD5 der Quelldaten");
				if (!pa.checkMD5(PATCHPATH + "/patchmd5.txt" , targetpath))
				{
					pa.doCleanup(PATCHPATH, targetpath);
					showError("Fehler bei der Basisdatei-Prüfung, Patch kann auf diese Installation nicht angewendet werden!");
					return false;
				}
			}
			// One step per zip file plus four more, e.g. 10 zips give a maximum of 14.
			setMax(zipfiles.Length + 4);
			Console.WriteLine("Memory right before process " + GC.GetTotalMemory(false));
			pa.ProcessUpdateData(PATCHPATH , targetpath);
			this.Cursor = Cursors.Default;
			Console.WriteLine("Memory right after process " + GC.GetTotalMemory(false));
			// Success is judged only by PatchAll leaving errorText empty.
			return (pa.errorText == "");
		}

    }
}
