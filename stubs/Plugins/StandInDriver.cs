// Helper of the plugin stand-ins (no real library): a hidden DontDestroyOnLoad object that runs their deferred callbacks on the next frame.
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
		if (instance == null)
		{
			queue.Clear();
			GameObject go = new GameObject("[PluginStandIns]");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<StandInDriver>();
		}
		queue.Add(action);
	}

	void Update()
	{
		Action[] now = queue.ToArray();
		queue.Clear();
		foreach (Action a in now) a();
	}

	void OnDestroy()
	{
		if (instance != this) return;
		queue.Clear();
		instance = null;
	}
}
