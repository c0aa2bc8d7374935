/*
 * Shows an error text, optionally followed by a stack trace on the next line, and keeps only the
 * first 80000 characters. The user can copy that same text. An optional callback runs after
 * closing.
 */
using UnityEngine;
using System;

public class PopupError : MonoBehaviour
{
    string log;
    Action onClose;

    public void setText(string _log, string _stacktrace, Action _action = null)
    {
        this.log = string.Format("{0}\n{1}", _log, _stacktrace);
        if (this.log.Length > 80000)
        {
            this.log = this.log.Substring(0, 80000);
        }
        transform.Find("Label").GetComponent<UILabel>().text = this.log;
        onClose = _action;
    }

    public void setText(string _log, Action _action = null)
    {
        this.log = _log;
        if (this.log.Length > 80000)
        {
            this.log = this.log.Substring(0, 80000);
        }
        transform.Find("Label").GetComponent<UILabel>().text = this.log;
        onClose = _action;

    }

    public void onCopyBtn()
    {
        Clipboard.copyTextToClipboard(log);
    }

    public void onCloseBtn()
    {
        // Close is requested before the callback runs.
        Singleton<PopupManager>.instance.Close(gameObject);
        if (onClose != null)
        {
            onClose();
        }
    }
}
