/*
 * Language picker that stages the chosen locale in UIManager.tempLocale and applies it to
 * Localizer only when OK is pressed. Init copies the current locale into tempLocale and draws the
 * titles and checkmark; each country button only rewrites tempLocale and moves the checkmark.
 * Close runs its callback and leaves the locale unchanged, and the next Init overwrites tempLocale
 * again.
 */
using UnityEngine;

public class PopupSettingLang : MonoBehaviour
{
    public GameObject img_CheckJapan;
    public GameObject img_CheckUSA;
    public GameObject img_CheckTaiwan;
    public GameObject img_CheckThailand;
    public GameObject img_CheckKorea;

    public UISprite img_Ok;
    public BTButton btn_Ok;
    public BTLabel txt_Ok;

    public BTLabel title0;
    public BTLabel title1;

    public System.Action onConfirmAction;
    System.Action closeCallBack = null;

    /// <summary>
    /// Stores both callbacks for Clicked_OK and Clicked_Close; either may be null, and each is
    /// checked before use.
    /// </summary>
    public void Init(System.Action _closeCallBack, System.Action _onConfirmAction = null)
    {
        SetQualitySelectType.forceHighQuality(this.transform); // 언어설정화면은 화질현재설정값 무시하고 High 강제적용
        closeCallBack = _closeCallBack;
        onConfirmAction = _onConfirmAction;
        UIManager.instance.tempLocale = Singleton<Localizer>.instance.getCurrentLocale();

        setupTitle(UIManager.instance.tempLocale);
        SetCheck(UIManager.instance.tempLocale);
    }

    /// <summary>
    /// Sets the global Localization.language to locale, looks up both titles' UILocalize keys in
    /// that language, switches each label's font to suit the text, then writes the text.
    /// </summary>
    void refreshTitle(Localizer.Locale locale)
    {
        UILocalize local0 = title0.GetComponent<UILocalize>();
        UILocalize local1 = title1.GetComponent<UILocalize>();

        Localization.localizationHasBeenSet = false;
        Localization.language = locale.ToString();

        var first = Localization.Get(local0.key);
        var second = Localization.Get(local1.key);

        // 폰트를 언어에 맞게 강제로 바꾼다.
        title0.forceFont(first);
        title1.forceFont(second);

        title0.applyText(first);
        title1.applyText(second);
    }

    public void setupTitle(Localizer.Locale locale)
    {
        refreshTitle(locale);
    }

    /// <summary>
    /// Clears all five marks and then turns one on; KR, EN, JP and TW each have their own mark, and
    /// every other locale shows the USA mark.
    /// </summary>
    public void SetCheck(Localizer.Locale locale)
    {
        this.img_CheckJapan.SetActive(false);
        this.img_CheckUSA.SetActive(false);
        this.img_CheckTaiwan.SetActive(false);
        this.img_CheckThailand.SetActive(false);
        this.img_CheckKorea.SetActive(false);

        switch (locale)
        {
            case Localizer.Locale.KR:
                this.img_CheckKorea.SetActive(true);
                break;

            case Localizer.Locale.EN:
                this.img_CheckUSA.SetActive(true);
                break;

            case Localizer.Locale.JP:
                this.img_CheckJapan.SetActive(true);
                break;

            case Localizer.Locale.TW:
                this.img_CheckTaiwan.SetActive(true);
                break;

            default:
                this.img_CheckUSA.SetActive(true);
                break;
        }
    }

    #region OK
    /// <summary>
    /// Calls setLocale only when the staged locale differs from the current one, then redraws the
    /// titles, runs onConfirmAction if it is set and closes over 0.3 seconds.
    /// </summary>
    public void Clicked_OK()
    {
        if (UIManager.instance.tempLocale != Singleton<Localizer>.instance.getCurrentLocale())
            Singleton<Localizer>.instance.setLocale(UIManager.instance.tempLocale);

        refreshTitle(UIManager.instance.tempLocale);

        if (null != this.onConfirmAction)
            this.onConfirmAction();

        Singleton<PopupManager>.instance.Close(this.gameObject, 0.3f);
    }
    #endregion

    #region 닫기
    /// <summary>
    /// Runs closeCallBack if it is set and closes without touching Localizer.
    /// </summary>
    public void Clicked_Close()
    {
        if (null != this.closeCallBack)
            closeCallBack();

        Singleton<PopupManager>.instance.Close(this.gameObject, 0.3f);
    }
    #endregion

    #region JAPAN
    /// <summary>
    /// Each country button stages a locale and moves the mark; none of them applies it until OK.
    /// </summary>
    public void Clicked_Japan()
    {
        UIManager.instance.tempLocale = Localizer.Locale.JP;
        SetCheck(UIManager.instance.tempLocale);
    }
    #endregion

    #region USA
    public void Clicked_USA()
    {
        UIManager.instance.tempLocale = Localizer.Locale.EN;
        SetCheck(UIManager.instance.tempLocale);
    }
    #endregion

    #region TAIWAN
    public void Clicked_Taiwan()
    {
        UIManager.instance.tempLocale = Localizer.Locale.TW;
        SetCheck(UIManager.instance.tempLocale);
    }
    #endregion

    #region THAILAND
    public void Clicked_Thailand()
    {
        UIManager.instance.tempLocale = Localizer.Locale.EN;
        SetCheck(UIManager.instance.tempLocale);
    }
    #endregion

    #region KOREA
    public void Clicked_Korea()
    {
        UIManager.instance.tempLocale = Localizer.Locale.KR;
        SetCheck(UIManager.instance.tempLocale);
    }
    #endregion
}
