/// <summary>
/// Keeps one lazily created registry of asset bundles keyed by bundle name, where a null value
/// marks a bundle that is known but not yet loaded and a missing key marks one that cannot be
/// loaded at all. ReadAssetBundle fills the registry from a server file list once. The synchronous
/// and asynchronous loaders then read bundles from persistentDataPath, store them back into the
/// registry and hand out assets. The asynchronous paths run coroutines on the PopupManager
/// singleton and report only through callbacks. When BTBuildHelper.b_HighFlag is set, dependencies
/// listed in the manifest inside platformBundle are requested before the bundle itself.
/// unloadAssetBundle and destroyAssetBundle release loaded bundles.
/// </summary>
public class AssetBundleData
{	
	static AssetBundleData _instance;

    public static AssetBundleData instance
    {
		get
		{
			if( _instance == null)
			{
				_instance = new AssetBundleData();			
			}
			return _instance;
		}
	}
    /// <summary>
    /// Set only at the end of a ReadAssetBundle scan that threw nothing; once true, ReadAssetBundle
    /// and loadDataFromAssetBundle return at once.
    /// </summary>
    public bool isLoaded = false;
	public UnityEngine.AssetBundle platformBundle = new UnityEngine.AssetBundle();
	/// <summary>
	/// Key is the bundle's relative path (origin minus its first 14 characters); every load method
	/// refuses a name that is not a key here.
	/// </summary>
	public System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle> dic_AssetBundle = new System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle>();

	// AB 로드 비동기 버전
	public UnityEngine.AssetBundleCreateRequest loadAssetBundleAsync(string bundleName, out UnityEngine.AssetBundle ab)
	{
        // Three outcomes the caller must tell apart by checking ab first: unknown name gives a
        // null request and null ab; already loaded gives a null request with ab set; otherwise a
        // pending request with ab null. The loaded bundle is not stored here, the wait coroutines
        // do that.
        UnityEngine.AssetBundleCreateRequest request = null;
		ab = null;

		// 번들이 존재하지 않으면 null 반환
		if (!dic_AssetBundle.ContainsKey (bundleName)) {

			return request;
		}
			
		// 번들이 미리 로드되어 있으면 해당 번들 리턴
		ab = dic_AssetBundle [bundleName];
		if (ab != null) {
            return null;
        }
        // 비동기 Context
		request = UnityEngine.AssetBundle.LoadFromFileAsync(UnityEngine.Application.persistentDataPath + "/" + bundleName);
		return request;
	}

	// 에셋 로드 비동기 버전
	public void loadAssetAsync(string bundleName, string assetName, System.Action<UnityEngine.Object> onLoadComplete, System.Action onLoadError)
	{
		UnityEngine.AssetBundle ab = null;

		// Dependency loads are only started, not awaited, and run with null callbacks, so a failed
		// dependency produces no error callback.
		if (BTBuildHelper.b_HighFlag)
		{
			string[] dependencies = instance.LoadAssetBundleDependencies(bundleName);

			if (dependencies != null)
			{
				foreach (string dependency in dependencies)
				{
					loadAssetBundleAsync(dependency, null, null);
				}
			}
		}

		UnityEngine.AssetBundleCreateRequest abcr = loadAssetBundleAsync(bundleName, out ab);
		UnityEngine.AssetBundleRequest abr = null;

		// 이미 로드되어있으면
		if (ab != null)
		{
			abr = ab.LoadAssetAsync(assetName);
			Singleton<PopupManager>.instance.StartCoroutine(waitAssetLoad(abr, onLoadComplete, onLoadError));
		}
		// 아직 로드되지 않았으면
		else
		{
			// If bundleName is unregistered, abcr is null here; waitABLoad then waits one frame on
			// null and reports onLoadError.
			Singleton<PopupManager>.instance.StartCoroutine(waitABLoad(bundleName, assetName, abcr, onLoadComplete, onLoadError));
		}
	}
	public void loadAssetBundleAsync(string bundleName, System.Action<UnityEngine.Object> onLoadComplete, System.Action onLoadError)
	{
		UnityEngine.AssetBundle ab = null;
		UnityEngine.AssetBundleCreateRequest abcr = loadAssetBundleAsync(bundleName, out ab);

		// Both are null only when bundleName is not registered.
		if (abcr == null && ab == null)
		{
			if (onLoadError != null) onLoadError();
			return;
		}

		// 이미 로드되어있으면
		if (ab != null)
		{
			if (onLoadComplete != null)
			{
				onLoadComplete(ab);
			}
		}
		// 아직 로드되지 않았으면
		else
		{
			// The coroutine stores the bundle in the registry only after it loads successfully.
			Singleton<PopupManager>.instance.StartCoroutine(waitOnlyABLoad(bundleName, abcr, onLoadComplete, onLoadError));
		}
	}

	private System.Collections.IEnumerator waitOnlyABLoad(string bundleName, UnityEngine.AssetBundleCreateRequest abcr, System.Action<UnityEngine.Object> onLoadComplete, System.Action onLoadError)
	{
		yield return abcr;

		if (!abcr.isDone || abcr.assetBundle == null)
		{
			if (onLoadError != null)
			{
				onLoadError();
			}
			yield break;
		}

		// Caching the bundle makes the next request for this name take the already loaded branch
		// instead of reading the file again.
		dic_AssetBundle[bundleName] = abcr.assetBundle;

		if (onLoadComplete != null)
		{
			onLoadComplete(abcr.assetBundle);
		}
	}

	private System.Collections.IEnumerator waitABLoad(string bundleName, string assetName, UnityEngine.AssetBundleCreateRequest abcr, System.Action<UnityEngine.Object> onLoadComplete, System.Action onLoadError)
	{
		// AB 로딩 완료대기
		yield return abcr;

		if (abcr == null || !abcr.isDone || abcr.assetBundle == null)
		{
			if (onLoadError != null)
			{
				onLoadError();
			}
			yield break;
		}

		dic_AssetBundle[bundleName] = abcr.assetBundle;

		// 에셋 로딩
		UnityEngine.AssetBundleRequest abr = abcr.assetBundle.LoadAssetAsync(assetName);

		// 에셋 로딩 완료대기
		yield return abr;

		// Only completion is checked; a missing asset name is not treated as an error, and
		// onLoadComplete receives whatever abr.asset holds.
		if (!abr.isDone)
		{
			if (onLoadError != null)
			{
				onLoadError();
			}
			yield break;
		}

		if (onLoadComplete != null)
		{
			onLoadComplete(abr.asset);
		}
	}

	private System.Collections.IEnumerator waitAssetLoad(UnityEngine.AssetBundleRequest abr, System.Action<UnityEngine.Object> onLoadComplete, System.Action onLoadError)
	{
		// 에셋 로딩 완료대기
		yield return abr;
		if (!abr.isDone)
		{
			if (onLoadError != null)
			{
				onLoadError();
			}
			yield break;
		}
		if (onLoadComplete != null)
		{
		    onLoadComplete(abr.asset);
		}
	}
	// AB 로드 동기 버전
	public UnityEngine.AssetBundle loadAssetBundle(string bundleName)
	{
		// 번들이 존재하지 않으면 null 반환
		if (!dic_AssetBundle.ContainsKey(bundleName))
		{
			// Unregistered names return null without the error log written for a missing file.
			return null;
		}
        
		// Each dependency goes through this same method, so dependencies are read from file and
		// cached just like the requested bundle.
		if (BTBuildHelper.b_HighFlag)
		{
			string[] dependencies = instance.LoadAssetBundleDependencies(bundleName);

			if (dependencies != null)
			{
				foreach (string dependency in dependencies)
				{
					loadAssetBundle(dependency);
				}
			}
		}

		// 번들이 미리 로드되어 있으면 해당 번들 리턴
		UnityEngine.AssetBundle assetBundle = dic_AssetBundle[bundleName];
		if (assetBundle == null)
		{
			// 파일로부터 에셋 번들을 읽어온다.   
			assetBundle = UnityEngine.AssetBundle.LoadFromFile(UnityEngine.Application.persistentDataPath + "/" + bundleName);
		}
		// 에셋 번들 파일이 존재하지 않으면
		if (assetBundle == null)
		{
			UnityEngine.Debug.LogError("asset bundle not exist. ab name : " + bundleName);
			return null;
		}

		// Storing the result means later calls skip LoadFromFile for this name.
		dic_AssetBundle[bundleName] = assetBundle;
		return assetBundle;
	}


	// 에셋 로드 동기 버전
	public T loadAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object
	{
		UnityEngine.AssetBundle assetBundle = loadAssetBundle(bundleName);
		// 에셋 번들 파일이 존재하지 않으면
		if (assetBundle == null)
		{
			return null;
		}
		return assetBundle.LoadAsset<T>(assetName);
	}


	public void loadDataFromAssetBundle(System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle> assetbundle)
	{
		if (isLoaded)
		{
			return;
		}
	}

	/// <summary>
	/// Registers only bundles matching the quality mode: .cab always, .ab only when b_HighFlag is
	/// false, .hab and the Android or iOS manifest bundle only when it is true. With b_HighFlag
	/// true, files "x.ab" and "x.hab" register only "x.hab".
	/// </summary>
	public void ReadAssetBundle(ServerFileList serverFileList)
	{
		if (isLoaded)
		{
			return;
		}
		
		// 어셋번들 사용 안할때 건너 뜀
		if (BTBuildHelper.b_UsingLocalAsset)
		{
			return;
		}

		// On failure, starts unloading every loaded bundle and rethrows, leaving isLoaded false so
		// a later call scans again.
		try {
			if (serverFileList != null)
			{
				for( int i = 0; i < serverFileList.files.Length; ++i)
				{
					string filename	= serverFileList.files[i].basename;
					if( filename.EndsWith(".cab"))
					{
						AddAssetBundle( serverFileList.files[i] );
					}
					else if( filename.EndsWith(".ab") && !BTBuildHelper.b_HighFlag )
					{
						AddAssetBundle( serverFileList.files[i] );
					}
					else if( filename.EndsWith(".hab") && BTBuildHelper.b_HighFlag  )
					{
						AddAssetBundle( serverFileList.files[i] );
					}
					else if( filename.EndsWith("Android") && BTBuildHelper.b_HighFlag)
					{
						SetPlatformBundle( serverFileList.files[i] );
					}
					else if( filename.EndsWith("iOS") && BTBuildHelper.b_HighFlag)
					{
						SetPlatformBundle( serverFileList.files[i] );
					}
				}
			}
			
		} catch( System.Exception e) {
			Singleton<PopupManager>.instance.StartCoroutine(destroyAssetBundle());
			UnityEngine.Debug.LogError("master data loading error");
			throw e;
		}

		isLoaded = true;
	}

	/// <summary>
	/// Loads the manifest from platformBundle on every call; GetAllDependencies returns indirect
	/// dependencies as well as direct ones.
	/// </summary>
	public string[] LoadAssetBundleDependencies(string bundleName)
	{
		if (platformBundle == null)
		{
			return null;
		}

		UnityEngine.AssetBundleManifest abManifest = platformBundle.LoadAsset<UnityEngine.AssetBundleManifest>("AssetBundleManifest");

		if (abManifest == null)
		{
			return null;
		}

		return abManifest.GetAllDependencies(bundleName);
	}

	public void SetPlatformBundle(ServerFileList.ServerFile _svFile)
	{
		if (platformBundle == null)
		{
			string _bundleName = _svFile.origin.Remove(0, 14);
			platformBundle = UnityEngine.AssetBundle.LoadFromFile(Singleton<UIManager>.instance.StringArrayAdder(new string[] { UnityEngine.Application.persistentDataPath, "/", _bundleName }));
		}
	}
	
	public void AddAssetBundle(ServerFileList.ServerFile _svFile)
	{
 		string _bundleName = _svFile.origin.Remove(0, 14);
		
		if (!dic_AssetBundle.ContainsKey(_bundleName)) 
		{
			// A null entry marks the bundle as known; an existing key is left alone, so a bundle
			// already loaded keeps its reference.
			dic_AssetBundle.Add (_bundleName , null);
		}
	}

	public void unloadAssetBundle(string bundleName)
	{
		if (dic_AssetBundle.ContainsKey (bundleName) && dic_AssetBundle[bundleName] != null) {
			// Unload(true) also destroys objects already loaded from this bundle; the dictionary
			// entry itself is not removed.
			dic_AssetBundle[bundleName].Unload(true);
			System.GC.Collect();
			UnityEngine.Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Keys starting with "sound/common/" are kept loaded; the garbage collection and unused asset
	/// sweep run only when callGC is true.
	/// </summary>
	public System.Collections.IEnumerator destroyAssetBundle( bool callGC=false)
	{
		if (dic_AssetBundle == null) {
			yield break;
		}

		foreach (System.Collections.Generic.KeyValuePair<string, UnityEngine.AssetBundle> kvp in dic_AssetBundle) {
			// 사운드파일이면 건너뜀
			if (kvp.Key.StartsWith ("sound/common/")) {
				continue;
			}
			if (kvp.Value != null) {
				kvp.Value.Unload (true);
			}
		}
	
		if (callGC) {
			System.GC.Collect();
			yield return UnityEngine.Resources.UnloadUnusedAssets();
		}
	}
}
