using UnityEngine;

// Loads and instantiates the game's assets: from the downloaded asset bundles when the build uses
// them, else from the app's Resources ("<bundle>/<asset>").
public class ResourceManager : Singleton<ResourceManager>
{
	// Data files come from the app's StreamingAssets instead of the data server.
	public bool b_UsingLocalDownload = false;

	public UnityEngine.Object Instantiate(UnityEngine.Object original)
	{
		return UnityEngine.Object.Instantiate(original);
	}

	// Like Object.Instantiate(prefab, parent); the copy takes the parent's layer unless told not to.
	public GameObject Instantiate(GameObject prefab, Transform parent, bool worldPositionStays = false, bool useParentLayer = true)
	{
		if (prefab == null)
			return null;

		GameObject go = UnityEngine.Object.Instantiate(prefab, parent, worldPositionStays);
		if (useParentLayer && parent != null)
		{
			GOHelper.setLayerRecursive(go, parent.gameObject.layer);
		}
		return go;
	}

	// qualityBundle: the asset is in a bundle made per quality (.ab low / .hab high) rather than
	// in the common one (.cab).
	public T Load<T>(string bundleName, string assetName, bool qualityBundle = false) where T : UnityEngine.Object
	{
		if (!BTBuildHelper.b_UsingLocalAsset)
		{
			string ext = qualityBundle ? (BTBuildHelper.b_HighFlag ? ".hab" : ".ab") : ".cab";
			T asset = AssetBundleData.instance.loadAsset<T>(bundleName.ToLower() + ext, assetName);
			if (asset != null)
				return asset;
		}
		return Resources.Load<T>(bundleName + "/" + assetName);
	}
}
