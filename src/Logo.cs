/*
 * Raises the sally transform to the top of its siblings, and one second after EndFrame tells the
 * title popup that the logo has ended.
 */
using UnityEngine;
using MultiLanguage;

public class Logo : MonoBehaviour {
    public RectTransform m_logoSallyTr;

    public PopupTitle popupTitle;

    public void SetSallyZ() {
        m_logoSallyTr.SetAsLastSibling();
    }

    public void EndFrame() {
        Invoke("InvokeSetState", 1f);
    }
	
    private void InvokeSetState() {
        popupTitle.onLogoEnd();
    }
}
