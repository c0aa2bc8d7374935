// Stand-in for NGUI's event delegates and controls (UIButton, UIInput, UIProgressBar, UIScrollView, UIPlaySound): no input device, the host clicks and types.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	public bool oneShot;
	Callback mCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	public bool Execute()
	{
		if (mCallback != null)
		{
			// a delegate into a destroyed component is skipped, as NGUI does
			Object owner = mCallback.Target as Object;
			if (mCallback.Target is Object && owner == null) return false;
			mCallback();
			return true;
		}
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		MethodInfo m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
		if (m == null) return false;
		m.Invoke(target, null);
		return true;
	}

	public override bool Equals(object obj)
	{
		if (obj is Callback cb) return mCallback != null && mCallback.Equals(cb);
		EventDelegate d = obj as EventDelegate;
		if (d == null) return false;
		if (mCallback != null || d.mCallback != null) return Equals(mCallback, d.mCallback);
		return target == d.target && methodName == d.methodName;
	}

	public override int GetHashCode() { return mCallback != null ? mCallback.GetHashCode() : (methodName ?? "").GetHashCode(); }

	// Runs every valid delegate in the list; one-shot ones are removed after they ran.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
		{
			if (del == null) continue;
			del.Execute();
			if (del.oneShot) list.Remove(del);
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		list.Clear();
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback) { oneShot = oneShot };
		list.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		int i = list.FindIndex(d => d != null && d.Equals(callback));
		if (i < 0) return false;
		list.RemoveAt(i);
		return true;
	}
}

public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
	public GameObject tweenTarget;

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }
}

public class UIButton : UIButtonColor
{
	// The button being clicked while its handlers run.
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] string mNormalSprite;

	// The sprite shown in the normal state: set on the tween target's sprite at once.
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			UISprite sprite = go.GetComponent<UISprite>();
			if (sprite != null && !string.IsNullOrEmpty(value)) sprite.spriteName = value;
		}
	}

	// What a tap does: with this button as current, runs onClick and sends "OnClick" to the object's
	// components (NGUI's UICamera message). A hidden or disabled button ignores the tap (returns false).
	public bool Click()
	{
		if (!gameObject.activeInHierarchy || !isEnabled) return false;
		UIButton before = current;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
			gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		finally
		{
			current = before;
		}
		return true;
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = "";

	// Setting the text runs onChange when it changed.
	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (v == mValue) return;
			mValue = v;
			Notify(onChange);
		}
	}

	// What the enter key does.
	public void Submit() { Notify(onSubmit); }

	void Notify(List<EventDelegate> list)
	{
		UIInput before = current;
		current = this;
		try { EventDelegate.Execute(list); }
		finally { current = before; }
	}
}

public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			UIProgressBar before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}
}

// Dragging moves the view's transform and shifts its panel's clipOffset the other way; ResetPosition returns to the start.
public class UIScrollView : MonoBehaviour
{
	Vector3 mStartPos;
	Vector2 mStartClip;

	void Awake()
	{
		mStartPos = transform.localPosition;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) mStartClip = panel.clipOffset;
	}

	public void ResetPosition()
	{
		transform.localPosition = mStartPos;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset = mStartClip;
	}
}

// Plays nothing: counts the clicks it would have sounded on.
public class UIPlaySound : MonoBehaviour
{
	public int playCount;

	void OnClick()
	{
		if (enabled) playCount++;
	}
}
