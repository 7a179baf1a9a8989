using System;
using System.Xml.Serialization;

namespace PRIVIVAN.Model {
	/// <summary>
	/// What a character carries in its effect list: durable effects and the effects of its items.
	/// effectStart is a battle round for battle effects, otherwise game time in days.
	/// </summary>
	[Serializable]
	public abstract class Effect {
		public float effectStart;
		public float effectDuration;

		[XmlAttribute("intname")]
		public virtual string intname { get; set; }

		[XmlIgnore]
		public abstract SerializableStringDictionary<int> effects { get; }

		public virtual bool TryGetEffect(string name, out int value) {
			return effects.TryGetValue(name, out value);
		}
	}
}
