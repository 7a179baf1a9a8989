using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A settings section that fills itself from its node of the settings file.
	/// </summary>
	public abstract class AbstractLoadableFromNode {
		public abstract void LoadFromNode(XmlNode x);
	}
}
