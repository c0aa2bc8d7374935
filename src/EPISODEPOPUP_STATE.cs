/*
 * Popup states numbered 0 to 4, with END as value 5, one past REVIEW.
 */
using UnityEngine;

public enum EPISODEPOPUP_STATE
{
    NOTICEDETAIL = 0,
    NOTICELIST,
    MYSTERYBOX,
    ALARM,
    REVIEW,
    END
}
