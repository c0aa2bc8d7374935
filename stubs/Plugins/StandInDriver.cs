// Helper of the plugin stand-ins (no real library): a hidden DontDestroyOnLoad object that runs their deferred callbacks on the next frame and advances DOTween's tweens each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

class StandInDriver : MonoBehaviour
{
	static StandInDriver instance;
	static readonly List<Action> queue = new List<Action>();

	// Runs the action in the next frame's Update, as an answer from a store or a dialog would come.
	public static void Later(Action action)
	{
		Live();
		queue.Add(action);
	}

	// Makes the hidden object when there is none; what an emptied engine left behind is dropped.
	internal static void Live()
	{
		if (instance != null) return;
		Clear();
		GameObject go = new GameObject("[PluginStandIns]");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<StandInDriver>();
	}

	static void Clear()
	{
		queue.Clear();
		DG.Tweening.TweenManager.tweens.Clear();
	}

	void Update()
	{
		Action[] now = queue.ToArray();
		queue.Clear();
		foreach (Action a in now) a();
		DG.Tweening.TweenManager.Advance(Time.deltaTime);
	}

	void OnDestroy()
	{
		if (instance != this) return;
		Clear();
		instance = null;
	}
}
