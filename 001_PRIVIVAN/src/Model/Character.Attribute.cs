/*
 * Stores an attribute as a whole value plus a fraction. Whole units are carried from the fraction
 * into the value, and XML keeps both parts.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	[System.Serializable]
	public class Attribute : ISaveLoad
	{
		private int _val;
		[XmlAttribute("val")]
		public int val {
			get { return _val; }
			set { _val = value; }
		}
		private float _frac;
		[XmlAttribute("fraction")]
		public float fraction {
			get { return _frac; }
			set {
				_frac = value;
				// Whole parts move toward zero: 2.5 adds 2 and leaves 0.5, while -2.5 subtracts 2
				// and leaves -0.5.
				if (Mathf.Abs(_frac) >= 1.0f) {
					int addthis = Mathf.FloorToInt (_frac);
					if (_frac < 0)
						addthis = Mathf.CeilToInt (_frac);
					_val += addthis;
					_frac -= addthis;
				}
			}
		}



		public Attribute() { _val = 0; _frac = 0; }
		public Attribute(int xval) { _val = xval; _frac = 0; }
		[XmlIgnore]
		public float floatval {
			get { return _val + _frac; }
			set {
				_val = Mathf.FloorToInt (value);
				_frac = value - _val;
			}
		}
		public void doSave() {
		}
		
		public void doLoad() {
		}
	}
}
