// Stand-in for Unity's exceptions, and its UnityEngine.UI namespace (of which the code only names the namespace).
using System;

namespace UnityEngine {
	public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }
	public class MissingReferenceException : Exception { public MissingReferenceException() { } public MissingReferenceException(string message) : base(message) { } }
	public class MissingComponentException : Exception { public MissingComponentException() { } public MissingComponentException(string message) : base(message) { } }
	public class UnassignedReferenceException : Exception { public UnassignedReferenceException() { } public UnassignedReferenceException(string message) : base(message) { } }
}

// A namespace needs a type in it for "using UnityEngine.UI;" to resolve in other assemblies.
namespace UnityEngine.UI { class Namespace { } }
