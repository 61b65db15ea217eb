/*
 * Tracks asset bundles by id in one dictionary of wrappers, fills it from the server's
 * "asset_bundles" API response, and loads bundles and their assets through those wrappers as
 * coroutines. Startup begins loading localization data and inline text icons from bundles named in
 * the player config. Preload bundles download after PromptAndDownloadBundles or DownloadBundles,
 * while other bundles load on demand through LoadAsset and LoadAllAssets. When the screen
 * navigates away, loaded bundles are unloaded except persistent ones and those listed in
 * keepBundleIDs; Shutdown unloads everything, persistent bundles included.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System;
using TMPro;
using DorvaDex;
using DorvaDex.Data;
using I2.Loc;

namespace Synodex
{
	[AddComponentMenu("Synodex/Managers/Asset Bundle Manager")]
	public class AssetBundleManager : AbstractManager
	{
		private AssetBundleDownloadPopup _promptPopup;
		/// <summary>
		/// Set by DownloadBundles; once it is true, PromptAndDownloadBundles downloads without
		/// prompting.
		/// </summary>
		private bool downloadPromptAccepted = false;

		/// <summary>
		/// Keyed by the bundle id from the server data; Shutdown replaces it with null.
		/// </summary>
		private Dictionary<int, AssetBundleWrapper> _assetBundles = new Dictionary<int, AssetBundleWrapper>();

		//- Properties ---------------------------------------------------------

		public int[] keepBundleIDs { get; set; }

		/// <summary>
		/// Each of these properties scans every wrapper on each read, and WaitForLoading reads one
		/// of them once per frame.
		/// </summary>
		public bool isLoadingInProgress
		{
			get { return _assetBundles.Values.Any(bundle => (bundle.LoadState == LoadState.Loading)); }			
		}

		public bool isCachedLoadInProgress
		{
			get { return _assetBundles.Values.Any(bundle => bundle.LoadState == LoadState.Loading && bundle.IsCached); }
		}

		public int loadedBundlesCount
		{
			get { return _assetBundles.Values.Count(bundle => (bundle.LoadState == LoadState.Loaded)); }
		}

		//- Initialization -----------------------------------------------------

		public override void PreInit()
		{
			// Do nothing, asset bundle data is retrieved from server.
		}

		public override void Startup()
		{
			MilaNex.Assert(_assetBundles != null, "Trying to start AssetBundleManager before getting the asset bundle data from the server");

			// Both coroutines look up bundle ids from the player config, and GetBundle returns
			// null for any id that OnAPIResponse has not registered yet.
			StartCoroutine(LoadLanguages());
			StartCoroutine(LoadInlineTextIcons());

			_status = TManagerStatus.Started;
		}

		void OnEnable()
		{
			Messenger.AddListener("SCREEN_NAVIGATING_AWAY", OnScreenNavigatingAway);
		}

		void OnDisable()
		{
			Messenger.RemoveListener("SCREEN_NAVIGATING_AWAY", OnScreenNavigatingAway);
		}

		//- Shutdown -----------------------------------------------------------

		public override void Shutdown()
		{
			// unloadPersistent is true here, so bundles pinned with SetPersistence are unloaded as
			// well.
			UnloadBundles(true, null, true);
			_assetBundles = null;

			_status = TManagerStatus.Shutdown;
		}

		//- API Responses ------------------------------------------------------

		public override void OnAPIResponse(JSONObject json)
		{
			JSONObject assetBundlesArray;
			// Only the "asset_bundles" field is read; a response without it leaves the registry
			// unchanged.
			if (json.TryGetField("asset_bundles", out assetBundlesArray))
			{
				var list = assetBundlesArray.ToJSONList<ServiceAssetBundleData>();
				InitializeBundles(list);
			}
		}

		//- Helpers ------------------------------------------------------------

		private void OnScreenNavigatingAway()
		{
			// Unload the asset bundles that are not being kept on screen transitions.
			UnloadBundles(true, keepBundleIDs);
			// keepBundleIDs covers a single navigation; it is cleared here, so it has to be set
			// again before each transition that should keep bundles loaded.
			keepBundleIDs = null;
		}

		public IEnumerator WaitForLoading(bool cachedOnly = false)
		{
			// With cachedOnly, bundles that are loading but not yet cached are ignored, so the
			// wait can end while a download is still running.
			if (cachedOnly)
			{
				while (isCachedLoadInProgress)
				{
					yield return null;
				}
			}
			else
			{
				while (isLoadingInProgress)
				{
					yield return null;
				}
			}
		}

		private void InitializeBundles(List<ServiceAssetBundleData> assetBundles)
		{
			MilaNex.Assert(assetBundles != null, "Attempting to load null AssetBundle list");

			foreach (var bundle in assetBundles)
			{
				// Ids already present keep their existing wrapper and load state, so repeated
				// responses only add new bundles.
				if (!_assetBundles.ContainsKey(bundle.id))
				{
					_assetBundles[bundle.id] = new AssetBundleWrapper(bundle);
					// The size calculation runs in the background; TryGetTotalDownloadSize reports
					// false until it has finished for every bundle.
					StartCoroutine(_assetBundles[bundle.id].CalculateFileSize());
				}
			}
		}

		public IEnumerator PromptAndDownloadBundles()
		{
			// After acceptance, or when the config turns the prompt off, downloads start straight
			// away.
			if (downloadPromptAccepted || !Managers.Player.ConfigData.ShowDownloadPrompt)
			{
				DownloadBundles();
			}
			else
			{
				var needToPreload = false;
				foreach (var bundle in _assetBundles.Values)
				{
					// The prompt appears only if some bundle is neither cached nor approved; when
					// none is, this call returns without starting a download.
					if (!bundle.IsCached && !bundle.DownloadApproved)
					{
						needToPreload = true;
					}
				}

				if (needToPreload)
				{
					// The popup is created once and kept after hiding, so later prompts reuse it.
					if (!_promptPopup)
					{
						_promptPopup = Managers.Popup.Load<AssetBundleDownloadPopup>();
						_promptPopup.DontDestroyOnHide = true;
					}
					yield return _promptPopup.PromptDownload();
				}
			}
		}

		public bool TryGetTotalDownloadSize(out long sizeBytes)
		{
			sizeBytes = 0;
			foreach (var bundle in _assetBundles.Values)
			{
				if (bundle.DownloadSize.HasValue)
				{
					sizeBytes += bundle.DownloadSize.Value;
				}
				else
				{
					// Returns false at the first bundle without a known size; sizeBytes then holds
					// only the sizes summed before it, for example 30 MB out of an unfinished
					// total.
					return false;
				}
			}
			return true;
		}

		public void DownloadBundles()
		{
			downloadPromptAccepted = true;
			StartCoroutine(LoadBundles());
		}

		private IEnumerator LoadBundles()
		{
			// On WebGL only bundle id 1 loads here, with false as its argument, and the approval
			// step is skipped.
			if (Application.platform == RuntimePlatform.WebGLPlayer)
			{
				var websiteBackground = GetBundle(1);
				yield return websiteBackground.Coroutine_LoadBundle(false);
			}
			else
			{
				// Every preload bundle is approved before any load starts, so the assertion in
				// LoadBundle holds for all of them while earlier ones are still downloading.
				foreach (var bundle in _assetBundles.Values)
				{
					if (bundle.Preload)
					{
						bundle.DownloadApproved = true;
					}
				}

				foreach (var bundle in _assetBundles.Values)
				{
					if (bundle.Preload)
					{
						// Each preload bundle is awaited before the next one starts, so they
						// download one at a time.
						yield return bundle.Coroutine_LoadBundle(true);
					}
				}
			}
		}

		private IEnumerator LoadLanguages()
		{
			if (Managers.Player == null || Managers.Player.ConfigData == null) yield break;
			var i2BundleID = Managers.Player.ConfigData.LocalizationBundleID;
			// An id of zero or less means there is no localization bundle to load.
			if (i2BundleID > 0)
			{
				var done = false;
				// The bundle is pinned so screen-transition unloads skip it while it loads, and it
				// is unpinned after the merge.
				GetBundle(i2BundleID).SetPersistence(true);
				var time = Time.time;
				LoadAsset<LanguageSource>("I2Languages",
					i2BundleID,
					      (name, source) => {
						  time = Time.time;
						  done = true;
						  // On this early return done is still set, but the bundle stays pinned
						  // and LOCALIZATION_UPDATED is not broadcast.
						  if(source == null || LocalizationManager.Sources.Count == 0)
						  {
							  return;
						  }
						  var categories = source.GetCategories(false, null);
						  foreach(var category in categories)
						  {
							  // Each category is copied by exporting the bundle's source to CSV
							  // and merging it into the first registered LocalizationManager
							  // source.
							  var exported = source.Export_CSV(category, ',');
							  LocalizationManager.Sources[0].Import_CSV(category, exported, eSpreadsheetUpdateMode.Merge, ',');
						  }
						  GetBundle(i2BundleID).SetPersistence(false);
						  Messenger.Broadcast("LOCALIZATION_UPDATED");
					});
				while(!done)
				{
					yield return null;
				}
			}

		}

		private IEnumerator LoadInlineTextIcons()
		{
			// The Resources sprite asset is set first, so text has icons until the bundle version
			// replaces it.
			TMP_Settings.defaultSpriteAsset = Resources.Load<TMP_SpriteAsset>("Sprites/DefaultInlineTextIcons");
			if (Managers.Player != null && Managers.Player.ConfigData != null && Managers.Player.ConfigData.InlineTextIconsAsset != null)
			{
				var prefab = Managers.Player.ConfigData.InlineTextIconsAsset;
				var done = false;

				// This bundle is pinned and never unpinned here, so screen-transition unloads keep
				// it loaded.
				GetBundle(prefab.assetBundleID).SetPersistence(true);
				LoadAsset<TMP_SpriteAsset>(prefab.assetName, prefab.assetBundleID,
					      (name, asset) => {
						  TMP_Settings.defaultSpriteAsset = asset;
						  done = true;
					});
				while(!done)
				{
					yield return null;
				}
			}
		}

		private AssetBundleWrapper GetBundle(int bundleID)
		{
			// Unknown ids log two errors and return null.
			if (!_assetBundles.ContainsKey(bundleID))
			{
				_Log<SLog.Assets>.Error("Cannot find bundle id=" + bundleID);
				_Log<SLog.Assets>.Error(1, bundleID, string.Empty);
				return null;
			}
			
			return _assetBundles[bundleID];
		}

		public IEnumerator LoadBundle(int bundleID)
		{
			// Get asset bundle
			AssetBundleWrapper bundle = GetBundle(bundleID);

			// This overload contains no yield, so the lookup runs at call time and the caller gets
			// back the private overload's iterator.
			return LoadBundle(bundleID, bundle);
		}

		private IEnumerator LoadBundle(int bundleID, AssetBundleWrapper bundle)
		{
			// Is the bundle already loaded?
			if (bundle.LoadState != LoadState.Loaded)
			{
				// A bundle marked Preload must be approved or cached before it can be loaded on
				// demand.
				MilaNex.Assert(!bundle.Preload || bundle.DownloadApproved || bundle.IsCached,
					"Bundle id=" + bundleID +" needs to be preloaded but is not yet cached.");

				yield return StartCoroutine(bundle.Coroutine_LoadBundle(false));
			}
		}

		public Coroutine LoadAsset<T>(string name, int bundleID, Action<string, T> callback) where T : UnityEngine.Object
		{
			MilaNex.Assert(!string.IsNullOrEmpty(name), "Requested asset name must not be empty");

			// -- Get the bundle
			AssetBundleWrapper bundle = GetBundle(bundleID);
			// On a missing bundle or an empty name the callback gets null right away and null is
			// returned, so a caller yielding on the result continues without waiting.
			if (bundle == null || string.IsNullOrEmpty(name))
			{
				if (callback != null)
				{
					callback(name, null);
				}
				return null;
			}

			// The bundle load and the asset load start as separate coroutines, and the returned
			// Coroutine tracks only the asset load.
			StartCoroutine(LoadBundle(bundleID));

			return StartCoroutine(bundle.Coroutine_LoadAsset(name, callback));
		}

		public IEnumerator LoadAllAssets<T>(int bundleID, Action<T[]> callback) where T : UnityEngine.Object
		{
			// -- Get the bundle
			AssetBundleWrapper bundle = GetBundle(bundleID);
			if (bundle == null)
			{
				if (callback != null)
				{
					callback(null);
				}
				yield break;
			}

			// Unlike LoadAsset, this finishes loading the bundle before reading its assets.
			yield return LoadBundle(bundleID);

			yield return bundle.Coroutine_LoadAllAssets(callback);
		}

		public int GetBundleVersion(int bundleID)
		{
			var bundle = GetBundle(bundleID);
			return bundle.Version;
		}

		public bool IsBundleLoaded(int bundleID)
		{
			// Id 0 counts as loaded, and as cached below, without any lookup.
			if (bundleID == 0)
			{
				return true;
			}
			
			var bundle = GetBundle(bundleID);
			if (bundle == null)
			{
				return false;
			}
			
			return (bundle.LoadState == LoadState.Loaded);
		}

		public bool IsBundleCached(int bundleID)
		{
			if (bundleID == 0)
			{
				return true;
			}
			var bundle = GetBundle(bundleID);
			if (bundle == null)
			{
				return false;
			}
			
			return bundle.IsCached;
		}

		private void UnloadBundles(bool unloadAssets, int[] excludeIDs = null, bool unloadPersistent = false)
		{
			// unload loaded bundles
			var bundles = _assetBundles.Values.Where(bundle => !bundle.IsPersistent || unloadPersistent).Where(bundle => bundle.LoadState == LoadState.Loaded);
			// Each wrapper's Id is checked against excludeIDs, so with keepBundleIDs {3, 7} those
			// two bundles stay loaded.
			if (excludeIDs != null)
			{
				bundles = bundles.Where(bundle => !excludeIDs.Contains(bundle.Id));
			}
			// Only loaded bundles that passed the filters reach Unload, and unloadAssets is passed
			// through to each wrapper.
			foreach (AssetBundleWrapper bundle in bundles)
			{
				bundle.Unload(unloadAssets);
			}
		}
	}
}
