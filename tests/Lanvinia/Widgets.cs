using System;
using System.Reflection;
using UnityEngine;

/// A screen's parts as its scene gives them.
public static class Widgets {
	public static T Add<T>(Component under) where T : Component { return NGUITools.AddChild(under.gameObject).AddComponent<T>(); }

	/// Every unset public field that holds an object, a component or a page declared in the screen gets a new child object of its kind
	/// (a slider sits on its UISlider), under the screen's own object unless told otherwise; an unset array is empty, as Unity's serializer leaves it.
	public static T Fill<T>(T screen, Transform under = null) {
		under = under ?? ((Component)(object)screen).transform;
		foreach (FieldInfo f in screen.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			Type t = f.FieldType;
			bool part = typeof(Component).IsAssignableFrom(t), page = t.DeclaringType == screen.GetType();
			if (f.GetValue(screen) != null || !(part || page || t == typeof(GameObject) || t.IsArray)) continue;
			if (t.IsArray) {
				f.SetValue(screen, Array.CreateInstance(t.GetElementType(), 0));
				continue;
			}
			GameObject go = new GameObject(f.Name);
			go.transform.parent = under;
			if (t == typeof(CraftySlider)) go.AddComponent<UISlider>();
			f.SetValue(screen, part ? go.AddComponent(t) : page ? Fill(Activator.CreateInstance(t), go.transform) : (object)go);
		}
		return screen;
	}
}
