// Stand-in for KGF's KGFUtility helper class (string, collection and hierarchy helpers).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class KGFUtility
{
	static readonly System.Random rnd = new System.Random();

	public static string GetLastPart(string text, char separator)
	{
		if (text == null) return null;
		return text.Substring(text.LastIndexOf(separator) + 1);
	}

	public static string JoinToString<T>(this IEnumerable<T> items, string separator)
	{
		return items == null ? string.Empty : string.Join(separator, items.Select(i => i == null ? "" : i.ToString()).ToArray());
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = rnd.Next(i + 1);
			T t = list[i]; list[i] = list[j]; list[j] = t;
		}
	}

	public static string GetFileNameFromFilePath(this string path)
	{
		return path.Substring(Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\')) + 1);
	}

	public static string RemoveFileExtension(this string fileName)
	{
		int dot = fileName.LastIndexOf('.');
		return dot > Math.Max(fileName.LastIndexOf('/'), fileName.LastIndexOf('\\')) ? fileName.Substring(0, dot) : fileName;
	}

	public static void SetChildrenActiveRecursively(GameObject go, bool active)
	{
		foreach (Transform t in go.transform)
		{
			t.gameObject.SetActive(active);
			SetChildrenActiveRecursively(t.gameObject, active);
		}
	}

	public static bool ContainsItem<T>(this IEnumerable<T> items, T item)
	{
		return items != null && items.Contains(item);
	}
}
