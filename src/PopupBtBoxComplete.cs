/*
 * Closes its own popup through PopupManager when onOnKay is called; onPopupClose has nothing to
 * undo.
 */
using UnityEngine;

public class PopupBtBoxComplete : MonoBehaviour {

    public Transform character;

    public void onOnKay() {
        Singleton<PopupManager>.instance.Close(gameObject);
    }

    public void onPopupClose() {
    }
}
