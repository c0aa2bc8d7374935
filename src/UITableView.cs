/*
 * The game's table for NGUI scroll lists. Its first child is the cell template, kept hidden; each
 * row is a clone of it named <template>_<row>, laid out in `columns` columns cellWidth by
 * cellHeight apart. SetCellCount sizes the table and hides every row until it is filled again;
 * SetFocusCellItemIndex focuses a row and fills the rows waiting to be filled, and the Update
 * calls refill rows on demand. Filling a row shows it and hands it to the owner's method
 * (int index, GameObject cell): the one named by onCellUpdate, else the owner's only such method,
 * else the one whose name ends with a word of this table's name (tb_Buddy -> UpdateCellForBuddy).
 * The owner is the nearest component above the table that has the method. Nothing is drawn, so
 * every row counts as visible.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UITableView : MonoBehaviour
{
	public string onCellUpdate;
	public int columns = 1;
	public float cellWidth = 100f;
	public float cellHeight = 100f;

	// Rows shown and filled, counted from the top.
	public int loadCount;
	public int focusIndex;

	List<GameObject> cells = new List<GameObject>();
	List<bool> filled = new List<bool>();
	GameObject template;
	Vector3 origin;
	int cellCount;

	MonoBehaviour callbackTarget;
	Action<int, GameObject> callback;

	public void SetCellCount(int count)
	{
		cellCount = Mathf.Max(0, count);
		PrepareTemplate();

		while (cells.Count < cellCount)
		{
			GameObject cell = Singleton<ResourceManager>.instance.Instantiate(template, transform);
			cell.name = string.Format("{0}_{1}", template.name, cells.Count);
			cells.Add(cell);
			filled.Add(false);
		}

		for (int i = 0; i < cells.Count; i++)
		{
			cells[i].SetActive(false);
			filled[i] = false;
		}
		loadCount = 0;
	}

	// isSelect: the row was picked by a tap rather than by a refresh; either way it becomes the
	// focused row at once.
	public void SetFocusCellItemIndex(int index, bool isSelect = false)
	{
		focusIndex = Mathf.Clamp(index, 0, Mathf.Max(0, cellCount - 1));
		for (int i = 0; i < cellCount; i++)
		{
			if (!filled[i])
				FillCell(i);
		}
	}

	public List<GameObject> GetCellList()
	{
		return new List<GameObject>(cells);
	}

	// Refills the rows from `from` up to, not including, `to`.
	public void UpdateCellItemAtRange(int from, int to)
	{
		for (int i = Mathf.Max(0, from); i < Mathf.Min(to, cellCount); i++)
			FillCell(i);
	}

	// The row's data is gone from the owner's list: the rows below move up one and are refilled.
	public void UpdateCellItemToRemove(int index)
	{
		if (index < 0 || index >= cellCount)
			return;

		cellCount--;
		cells[cellCount].SetActive(false);
		filled[cellCount] = false;
		for (int i = index; i < cellCount; i++)
			FillCell(i);
		focusIndex = Mathf.Min(focusIndex, Mathf.Max(0, cellCount - 1));
		CountLoaded();
	}

	void PrepareTemplate()
	{
		if (template != null)
			return;

		if (transform.childCount > 0)
		{
			template = transform.GetChild(0).gameObject;
		}
		else
		{
			template = new GameObject("Cell");
			template.transform.SetParent(transform, false);
		}
		origin = template.transform.localPosition;
		template.SetActive(false);
	}

	void FillCell(int index)
	{
		GameObject cell = cells[index];
		cell.transform.localPosition = origin + new Vector3((index % columns) * cellWidth, -(index / columns) * cellHeight, 0f);
		cell.SetActive(true);
		filled[index] = true;
		CountLoaded();

		FindCallback();
		if (callback != null)
			callback(index, cell);
	}

	void CountLoaded()
	{
		loadCount = 0;
		while (loadCount < cellCount && filled[loadCount])
			loadCount++;
	}

	void FindCallback()
	{
		if (callback != null && callbackTarget != null)
			return;

		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
			{
				if (mb == null)
					continue;
				MethodInfo m = PickCallback(mb.GetType());
				if (m != null)
				{
					callbackTarget = mb;
					callback = (Action<int, GameObject>)Delegate.CreateDelegate(typeof(Action<int, GameObject>), mb, m);
					return;
				}
			}
		}
	}

	MethodInfo PickCallback(Type type)
	{
		List<MethodInfo> found = new List<MethodInfo>();
		foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length != 2 || ps[0].ParameterType != typeof(int) || ps[1].ParameterType != typeof(GameObject) || m.ReturnType != typeof(void))
				continue;
			if (!string.IsNullOrEmpty(onCellUpdate))
			{
				if (m.Name == onCellUpdate)
					return m;
				continue;
			}
			found.Add(m);
		}

		if (found.Count == 1)
			return found[0];

		foreach (MethodInfo m in found)
		{
			foreach (string word in gameObject.name.Split('_'))
			{
				string w = word.Replace("Table", string.Empty);
				if (w.Length > 0 && m.Name.EndsWith(w, StringComparison.OrdinalIgnoreCase))
					return m;
			}
		}
		return null;
	}
}
