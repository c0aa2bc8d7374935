/*
 * Sets one episode background: it names the object after the one-based episode number, loads the
 * episode_BG texture only when the current one has a different name, and replaces any earlier
 * effect with a new instance from episodeeffect, placed under the same parent and moved to the UI
 * layer.
 */
using UnityEngine;

public class EpisodeBG : MonoBehaviour {
	
	public UITexture		texture;
	public GameObject		effect;
	
	[SerializeField]
	private int				index;

	public void Set_EpBG(int _index)
	{
		index			= _index;
		transform.name	= Singleton<UIManager>.instance.StringAdder("IMG_BG_", (_index+1).ToString());

		string		texpath	= string.Format("episode_BG_{0}", (_index + 1));
		if(texture.mainTexture == null || !texture.mainTexture.name.Equals(texpath))
		{
			texture.mainTexture	= Singleton<ResourceManager>.instance.Load<Texture>("episodebg", texpath, true);
		}

		if(effect != null)
		{
			Destroy(effect);
		}

		string			pathName = string.Format("OBJ_Ep_BG{0}",(_index+1).ToString());
		GameObject		prefabEffect = Singleton<ResourceManager>.instance.Load<GameObject>("episodeeffect",pathName, false);
		if(prefabEffect != null)
		{
			effect					= GameObject.Instantiate(prefabEffect, transform.parent);
			GOHelper.setLayerRecursive(effect, LayerMask.NameToLayer("UI"));
		}
	}
}
