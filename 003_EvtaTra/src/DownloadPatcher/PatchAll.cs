/*
 * Applies a patch to a target folder, driven line by line by a PATCHDATA.MINEVEL file, and also
 * unpacks zip archives, checks MD5 sums and reads and writes a key=value settings file.
 * ProcessUpdateData checks that each line's source and target paths stay inside their base folders
 * and splits each affected real file once through UtilsPatcher. It then creates folders, runs an
 * external patch tool, copies files or removes them. If no error was recorded it merges split
 * files, and in every case it then deletes the split files. All methods, static or not, add to the
 * static protocol log, which lasts until resetProtocol clears it or writeProtocol saves it.
 * Progress goes out through the optional upstatus, makestep and setstepmaximum delegates, and each
 * call checks them for null first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Linq;
using System.Diagnostics;

namespace DownloadPatcher
{
    
	
	public class PatchAll
	{
		/// <summary>
		/// Static, so it is one log shared by every instance and by the static zip helpers.
		/// </summary>
		public static string protocol = "";
		/// <summary>
		/// ProcessUpdateData reads errorText after its loop to decide whether merging runs. The
		/// message box is modal, so this blocks until the user dismisses it.
		/// </summary>
		void SetError(string t)
		{
			errorText = t;
			AddProtocolLine(t);
			MessageBox.Show(errorText);
		}
		
		public static void AddProtocol(string s)
		{
			protocol += s;
		}
		public static void AddProtocolLine(string s)
		{
			protocol += s + "\r\n";
		}
		public static void resetProtocol()
		{
			protocol = "";
		}
		public static void writeProtocol(string targetfolder,string versionid)
		{
			DateTime cdate = DateTime.Now;
			// The name carries day, month and time plus the version id. For example, 5 March at
			// 14:07:09 with version 12 gives patchlog_0503_140709_12.txt. sanitizePath makes sure
			// the folder ends in a slash before the name is appended.
			string logfilepath = String.Format("patchlog_{0}_{1}.txt",cdate.ToString("ddMM_HHmmss"),versionid);
			File.WriteAllText(sanitizePath(targetfolder) +  logfilepath,protocol);

		}
		public static void consoleProtocol()
		{
			Console.Write(PatchAll.protocol);
		}
		
		public static void doUnzip(ZipArchive zip,string outputFolder )
		{
			 // Entry names are sorted, so a folder entry such as "a/" comes before the longer
			 // names it prefixes, such as "a/b.txt".
			 string[] files = zip.Files.OrderBy(file => file.Name).Select(file => file.Name).ToArray();
				PatchAll.AddProtocolLine("Unpacking "+files.Length + " Files to " + outputFolder);
		        foreach (string file in files)
		        {
		        	// Plain concatenation, so outputFolder must already end with a separator.
		        	string outputurl = outputFolder + file;
		        	
		        	PatchAll.AddProtocol("Unpacking " + outputurl + "...");
		        	// Entries whose resolved path leaves outputFolder, for example "../x.dll", are
		        	// logged and skipped.
		        	if(!IsInsideOutputFolder(outputFolder, outputurl))
		        	{
		        		PatchAll.AddProtocolLine(" failed, path outside of output folder");
		        		continue;
		        	}
		        	PatchAll.EnsureFolders(outputurl);
		        	// Existing files or directories are never overwritten; they are only logged as
		        	// failed.
		        	if(!File.Exists(outputurl) && !Directory.Exists(outputurl))
		        	{
				            FileStream outputStream = new FileStream(outputurl, FileMode.Create);
				            // get the current file
				            ZipArchive.ZipFileInfo inputFile = zip.GetFile(file);
				            // check if it is a directory
				            if (inputFile.FolderFlag)
				                break;
				            // uncompress
				            Stream inputStream = inputFile.GetStream(FileMode.Open, FileAccess.Read);
				            // transfer bytes from the compressed file to the output file
				            byte[] byteBuffer = new byte[16777216];
				            int bytesRead;
				            while ((bytesRead = inputStream.Read(byteBuffer, 0, byteBuffer.Length)) > 0)
				            {
				                outputStream.Write(byteBuffer, 0, bytesRead);
				            }
				            outputStream.Close();
				            inputStream.Close();
				            PatchAll.AddProtocolLine(" done");
		        	} else {
		            	PatchAll.AddProtocolLine(" failed, File Exists");
		        		
		        	}
		        }
		}
		private static bool IsInsideOutputFolder(string outputFolder, string path)
		{
			// Appending "x" and taking the directory name gives the folder itself when
			// outputFolder ends in a slash. "C:/out/" becomes "C:\out\x", whose directory is
			// "C:\out". Without the trailing slash, "C:/out" becomes "C:/outx", so the parent
			// "C:\" is used.
			string baseFull = Path.GetDirectoryName(Path.GetFullPath((outputFolder ?? "") + "x")) ?? "";
			// The trailing separator stops "C:\out" from matching a sibling such as
			// "C:\outside\file".
			if(!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				baseFull += Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			// The prefix test ignores case.
			return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}
		public static void UnZip(string file,string outputFolder)
		{
			using (ZipArchive zip = ZipArchive.OpenOnFile(
		                                                 file,
		                                                 FileMode.Open,
		                                                 FileAccess.Read,
		                                                 FileShare.Read,
		                                                 false))
		        {
			    doUnzip(zip,outputFolder);
		        }
		}
		public static void UnZipBytes(byte[] bytess,string outputFolder)
		{
			// The byte-array overload wraps the bytes in a MemoryStream opened read-write. The
			// Stream overload below opens the caller's stream read-only.
			using (ZipArchive zip = ZipArchive.OpenOnStream(
		                                                 new MemoryStream(bytess),
		                                                 FileMode.OpenOrCreate,
		                                                 FileAccess.ReadWrite,
		                                                 false))
		        {
		        	PatchAll.doUnzip(zip,outputFolder);
		        }
		}
		public static void UnZipBytes(System.IO.Stream bytess, string outputFolder)
		{
			using (ZipArchive zip = ZipArchive.OpenOnStream(
		                                                 bytess,
		                                                 FileMode.Open,
		                                                 FileAccess.Read,
		                                                 false))
		        {
		        	PatchAll.doUnzip(zip,outputFolder);
		        }
		}
		public static string[] getZipFileList(byte[] bytess)
		{
			using (ZipArchive zip = ZipArchive.OpenOnStream(
		                                                 new MemoryStream(bytess),
		                                                 FileMode.OpenOrCreate,
		                                                 FileAccess.ReadWrite,
		                                                 false))
		        {
				// Returns the sorted entry names without extracting anything.
				return zip.Files.OrderBy(file => file.Name).Select(file => file.Name).ToArray();
		        }
		}
		public static string[] getZipFileList(System.IO.Stream bytess)
		{
			using (ZipArchive zip = ZipArchive.OpenOnStream(
		                                                 bytess,
		                                                 FileMode.Open,
		                                                 FileAccess.Read,
		                                                 false))
		        {
				return zip.Files.OrderBy(file => file.Name).Select(file => file.Name).ToArray();
		        }
		}
		
		/// <summary>
		/// Path of the external patch tool. PlacePatcher sets it; when it is empty, GetBSPatchFile
		/// falls back to a default path.
		/// </summary>
		public string bspatchpath = ""; 
		/// <summary>
		/// When true, ApplyPatch logs the target's MD5 before and after patching.
		/// </summary>
		private bool DEBUG_LOGGING = true;
	        /// <summary>
	        /// patchfolder: String mit ergänztem Slash '/' als letzten Char
	        /// targetfolder: dito.
	        /// </summary>
        public	void ProcessUpdateData(string patchfolder,string targetfolder)
		{
			// Both folders are normalised to forward slashes and a trailing slash, so relative
			// paths can be appended directly.
			patchfolder = sanitizePath(patchfolder);
			string PATCHDATAFILE = patchfolder + "PATCHDATA.MINEVEL";
			AddProtocolLine(PATCHDATAFILE);
			statusText =  "status_install " + PATCHDATAFILE;
			errorText = ""; // clear errors.
			targetfolder = sanitizePath(targetfolder);
			
			if(File.Exists(PATCHDATAFILE))
			{
				StreamReader sr = new StreamReader(PATCHDATAFILE);
				string line = sr.ReadLine();
				List<string> splittedFiles = new List<string>();
				while (line != null)
				{
					AddProtocolLine(line);
					statusText =  "Bearbeite " + line;
					// Advances progress once per patch line, including lines that are skipped.
					if(makestep != null)
						makestep();
					try
					{
					// C=Create Dir, E=Edit File, N = New File R = Remove
						if(line.Length > 3)
						{
							
							
							string source_path = (patchfolder+line.Substring(1)).Replace('\\','/');
							string target_path = (targetfolder+line.Substring(1)).Replace('\\','/');
							
							//file splitting:
							string realfilename = UtilsPatcher.GetRealFilenameFromSplitted(line.Substring(1));
							realfilename = realfilename.Replace("\\","/");
	
							
							// sp and tp are only used in the error messages below.
							string sp = sanitizePath(new DirectoryInfo(source_path).Parent.FullName);
							string tp = sanitizePath(new DirectoryInfo(target_path).Parent.FullName);
							
							// Either containment failure stops the loop with errorText set, so
							// merging is skipped but cleanup still runs.
							if(!IsInsideOutputFolder(patchfolder, source_path))
							{
								SetError("Kann Datei nicht außerhalb des Quellverzeichnisses bearbeiten! " + sp + " und " + patchfolder);
								break;
							}
							if(!IsInsideOutputFolder(targetfolder, target_path))
							{
								SetError("Kann Datei nicht außerhalb des Zielverzeichnisses bearbeiten!" + tp + " und " + targetfolder );
								break;
							}
							
													//splitting files only once, not for every new file...
							if(line.Substring(0,1) != "N" && line.Substring(0,1) != "C" && !splittedFiles.Contains(realfilename))
							{
								splittedFiles.Add(realfilename);
								UtilsPatcher.SplitFile(targetfolder+realfilename);
							}
							if(line.Substring(0,1) == "C")
							{
								EnsureFolders(target_path);
							}
							else
							if(line.Substring(0,1) == "E")
							{
								AddProtocolLine("FROM=" + source_path + "   to=" + target_path);
								// An E line whose source patch file is missing is skipped without
								// error; only a missing target counts as an error.
								if(File.Exists(source_path))
								{
									if(File.Exists(target_path))
									{
										AddProtocolLine("Patch anwenden von " + source_path + " nach " + target_path);
										if(!ApplyPatch(source_path,target_path))
										{
											SetError("Konnte patch nicht anwenden");
											break;
	
										}
									}
									else 
									{
										
										SetError("Die Ziel-Patchdatei existiert nicht " + target_path + " (from: " + source_path + ")");
										break;
									}
								}
							}
							else
							if(line.Substring(0,1) == "N")
							{
								AddProtocolLine("Kopiere " + source_path + " nach " + target_path);
								if(File.Exists(source_path))
								{
									EnsureFolders(target_path);
									// An existing target is overwritten.
									File.Copy(source_path,target_path,true);
								}
								else
								{
									SetError("Quelldatei existiert nicht! " + source_path);
									break;
									
								}
							}
							else
							if(line.Substring(0,1) == "R")
							{
								// The real file name is derived from the possibly split target
								// path. A directory is deleted recursively. Otherwise the real
								// file and every name_*.m2hsplit file under its folder are
								// deleted, and nothing happens if neither exists.
								string removeRealFile = UtilsPatcher.GetRealFilenameFromSplitted(target_path);
								if(Directory.Exists(target_path))
								{
									AddProtocolLine("Entferne Verzeichnis: " + target_path);
									DeleteDirectory(target_path);
								}
								else if(File.Exists(removeRealFile)) {
									AddProtocolLine("Entferne Realdatei: " + removeRealFile);
									File.Delete(removeRealFile);
									
									string [] potentialsplittedfiles =
										Directory.GetFiles(
											Path.GetDirectoryName(removeRealFile),
											Path.GetFileName(removeRealFile) + "_*.m2hsplit",
											SearchOption.AllDirectories);
									foreach(string f in potentialsplittedfiles)
									{
										AddProtocolLine("Entferne Splitdatei: " + f);
										File.Delete(f);
									}
								}
							}
							else
							{
								SetError("Ungültige Patchdaten, unbekannte Aktion: ["+line+"]");
								break;
							}
						}
					}
					catch(Exception ex)
					{
						// Any exception on a line ends processing with errorText set; the
						// exception text goes only to the log.
						SetError("Problem bei Patchzeile " + line);
						AddProtocolLine("" + ex);
						break;
					}
					line = sr.ReadLine();
					
				}
				sr.Close();
				
				// Split files are merged back only when every line succeeded.
				if(errorText == "")
				{
					statusText =  "Dateien zusammenführen";
					if(makestep != null)
						makestep();
					UtilsPatcher.MergeFiles(targetfolder,false );
				}
				// Runs after success or failure alike, as long as the patch data file existed.
				doCleanup(patchfolder,targetfolder);
				
			}				
			else
			{
				SetError("Ungültige Patchdaten, keine PATCHDATA.MINEVEL Datei gefunden! Suchpfad: ["+PATCHDATAFILE+"]");
			}
			
		}
		public void doCleanup(string patchfolder, string targetfolder)
		{
			// Adds two progress steps and removes split files from the target folder.
			if(makestep != null)
				makestep();
			statusText =  "Räume Ziel auf";
			UtilsPatcher.DeleteSplittedFiles(targetfolder);
			if(makestep != null)
				makestep();
			statusText =  "Räume Patchverzeichnis auf";
		}
		public string[] readPatchData(string patchfolder)
		{
			// Returns the raw patch lines, or null when the file is absent.
			patchfolder = sanitizePath(patchfolder);
			string PATCHDATAFILE = patchfolder + "PATCHDATA.MINEVEL";
			if(File.Exists(PATCHDATAFILE))
			{
				return File.ReadAllLines(PATCHDATAFILE);
			}
			else return null;
		}
		public static string TMPFolder(string versionid,bool clearfolder = true)
		{
			
			// One temp folder per version id, always with forward slashes and a trailing slash.
			string tempfolder = Path.GetTempPath()+"MINEVELPatcherTMP/" + versionid +"/";
			
			EnsureFolders(tempfolder);
			// Deleting and recreating the folder gives the caller an empty folder.
			if(clearfolder)
			{
				DeleteDirectory(tempfolder);
				EnsureFolders(tempfolder);
			}
			return tempfolder;
		}
		
		/// <summary>
		/// 	Erstellt Ordnerstruktur sofern nicht vorhanden
		/// </summary>
		/// <param name="path">The path.</param>
		public static void EnsureFolders(string path)
		{
			
			
			// The last path segment is treated as a file name and not created. "a/b/c.txt" creates
			// a and a/b, while "a/b/" creates a and a/b as well.
			path = path.Replace('\\','/');
			string[] myFolderBits = path.Split('/');
			// Each pass rebuilds the prefix from segments 0 to i. For "/a/b", segment 0 is empty
			// and skipped, and pass 1 creates "/a".
			for (int i = 0; i < myFolderBits.Length-1; i++)
			{
				string currentfoldercombined = myFolderBits[i];
				if(i > 0)
				{
					//combine previous entries...
					for(int t = i-1; t >= 0 ; t--)
					{
						currentfoldercombined = myFolderBits[t] + '/' + currentfoldercombined;
					}
				}
				if(currentfoldercombined == "")
					continue;
				if(!Directory.Exists(currentfoldercombined))
				{
					Directory.CreateDirectory(currentfoldercombined);
				}
					
			}
		}
		
		/// <summary>
		/// An empty string means no error; ProcessUpdateData clears it at the start.
		/// </summary>
		public string errorText ="";
		
		Dictionary<string,string> settings = null;
		
		string _statusText;
		/// <summary>
		/// Write-only; each assignment is forwarded to upstatus when it is set.
		/// </summary>
		private string statusText
		{
			set
			{
				_statusText = value;
				if(upstatus != null)
					upstatus(value);
			}
		}

		/// <summary>
		/// Relative to the target folder; getSettingsFilePath and getSettingsVersion prepend that
		/// folder.
		/// </summary>
		string settingfile = "Launcher_data/patchsettings.txt";
		
		/// <summary>
		/// Prüft md5 von Dateien im Zielordner
		/// </summary>
		/// <param name="sourcefile">Checksummendatei mit Zeilen Pfad:MD5</param>
		/// <param name="targetfolder">Zielordner</param>
		/// <returns>TRUE wenn alle Checksums ok sind, FALSE wenn nur eine nicht stimmt.</returns>
		public bool checkMD5(string sourcefile, string targetfolder)
		{
			// perform data check on destationfolder.
			bool success = true;
			
			// Each line has the form relativePath:md5, and m5s[1] must exist for every line.
			string[] CHECKSUM =  File.ReadAllLines(sourcefile);
			if(setstepmaximum != null)
				setstepmaximum(CHECKSUM.Length);
			// The maximum is set to the line count, then each line adds one step.
			foreach(string md5f in CHECKSUM)
			{
				if(makestep != null){ makestep(); }
				string[] m5s = md5f.Split(new string[]{":"},StringSplitOptions.None);
				string target_path = targetfolder+m5s[0];
				// Maps a first split part to its real file, for example data/big.bin_0.m2hsplit
				// becomes data/big.bin.
				target_path = target_path.Replace("_0.m2hsplit","");
				if(File.Exists(target_path))
				{
					string md5 = MD5FromFile(target_path);
					// Compares case-sensitively against the lowercase hex from MD5FromFile.
					// Checking continues after a mismatch, so every failing file is logged.
					if(md5 != m5s[1])
					{
						AddProtocolLine("Failed Checksum on " + target_path + ", " + md5 + " != " + m5s[1]);
						success = false;
					}
				}
				else
				{
					AddProtocolLine("Checksum File "+target_path+" not found!");
					success = false;
				}
			}
			return success;
		}
		
		
		string GetBSPatchFile()
		{
			string bspatchfile;
			if(string.IsNullOrEmpty(this.bspatchpath))
			{
				// The fallback is the current directory plus Launcher_data/bsupd.exe.
				bspatchfile = Directory.GetCurrentDirectory() + "/" + this.settingfile.Replace("patchsettings.txt","bsupd.exe");
			}
			else
				bspatchfile = this.bspatchpath;
			return bspatchfile;
		}
		
		public static string sanitizePath(string p)
		{
			p = p.Replace("\\","/");
			// Converts backslashes to slashes and adds a trailing slash when missing. An empty
			// string makes Substring throw.
			if(p.Substring(p.Length - 1,1) != "/")
				p += "/";
			return p;
		}
		
		/// <summary>
		/// gibt den absoluten pfad zur settings datei zurück
		/// </summary>
		/// <param name="targetpath"></param>
		/// <returns></returns>
		public string getSettingsFilePath(string targetpath)
		{
			targetpath = sanitizePath(targetpath);
			return targetpath + settingfile;
		}
		
		Dictionary<string,string> ReadSettings(string sfile)
		{
			
			statusText =  "status_settings";
			
			// Lines that do not split into exactly two parts on '=' are ignored, and a repeated
			// key makes Dictionary.Add throw.
			Dictionary<string,string> settings  = new Dictionary<string, string>();
			if(File.Exists(sfile))
			{
				StreamReader sr = new StreamReader(sfile);
				string line = sr.ReadLine();
				while (line != null)
				{
					
					string[] key_value = line.Split(new char[]{'='});
					if(key_value.Length == 2)
					{
						settings.Add(key_value[0],key_value[1]);
					}
					line = sr.ReadLine();
				}
				sr.Close();
				
			}
			else
			{
				statusText =  "status_failed";
				SetError("Settings file not found: " + settingfile);
				// A missing file sets errorText and returns null, so getSettingsVersion returns
				// -1.
				return null;	
			}
			if(!CheckSettings(settings))
				return null;
			return settings;
			
		}
		/// <summary>
		/// Checks the settings file to be valid. "thisVersion" could be missing.
		/// </summary>
		/// <returns><c>true</c>, if settings dictionary could be read, <c>false</c> otherwise.</returns>
		/// <param name="settingsDict">Settings dict.</param>
		bool CheckSettings(Dictionary<string,string> settingsDict)
		{
			statusText =  "status_settings";
			
			// universalPatchInfo is required; thisVersion is optional and, when present, must
			// parse as an int into cversion.
			if (!settingsDict.ContainsKey("universalPatchInfo"))
			{
				SetError("Error parsing setting file, 'universalPatchInfo' is missing."); 
				return false;
			}
			if(settingsDict.ContainsKey("thisVersion"))
			{
				 string v = settingsDict["thisVersion"];
				this.cversion = -1;
				// If parsing fails, TryParse leaves cversion at 0 and the settings are rejected.
				if(!Int32.TryParse(v, out this.cversion))
				{
					SetError("Error parsing setting file settings file 'thisVersion' is not numeric");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Stays 0 when thisVersion is absent from a valid settings file.
		/// </summary>
		int cversion;
		
		public int getSettingsVersion(string targetpath)
		{
			// The settings are cached after the first successful read, and a failed read is
			// retried on the next call. targetpath is not normalised here, so it must end with a
			// slash.
			if(settings == null)
				settings = ReadSettings(targetpath + settingfile);
		
			if(settings == null)
				return -1;
			
			return this.cversion;
		}
		
		
		/// <summary>
		/// Returns false on success and true only when an IOException was caught. Read-only files
		/// are reset to Normal so they can be deleted, and subfolders are emptied before the folder
		/// itself is deleted.
		/// </summary>
		public static bool DeleteDirectory(string target_dir)
		{
			bool end_state = false;
			try{
				string[] files = Directory.GetFiles(target_dir);
				string[] dirs = Directory.GetDirectories(target_dir);
				
				foreach(string file in files)
				{
					File.SetAttributes(file, FileAttributes.Normal);
					File.Delete(file);
				}
				
				foreach(string dir in dirs)
				{
					DeleteDirectory(dir);
				}
				
				Directory.Delete(target_dir, false);
			}
			
			catch(IOException)
			{
				end_state = true;
			}
			return end_state;
		}

		private bool ApplyPatch(string from,string to)
		{
			// In bsdiff mode the target is passed twice, as input and output, followed by the
			// patch file. Other modes pass flags, then the real file name without the _0.m2hsplit
			// suffix, the patch and the target.
			string theargs = String.Format("\"{1}\" \"{1}\" \"{0}\"",from,to);
            if (UtilsPatcher.diffmode != "bsdiff")
            {
				theargs = String.Format(" -f -d -s \"{0}\" \"{1}\" \"{2}\"",to.Replace("_0.m2hsplit",""),from,to);
            }
			string bsper = GetBSPatchFile();
			
			AddProtocol(" FBSPatchile:" + bsper);
			AddProtocolLine(theargs + " CALLED");
			
			if(DEBUG_LOGGING)
				AddProtocolLine("BEFORE md5=" + MD5FromFile(to));
			try{
				
				System.Diagnostics.ProcessStartInfo asr = new System.Diagnostics.ProcessStartInfo( bsper , theargs);
				asr.CreateNoWindow = true; 
				asr.UseShellExecute = false; 
				// Blocks until the tool exits; a nonzero exit code or a failure to start it
				// returns false.
				System.Diagnostics.Process p = System.Diagnostics.Process.Start(asr);
				p.WaitForExit();
				if(p.ExitCode != 0)
				{
					AddProtocolLine("Patch tool exited with code " + p.ExitCode + ": " + bsper + " " + theargs);
					return false;
				}
			}
			catch(Exception ex)
			{
				AddProtocolLine("Problem applying patch. Does the file have execution permission? (chmod +x) " + bsper + " " + theargs + ". \n\n" + ex);
				return false;
			}
			if(DEBUG_LOGGING)
				AddProtocolLine("AFTER md5=" + MD5FromFile(to));
			return true;
		}
		public static string MD5FromFile(string filename)
		{
			// The file is hashed as a stream and returned as 32 lowercase hex characters.
			using (FileStream file = new FileStream(filename, FileMode.Open))
			{
				using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
				{
					byte[] retVal = md5.ComputeHash(file);
					file.Close();
					
					StringBuilder sb = new StringBuilder();
					foreach(byte b in retVal)
					{
						sb.Append(b.ToString("x2"));
					}
					return sb.ToString();
				}
			}
		}
		
		
		public void PlacePatcher(string targetpath,byte[] cont)
		{
			// Writes the tool's bytes to targetpath/bsupd.exe and points bspatchpath there, so
			// GetBSPatchFile uses it.
			bspatchpath = sanitizePath(targetpath) + "bsupd.exe";
			FileStream fs = new FileStream(bspatchpath,FileMode.Create);
			fs.Write(cont,0,cont.Length);
			fs.Close();
		}

		public void setAndWriteNewVersion(string newversion, string targetpath)
		{
			// Needs settings already loaded, for example by getSettingsVersion; otherwise settings
			// is null. The whole file is rewritten as key=value lines in dictionary enumeration
			// order.
			settings["thisVersion"] = newversion;
			string sfile = getSettingsFilePath(targetpath);
			List<string> outputlist = new List<string>(settings.Count);
			
    		foreach (KeyValuePair<string,string> entry in settings)
    		{
    			outputlist.Add( String.Format("{0}={1}",entry.Key,entry.Value));
    		}
    	
    		File.WriteAllLines(sfile,outputlist.ToArray());
		}
		
		
		public PatchStatus currentStatus;
		public enum PatchStatus
		{
			readingsettingsfile = 1,
			getlatestversioninfo = 2,
			downloading = 3,
			unzipping = 4,
			startinggame = 5,
			failed = 6
		}
		
		/// <summary>
		/// Callers attach these callbacks to receive status text, single progress steps and the
		/// step maximum.
		/// </summary>
		public delegate void UpdateStatusTextCB(string newstatus);
		public UpdateStatusTextCB upstatus;
		
		public delegate void PerformStepCB();
		public PerformStepCB makestep;
		
		public delegate void SetMaxCB(int v);
		public SetMaxCB setstepmaximum;
	}
    
}
