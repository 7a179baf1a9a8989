using System;
using UnityEngine;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Writes log lines tagged with the class that logs them.
	/// </summary>
	public class Logger {
		public enum User { Dev }

		private string owner;

		public Logger(Type t) {
			owner = t.Name;
		}

		public void DebugJG(string text) {
			Debug.Log(owner + ": " + text);
		}

		public void Error(User user, string text) {
			Debug.LogError(owner + " (" + user + "): " + text);
		}
	}
}
