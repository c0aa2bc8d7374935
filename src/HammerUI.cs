/*
 * Picks a board row for the king hammer and fires it. showSelect snaps a position to a row, stores
 * it in hitPos and sizes the marker to the valid board width. onOkayBtn then plays the strike
 * effect and schedules burstBlock and closeUI by Invoke. b_UseKingHammer latches on the first
 * confirm, so later confirms and selections are ignored.
 */
using UnityEngine;

public class HammerUI : MonoBehaviour
{
    GameObject select;
    public Vector2 hitPos;
    public bool b_UseKingHammer = false;

    void Awake()
    {
        // The child must be named "Item_hamer_square"; it starts hidden, and onOkayBtn ignores
        // taps until showSelect has shown it.
        select = transform.Find("Item_hamer_square").gameObject;
        select.SetActive(false);
    }

    public void onOkayBtn()
    {
        if (select.activeInHierarchy == false)
        {
            return;
        }

        if (b_UseKingHammer == true)
        {
            return;
        }

        b_UseKingHammer = true;

        GameManager gm = GameManager.instance;
        GameObject image = EffectHelper.instantiateEffect("Item_hamer_UI_sellect");

        Singleton<SoundManager>.instance.PlaySound("game_fail_hammer", false, 0f, true);

        gm.setFrontUILayer(image, true);
        image.transform.position = select.transform.position;

        // Invoke calls by method name, so renaming burstBlock or closeUI silently stops them; the
        // burst lands 0.7 s in and the UI hides 0.5 s later.
        Invoke("burstBlock", 0.7f);
        Invoke("closeUI", 1.2f);

        Singleton<SoundManager>.instance.StopSound("game_fail_hammer_tap", true);
    }

    public void burstBlock()
    {
        // 블럭을 터트린다!
        GameManager.instance.kingHammerBurst3Line(Board.positionToIdx(hitPos));
    }

    public void closeUI()
    {
        gameObject.SetActive(false);
    }

    public void showSelect(Vector3 pos)
    {
        if (b_UseKingHammer == true)
        {
            return;
        }

        Singleton<SoundManager>.instance.PlaySound("game_fail_hammer_tap", false, 0f, true);

        var gm = GameManager.instance;
        Vector2 idx = Board.positionToIdx(pos);

        // A tap on or past the top valid row moves down one, and one on or past the bottom valid
        // row moves up one: with validTop 9, row 9 becomes row 8.
        if (idx.y >= gm.board.validTop)
        {
            idx = new Vector2(idx.x, idx.y - 1);
        }
        else if (idx.y <= gm.board.validBtm)
        {
            idx = new Vector2(idx.x, idx.y + 1);
        }

        hitPos = Board.idxToPosition(idx);

        select.transform.localPosition = new Vector3(0, hitPos.y, 0);
        var line = select.transform.Find("Square_line").GetComponent<UISprite>();
        var lineAdd = select.transform.Find("Square_line_add").GetComponent<UISprite>();

        // n counts valid columns, and each line is gap times n plus 60 wide. The particle offset
        // is 0.2 per column short of xSize, never below 0.2, so a board 3 columns narrower gives
        // 0.6; it is taken off the particle boxes once, while the marker is still hidden.
        int n = gm.board.validRight - gm.board.validLeft + 1;
        line.width = (int)IngameDefines.gap * n + 60;
        lineAdd.width = (int)IngameDefines.gap * n + 60;

        if (select.activeSelf == false)
        {
            ParticleSystem particle;
            float offset = (IngameDefines.xSize - n) * 0.2f;
            if (offset <= 0.2f)
            {
                offset = 0.2f;
            }

            particle = select.transform.Find("Particle_violet").GetComponent<ParticleSystem>();
            // ShapeModule.box is a Vector3 property, so it is changed on a copy and written back.
            var shape = particle.shape;
            var box = shape.box;
            box.x -= offset;
            shape.box = box;

            particle = select.transform.Find("Particle_blue").GetComponent<ParticleSystem>();
            shape = particle.shape;
            box = shape.box;
            box.x -= offset;
            shape.box = box;
        }

        select.gameObject.SetActive(true);
    }
}
