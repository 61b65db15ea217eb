using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Synodex
{
	public enum LoadState
	{
		NotLoaded,
		Loading,
		Loaded
	}

	/// <summary>
	/// One server-listed asset bundle: where it downloads from (AppInfo.AssetUrl + its name),
	/// whether this device holds its current version, and whether it is loaded. The version held is
	/// recorded in PlayerPrefs once a download succeeds. Art is not part of this build, so a loaded
	/// bundle hands out its assets by name from Resources.
	/// </summary>
	public class AssetBundleWrapper
	{
		private readonly ServiceAssetBundleData _data;
		private bool _persistent;
		private bool _downloading;

		public AssetBundleWrapper(ServiceAssetBundleData data)
		{
			_data = data;
			_persistent = data.persistent;
			LoadState = LoadState.NotLoaded;
		}

		public int Id
		{
			get { return _data.id; }
		}

		public int Version
		{
			get { return _data.version; }
		}

		/// <summary>
		/// Downloaded ahead, at start-up, rather than when first needed.
		/// </summary>
		public bool Preload
		{
			get { return _data.preload; }
		}

		/// <summary>
		/// Kept loaded across screen changes.
		/// </summary>
		public bool IsPersistent
		{
			get { return _persistent; }
		}

		/// <summary>
		/// The player has accepted downloading this bundle.
		/// </summary>
		public bool DownloadApproved { get; set; }

		/// <summary>
		/// Bytes still to download; unknown (null) until CalculateFileSize has run.
		/// </summary>
		public long? DownloadSize { get; private set; }

		public LoadState LoadState { get; private set; }

		/// <summary>
		/// True when this device holds the bundle's current version.
		/// </summary>
		public bool IsCached
		{
			get { return PlayerPrefs.GetInt(CacheKey, 0) == Version; }
		}

		private string CacheKey
		{
			get { return "asset_bundle_version_" + _data.name; }
		}

		private string Url
		{
			get { return AppInfo.AssetUrl + _data.name; }
		}

		public void SetPersistence(bool persistent)
		{
			_persistent = persistent;
		}

		/// <summary>
		/// Works out DownloadSize: nothing when cached, otherwise the bundle's size on the asset
		/// server (0 when it cannot be reached).
		/// </summary>
		public IEnumerator CalculateFileSize()
		{
			if (IsCached)
			{
				DownloadSize = 0;
				yield break;
			}

			WWW www = new WWW(Url);
			while (!www.isDone)
			{
				yield return null;
			}
			DownloadSize = string.IsNullOrEmpty(www.error) ? www.bytesDownloaded : 0;
		}

		/// <summary>
		/// Downloads the bundle unless cached; unless cacheOnly, then loads it. A failed download
		/// leaves it not loaded.
		/// </summary>
		public IEnumerator Coroutine_LoadBundle(bool cacheOnly)
		{
			if (!cacheOnly)
			{
				while (LoadState == LoadState.Loading)
				{
					yield return null;
				}
				if (LoadState == LoadState.Loaded)
				{
					yield break;
				}
				LoadState = LoadState.Loading;
			}

			// Another routine may be downloading this bundle already.
			while (_downloading)
			{
				yield return null;
			}

			if (!IsCached)
			{
				_downloading = true;
				WWW www = new WWW(Url);
				while (!www.isDone)
				{
					yield return null;
				}
				_downloading = false;

				if (string.IsNullOrEmpty(www.error))
				{
					PlayerPrefs.SetInt(CacheKey, Version);
					DownloadSize = 0;
					Debug.Log("Asset bundle " + _data.name + " version " + Version + " downloaded");
				}
				else
				{
					Debug.LogWarning("Asset bundle " + _data.name + " failed to download: " + www.error);
				}
			}

			if (!cacheOnly)
			{
				LoadState = IsCached ? LoadState.Loaded : LoadState.NotLoaded;
			}
		}

		/// <summary>
		/// Waits for a load in progress, then hands over the named asset (null when the bundle is
		/// not loaded or lacks it).
		/// </summary>
		public IEnumerator Coroutine_LoadAsset<T>(string name, Action<string, T> callback) where T : UnityEngine.Object
		{
			while (LoadState == LoadState.Loading)
			{
				yield return null;
			}

			T asset = LoadState == LoadState.Loaded ? Resources.Load<T>(name) : null;
			if (callback != null)
			{
				callback(name, asset);
			}
		}

		/// <summary>
		/// Waits for a load in progress, then hands over every asset of the type in the bundle
		/// (null when the bundle is not loaded).
		/// </summary>
		public IEnumerator Coroutine_LoadAllAssets<T>(Action<T[]> callback) where T : UnityEngine.Object
		{
			while (LoadState == LoadState.Loading)
			{
				yield return null;
			}

			T[] assets = LoadState == LoadState.Loaded ? Resources.LoadAll<T>(Path.GetFileNameWithoutExtension(_data.name)) : null;
			if (callback != null)
			{
				callback(assets);
			}
		}

		/// <summary>
		/// Unloads the bundle; it stays cached. Assets already handed out are Resources' and are
		/// freed with its unused assets either way.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			LoadState = LoadState.NotLoaded;
		}
	}
}
