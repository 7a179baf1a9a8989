/*
 * Loads XML settings files for the game's content, first from the core data folder and then from
 * each add-on folder that names a combined settings file. Load() resets the subclass through
 * OnInitializeLoading and aborts if that throws. It then reads each file in content order, passes
 * each resulting XML root to OnLoadIncremental, and writes all log lines as one Debug.Log. The
 * static rootNodeCache is shared by every loader and keyed by full path, so a combined file used
 * by several loaders is parsed only once. FinalizeLoading empties that cache after loading.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using UnityEngine;
using PRIVIVAN.Model;
using DSA.Controller;

namespace PRIVIVAN.Model {
  
    public abstract class AbstractXMLLoader
    {  
        /// <summary>
        /// Holds the document element of each parsed file, keyed by full file path, and is shared
        /// by all loader instances. It is created on first use and emptied by FinalizeLoading.
        /// </summary>
        public static Dictionary<string, XmlNode> rootNodeCache;
        
		protected string GetFullContentFilePath(string path)
		{
			// Uses "/" everywhere except on Xbox 360, which uses "\\". A trailing separator is
			// added only when it is missing, so "Data/Core" and "Data/Core/" both give
			// "Data/Core/" followed by DataFile.
			string pathSeparator = "/";
			if(Application.platform == RuntimePlatform.XBOX360)
			{
				pathSeparator = "\\";
			}

			if(!path.EndsWith(pathSeparator))
			{
				path += pathSeparator;
			}
		  	
		  	string fullFilePath = path + DataFile;
		  	
		  	return fullFilePath;
		}
        
        protected XmlNode GetRootNode(string path)
        {
          string fullFilePath = GetFullContentFilePath(path);  
          
	        XmlNode root = GetRootNodeFromFullFilePath(fullFilePath);
          
          return root;
        }
        
        protected XmlNode GetRootNodeFromFullFilePath(string fullFilePath)
        {
          XmlNode root = null;
			// The cache is created lazily because FinalizeLoading may have emptied it, or nothing
			// may have loaded yet.
			if (rootNodeCache == null)
			{
				rootNodeCache = new Dictionary<string, XmlNode>();
			}

          	// A missing file returns null instead of throwing, and nothing is cached for it.
          	if(File.Exists(fullFilePath))
          	{
          		// On a cache hit the earlier root is returned without touching the disk. Callers
          		// therefore receive the same XmlNode instance and should select from it rather
          		// than change it.
          		if(!rootNodeCache.TryGetValue(fullFilePath, out root))
          		{
          			using(FileStream file = File.OpenRead(fullFilePath))
          			{
						XmlDocument doc = new XmlDocument();
						doc.Load(file);
			          	root = doc.DocumentElement;
			          	rootNodeCache[fullFilePath] = root;
          			}
          		}
          	}
          //else assuming lack of combined settings file is ok
          return root; 
        }

      public static void FinalizeLoading() {
        rootNodeCache.Clear();
      }
      
      protected abstract string DataFile { get; }
      public abstract void Load();
      
    }
    
    public abstract class AbstractSettingsLoader : AbstractXMLLoader
	{
        
        protected abstract void OnInitializeLoading();
        protected abstract void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath);
      
	    protected abstract string RootNode { get; }
	    protected StringBuilder LogString
	    {
	        get;
	        set;
	    }
	    
	    public override void Load()
		{
	       // The log is rebuilt on every Load, so messages from an earlier run are dropped.
	       LogString = new StringBuilder();
			try
			{
				// Subclasses reset their repositories here. If this throws, no file is read and
				// OnFinalizeLoading does not run.
				OnInitializeLoading();
			}
			catch(Exception ex)
			{
				Debug.LogError("Failed to initialize " + ToString() + ". Aborting loading. Exception: " + ex.ToString());
				return;
			}
			LoadAll();
			OnFinalizeLoading();
		}
	    
	    private void LoadAll()
        {
	        LoadFromDirectory(GlobalSettings.GetDataPath(ContentType.Core), ContentType.Core);
            // Core is always loaded first. Add-ons follow in the order given by ContentInfoLoader,
            // and those without a combined settings file are skipped. The resulting order decides
            // which entries later override or merge into earlier ones.
            List<ContentInfo> orderedInfos = ContentInfoLoader.Instance.GetOrderedContentInfos(false);
            foreach(ContentInfo info in orderedInfos)
            {
                if(!string.IsNullOrEmpty(info.CombinedSettingsFileName))
                {
                    string activeContentPath = GlobalSettings.GetDataPath(info.ContentType);
                    string dataPath = activeContentPath + info.ContentFolder + "/";
                    LoadFromDirectory(dataPath, info.ContentType);
                }
            }
            Debug.Log(LogString.ToString());
         }
      
        private int GetRootAttributeInt(string path, ContentType contentType, string attributeName)
        {
            int iReturnValue = 0;
            XmlNode root = GetSettingsRootNode(path, contentType);
            if (root != null)
            {
                iReturnValue = XmlTools.tryGetAttributeInt(root.Attributes[attributeName], 0, true);
            }
            return iReturnValue;
        }

      private XmlNode GetSettingsRootNode(string path, ContentType contentType)
        {
          string fullFilePath = GetFullSettingsFilePath(path, contentType);
	        XmlNode root = GetRootNodeFromFullFilePath(fullFilePath);
	        return root;
        }
        
        private string GetFullSettingsFilePath(string path, ContentType contentType)
        {
			string pathSeparator = "/";
			if(Application.platform == RuntimePlatform.XBOX360)
			{
				pathSeparator = "\\";
			}
			if(!path.EndsWith(pathSeparator))
			{
				path += pathSeparator;
			}
		  	
		  	string fullFilePath = path + DataFile;
		  	
			// DLC and usermod folders do not use DataFile. They use the combined file named by
			// their ContentInfo, which is found by type and by the folder path with its separator
			// added. If no ContentInfo is found, the result is "", which LoadFromDirectory then
			// reports as a missing file.
			if(contentType == ContentType.DLC || contentType == ContentType.Usermod)
			{
                ContentInfo info = ContentInfoLoader.Instance.GetContentInfo(contentType, path);
                if(info != null)
                {
                    fullFilePath = path + info.CombinedSettingsFileName;
                }
                else
                {
                    LogString.AppendLine("Failed to find ContentInfo for " + contentType + " content in folder " + path);
                    fullFilePath = "";
                }
			}
            return fullFilePath;
        }
        
        private void LoadFromDirectory(string path, ContentType contentType)
        {
            string fullFilePath = GetFullSettingsFilePath(path, contentType);

          	if(File.Exists(fullFilePath))
          	{
          		// Exceptions are caught per file, so one broken file is logged and the remaining
          		// content still loads.
          		try
          		{
					XmlNode root = GetSettingsRootNode(path, contentType);
					if (root != null)
	          		{
                        // loadversion defaults to 0 and is used only in the log line.
                        int loadVersion = XmlTools.tryGetAttributeInt(root.Attributes["loadversion"], 0, true);
	          			if(contentType == ContentType.DLC || contentType == ContentType.Usermod)
						{
							// A combined file holds sections for many loaders, so each loader
							// narrows the root to its own section. If that section is absent, the
							// file is skipped without an error.
							root = OnSelectNodeFromCombined(root, fullFilePath);
						}
						if (root != null)
						{
			          		LogString.AppendLine("Loading: " + ToString() + " (" + fullFilePath + ", loadversion = " + loadVersion.ToString() + ")");
			          		OnLoadIncremental(contentType, root, fullFilePath);
						}
					}
          		}
          		catch(Exception ex)
          		{
                      Debug.LogError("Failed to read settings from file '" + fullFilePath + "'. Caught an exception: " + ex.ToString());
                  }
          	}
            else
            {
                Debug.LogError("Failed to read settings from file '" + fullFilePath + "' because the file does not exist.");
            }
       }
       
       protected virtual void OnFinalizeLoading()
       {
           
       }
       
       /// <summary>
       /// By default this picks the first child element named RootNode and returns null if there is
       /// none.
       /// </summary>
       protected virtual XmlNode OnSelectNodeFromCombined(XmlNode root, string fullFilePath)
       {
		  return root.SelectSingleNode(RootNode);
       }

      /// <summary>
      /// A key seen again is reported only for Core content. When both the stored and the new value
      /// implement IMergable&lt;TValue&gt;, the new value is merged into the stored one, which
      /// stays in the dictionary. Otherwise the new value replaces the stored one.
      /// </summary>
      protected void AddIncremental<TKey, TValue>(Dictionary<TKey, TValue> dict, TKey key, TValue value, ContentType contentType, string fullFilePath)
      {
        if (dict.ContainsKey(key))
        {
          //only print this for base game settings but not for DLC overwrites
          if(contentType == ContentType.Core)
          {
            LogString.AppendLine("Potential duplicate entry found in '" + fullFilePath + "'. Check entry with id '" + key.ToString() + "'");
          }
          if(value is IMergable<TValue> && dict[key] is IMergable<TValue>)
          {
            (dict[key] as IMergable<TValue>).Merge(value);
            return;
          }
        }
        dict[key] = value;
      }
      
      protected XmlNode SelectNodeFromCombinedByStringAttribute(XmlNode root, string fullFilePath, string attributeName, string requiredAttributeValue)
      {
          // Only the first node whose attribute equals requiredAttributeValue is used, and only
          // that match is logged. The result is null when no node matches.
          XmlNodeList nodes = root.SelectNodes(RootNode);
          XmlNode outputNode = null;
          foreach (XmlNode node in nodes)
          {
            string attributeValue = XmlTools.tryGetAttribute(node.Attributes[attributeName], "");
            if (attributeValue == requiredAttributeValue)
            {
              outputNode = node;
              LogString.AppendLine("Selected proper node from combined settings file '" + fullFilePath + "'. attributeValue = " + requiredAttributeValue); 
              break;
            }
          }
          return outputNode;
      }
      
    }
}
