using UnityEngine;

// Shows the current shape and the next one, and the item-use display over them.
public class BlockUI : MonoBehaviour
{
    public UISprite img_Current;
    public UISprite img_Next;
    public GameObject obj_Next;
    public GameObject obj_NextBGShadow;
    public GameObject obj_ItemUse;

    public static string getBlockSpriteName(EN_CNST cnst)
    {
        if (cnst == EN_CNST.NA)
            return string.Empty;

        return "block_" + cnst.ToString().ToLower();
    }

    public void setBlocks(EN_CNST current, EN_CNST next)
    {
        setSprite(img_Current, current);
        setSprite(img_Next, next);
    }

    void setSprite(UISprite sprite, EN_CNST cnst)
    {
        sprite.gameObject.SetActive(cnst != EN_CNST.NA);
        sprite.spriteName = getBlockSpriteName(cnst);
        sprite.MakePixelPerfect();
    }

    public void showBlockSprite(bool show)
    {
        img_Current.gameObject.SetActive(show);
    }

    public void ShowItemUseDisplay(bool show)
    {
        obj_ItemUse.SetActive(show);
    }

    public GameObject getNextObject()
    {
        return obj_Next;
    }

    public GameObject getNextBGShadowObject()
    {
        return obj_NextBGShadow;
    }

    // where the blocks of a placed shape start their move (board space)
    public Vector3 getCurrentPosition()
    {
        return img_Current.transform.position;
    }
}
