using System.Collections.Generic;
using UnityEngine;

// Low quality builds draw the UI from "_SD" atlases. Some screens (splash, loading, language
// choice) always use the high quality "_HD" atlas, whatever the player chose.
public class SetQualitySelectType
{
	const string lowSuffix = "_SD";
	const string highSuffix = "_HD";

	static Dictionary<string, UIAtlas> highAtlas = new Dictionary<string, UIAtlas>();

	// Asset bundles were (re)read: atlases loaded from the old ones are dropped.
	public static void SetQualityPreLoadObject()
	{
		highAtlas.Clear();
	}

	public static void forceHighQuality(Transform root)
	{
		if (root == null || BTBuildHelper.b_HighFlag)
			return;

		foreach (UISprite sprite in root.GetComponentsInChildren<UISprite>(true))
		{
			UIAtlas atlas = sprite.atlas;
			if (atlas == null || !atlas.name.EndsWith(lowSuffix))
				continue;

			string name = atlas.name.Substring(0, atlas.name.Length - lowSuffix.Length) + highSuffix;
			UIAtlas high;
			if (!highAtlas.TryGetValue(name, out high) || high == null)
			{
				high = Singleton<ResourceManager>.instance.Load<UIAtlas>("atlas", name, false);
				highAtlas[name] = high;
			}
			if (high != null)
				sprite.atlas = high;
		}
	}
}
