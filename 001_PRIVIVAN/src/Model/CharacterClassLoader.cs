/*
 * Loads character class definitions from classdefinition.xml. Loading starts by replacing the
 * class repository. Each class node then either merges into an existing entry with the same id, or
 * is built fresh and registered through AddIncremental with its content type and file path.
 */
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	public class CharacterClassLoader : AbstractSettingsLoader
	{
		protected override string RootNode
		{
			get
			{
				return "classdefinition";
			}
		}

		protected override string DataFile
		{
			get
			{
				return "classdefinition.xml";
			}
		}

		protected override void OnInitializeLoading()
		{
			CharacterClass.repo = new Dictionary<string, CharacterClass>(11);
		}

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
		{
			var classesInFile = root.SelectNodes("class");
			CharacterClass newC = null;
			foreach(XmlNode c in classesInFile) {
				var newId = XmlTools.tryGetChild(c, "id", "", true);
				if (CharacterClass.repo.ContainsKey(newId)) {
					CharacterClass.repo[newId].Merge(c);
				} else {
					newC = new CharacterClass(c);
					AddIncremental(CharacterClass.repo, newC.id, newC, contentType, fullFilePath);
				}
			}
		}
	}
}
