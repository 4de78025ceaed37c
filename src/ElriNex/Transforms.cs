using UnityEngine;

namespace ElriNex
{
	public static class Transforms
	{
		/// <summary>
		/// The transform's place in the hierarchy, e.g. "Canvas/Menu/Button".
		/// </summary>
		public static string GetPath(this Transform t)
		{
			if (t == null)
				return "null";
			string path = t.name;
			for (Transform p = t.parent; p != null; p = p.parent)
				path = p.name + "/" + path;
			return path;
		}
	}
}
