using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Keeps an object in a file on the device as JSON. Load gives the type's default (null for a
/// class) when the file is missing or cannot be read, so a lost cache just starts empty.
/// </summary>
public static class SynSerializer
{
	public static T Load<T>(string path)
	{
		if (!File.Exists(path))
			return default(T);

		try
		{
			return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
		}
		catch (Exception e)
		{
			Debug.LogWarning("Could not read " + path + ": " + e.Message);
			return default(T);
		}
	}

	/// <summary>
	/// Writes a temporary file first, so an interrupted save leaves the previous file intact.
	/// </summary>
	public static void Save(string path, object data)
	{
		string directory = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(directory))
			Directory.CreateDirectory(directory);

		string tempPath = path + ".tmp";
		File.WriteAllText(tempPath, JsonConvert.SerializeObject(data));
		File.Move(tempPath, path, true);
	}
}
