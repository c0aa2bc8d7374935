/*
 * Helpers for game objects and the UI: layers, sort orders and panel depths of whole hierarchies,
 * Spine characters, icons and reward texts, and the clock (unix seconds).
 */
using System;
using Spine.Unity;
using UnityEngine;

public static class GOHelper
{
	static readonly string[] todaysBT = { "koya", "rj", "shooky", "mang", "chimmy", "tata", "cooky" };

	#region Hierarchy
	public static void setLayerRecursive(this GameObject go, int layer)
	{
		setLayerRecursive(go.transform, layer);
	}

	public static void setLayerRecursive(this Transform root, int layer)
	{
		root.gameObject.layer = layer;
		foreach (Transform child in root)
			setLayerRecursive(child, layer);
	}

	public static void setParticleSortOrderRecursive(Transform root, int sortingOrder)
	{
		foreach (ParticleSystemRenderer r in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
			r.sortingOrder = sortingOrder;
	}

	public static void addParticleSortOrderRecursive(Transform root, int add)
	{
		foreach (ParticleSystemRenderer r in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
			r.sortingOrder += add;
	}

	public static void addPanelDepthRecursive(Transform root, int add)
	{
		foreach (UIPanel panel in root.GetComponentsInChildren<UIPanel>(true))
			panel.depth += add;
	}

	// Switches an object off and on again so its widgets are rebuilt (after a re-parent).
	public static void toggleActiveTwice(Transform target)
	{
		bool active = target.gameObject.activeSelf;
		target.gameObject.SetActive(!active);
		target.gameObject.SetActive(active);
	}
	#endregion

	#region Character
	// A Spine character (prefab Prefabs/Character/<code>) under parent, playing IDLE, drawn at
	// sortingOrder.
	public static SkeletonAnimation InstantiateCharacter(string code, Transform parent, Vector3 localPos, Vector3 scale, int sortingOrder, Action<SkeletonAnimation> onCreated = null)
	{
		GameObject prefab = Singleton<ResourceManager>.instance.Load<GameObject>("Prefabs/Character", code);
		SkeletonAnimation sa = makeCharacter(prefab, code, parent, localPos, scale, sortingOrder);
		if (onCreated != null)
			onCreated(sa);
		return sa;
	}

	// The loading popup's characters come with the app (Resources/ForLoadingPopup), as asset
	// bundles are being unloaded while it shows.
	public static SkeletonAnimation InstantiateCharacterForLoadingPopup(string code, Transform parent, Vector3 localPos, Vector3 scale, int sortingOrder)
	{
		return makeCharacter(Resources.Load<GameObject>("ForLoadingPopup/" + code), code, parent, localPos, scale, sortingOrder);
	}

	static SkeletonAnimation makeCharacter(GameObject prefab, string code, Transform parent, Vector3 localPos, Vector3 scale, int sortingOrder)
	{
		GameObject go;
		if (prefab != null)
		{
			go = Singleton<ResourceManager>.instance.Instantiate(prefab, parent);
		}
		else
		{
			go = new GameObject(code);
			go.transform.SetParent(parent);
			if (parent != null)
				setLayerRecursive(go, parent.gameObject.layer);
		}
		go.name = code;
		go.transform.localPosition = localPos;
		go.transform.localScale = scale;

		MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
			meshRenderer = go.AddComponent<MeshRenderer>();
		meshRenderer.sortingOrder = sortingOrder;

		SkeletonAnimation sa = go.GetComponent<SkeletonAnimation>();
		if (sa == null)
			sa = go.AddComponent<SkeletonAnimation>();
		setCharacterAnimation(sa, "IDLE", true, false);
		return sa;
	}

	// Plays an animation (a non looping one goes back to IDLE) and, with playVoice, the
	// character's voice for it ("voice_<code>_<anim>", none for IDLE); returns the voice's sound
	// name, or null.
	public static string setCharacterAnimation(SkeletonAnimation sa, string animName, bool loop = false, bool playVoice = true, int trackIndex = 0)
	{
		if (sa == null)
			return null;

		sa.AnimationState.SetAnimation(trackIndex, animName, loop);
		if (!loop)
			sa.AnimationState.AddAnimation(trackIndex, "IDLE", true, 0f);

		if (!playVoice || animName == "IDLE")
			return null;

		string voice = string.Format("voice_{0}_{1}", sa.gameObject.name, animName).ToLower();
		Singleton<SoundManager>.instance.PlaySound(voice);
		return voice;
	}
	#endregion

	#region Icon
	// Icon of a reward or goods code: RUBY, COIN and HEART share the global icons.
	public static void SetIcon(UISprite sprite, string code, bool pixelPerfect = false)
	{
		switch (code)
		{
			case "RUBY":
			case "COIN":
			case "HEART":
				sprite.spriteName = "icon_global_" + code.ToLower();
				break;
			default:
				sprite.spriteName = "icon_" + code;
				break;
		}
		if (pixelPerfect)
			sprite.MakePixelPerfect();
	}

	public static void SetCharacterIcon(UISprite sprite, string charCode)
	{
		sprite.spriteName = "icon_" + charCode;
	}

	// The grade is drawn by the caller (stars); the icon is the character's.
	public static void SetCharacterIcon(UISprite sprite, int tier, string charCode)
	{
		SetCharacterIcon(sprite, charCode);
	}

	public static void changeAtlas(UISprite sprite, string atlasName)
	{
		UIAtlas atlas = Singleton<ResourceManager>.instance.Load<UIAtlas>("atlas", atlasName);
		if (atlas != null)
			sprite.atlas = atlas;
	}

	// The key bonus shows one character per day of the week.
	public static string GetTodaysBTSpriteName()
	{
		return "icon_keybonus_" + todaysBT[(int)DateTime.Now.DayOfWeek];
	}
	#endregion

	#region Text
	// String key of a reward or goods code's name (the key the shop uses: "<code>_NM").
	public static string GetStringKey(string code)
	{
		return code + "_NM";
	}

	public static string GetRewardText(string code)
	{
		return MasterData.instance.getString(GetStringKey(code));
	}

	// "<name> x<count>"; the name is the code's when there is a code (items, characters), else the type's.
	public static string GetRewardText(string rewardType, string rewardCode, int count)
	{
		string name = GetRewardText(string.IsNullOrEmpty(rewardCode) ? rewardType : rewardCode);
		return string.Format("{0} x{1}", name, StringHelper.toMonetaryString(count));
	}

	public static string GetTimeString(int sec)
	{
		return StringHelper.convertTimeToStrDHMS(MathHelper.convertToCustomTime(sec));
	}

	public static long GetUnixTimeAtNow()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
	#endregion
}
