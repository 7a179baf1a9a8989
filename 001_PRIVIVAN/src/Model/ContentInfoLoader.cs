/*
 * Scans the DLC and user-mod data folders, reads one XML description per package subfolder into a
 * ContentInfo, and answers path lookups over the loaded packages. Packages are stored by content
 * type and folder name. The first read of Instance builds and loads the single loader, and later
 * reads reuse it. Every lookup walks GetOrderedContentInfos, which merges both types sorted by
 * LoadOrder and then folder name. Each returned path is built as the type's data path, then the
 * package folder, then "/" and the file entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace PRIVIVAN.Model
{
	public class ContentInfoLoader : AbstractXMLLoader
	{
		private static ContentInfoLoader instance;

		protected override string DataFile {
			get {
				return "contentinfo.xml";
			}
		}

		// nach ContentType:ContentFolder
		private Dictionary <ContentType, Dictionary<string,ContentInfo>> ContentInfoMap { get; set; }



		/// <summary>
		/// Both inner dictionaries are created before Load, so LoadFromDirectory can index
		/// ContentInfoMap[contentType] directly and GetContentInfos finds both keys even when a
		/// data directory is absent.
		/// </summary>
		private ContentInfoLoader()
		{
			ContentInfoMap = new Dictionary <ContentType,Dictionary<string,ContentInfo>>();
			ContentInfoMap [ContentType.DLC] = new Dictionary<string, ContentInfo>();
			ContentInfoMap [ContentType.Usermod] = new Dictionary<string, ContentInfo>();
		}

		public static ContentInfoLoader Instance {
			get {
				// The constructor is private, so this is the only place Load runs, once, on first
				// access.
				if (instance == null)
				{
					instance = new ContentInfoLoader ();
					instance.Load ();
				}
				return instance;
			}
		}

		public override void Load () 
		{
			List<ContentType> contentTypeList = new List<ContentType> () {
				ContentType.DLC,
				ContentType.Usermod
			};
			// soll auf dieser Plattform keine Usermods laden:
			if (Application.platform == RuntimePlatform.XBOX360) {
				// On the XBOX360 runtime platform the list is replaced so only DLC folders are
				// scanned, and the Usermod dictionary stays empty.
				contentTypeList = new List<ContentType> () {
					ContentType.DLC
				};
			}
			foreach (ContentType contentType in contentTypeList) {
				string path = GlobalSettings.GetDataPath (contentType);
				// A missing data directory is skipped without a log, and that type simply has no
				// packages.
				if (System.IO.Directory.Exists (path)) {
					List<string> foldersList = new List<string> (Directory.GetDirectories (path));

					// Each immediate subdirectory is one package, and deeper directories are not
					// scanned here.
					foreach (string fullFolderPath in foldersList) {
						LoadFromDirectory (fullFolderPath, contentType);
					}
				}

			}
			Debug.Log ("Finished loading content info.");
			Debug.Log (ToString ());
		}



		private void LoadFromDirectory(string path, ContentType contentType)
		{
			// settingsPath is used only in the error messages below.
			string settingsPath = GetFullContentFilePath (path);
			try {
				XmlNode rootNode = GetRootNode (path);
				if (rootNode != null)
				{
					// The key is the package folder name, so a second package with the same folder
					// name under the same type replaces the first.
					string contentFolder = GetLastFolderPart (path);
					ContentInfo singleContentInfo = new ContentInfo () {
						ContentFolder = contentFolder,
						ContentType = contentType
					};
					singleContentInfo.LoadFromNode (rootNode);
					ContentInfoMap [contentType] [contentFolder] = singleContentInfo;

				} else {
					Debug.LogError ("Did not find Root node for Module defined in " + settingsPath);
				}

			} catch (Exception e) {
				Debug.LogError("Failed to read settings from file '" + settingsPath + "'. Caught an exception: " + e.ToString());
			}
		}


		/// <summary>
		/// The full path is reduced with GetLastFolderPart, the same reduction used when storing,
		/// so "data/usermod/MyMod/" and "MyMod" reach the same entry. Returns null after logging
		/// when nothing matches.
		/// </summary>
		public ContentInfo GetContentInfo(ContentType contentType, string fullFolderPath)
		{
			ContentInfo ci = null;
			if (ContentInfoMap.ContainsKey (contentType)) {
				Dictionary<string,ContentInfo> inner = ContentInfoMap [contentType];
				string lastPart = GetLastFolderPart (fullFolderPath);
				if (inner.ContainsKey (lastPart)) {
					ci = inner [lastPart];
				} else {
					Debug.LogError ("Failed to load content info for contentType '" + contentType + "' and folder name '" + lastPart + "' (fullFolderPath: " + fullFolderPath + ")");
				}
			} else {
				Debug.LogError ("Failed to load content info for contentType '" + contentType + "'");
			}
			return ci;
		}

		/**
		 * window-path to folder: remove trailing slash and make all '\' to '/'
		 */
		private string GetFolder (string fullFolderPath)
		{
			// Backslashes are converted before trimming, so "a\b\" becomes "a/b" whichever
			// separator style ends it.
			fullFolderPath = fullFolderPath.Replace('\\', '/');
			fullFolderPath = fullFolderPath.TrimEnd (new char[]{ '/' });
			return fullFolderPath;
		}

		/**
		 * window-path to folder: remove trailing slash, return last folder name
		 */
		private string GetLastFolderPart(string fullFolderPath)
		{
			// With the same normalisation, Windows-style and '/'-style paths, with or without a
			// trailing separator, give the same key.
			fullFolderPath = fullFolderPath.Replace('\\', '/');
			fullFolderPath = fullFolderPath.TrimEnd (new char[]{ '/' });
			fullFolderPath = KGFUtility.GetLastPart(fullFolderPath, '/');
			return fullFolderPath;
		}

		public bool IsAssetInAssetBundle(string assetName, AssetType assetType)
		{
			// FindAssetInAssetBundles signals "not found" with an empty string, so any non-empty
			// path means true.
			string abFilename = FindAssetInAssetBundles(assetName, assetType);
			return (!string.IsNullOrEmpty(abFilename));
		}

		public string FindAssetInAssetBundles(string assetName, AssetType assetType)
		{
			// alle Assets, die per AssetBundle hinzugefuegt wurden
			foreach ( ContentInfo	ci in GetOrderedContentInfos(true)) {

				// Ressourcen koennen in DLC/usermod/Ordner liegen => Pfad anpassen
				string path = GlobalSettings.GetDataPath (ci.ContentType); // data/usermod/


				// The list is reversed, so the package with the highest LoadOrder, and the later
				// folder name among equal orders, wins when several bundles contain the asset.
				foreach( AssetBundleInfo		abi in	ci.AssetBundleInfos) {
					bool found = abi.ContainsAsset(assetName, assetType);
					if (found)
					{
						// For example, data path "data/usermod/", folder "MyMod" and bundle
						// "x.bundle" give "data/usermod/MyMod/x.bundle".
						return path + ci.ContentFolder + "/" + abi.BundleFileName;
					}
				}
			}
			return "";
		}

		public string FindSingleFile(string filename)
		{
			// alle Assets, die beim Start geladen werden sollen
			foreach ( ContentInfo	ci in GetOrderedContentInfos(false)) {

				// Ressourcen koennen in DLC/usermod/Ordner liegen => Pfad anpassen
				string path = GlobalSettings.GetDataPath (ci.ContentType); // data/usermod/


				foreach( string		ressourceFile in	ci.SingleFile) {
					// Matching is by suffix, so "b.png" finds an entry "img/b.png". The order is
					// ascending here, so the lowest LoadOrder match is returned.
					if (ressourceFile.EndsWith(filename))
					{
						return path + ci.ContentFolder + "/" + ressourceFile;
					}
				}
			}
			return "";
		}

		public string[] GetCharimageList()
		{
			List<string> fullFilenames = new List<string>();

			// alle Assets, die beim Start geladen werden sollen 
			foreach ( ContentInfo	ci in GetOrderedContentInfos(false)) {


				// Ressourcen koennen in DLC/usermod/Ordner liegen => Pfad anpassen
				string path = GlobalSettings.GetDataPath (ci.ContentType); // data/usermod/

				// Entries from all packages are collected in load order, and duplicates are kept.
				foreach( string		ressourceFile in	ci.CharImage) {
					fullFilenames.Add( path + ci.ContentFolder + "/" + ressourceFile);
				}
			}
			return fullFilenames.ToArray ();
		}

		public string[] GetItemimageList()
		{
			List<string> fullFilenames = new List<string> ();

			// alle Assets, die beim Start geladen werden sollen 
			foreach ( ContentInfo	ci in GetOrderedContentInfos(false)) {

				// Ressourcen koennen in DLC/usermod/Ordner liegen => Pfad anpassen
				string path = GlobalSettings.GetDataPath (ci.ContentType); // data/usermod/

				// Built the same way as GetCharimageList, but from each package's ItemImage
				// entries.
				foreach( string		ressourceFile in	ci.ItemImage) {
					fullFilenames.Add( path + ci.ContentFolder + "/" + ressourceFile);
				}
			}
			return fullFilenames.ToArray ();
		}

		public string[] GetGeneralImageFolderList()
		{

			List<string> fullFilenames = new List<string> ();

			// alle Assets, die beim Start geladen werden sollen 
			foreach ( ContentInfo	ci in GetOrderedContentInfos(false)) {


				// Ressourcen koennen in DLC/usermod/Ordner liegen => Pfad anpassen
				string path = GlobalSettings.GetDataPath (ci.ContentType); // data/usermod/

				// ImageDir entries are folders, returned as full folder paths in load order.
				foreach( string		ressourceFile in	ci.ImageDir) {
					fullFilenames.Add( path + ci.ContentFolder + "/" + ressourceFile);
				}
			}
			return fullFilenames.ToArray ();
		}



		public List<ContentInfo> GetOrderedContentInfos(bool reverseOrder=false)
		{
			List<ContentInfo> res = new List<ContentInfo> ();
			res.AddRange (GetContentInfos (ContentType.DLC));
			res.AddRange (GetContentInfos (ContentType.Usermod));
			// DLC and Usermod packages are sorted together, ignoring type. For example, (1,"B"),
			// (1,"A") and (0,"Z") sort to Z, A, B, and with reverseOrder the result is B, A, Z.
			res.Sort (delegate(ContentInfo a, ContentInfo b) {
				// Sortierung nach: loadOrder, content folder name
				if (a.LoadOrder != b.LoadOrder) {
					return a.LoadOrder.CompareTo(b.LoadOrder);
				}
				return a.ContentFolder.CompareTo(b.ContentFolder);
			});
			if (reverseOrder) {
				res.Reverse();
			}
			return res;
		}


		private List<ContentInfo> GetContentInfos(ContentType contentType)
		{
			List<ContentInfo> res = new List<ContentInfo> ();

			if (ContentInfoMap.ContainsKey (contentType)) {
				Dictionary<string,ContentInfo> inner = ContentInfoMap [contentType];
				// The values are copied into a new list, so callers that sort or reverse the
				// result leave the dictionary unchanged.
				res = new List <ContentInfo> (inner.Values);
			} else {
				Debug.LogError ("Failed to load content infos for contentType '" + contentType + "'");
			}
			return res;
		}



		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder ();

			// The first line gives counts, such as "DLC: 2, Usermod: 1, ", and the per-package
			// lines follow it.
			foreach (ContentType contentType in ContentInfoMap.Keys) {
				sb.Append (contentType.ToString ());
				sb.Append(": ");
				sb.Append(ContentInfoMap[contentType].Count);
				sb.Append(", ");
			}
			sb.Append ("\n");

			foreach (ContentType contentType in ContentInfoMap.Keys) {
				Dictionary<string,ContentInfo> inner = ContentInfoMap [contentType];
				sb.AppendLine ("Loaded " + inner.Count + " packages for " + contentType);

				foreach (string folderName in inner.Keys) {
					ContentInfo item = inner [folderName];

					sb.AppendLine ("- " + folderName + ", " + item.ToString());
				}
			}

			return sb.ToString ();
		}



	}
}
