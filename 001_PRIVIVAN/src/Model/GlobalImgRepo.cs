/*
 * Loads game images in two steps that share static state. load reads the raw bytes of default and
 * custom character images and item images into the loader dictionaries. It also indexes general
 * images by name into LazyTex entries without reading them, and sets ready as its last step. load
 * can run on a background thread through loadThreaded. init must run after load has finished,
 * because it turns the buffered bytes into Texture2D objects in charimgm, charimgw and itemimg.
 * The lookup methods read those dictionaries. Get(string) reads each general image on first
 * request and caches it.
 */
using PRIVIVAN;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using System.Text;

using Debug = UnityEngine.Debug;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// A global DOUBLE storage class for character images
    /// </summary>
    public class GlobalImgRepo
    {
		/// <summary>
		/// Makes init build its textures only once; loadThreaded clears it so that a fresh load can
		/// be converted again.
		/// </summary>
		private static bool initialized = false;
		/// <summary>
		/// Set only at the end of load, after the loader dictionaries and generalimg are filled;
		/// Contains and ContainsItem report false until then.
		/// </summary>
		private static bool ready = false;

		public class ImageTex
		{
			public Texture2D tex;
			public string name;
			public ImageTex(Texture2D t, string n)
			{
				tex = t;
				name = n;
			}
		}

		/// <summary>
		/// A general image whose file is read on the first Get. ready means tex holds the decoded
		/// image. fail means the read failed, so later calls go straight to Resources.Load.
		/// </summary>
		public class LazyTex
		{
			public Texture2D tex;
			public string path;
			public bool ready;
			public bool fail;
			public LazyTex(string n)
			{
				tex = null;
				path = n;
				ready = false;
				fail = false;
			}
		}

        /// <summary>
        /// quick initial loading of the defaults, user images get loaded with a delay
        /// </summary>
		public static Dictionary<string,Texture2D> charimgm;
		public static Dictionary<string,Texture2D> charimgw;
		public static Dictionary<string,Texture2D> monsterimg;
		public static Dictionary<string,Texture2D> itemimg;
		/// <summary>
		/// Keys are the path below the content directory without extension, for example
		/// "charimgw/elf" for "&lt;dir&gt;/charimgw/elf.png".
		/// </summary>
		public static Dictionary<string,LazyTex> generalimg;

        //only during construction
		private static Dictionary<string,byte[]> loaderm;
		/// <summary>
		/// Raw file bytes keyed by image name; they are kept from load until init decodes them.
		/// </summary>
		private static Dictionary<string,byte[]> loaderw;
		private static Dictionary<string,byte[]> loaderitm;

        /// <summary>
        /// Collects the messages of load and init as text rather than writing each one to the Unity
        /// console.
        /// </summary>
        public static StringBuilder log;


        public static bool isReady
        {
			get { return ready; }
        }

        /// <summary>
        /// Clears both flags first so that isReady reads false while the thread runs and a
        /// following init rebuilds the textures; callers poll isReady before calling init.
        /// </summary>
        public static void loadThreaded()
        {
            initialized = false;
            ready = false;

			var t = new Thread(new ThreadStart(GlobalImgRepo.load));
            t.Start();
        }
		/// <summary>
		/// Gets all files of either type directly within a directory
		/// </summary>
		/// <returns>The image search (relative names)</returns>
		/// <param name="sDir">Directory to be searched (Scope)</param>
		private static string[] SubdirImageSearch(string sDir)
		{
			List<string> ret = new List<string>();
			if(Directory.Exists(sDir))
			{
				try
				{
				    // The extension test is done on a lowercased copy, so "A.PNG" matches too; the
				    // stored path keeps its original case.
				    foreach (string f in Directory.GetFiles(sDir))
				    {
						var ff = f.ToLower();
				        if (ff.EndsWith(".png") || ff.EndsWith(".jpg") || ff.EndsWith(".jpeg"))
				        {
							// Backslashes become "/" so that the names cut from these paths in
							// load use the same separator as keys like "charimgw/...".
							ret.Add(f.Replace('\\','/'));
				        }
				    }
	
	
				    // Recurses into every subdirectory. An exception logs a warning and leaves out
				    // the rest of that directory, but the files already found are kept.
				    foreach (string d in Directory.GetDirectories(sDir)) 
				    {
						ret.AddRange(GlobalImgRepo.SubdirImageSearch(d));
				    }
				} catch (Exception e)
				{
					UnityEngine.Debug.LogWarning(
						"Failed loading Image Directory " + 
						sDir + ": " + e.Message);
				}
			}

			return ret.ToArray();
		}

        public static void load()
        {
            ready = false;

            //CharacterClass.repo NEEDS to be ready before this can be called
            if (CharacterClass.repo == null)
            {
                throw new System.NotSupportedException("Need CharacterClass repo BEFORE loading images");
            }

            loaderm = new Dictionary<string, byte[]>(20);
            loaderw = new Dictionary<string, byte[]>(20);
            log = new StringBuilder();

            int count = 0;

            // Default images come from every class's per-gender list. A name already read for that
            // gender is skipped, so an image shared by several classes is read once. Unreadable
            // files are only logged.
            foreach (var c in CharacterClass.repo.Values)
            {
                foreach (Gender g in c.charimgs.Keys)
                {
                    var list = c.charimgs[g];
                    // Any gender other than m is stored with the female images.
                    var dic = g == Gender.m ? loaderm : loaderw;
                    foreach (string li in list)
                    {
                        if (!dic.ContainsKey(li))
                        {
                            // Joined by plain concatenation, so any separator must already be part
                            // of CharImagePath or of the list entry.
                            var path = GlobalSettings.CharImagePath + li;
                            try
                            {
                                var data = File.ReadAllBytes(path);
                                dic.Add(li, data);
                                count++;
                            }
                            catch (Exception e)
                            {
                                log.AppendLine("ERROR: loading file " + path + ": " + e.Message);
                            }
                        }
                    }
                }
            }

            List<string> all = new List<string>();
            all.AddRange(Directory.GetFiles(GlobalSettings.CharImageCustomPath, "*.png"));
            all.AddRange(Directory.GetFiles(GlobalSettings.CharImageCustomPath, "*.jpg"));
            all.AddRange(Directory.GetFiles(GlobalSettings.CharImageCustomPath, "*.jpeg"));

            var content = ContentInfoLoader.Instance.GetCharimageList();
            all.AddRange(content);

            foreach (string file in all)
            {
                string filename = Path.GetFileName(file);
                // The "user_" prefix keeps custom names apart from the default ones and lets
                // getClassTextures offer them to every class, e.g. "hero_w.png" becomes
                // "user_hero_w.png".
                string onlyname = "user_" + filename;

                bool neither = false;
                // A name without "_m" or "_w" goes to both genders. The test checks the whole
                // file name, without the prefix, so "_m" anywhere in it counts.
                if (!filename.Contains("_m") && !filename.Contains("_w"))
                {
                    //images without gender tag are available for both genders
                    neither = true;
                }

                Dictionary<string, byte[]> dic;
                if (!neither)
                {
                    // When a name has both tags, "_m" wins: "a_m_w.png" goes to the male images.
                    var g = filename.Contains("_m") ? Gender.m : Gender.w;
                    dic = g == Gender.m ? loaderm : loaderw;
                }
                else
                {
                    // Untagged images go here and are copied into loaderm after the read, so both
                    // genders share the same bytes.
                    dic = loaderw;
                }

                try
                {
                    var data = File.ReadAllBytes(file);
                    count++;
                    // The indexer lets a later file with the same name replace an earlier one
                    // instead of throwing.
                    dic[onlyname] = data;
                    if(neither)
                    {
                        loaderm[onlyname] = data;
                    }

                    log.AppendFormat("loading characterimage file {0} from {1}\n", onlyname, file);
                }
                catch (Exception e)
                {
                    log.AppendFormat("ERROR: loading user file {0}: {1}\n", file, e.Message);
                }
            }
			log.AppendFormat("Loaded {0} CharImages successfully\n", count);

			var itemcontent = ContentInfoLoader.Instance.GetItemimageList();
			loaderitm = new Dictionary<string, byte[]>();
			if(itemcontent.Length > 0)
			{
				count = 0;
	
	            foreach (string file in itemcontent)
				{
					// Item keys drop the folder and extension: "items/sword.png" becomes "sword".
					// Duplicates overwrite.
					var onlyname = Path.GetFileNameWithoutExtension(file);
					try
					{
					    var data = File.ReadAllBytes(file);
	                    count++;
						loaderitm[onlyname] = data;
					}
					catch(Exception e)
					{
						log.AppendLine("ERROR: loading user itemimagefile " + file + ": " + e.Message);
					}
				}

				log.AppendLine("Loaded " + count + " ItemImages successfully");
			}
			else
			{
				log.AppendLine("No Itemimages to load");
			}

			generalimg = new Dictionary<string, LazyTex>();

			log.AppendLine("======");
            var dirs = ContentInfoLoader.Instance.GetGeneralImageFolderList();
			log.AppendFormat("Got {0} generalimg directories\n", dirs.Length);
            foreach (var rel in dirs)
            {
                var files = GlobalImgRepo.SubdirImageSearch(rel);
                log.AppendFormat("Got {0} images from base directory {1}\n", files.Length, rel);
                foreach (var path in files)
                {
                    // Cuts off the base directory, its separator and the extension: rel "img" with
                    // path "img/charimgw/elf.png" gives "charimgw/elf". Every path starts with rel
                    // because SubdirImageSearch builds it from rel, and the extension filter
                    // guarantees a dot.
                    var name = path.Substring(rel.Length + 1);
                    var lastdot = name.LastIndexOf('.');
                    name = name.Substring(0, lastdot);
                    // A later directory overrides an earlier one that has the same name.
                    generalimg[name] = new LazyTex(path);
                    log.AppendFormat("  Adding image with name {0} and filepath {1}\n", name, path);
                }
            }

			ready = true;
		}

		public static void init()
		{
			if(initialized)
				return;

			initialized = true;
			//done only once this is called
			charimgm = new Dictionary<string, Texture2D>(loaderm.Count);
			charimgw = new Dictionary<string, Texture2D>(loaderw.Count);
			itemimg = new Dictionary<string, Texture2D>(loaderitm.Count);

			foreach (var p in loaderm )
			{
                try
                {
                    // LoadImage resizes the texture to the decoded image, so 256x256 (and 64x64
                    // for items) is only the initial size.
                    Texture2D t = new Texture2D(256, 256);
                    t.LoadImage(p.Value);
                    charimgm.Add(p.Key, t);
                    log.AppendLine("Male Character Image " + p.Key + " now available");
                }
                catch(Exception e) {
                    log.AppendLine("ERROR loading " + p.Key + ": " + e.Message);
                }
            }
			foreach (var p in loaderw )
			{
                try
                {
                    Texture2D t = new Texture2D(256, 256);
                    t.LoadImage(p.Value);
                    charimgw.Add(p.Key, t);
                    log.AppendLine("Female Character Image " + p.Key + " now available");

                }
                catch (Exception e)
                {
                    log.AppendLine("ERROR loading " + p.Key + ": " + e.Message);
                }
            }
			foreach(var p in loaderitm)
			{
				try
				{
					Texture2D t = new Texture2D(64,64);
					t.LoadImage(p.Value);
					itemimg.Add(p.Key, t);
					log.AppendLine("ItemImage " + p.Key + " now available");
				}
				catch (Exception e)
				{
					log.AppendLine("ERROR loading Item " + p.Key + ": " + e.Message);
				}
			}
        }

		public static List<string> getClassTextures(CharacterClass cc, Gender g) 
		{
			// Collects the names in the gender's dictionary that are on the class list or start
			// with "user_". It then adds list entries that exist as general images, e.g. "elf.png"
			// for w checks "charimgw/elf". A name found both ways is listed twice.
			var dic = g == Gender.m ? charimgm : charimgw;
            var tag = g == Gender.m ? "charimgm/" : "charimgw/";
			var clist = cc.charimgs[g];
			List<string> list = new List<string>();
			foreach(var s in dic.Keys)
			{
				if(clist.Contains(s) || s.Substring(0,5) == "user_")
				{
					list.Add(s);
				}
			}
            var dlist = cc.charimgs[g];
            string combined;
            foreach (var s in dlist)
            {
                combined = tag + Path.ChangeExtension(s, null);
                if (GlobalImgRepo.generalimg.ContainsKey(combined))
                {
                    list.Add(s);
                }
            }
			return list;
		}

		public static bool Contains(string name, Gender g)
		{
			// Reports false until load has finished and logs a warning for every miss.
			if (!isReady)
				return false;

			bool retg = false;
			if(g == Gender.w)
			{
				retg = charimgw.ContainsKey(name);
			}
			else
			{
				retg = charimgm.ContainsKey(name);
			}

			if(retg == false)
				Debug.LogWarning("IMGREPO: did NOT find Character Image " + name + " for gender " + g.ToString() + " in global Image Repository");

			return retg;
		}

		public static bool ContainsItem(string name)
		{
			if (!isReady)
				return false;

			return itemimg.ContainsKey(name);
		}

        public static Texture2D Get(string name, Gender g)
        {
            // When the name is not a character texture, it falls back to the general image under
            // the gender folder without extension. That lookup ends in Resources.Load when the
            // name is not found there either.
            if(!GlobalImgRepo.Contains(name, g)) {
                if(g == Gender.w) {
                    return GlobalImgRepo.Get("charimgw/" + Path.ChangeExtension(name, null));
                } else {
                    return GlobalImgRepo.Get("charimgm/" + Path.ChangeExtension(name, null));
                }
            } else {
                if(g == Gender.w) {
                    return charimgw[name];
                } else {
                    return charimgm[name];
                }
            }
        }

		public static Texture2D GetItem(string name)
		{
			if(!ContainsItem(name))
			{
				// A missing item yields a new blank 64x64 texture on every call; nothing is
				// cached.
				return new Texture2D(64,64);
			}

			return itemimg[name];
		}

		public static Texture2D Get(string name, bool debuglog = false)
        {
            // Entries whose read failed are skipped here, so they go straight to Resources.Load
            // with the same name.
            if(generalimg != null && generalimg.ContainsKey(name) && !generalimg[name].fail) {
				if(debuglog)
					Debug.Log("IMGREPO: GeneralIMG contains " + name + ", trying to load");
                var l = generalimg[name];
                if (l.ready) {
					if(debuglog) 
						Debug.Log("IMGREPO: Image already loaded, returning");
                    return l.tex;
                }
                else
                {
					if(debuglog) 
						Debug.Log("IMGREPO: Image not loaded yet, loading " + l.path);
                    try
                    {
                        // A 2x2 placeholder that LoadImage resizes. The entry is marked ready only
                        // after the read and decode, so a failed read leaves ready false and sets
                        // fail instead.
                        l.tex = new Texture2D(2, 2);
                        var data = File.ReadAllBytes(l.path);
                        l.tex.LoadImage(data);
                        l.ready = true;
                        return l.tex;
                    }
                    catch (Exception e)
                    {
						if(debuglog)
							Debug.Log("IMGREPO: Loading "+l.path+" failed with Exception " + e.Message);
                        l.fail = true;
                        return Resources.Load(name, typeof(Texture2D)) as Texture2D;
                    }
                }
            }
			if(debuglog)
				Debug.Log("IMGREPO: GeneralIMG DOES NOT contain " + name + ", falling back to Resources.Load");

			return Resources.Load(name, typeof(Texture2D)) as Texture2D;
		}

	}
}
