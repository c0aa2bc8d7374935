// Stand-in for NGUI's widgets (UIRect, UIWidget, UILabel, sprites, UITexture, UIPanel, UIRoot, UIAtlas): state held in memory, nothing drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public virtual int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); } }
	public virtual int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); } }
	/// <summary>
	/// Setting mainTexture on a plain widget is ignored here, while NGUI's UIWidget throws
	/// NotImplementedException from that setter.
	/// </summary>
	public virtual Texture mainTexture { get { return null; } set { } }

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// The pivot as (0..1, 0..1) from the bottom left corner.
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	// Bounds in the widget's own space: its rectangle placed around the pivot point.
	public Bounds CalculateBounds()
	{
		Vector2 po = pivotOffset;
		Vector3 min = new Vector3(-po.x * width, -po.y * height, 0f);
		Vector3 size = new Vector3(width, height, 0f);
		return new Bounds(min + size * 0.5f, size);
	}

	// Nothing is drawn, so the art's native size is unknown: the size stays as set.
	public virtual void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
	public enum Effect { None, Shadow, Outline, Outline8 }

	[SerializeField] protected string mText = "";
	[SerializeField] protected Color mEffectColor = Color.black;
	[SerializeField] protected Effect mEffectStyle = Effect.None;
	[SerializeField] protected int mFontSize = 16;
	[SerializeField] protected int mSpacingX = 0;
	[SerializeField] protected int mSpacingY = 0;
	[SerializeField] protected Overflow mOverflow = Overflow.ShrinkContent;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
	public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
	public int spacingX { get { return mSpacingX; } set { mSpacingX = value; } }
	public int spacingY { get { return mSpacingY; } set { mSpacingY = value; } }
	public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1f;

	public Type type { get { return mType; } set { mType = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
	public override Texture mainTexture { get { return mSprite != null ? mSprite.texture : null; } set { } }
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;

	public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

// The sprite names an atlas holds are not known: every name is taken as present, with an unknown (0) size.
public class UISpriteData
{
	public string name;
	public int x, y, width, height;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value; } }

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData s in mSprites)
			if (s.name == name) return s;
		// An unknown name is added to the list and returned, so it is found from then on; NGUI's
		// atlas returns null for a sprite name it does not hold.
		UISpriteData sd = new UISpriteData { name = name };
		mSprites.Add(sd);
		return sd;
	}
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public int sortingOrder { get { return mSortingOrder; } set { mSortingOrder = value; } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
}

// Scales its object so the UI is activeHeight virtual pixels tall, as NGUI's root does.
public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth = false;
	public bool fitHeight = true;

	public int activeHeight
	{
		get
		{
			float sw = Mathf.Max(2, Screen.width), sh = Mathf.Max(2, Screen.height);
			if (scalingStyle == Scaling.Flexible)
				return Mathf.Clamp((int)sh, minimumHeight, maximumHeight);
			float screenAspect = sw / sh, designAspect = (float)manualWidth / manualHeight;
			if (fitWidth && (!fitHeight || screenAspect < designAspect))
				return Mathf.RoundToInt(manualWidth / screenAspect);
			return manualHeight;
		}
	}

	void Awake() { UpdateScale(); }
	void Update() { UpdateScale(); }

	void UpdateScale()
	{
		float size = 2f / Mathf.Max(1, activeHeight);
		transform.localScale = new Vector3(size, size, size);
	}
}
