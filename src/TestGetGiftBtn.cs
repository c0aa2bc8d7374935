using UnityEngine;

// Test-build button on the mailbox popup (PopupMailBoxList.test_GiftBtn); release builds give it
// nothing to do.
public class TestGetGiftBtn : MonoBehaviour {
}
