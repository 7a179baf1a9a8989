// Stand-in for Unity's MonoBehaviour: the base of the game's scripts, with coroutines and Invoke run by the Engine's frames.
using System.Collections;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		internal bool awoken, started, live;
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
			return Engine.StartCoroutine(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName, object value) {
			IEnumerator e = (IEnumerator)Engine.Call(this, methodName, value, true);
			if (!gameObject.activeInHierarchy) return StartCoroutine(e);
			return Engine.StartCoroutine(this, e, methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }
	}
}
