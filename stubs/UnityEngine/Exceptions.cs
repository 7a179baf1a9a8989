// Stand-in for Unity's exceptions, and its UnityEngine.UI namespace (of which the code only names the namespace).
using System;

namespace UnityEngine {
	public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }
	public class MissingComponentException : Exception { public MissingComponentException(string message) : base(message) { } }
	public class UnassignedReferenceException : Exception { }
}

// A namespace needs a type in it for "using UnityEngine.UI;" to resolve in other assemblies.
namespace UnityEngine.UI { class Namespace { } }
