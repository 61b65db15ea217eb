/*
 * Keeps assets loaded through Resources.Load in a dictionary keyed by path, created on first use.
 * Instantiate clones the cached asset, and Flush only empties the dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanviMex.Utils {
	public static class ResourceCache
	{
		private static Dictionary<string, UnityEngine.Object> _objects;

		public static T Load<T>(string path) where T : UnityEngine.Object
		{
			if (_objects == null)
			{
				_objects = new Dictionary<string, UnityEngine.Object>();
			}

			UnityEngine.Object rtn = null;

			if (!_objects.TryGetValue(path, out rtn))
			{
				rtn = Resources.Load<T>(path);
				// A failed load is not stored, so a missing path calls Resources.Load again on
				// every request.
				if (rtn != null)
					_objects[path] = rtn;
			}

			// If an asset was cached under this path as a different type, the cast yields null.
			return rtn as T;
		}

		public static T Instantiate<T>(string path) where T : UnityEngine.Object
		{
			T source = Load<T>(path);
			if (source == null)
				return null;
		
			return UnityEngine.Object.Instantiate<T>(source);
		}

		public static void Flush()
		{
			if (_objects != null)
				_objects.Clear();
		}
	}
}
