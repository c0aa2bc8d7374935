// Stand-in for 2D Toolkit (tk2d) sprites and sprite animator: sprite names, colours and clips held in memory, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

// A sprite of a collection. The art is unknown: a sprite is a unit square around its pivot.
public class tk2dSpriteDefinition
{
	public string name;

	public Bounds GetUntrimmedBounds() { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }
}

public class tk2dBaseSprite : MonoBehaviour
{
	// Collections are unknown: sprite ids are given to names in the order they are first used.
	static readonly List<string> spriteNames = new List<string>();

	[SerializeField] string mSpriteName;
	[SerializeField] Color mColor = Color.white;
	[SerializeField] Vector3 mScale = Vector3.one;
	[SerializeField] int mSortingOrder;

	public Color color { get { return mColor; } set { mColor = value; } }
	public Vector3 scale { get { return mScale; } set { mScale = value; } }
	public int SortingOrder { get { return mSortingOrder; } set { mSortingOrder = value; } }

	public int spriteId
	{
		get { return string.IsNullOrEmpty(mSpriteName) ? -1 : spriteNames.IndexOf(mSpriteName); }
		set { if (value >= 0 && value < spriteNames.Count) mSpriteName = spriteNames[value]; }
	}

	// Null until a sprite is set.
	public tk2dSpriteDefinition CurrentSprite
	{
		get { return string.IsNullOrEmpty(mSpriteName) ? null : new tk2dSpriteDefinition { name = mSpriteName }; }
	}

	public bool SetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return false;
		if (!spriteNames.Contains(name)) spriteNames.Add(name);
		mSpriteName = name;
		return true;
	}
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dClippedSprite : tk2dBaseSprite
{
	[SerializeField] Rect mClipRect = new Rect(0f, 0f, 1f, 1f);

	// The visible part of the sprite, in 0..1 of its size.
	public Rect ClipRect { get { return mClipRect; } set { mClipRect = value; } }
}

// A clip plays once; its frames are unknown, so its length is frameCount / fps (one second by default).
public class tk2dSpriteAnimationClip
{
	public string name;
	public float fps = 30f;
	public int frameCount = 30;

	public float Duration { get { return fps > 0f ? frameCount / fps : 0f; } }
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();

	// The clips an animation library holds are unknown: every name is taken as a clip of the default length.
	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		tk2dSpriteAnimationClip clip = clips.Find(c => c.name == name);
		if (clip == null)
		{
			clip = new tk2dSpriteAnimationClip { name = name };
			clips.Add(clip);
		}
		return clip;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	tk2dSpriteAnimationClip mClip;
	float mClipTime;
	bool mPlaying;

	public tk2dSpriteAnimationClip CurrentClip { get { return mClip; } }
	public bool Playing { get { return mPlaying; } }
	public bool IsPlaying(string name) { return mPlaying && mClip != null && mClip.name == name; }

	tk2dSpriteAnimation Lib()
	{
		if (Library == null) Library = gameObject.AddComponent<tk2dSpriteAnimation>();
		return Library;
	}

	public tk2dSpriteAnimationClip GetClipByName(string name) { return Lib().GetClipByName(name); }

	public void Play(string name)
	{
		tk2dSpriteAnimationClip clip = GetClipByName(name);
		if (clip != null) Play(clip);
	}

	// Replays the current clip.
	public void Play()
	{
		if (mClip != null) Play(mClip);
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		if (clip == null) return;
		mClip = clip;
		mClipTime = 0f;
		mPlaying = true;
	}

	public void Stop() { mPlaying = false; }

	void Update()
	{
		if (!mPlaying || mClip == null) return;
		mClipTime += Time.deltaTime;
		if (mClipTime < mClip.Duration) return;
		mPlaying = false;
		if (AnimationCompleted != null) AnimationCompleted(this, mClip);
	}
}
