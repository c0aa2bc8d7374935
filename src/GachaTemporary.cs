/*
 * Controls a preview of the prize-draw animation. It starts frozen on the first frame, plays from
 * a third of the way in on start, jumps near the end on skip, and rewinds and freezes again on
 * restart.
 */
using UnityEngine;

public class GachaTemporary : MonoBehaviour
{

    private AnimationClip clip;
    private Animator animator;

    // Use this for initialization
    void Awake()
    {
        animator = GetComponent<Animator>();
        var controller = animator.runtimeAnimatorController;
        var anims = controller.animationClips;
        clip = anims[0];
        animator.speed = 0.0f;

        foreach (Transform trans in transform)
        {
            setSortorder(trans);
        }
    }

    public void onGachaStart()
    {
        animator.speed = 1.0f;
        animator.Play("Gacha_simulation", 0, 0.333f);
    }

    public void onSkipBtn()
    {
        animator.Play("Gacha_simulation", 0, 0.9f);
    }

    public void onClose()
    {
        gameObject.SetActive(false);
    }

    public void onRestart()
    {
        animator.Play("Gacha_simulation", 0, 0);
        animator.speed = 0f;
    }

    void setSortorder(Transform trans)
    {
        // Raises every descendant particle renderer and UIPanel by 3000 in sorting order, and
        // panels also in depth, so the preview draws over the UI beneath it. Each call adds
        // another 3000.
        ParticleSystemRenderer psr = trans.GetComponent<ParticleSystemRenderer>();
        UIPanel uiPanel = trans.GetComponent<UIPanel>();

        if (psr != null)
        {
            psr.sortingOrder += 3000;
        }
        if (uiPanel != null)
        {
            uiPanel.sortingOrder += 3000;
            uiPanel.depth += 3000;
        }

        foreach (Transform child in trans)
        {
            setSortorder(child);
        }
    }

}
