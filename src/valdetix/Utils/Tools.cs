using UnityEngine;

namespace valdetix.Utils
{
	/// <summary>
	/// Small helpers: rounding to decimals and removing the clone suffix from instance names.
	/// </summary>
	public static class Tools
	{
		public static float Round(float value, int digits)
		{
			return (float)System.Math.Round(value, digits);
		}

		/// <summary>
		/// Strips the "(Clone)" suffix Instantiate appends, so the name equals the prefab's name
		/// again. Callable as Tools.RemoveCloneFromName(go) or go.RemoveCloneFromName().
		/// </summary>
		public static void RemoveCloneFromName(this GameObject go)
		{
			go.name = go.name.Replace("(Clone)", string.Empty);
		}
	}
}
