/*
 * Loads and unloads Unity asset bundles and scenes through one persistent MonoBehaviour whose
 * Update drives all the work frame by frame. A load request creates or reuses a reference-counted
 * bundle entry, resolves its dependencies from the manifest, and pushes new bundle names onto a
 * pending stack. Update then starts those loads from file or from an in-memory buffer within the
 * concurrency limits, polls the running jobs, and passes each finished bundle into its reference.
 * Asset and scene requests return LoadOperation objects that Update ticks until they finish, after
 * which it fires their OnFinish. Initialize must load the manifest before other bundles can
 * resolve dependencies, and no new load starts while an unload is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace TalviNix.Assets
{
	/// <summary>
	/// Implements IEnumerator so a coroutine can yield an operation directly. MoveNext stays true
	/// until IsDone, and Current is null, so the coroutine waits one frame per step.
	/// </summary>
	public abstract class LoadOperation : IEnumerator
	{
		/// <summary>
		/// Invoked by AssetManager.Update in the frame that Update() first returns false, just
		/// before the operation is dropped from the in-progress list.
		/// </summary>
		public Action OnFinish;

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		public abstract float Progress();
		/// <summary>
		/// Returning true keeps the operation in AssetManager's tick list, and returning false ends
		/// it.
		/// </summary>
		public abstract bool Update();
		public abstract bool IsDone();
	}

	public class AssetManager : MonoBehaviour
	{
		public enum LogMode
		{
			All,
			JustErrors
		}

		public enum LogType
		{
			Info,
			Warning,
			Error
		}

		/// <summary>
		/// Errors are always logged. Info and warning messages are logged only in All mode, and
		/// both go out as Unity warnings.
		/// </summary>
		private static LogMode _logMode = LogMode.All;

		private static string _baseDownloadingURL = "";
		private static string[] _activeVariants = {};
		private static AssetBundleManifest _assetBundleManifest = null;

		/// <summary>
		/// Active asynchronous loads, keyed by bundle name without the base URL. File loads start
		/// only while the count is below assetBundleLoadingJobs.
		/// </summary>
		private static Dictionary<string, AssetBundleLoadingJob> _loadingJobs =
			new Dictionary<string, AssetBundleLoadingJob>();

		private static List<LoadOperation> _inProgressOperations = new List<LoadOperation>();

		/// <summary>
		/// LIFO order: a requested bundle is pushed before its dependencies, so the dependencies
		/// are popped and started first.
		/// </summary>
		private static Stack<string> _pendingJobs = new Stack<string>();

		private static Stack<AssetBundleUnloadJob> _unloadJobs = new Stack<AssetBundleUnloadJob>();
		/// <summary>
		/// True while a bundle or scene unload coroutine runs. Update then starts no loads and no
		/// further unloads.
		/// </summary>
		private static bool _activeUnloadingJobs = false;

		/// <summary>
		/// Non-null while a file is being read into the shared _bundleData buffer. Only one such
		/// read starts at a time.
		/// </summary>
		private static Coroutine _bufferingJob = null;

		[Tooltip("Use asset bundles (as opposed to baked resources")]
		public bool useAssetBundles;

		public string assetBundlesManifestName = "StreamingAssets";

		[Tooltip("Prefix used to construct bundle names from scene names")]
		public string scenesBundlePrefix = "scenes/";

		[Tooltip("Bundle remaps for scenes")]
		public List<SceneBundleRemap> sceneBundleNames;

		[Tooltip("The scenes in this list do not unload bundles when they are unloaded")]
		public List<string> persistentSceneBundles;

		[Tooltip("This suffix is added to the platform scenes, in order to get the packed scene name")]
		public string platformSuffix;

		[Tooltip("List of scenes packed differently for each platform")]
		public List<string> platformScenes;

		[Header("Loading jobs")] 
		[Tooltip("Maximum amount of concurrent bundle loading jobs")]
		public int assetBundleLoadingJobs = 2;

		public const int c_LoadingPriorityLow = 0;
		public const int c_LoadingPriorityMed = 100;
		public const int c_LoadingPriorityHigh = 1000;

		private static bool showInfoHud = false;

		private static GUIStyle _style = null;

		/// <summary>
		/// One entry per bundle name. Each request increments its count, and the entry is removed
		/// once an unload of it succeeds.
		/// </summary>
		private static Dictionary<string, AssetBundleReference> _bundleReferences =
			new Dictionary<string, AssetBundleReference>();

		private static AssetManager _instance;

		[Header("Memory loading")]
		public bool loadBundlesFromMemory;

		public bool useMemoryLoadingPolicy = true;
		private AssetBundleLoadPolicy _bundleLoadPolicy;

		/// <summary>
		/// Bytes read per frame during chunked reads. The next two fields set the buffer's initial
		/// size and its growth step.
		/// </summary>
		public int assetBundleChunkSize = 1024 * 1024;
		public int bundleDataSize = 32 * 1024 * 1024;
		public int bundleDataGrowSize = 4 * 1024 * 1024;

		private byte[] _bundleData;
		/// <summary>
		/// Set false when a file read claims _bundleData. Update sets it back to true whenever any
		/// loading job finishes.
		/// </summary>
		private bool _bundleDataReady = true;

		/// <summary>
		/// Reused each frame to collect finished keys, because _loadingJobs cannot be changed while
		/// it is being enumerated.
		/// </summary>
		private List<string> _finishedJobKeys = new List<string>();
		
		public static AssetManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<AssetManager>();
				}

				return _instance;
			}
		}

		public static LogMode logMode
		{
			get { return _logMode; }
			set { _logMode = value; }
		}

		public static string BaseDownloadingURL
		{
			get { return _baseDownloadingURL; }
			set { _baseDownloadingURL = value; }
		}

		public static string[] ActiveVariants
		{
			get { return _activeVariants; }
			set { _activeVariants = value; }
		}

		public static AssetBundleManifest AssetBundleManifestObject
		{
			set { _assetBundleManifest = value; }
		}

		/// <summary>
		/// True once the singleton exists and either bundles are disabled or the manifest has been
		/// assigned.
		/// </summary>
		public static bool Ready => _instance && (!_instance.useAssetBundles || _assetBundleManifest != null);

		public static bool HasPendingJobs()
		{
			// Counts queued names, running loads and an in-progress buffer read.
			return _pendingJobs.Count != 0 || _loadingJobs.Count != 0 || _bufferingJob != null;
		}

		public static bool HasUnloadingJobs()
		{
			return _activeUnloadingJobs;
		}

		public static void Log(LogType logType, string text)
		{
			if (logType == LogType.Error)
			{
				Debug.LogErrorFormat("[AssetManager] {0}", text);
				return;
			}

			if (_logMode == LogMode.All)
			{
				Debug.LogWarningFormat("[AssetManager] {0}", text);
			}
		}

		public static void SetSourceAssetBundleDirectory()
		{
			BaseDownloadingURL = Application.streamingAssetsPath + "/";
			Log(LogType.Info, string.Format("Data path: {0}", BaseDownloadingURL));
		}

		/// <summary>
		/// Returns a reference only when the bundle and every dependency are loaded. Otherwise it
		/// returns null, even if the bundle is still loading.
		/// </summary>
		public static AssetBundleReference GetLoadedAssetBundle(string assetBundleName)
		{
			AssetBundleReference reference = _GetAssetBundleReference(assetBundleName);
			if (reference == null)
			{
				return null;
			}

			if (reference.state != AssetBundleState.LOADED)
			{
				return null;
			}

			if (!reference.HasLoadedDependencies())
			{
				return null;
			}

			return reference;
		}

		/// <summary>
		/// Needs _instance, which Awake sets. The optional memory policy file is read from the same
		/// streaming-assets base path.
		/// </summary>
		public static AssetBundleLoadManifestOperation Initialize()
		{
			SetSourceAssetBundleDirectory();
			if (_instance.loadBundlesFromMemory && _instance.useMemoryLoadingPolicy)
			{
				_instance._bundleLoadPolicy =
					AssetBundleLoadPolicy.LoadFromFile(_baseDownloadingURL + "InMemoryBundles.json");
			}
			return Initialize(_instance.assetBundlesManifestName);
		}
		

		/// <summary>
		/// Passing true skips both the manifest-present check and dependency resolution, since the
		/// manifest is not yet available. The returned operation is added to the tick list so
		/// Update drives it.
		/// </summary>
		public static AssetBundleLoadManifestOperation Initialize(string manifestAssetBundleName)
		{
			if (!_instance.useAssetBundles)
			{
				return null;
			}

			_LoadAssetBundle(manifestAssetBundleName, true);
			var operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName, "AssetBundleManifest",
				typeof(AssetBundleManifest));
			_inProgressOperations.Add(operation);

			return operation;
		}

		/// <summary>
		/// Only the first request for a name creates the reference and queues a load. Later ones
		/// just increment count. For example, two assets from the same bundle give a count of 2 and
		/// a single load.
		/// </summary>
		private static AssetBundleReference _RequestAssetBundle(string assetBundleName)
		{
			AssetBundleReference bundleRef = null;
			if (!_bundleReferences.TryGetValue(assetBundleName, out bundleRef))
			{
				bundleRef = new AssetBundleReference(assetBundleName);
				_pendingJobs.Push(assetBundleName);
				_bundleReferences[assetBundleName] = bundleRef;
			}

			bundleRef.count++;
			return bundleRef;
		}

		private static AssetBundleReference _GetAssetBundleReference(string assetBundleName)
		{
			AssetBundleReference bundleRef = null;
			_bundleReferences.TryGetValue(assetBundleName, out bundleRef);
			return bundleRef;
		}

		protected static void _LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false)
		{
			if (!_instance.useAssetBundles)
			{
				return;
			}

			if (!isLoadingAssetBundleManifest && _assetBundleManifest == null)
			{
				Debug.LogError("Please initialize AssetBundleManifest by calling AssetManager.Initialize()");
				return;
			}

			_LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest);
		}

		/// <summary>
		/// Picks the manifest bundle with the same base name whose variant appears earliest in
		/// _activeVariants. Example: with active {"hd","sd"}, "ui.sd" and "ui.hd" give indices 1
		/// and 0, so "ui.hd" wins. Requires the manifest to be set.
		/// </summary>
		protected static string _RemapVariantName(string assetBundleName)
		{
			string[] bundlesWithVariant = _assetBundleManifest.GetAllAssetBundlesWithVariant();
			string[] split = assetBundleName.Split('.');

			int bestMatch = int.MaxValue;
			int bestMatchIndex = -1;

			for (int i = 0; i < bundlesWithVariant.Length; i++)
			{
				string[] curSplit = bundlesWithVariant[i].Split('.');
				if (curSplit[0] != split[0])
				{
					continue;
				}

				int foundIndex = Array.IndexOf(_activeVariants, curSplit[1]);

				// If there is no active variant found. We still want to use the first
				if (foundIndex == -1)
				{
					// Non-active variants all score int.MaxValue - 1. Because the comparison is
					// strictly less-than, the first one listed is kept.
					foundIndex = int.MaxValue - 1;
				}

				if (foundIndex < bestMatch)
				{
					bestMatch = foundIndex;
					bestMatchIndex = i;
				}
			}

			// The fallback score means no active variant matched, so the choice depends only on
			// manifest order.
			if (bestMatch == int.MaxValue - 1)
			{
				Debug.LogWarning("Ambigious asset bundle variant chosen because there was no matching active variant: " +
				                 bundlesWithVariant[bestMatchIndex]);
			}

			if (bestMatchIndex != -1)
			{
				return bundlesWithVariant[bestMatchIndex];
			}

			// No bundle in the manifest shares the base name, so the name is used unchanged.
			return assetBundleName;
		}

		/// <summary>
		/// Walks the dependency graph breadth-first. A bundle's direct dependencies are requested,
		/// raising their counts, only when its dependency list is first built. Repeated requests
		/// for an already resolved bundle add no further dependency counts.
		/// </summary>
		protected static bool _LoadAssetBundleInternal(string assetBundleName, bool isLoadingAssetBundleManifest)
		{
			var bundlesToLoad = new Queue<AssetBundleReference>();
			AssetBundleReference bundleRef = _RequestAssetBundle(assetBundleName);

			if (isLoadingAssetBundleManifest)
			{
				return false;
			}

			bundlesToLoad.Enqueue(bundleRef);

			while (bundlesToLoad.Count > 0)
			{
				bundleRef = bundlesToLoad.Dequeue();
				if (bundleRef.dependencies == null)
				{
					bundleRef.dependencies = new List<AssetBundleReference>();
					foreach (string dependency in _assetBundleManifest.GetDirectDependencies(bundleRef.name))
					{
						AssetBundleReference reference = _RequestAssetBundle(dependency);
						bundleRef.dependencies.Add(reference);
						bundlesToLoad.Enqueue(reference);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Only queues the unload. Update starts it when no other unload is active.
		/// </summary>
		public static void UnloadAssetBundle(string assetBundleName)
		{
			if (!_instance)
			{
				return;
			}

			if (!_instance.useAssetBundles)
			{
				return;
			}

			_unloadJobs.Push(new AssetBundleUnloadJob(assetBundleName, true));
		}

		/// <summary>
		/// Unloads immediately with Unload(false) and does not walk dependencies.
		/// </summary>
		public static void UnloadAssetBundleSingle(string assetBundleName)
		{
			_UnloadAssetBundleInternalKeepObjects(assetBundleName);
		}

		/// <summary>
		/// Walks the loaded bundle and its dependencies breadth-first, one bundle per frame. A
		/// dependency branch is followed only when Unload(true) reports true, and only then is the
		/// entry removed. It does nothing if the bundle is not fully loaded.
		/// </summary>
		public static IEnumerator UnloadAssetBundleAsync(string assetBundleName)
		{
			AssetBundleReference bundleRef = GetLoadedAssetBundle(assetBundleName);
			if (bundleRef == null)
			{
				yield break;
			}

			var unloadQueue = new Queue<AssetBundleReference>();
			unloadQueue.Enqueue(bundleRef);
			while (unloadQueue.Count > 0)
			{
				bundleRef = unloadQueue.Dequeue();
				if (bundleRef.Unload(true))
				{
					for (int i = 0; i < bundleRef.dependencies.Count; i++)
					{
						unloadQueue.Enqueue(bundleRef.dependencies[i]);
					}

					_bundleReferences.Remove(bundleRef.name);
				}

				yield return null;
			}
		}

		protected static void _UnloadAssetBundleInternalKeepObjects(string assetBundleName)
		{
			AssetBundleReference bundleRef = GetLoadedAssetBundle(assetBundleName);
			if (bundleRef == null)
			{
				return;
			}

			if (bundleRef.Unload(false))
			{
				_bundleReferences.Remove(bundleRef.name);
			}
		}

		/// <summary>
		/// Example: "Level1" listed in platformScenes with suffix "_mobile" becomes
		/// "Level1_mobile".
		/// </summary>
		private string _GetPlatformSceneName(string sceneName)
		{
			if (platformScenes.IndexOf(sceneName) >= 0)
			{
				return sceneName + platformSuffix;
			}

			return sceneName;
		}

		/// <summary>
		/// The reverse of _GetPlatformSceneName: "Level1_mobile" maps back to "Level1". Unlisted
		/// scene names are returned as they are.
		/// </summary>
		private string _CheckPlatformNameSuffix(Scene scene)
		{
			if (platformScenes.Count == 0)
			{
				return scene.name;
			}

			int index = platformScenes.FindIndex(s => s + platformSuffix == scene.name);
			if (index >= 0)
			{
				return platformScenes[index];
			}

			return scene.name;
		}

		/// <summary>
		/// An explicit remap wins. Otherwise, for example, "scenes/" + "Menu" gives "scenes/menu".
		/// Both paths are lowercased.
		/// </summary>
		private string _GetSceneAssetBundleName(string sceneName)
		{
			SceneBundleRemap remap = sceneBundleNames.Find(s => s.sceneName == sceneName);
			if (remap != null)
			{
				return remap.bundleName.ToLower();
			}

			return (scenesBundlePrefix + sceneName).ToLower();
		}

		/// <summary>
		/// The persistence check uses the loaded scene's name before the suffix is stripped. An
		/// unload is queued only when the scene's bundle is currently loaded.
		/// </summary>
		private void _OnSceneUnloaded(Scene scene)
		{
			if (!useAssetBundles)
			{
				return;
			}

			if (!persistentSceneBundles.Contains(scene.name))
			{
				string sceneName = _CheckPlatformNameSuffix(scene);
				string sceneBundleName = _instance._GetSceneAssetBundleName(sceneName);

				AssetBundleReference bundleRef = _GetAssetBundleReference(sceneBundleName);
				if (bundleRef == null || bundleRef.state != AssetBundleState.LOADED)
				{
					return;
				}

				Log(LogType.Info, string.Format("Pushing unload scene bundle for {0}", sceneBundleName));
				_unloadJobs.Push(new AssetBundleUnloadJob(sceneBundleName, true));
			}
		}

		/// <summary>
		/// Holds _activeUnloadingJobs for the whole unload, including Resources.UnloadUnusedAssets,
		/// so loads wait until it ends.
		/// </summary>
		private IEnumerator _UnloadBundleAsync(string bundleName, bool unloadResources = true)
		{
			_activeUnloadingJobs = true;
			Log(LogType.Info, string.Format("Unloading bundle {0}", bundleName));
			yield return Instance.StartCoroutine(UnloadAssetBundleAsync(bundleName));
			if (unloadResources)
			{
				yield return Resources.UnloadUnusedAssets();
			}
			_activeUnloadingJobs = false;
		}

		/// <summary>
		/// Subscribes first so scene unloads are tracked even while the manifest is still loading.
		/// </summary>
		private IEnumerator _Initialize()
		{
			UnityEngine.SceneManagement.SceneManager.sceneUnloaded += _OnSceneUnloaded;
			AssetBundleLoadManifestOperation request = Initialize();
			if (request != null)
			{
				yield return StartCoroutine(request);
			}
		}

		/// <summary>
		/// The first instance becomes the persistent singleton and starts initialization. Any later
		/// instance destroys its own GameObject.
		/// </summary>
		private void Awake()
		{
			if (_instance == null || _instance == this)
			{
				_instance = this;
				DontDestroyOnLoad(gameObject);
				StartCoroutine(_Initialize());
			}
			else
			{
				if (_instance != this)
				{
					Destroy(gameObject);
				}
			}
		}

		private void OnDestroy()
		{
			if (_instance == this)
			{
				UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= _OnSceneUnloaded;
			}
		}
		

		/// <summary>
		/// Waits until the shared buffer is free and claims it. It then reads the whole file, in
		/// one go at High background priority or else one chunk per frame, and starts
		/// LoadFromMemoryAsync over the buffer. The buffer stays claimed until Update finishes a
		/// job.
		/// </summary>
		private IEnumerator LoadAssetBundleFile(string assetBundleName, string filePath)
		{
			yield return new WaitWhile(() => !_bundleDataReady);
			_bundleDataReady = false;
			FileStream fsSource;
			try
			{
				fsSource = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			}
			catch (IOException)
			{
				// On open failure the reference is marked as errored, and the buffer and buffering
				// slot are released so later in-memory loads can continue.
				_GetAssetBundleReference(assetBundleName).SetError("Failed loading bundle!");
				_bundleDataReady = true;
				_bufferingJob = null;
				yield break;
			}

			using (fsSource) {
				if (_bundleData == null || _bundleData.Length < fsSource.Length)
				{
					// Example: with a 32 MB buffer and a 37 MB file, the size grows 32 → 36 → 40
					// MB in 4 MB steps.
					int newLength = _bundleData == null ? bundleDataSize : _bundleData.Length;
					while (newLength < fsSource.Length)
					{
						newLength += bundleDataGrowSize;
					}

					Array.Resize(ref _bundleData, newLength);
				}

				{
					// Read the source file into a byte array.
					if (Application.backgroundLoadingPriority == ThreadPriority.High)
					{
						fsSource.Read(_bundleData, 0, (int) fsSource.Length);
					}
					else
					{
						long fileSize = fsSource.Length;
						long fileOffset = 0;
						do
						{
							long chunkSize = assetBundleChunkSize;
							// Example: a 2.5 MB file read in 1 MB chunks takes three frames: 1 MB,
							// 1 MB, then 0.5 MB.
							if (fileSize - fileOffset < assetBundleChunkSize)
							{
								chunkSize = (int)(fileSize - fileOffset);
							}

							fsSource.Read(_bundleData, (int) fileOffset, (int) chunkSize);
							
							fileOffset += chunkSize;

							yield return null;
						} while (fileOffset < fileSize);
					}

				}
			}

			if (_bundleData != null)
			{
				AssetBundleReference reference = _GetAssetBundleReference(assetBundleName);
				var job = new AssetBundleLoadingJob()
				{
					download = AssetBundle.LoadFromMemoryAsync(_bundleData),
					reference = reference
				};
				_loadingJobs.Add(assetBundleName, job);
			}

			_bufferingJob = null;
		}


		private void LoadBundleInMemoryAsync(string assetBundleName, string filePath)
		{
			_bufferingJob = StartCoroutine(LoadAssetBundleFile(assetBundleName, filePath));
		}

		/// <summary>
		/// Order per frame: start at most one unload, start at most one pending load, poll the
		/// running loads, clear the finished ones, then tick the operations.
		/// </summary>
		private void Update()
		{
			// Trigger unloads first as they need to be finished before we can do anything else
			if (_unloadJobs.Count > 0 && !_activeUnloadingJobs)
			{
				AssetBundleUnloadJob job = _unloadJobs.Pop();
				StartCoroutine(_UnloadBundleAsync(job.bundleName, job.unloadUnusedResources));
			}

			if (_pendingJobs.Count != 0)
			{
				bool loadInMemory = false;
				// Peeked rather than popped, so a job that cannot start yet stays on top and is
				// retried next frame.
				string jobName = _pendingJobs.Peek();
				string assetBundleName = _baseDownloadingURL + jobName;
				AssetBundleReference reference = _GetAssetBundleReference(jobName);
				if (loadBundlesFromMemory)
				{
					loadInMemory = true;
					// With the policy enabled and loaded, bundles it excludes fall back to file
					// loading.
					if (useMemoryLoadingPolicy && _bundleLoadPolicy != null && !_bundleLoadPolicy.LoadInMemory(jobName))
					{
						loadInMemory = false;
					}
				}

				if (loadInMemory)
				{
					if (_bufferingJob == null && !_activeUnloadingJobs)
					{
						reference.state = AssetBundleState.LOADING;
						_pendingJobs.Pop();
						LoadBundleInMemoryAsync(jobName, assetBundleName);
					}
				}
				else if (_loadingJobs.Count < assetBundleLoadingJobs && !_activeUnloadingJobs)
				{
					reference.state = AssetBundleState.LOADING;
					_pendingJobs.Pop();

					var job = new AssetBundleLoadingJob()
					{
						download = AssetBundle.LoadFromFileAsync(assetBundleName),
						reference = reference
					};
					if (job.download != null)
					{
						// A job whose request is null is never recorded, so its reference stays in
						// LOADING.
						_loadingJobs.Add(jobName, job);
					}
				}
			}

			_finishedJobKeys.Clear();
			foreach (KeyValuePair<string, AssetBundleLoadingJob> keyValue in _loadingJobs)
			{
				AssetBundleLoadingJob loadingJob = keyValue.Value;
				AssetBundleCreateRequest request = loadingJob.download;
				if (request == null)
				{
					loadingJob.reference.SetError("Failed loading bundle!");
					_finishedJobKeys.Add(keyValue.Key);
					continue;
				}

				if (request.isDone)
				{
					AssetBundle loadedBundle = request.assetBundle;
					if (loadedBundle == null)
					{
						loadingJob.reference.SetError("Not a valid asset bundle!");
						_finishedJobKeys.Add(keyValue.Key);
						continue;
					}

					// The size argument is job.data's length when data is present and 0 otherwise.
					loadingJob.reference.Load(loadedBundle, loadingJob.data != null ? loadingJob.data.Length : 0);
					_finishedJobKeys.Add(keyValue.Key);
				}
			}

			foreach (string key in _finishedJobKeys)
			{
				AssetBundleLoadingJob job = _loadingJobs[key];
				// Any finished job releases the shared buffer, whether or not it came from an
				// in-memory load.
				_bundleDataReady = true;
				if (job.data != null)
				{
					job.data = null;
				}

				_loadingJobs.Remove(key);
			}

			// The index advances only when nothing was removed, so no operation is skipped after a
			// RemoveAt.
			for (int i = 0; i < _inProgressOperations.Count;)
			{
				if (!_inProgressOperations[i].Update())
				{
					if (_inProgressOperations[i].OnFinish != null)
					{
						_inProgressOperations[i].OnFinish();
					}

					_inProgressOperations.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// The variant remap runs before loading, so the operation and reference counts use the
		/// chosen variant's name.
		/// </summary>
		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type,
			Action loadedCallback = null)
		{
			AssetBundleLoadAssetOperation operation = null;
			assetBundleName = _RemapVariantName(assetBundleName);
			_LoadAssetBundle(assetBundleName);
			operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
			operation.OnFinish = loadedCallback;

			_inProgressOperations.Add(operation);
			return operation;
		}

		/// <summary>
		/// The scene is opened under its platform-suffixed name, but the bundle name comes from the
		/// unsuffixed levelName.
		/// </summary>
		public static LoadSceneOperation LoadSceneAsync(string levelName, bool isAdditive, bool activate = true)
		{
			string sceneName = _instance._GetPlatformSceneName(levelName);
			LoadSceneOperation operation;
			if (!_instance.useAssetBundles)
			{
				operation = new LoadSceneResourceOperation(sceneName, isAdditive, activate);				
			}
			else
			{
				string sceneBundleName = _instance._GetSceneAssetBundleName(levelName);
				_LoadAssetBundle(sceneBundleName);
				operation = new LoadSceneAssetBundleOperation(sceneBundleName, sceneName, isAdditive, activate);				
			}

			_inProgressOperations.Add(operation);
			return operation;
		}

		/// <summary>
		/// Sets _activeUnloadingJobs for the whole sequence, so no bundle loads start until the
		/// scene, its bundle and unused resources are unloaded.
		/// </summary>
		public static IEnumerator UnloadSceneAsync(string levelName, bool unloadResources = true)
		{
			_activeUnloadingJobs = true;
			yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(levelName);
			if (_instance.useAssetBundles)
			{
				yield return Instance.StartCoroutine(
					UnloadAssetBundleAsync(_instance._GetSceneAssetBundleName(levelName)));				
			}

			if (unloadResources)
			{
				yield return Resources.UnloadUnusedAssets();
			}
			_activeUnloadingJobs = false;
		}
	}
}
