/*
 * Draws a coloured shop or buddy badge with a small arrow and a caption, chosen by a
 * GoodsBadgeType. Set_Badge is the entry point: it orients the arrow, then for any type other than
 * NONE runs Set_Title for the caption and its outline colour and Set_BG for the sprite colours and
 * particle. Set_Position places the badge and restarts a small bobbing tween from there, and
 * Set_Depth stacks the six widgets in a fixed draw order. Both switches read the stored type
 * field, so it must be set before they run.
 */
using UnityEngine;

public class BadgeEvent : MonoBehaviour {
	public UISprite 	img_BadgeShadow;
	public UISprite 	img_BadgeInner;
	public UISprite 	img_BadgeOutline;
	public UISprite 	img_BadgeArrowInner;
	public UISprite 	img_BadgeArrowOutline;
	public BTLabel		txt_Badge;
	public GameObject 	obj_LimitParticle;

	public TweenPosition	tp_Badge;

	/// <summary>
	/// Last type passed to Set_Badge; Set_Title and Set_BG switch on this field, not on a
	/// parameter.
	/// </summary>
	public GoodsBadgeType						type;

	public void Set_Badge(GoodsBadgeType type, bool _ArrowDirectionRight= true, bool _ArrowPosDown = true, string param = "")
	{
		this.type = type;

		float	angleY	= 0;
		float	angleZ	= 0;

		// A 180 degree turn about Y mirrors the arrow sprites left to right.
		if(_ArrowDirectionRight)
		{	// 오른쪽 방향이면 그대로
			angleY = 0;
		}
		else
		{	// 왼쪽 방향이면 방향을 반전한다.
			angleY = 180;
		}

		// Down puts the arrows below the badge at y -19 and -20; up moves them to +19 and +20 and
		// flips the sprites with a 180 degree Z turn. The outline always sits one unit further out
		// than the inner fill.
		if(_ArrowPosDown)
		{	// 앞으로 표시
			angleZ	= 0;
			img_BadgeArrowInner.transform.localPosition 	= new Vector3(0, -19, 0);
			img_BadgeArrowOutline.transform.localPosition 	= new Vector3(0, -20, 0);
		}
		else
		{	// 뒤로 표시
			angleZ	= 180;
			img_BadgeArrowInner.transform.localPosition 	= new Vector3(0, 19, 0);
			img_BadgeArrowOutline.transform.localPosition 	= new Vector3(0, 20, 0);
		}

		img_BadgeArrowInner.transform.localRotation		= Quaternion.Euler(0, angleY, angleZ);
		img_BadgeArrowOutline.transform.localRotation	= Quaternion.Euler(0, angleY, angleZ);

		// NONE hides the whole badge and skips Set_Title and Set_BG, so its caption and colours
		// keep whatever the last visible type left.
		if(type == GoodsBadgeType.NONE)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);

			img_BadgeShadow.gameObject.SetActive(false);
			img_BadgeInner.gameObject.SetActive(false);
			img_BadgeOutline.gameObject.SetActive(false);
			Set_Title( param );

			Set_BG();
		}
	}

	void Set_Title(string param)
	{
		// The flag is reset on every call because the PERSENT case turns it off; without the
		// reset, a badge switched from PERSENT to another type would keep usingStrTable false.
		// PERSENT is the only case that shows param.
		txt_Badge.usingStrTable = true;
		switch(type)
		{
		case GoodsBadgeType.NONE:		txt_Badge.text = string.Empty;	break;
		// Colours are 0-255 channel values over 255f, so 110/255f is about 0.431. In most cases
		// this effectColor equals the outline colour Set_BG gives the same type; NEW and EVENT use
		// slightly different tints.
		case GoodsBadgeType.HOT:		txt_Badge.text = "SHOP_HOT";		txt_Badge.effectColor = new Color(110/255f, 8/255f, 10/255f, 255/255f);		break;
		case GoodsBadgeType.NEW:		txt_Badge.text = "SHOP_NEW";		txt_Badge.effectColor = new Color(110/255f, 43/255f, 8/255f, 255/255f);		break;
		case GoodsBadgeType.EVENT:		txt_Badge.text = "SHOP_EVENT";	txt_Badge.effectColor = new Color(28/255f, 8/255f, 110/255f, 255/255f);		break;
		case GoodsBadgeType.DOUBLE:		txt_Badge.text = "SHOP_TWICE";	txt_Badge.effectColor = new Color(8/255f, 20/255f, 110/255f, 255/255f);		break;
		case GoodsBadgeType.LIMIT:		txt_Badge.text = "SHOP_LIMIT";	txt_Badge.effectColor = new Color(113/255f, 77/255f, 8/255f, 255/255f);		break;

		case GoodsBadgeType.INUSE:		txt_Badge.text = "BUDDY_INUSE";		txt_Badge.effectColor = new Color(33/255f, 69/255f, 175/255f, 255/255f);		break;
		case GoodsBadgeType.MAX:		txt_Badge.text = "BUDDY_LEVEL_MAX2";txt_Badge.effectColor = new Color(4/255f, 104/255f, 23/255f, 255/255f);		break;

		case GoodsBadgeType.PERSENT:	txt_Badge.usingStrTable = false;	txt_Badge.text = param;			txt_Badge.effectColor = new Color(93/255f, 140/255f, 40/255f, 255/255f);		break;

		case GoodsBadgeType.CHANCE:		txt_Badge.text = "SHOP_CHANCE";		txt_Badge.effectColor = new Color(110/255f, 8/255f, 10/255f, 255/255f);		break;
		// CHANCEDISABLE keeps the CHANCE caption and only swaps to grey, 65/65/65.
		case GoodsBadgeType.CHANCEDISABLE:		txt_Badge.text = "SHOP_CHANCE";		txt_Badge.effectColor = new Color(65/255f, 65/255f, 65/255f, 255/255f);		break;
		}
	}

	void Set_BG()
	{
		// The particle is switched off first so it stays on only for LIMIT; a badge reused from
		// LIMIT to another type would otherwise keep it.
		obj_LimitParticle.SetActive(false);
		img_BadgeShadow.gameObject.SetActive(true);
		img_BadgeInner.gameObject.SetActive(true);
		img_BadgeOutline.gameObject.SetActive(true);

		switch(type)
		{
		case GoodsBadgeType.NONE:
			gameObject.SetActive(false);
			break;
		case GoodsBadgeType.HOT:
			// Chained assignment gives the arrow the same fill and outline colours as the badge
			// body.
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(213/255f, 53/255f, 41/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(110/255f, 8/255f, 10/255f, 255/255f);
			break;
		case GoodsBadgeType.NEW:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(242/255f, 130/255f, 44/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(116/255f, 49/255f, 11/255f, 255/255f);
			break;
		case GoodsBadgeType.EVENT:
			img_BadgeInner.color 	= img_BadgeArrowInner.color = new Color(105/255f, 68/255f, 198/255f, 255/255f);
			img_BadgeOutline.color	= img_BadgeArrowOutline.color = new Color(14/255f, 27/255f, 114/255f, 255/255f);
			break;
		case GoodsBadgeType.DOUBLE:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(41/255f, 57/255f, 213/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(8/255f, 20/255f, 110/255f, 255/255f);
			break;
		case GoodsBadgeType.LIMIT:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(252/255f, 221/255f, 51/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(113/255f, 77/255f, 8/255f, 255/255f);
			obj_LimitParticle.SetActive(true);
			break;
		case GoodsBadgeType.INUSE:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(73/255f, 154/255f, 229/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(33/255f, 69/255f, 175/255f, 255/255f);
			break;
		case GoodsBadgeType.MAX:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(25/255f, 176/255f, 25/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(4/255f, 104/255f, 23/255f, 255/255f);
			break;
		case GoodsBadgeType.PERSENT:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(158/255f, 225/255f, 78/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(93/255f, 140/255f, 40/255f, 255/255f);
			break;
		case GoodsBadgeType.CHANCE:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(213/255f, 53/255f, 41/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(110/255f, 8/255f, 10/255f, 255/255f);
			break;
		case GoodsBadgeType.CHANCEDISABLE:
			img_BadgeInner.color = img_BadgeArrowInner.color = new Color(142/255f, 142/255f, 142/255f, 255/255f);
			img_BadgeOutline.color = img_BadgeArrowOutline.color = new Color(65/255f, 65/255f, 65/255f, 255/255f);
			break;
		}
	}

	public void Set_Position(Vector3 _position)
	{
		transform.localPosition	= _position;

		if(tp_Badge != null)
		{
			// The tween runs from the new position to 3 units above it over 0.78 seconds;
			// ResetToBeginning restarts it so repeated calls do not continue from an old position.
			tp_Badge.from		= transform.localPosition;
			tp_Badge.to			= transform.localPosition + new Vector3(0, 3, 0);
			tp_Badge.duration	= 0.78f;
			tp_Badge.enabled	= true;
			tp_Badge.ResetToBeginning();
		}
	}

	public void Set_Depth(int _depth)
	{
		// Depths rise from _depth for the shadow to _depth + 5 for the caption, so with _depth 10
		// the text draws at 15 above every sprite; badges stacked together need depth gaps of at
		// least six.
		img_BadgeShadow.depth	= _depth;
		img_BadgeInner.depth	= _depth + 1;
		img_BadgeOutline.depth	= _depth + 2;
		img_BadgeArrowInner.depth	= _depth + 3;
		img_BadgeArrowOutline.depth	= _depth + 4;
		txt_Badge.depth			= _depth + 5;
	}
}
