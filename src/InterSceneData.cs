using System.Collections.Generic;

// Values handed from one scene to the next: SceneManager.ChangeScene stores the data given with the
// change, and the new scene's components read it with getData.
public class InterSceneData
{
	static Dictionary<string, object> datas = new Dictionary<string, object>();

	public static void setDatas(Dictionary<string, object> sceneData)
	{
		datas = (sceneData != null) ? new Dictionary<string, object>(sceneData) : new Dictionary<string, object>();
	}

	public static object getData(string key)
	{
		object value;
		return datas.TryGetValue(key, out value) ? value : null;
	}
}
