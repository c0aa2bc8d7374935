/*
 * Places a click target 70 units above a character. On click, it re-shows the skill balloon if the
 * character has a skill and plays TODAY once.
 */
using UnityEngine;
using Spine.Unity;

public class TouchCharacter : MonoBehaviour {
    SkeletonAnimation skeletonAnimation;

    public void SetPositionButton(SkeletonAnimation _skel) {
        skeletonAnimation = _skel;

        transform.localPosition = new Vector3( _skel.transform.localPosition.x, _skel.transform.localPosition.y + 70, _skel.transform.localPosition.z );
    }

    public void Clicked_Character() {
        GameManager gm = GameManager.instance;

        if(!gm.statistics.characterData.skillcode.Equals("NONE_SKILL")) {
            // Turning the balloon off first makes SetActive(true) fire its OnEnable again, even if
            // it was already showing.
            gm.skillDescBalloon.SetActive(false);
            gm.skillDescBalloon.SetActive(true);
        }

        GOHelper.setCharacterAnimation(skeletonAnimation, "TODAY", false);
    }
}
