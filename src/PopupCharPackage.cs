/*
 * Runs a character package shop popup. onPopupOpen takes the server's list of packages still on
 * sale, loads the group's package definitions from master data and draws one panel per definition,
 * dimming those whose code is no longer listed. Selecting a panel rebuilds the main area with a
 * Spine character, tier stars, price and product texts. A countdown from the first package's
 * remaining time closes the popup on expiry. After a confirmed purchase, an empty reply list ends
 * the popup; any other list is written back into dataSet and onPopupOpen runs again to redraw.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public class PopupCharPackage : MonoBehaviour {
    /// <summary>
    /// Package codes still offered by the server; a definition whose pg_code is absent here counts
    /// as purchased.
    /// </summary>
    List<PackageSceneInfo> sceneInfoes;
    /// <summary>
    /// Master-data definitions in the same order as characterPanels: index i of one belongs to
    /// index i of the other.
    /// </summary>
    List<PackageData> datas;

    public Transform[] characterPanels;
    public BTLabel remainTimeLabel;
    public Transform spinePoint;
    public BTLabel mainNameLabel;
    public Transform[] stars;
    public BTLabel enablePriceLabel;
    public BTLabel disablePriceLabel;
    public GameObject enablePriceBtn;
    public GameObject disablePriceBtn;
    public GameObject enableProduct1;
    public GameObject disableProduct1;
    public GameObject characterOn;
    public BTLabel product2NameLabel;
    public BTLabel disableProduct2NameLabel;
    public BTLabel titleDesc;
    /// <summary>
    /// Stays true until the first open after a close. It gates the open sound and the reset of
    /// currentSelect, so a redraw after a purchase keeps the selection.
    /// </summary>
    bool playSound = true;

    Transform currentSelect=null;

    GameObject character;

    public PanelUILeft.PackageDataSet dataSet;

    /// <summary>
    /// Also called again with the updated dataSet after a purchase, so it runs repeatedly on a live
    /// popup.
    /// </summary>
    public void onPopupOpen( object _res ) {
        dataSet =  _res as PanelUILeft.PackageDataSet;
        List<PackageSceneInfo> _sceneInfoes = dataSet.res.packageInfo;
        
        if(playSound) {
            playSound = false;
            Singleton<SoundManager>.instance.PlaySound("popup_basic");
            currentSelect = null;
        }

        if(_sceneInfoes.Count > 7) {
            Debug.LogError("invalid package count");
            return;
        }
        sceneInfoes = _sceneInfoes;

        // The group of the first entry selects the definitions, so an empty packageInfo list
        // throws here.
        datas = MasterData.instance.getPackageList(_sceneInfoes[0].group);

        // Assumes there are at least as many characterPanels as definitions.
        for(int i = 0; i < datas.Count; i++) {
            PackageData _data = datas[i];
            setupCharacter(characterPanels[i], _data);
        }

        // On a redraw, makeSelect returns early because the panel is already selected; the main
        // area is then refreshed by makePurchaseComplete when it reaches the selected panel.
        if( currentSelect == null ) {
            makeSelect(characterPanels[0], true);
        }
        else {
            makeSelect(currentSelect, true);
        }

        // Each call replaces the countdown coroutine. On expiry, the package entry is removed from
        // the left UI when both it and dataSet exist, then the close-button path runs, which does
        // nothing while a purchase is in progress.
        StopAllCoroutines();
        StartCoroutine(PanelUIRight.timeCheck(GOHelper.GetUnixTimeAtNow(), _sceneInfoes[0].rmnTime, remainTimeLabel, () => {
            if (EpisodeManager.uiLeft != null && dataSet != null) {
                EpisodeManager.uiLeft.destroyPackage(dataSet);
            }
            onCloseBtn();
        }));
    }

    public void setupCharacter(Transform trans, PackageData data) {
        // purchased is the inverse of being listed: a package still on sale is not purchased.
        bool purchased = !checkExistInfo(data.pg_code);
        string charCode = data.producttype1;
        makePurchaseComplete(trans, charCode, purchased, data);
    }

    public void makePurchaseComplete(Transform trans, string charCode, bool purchased, PackageData data)
    {
        UISprite charImage = trans.Find("IMG_Char").GetComponent<UISprite>();
        BTLabel charNameLabel = trans.Find("TXT_Char_Name").GetComponent<BTLabel>();
        CharInfoData charInfoData = MasterData.instance.GetCharInfoData(charCode);
        GOHelper.SetCharacterIcon(charImage, charInfoData.tier, charCode);
        if(purchased) {
            charImage.color = new Color(0.309f, 0.309f, 0.309f);
            charNameLabel.color = new Color(0.663f, 0.663f, 0.663f);
        }
        else {
            charImage.color = new Color(1f, 1f, 1f);
            charNameLabel.color = new Color(1f, 0.698f, 0.0627f);
        }

        charNameLabel.usingStrTable = false;
        charNameLabel.text = MasterData.instance.getString(charInfoData.getMainCharName());
        trans.Find("IMG_List_BG/IMG_BG_disable").gameObject.SetActive( purchased );
        trans.Find("OBJ_Toggle").gameObject.SetActive(!purchased);
        trans.Find("IMG_Purcharced").gameObject.SetActive(purchased);

        // Keeps the main area in step when the panel being redrawn is the selected one.
        if(currentSelect == trans) {
            refreshMainPanel(data);
        }
    }

    public void makeSelect(Transform trans, bool forceSelect) {
        if(currentSelect == trans) return;
        
        int index = 0;
        int selected = -1;

        // Turns on the toggle mark of the matching panel only and records its index, which picks
        // the definition from datas.
        foreach(Transform _trans in characterPanels) {
            if(_trans == trans) {
                currentSelect = _trans;
                selected = index;
                _trans.Find("OBJ_Toggle/IMG_Togglle_On").gameObject.SetActive(true);
            }
            else {
                _trans.Find("OBJ_Toggle/IMG_Togglle_On").gameObject.SetActive(false);
            }
            index++;
        }

        if(selected == -1) {
            Debug.LogError("can't find character panel.");
            return;
        }

        refreshMainPanel(datas[selected]);
    }

    /// <summary>
    /// Finds the selected panel's position and returns the definition at that index, or null when
    /// nothing is selected.
    /// </summary>
    public PackageData getCurrentData() {
        int index = 0;
        foreach (Transform _trans in characterPanels) {
            if (_trans == currentSelect) return datas[index];
            index++;
        }
        return null;
    }

    public void refreshMainPanel(PackageData data ) {
        bool purchased = !checkExistInfo(data.pg_code);
        string charCode = data.producttype1;
        CharInfoData charInfoData = MasterData.instance.GetCharInfoData(charCode);

        // The Spine character is sorted one above this panel's sorting order so it draws over the
        // panel.
        UIPanel panelAttacherForCharacter = base.GetComponent<UIPanel>();
        int sortingOrderForCharacter = panelAttacherForCharacter.sortingOrder;

        // Only one character instance exists at a time; the old one is destroyed before a new one
        // is made.
        if (character != null) {
            Destroy(character);
            character = null;
        }

        var skeleton = GOHelper.InstantiateCharacter(charCode, spinePoint, Vector3.zero, Vector3.one, sortingOrderForCharacter+1);
        character = skeleton.gameObject;
        // Purchased packages show a near-black IDLE character and hide characterOn; packages on
        // sale show a normally coloured TODAY character.
        if(purchased) {
            characterOn.SetActive(false);
            skeleton.skeleton.SetColor(new Color(0.1f, 0.1f, 0.1f, 1f));
            GOHelper.setCharacterAnimation(skeleton, "IDLE");
        }
        else {
            characterOn.SetActive(true);
            skeleton.skeleton.SetColor(new Color(1f, 1f, 1f, 1f));
            GOHelper.setCharacterAnimation(skeleton, "TODAY");
        }
        enableProduct1.SetActive(!purchased);
        disableProduct1.SetActive(purchased);

        mainNameLabel.text = data.pg_code;
        titleDesc.Format("POP_CHAR_PACKAGE_DESC", MasterData.instance.getString( charCode ));

        // All stars are hidden first because refreshStars only turns stars on.
        foreach (var star in stars) {
            star.gameObject.SetActive(false);
        }
        refreshStars(charInfoData.tier);

        // The same store price fills both the enabled and disabled buttons, and only one of them
        // is active.
        string price = Singleton<Purchaser>.instance.GetPriceWithID(data.pg_code);
        enablePriceLabel.text = price;
        disablePriceLabel.text = price;
        enablePriceBtn.SetActive(!purchased);
        disablePriceBtn.SetActive(purchased);
        product2NameLabel.Format("COM_PRODUCTNM_11", data.chargecount2);
        disableProduct2NameLabel.Format("COM_PRODUCTNM_11", data.chargecount2);
    }

    /// <summary>
    /// Lays out 1 to 5 stars centred on zero, 32 units apart: tier 3 places stars 0, 1 and 2 at 0,
    /// -32 and 32, and tier 4 places stars 0 to 3 at -16, -48, 16 and 48. Any other tier leaves all
    /// stars hidden, and stars must hold at least tier entries.
    /// </summary>
    void refreshStars(int tier) {
        switch (tier) {
            case 1:
                stars[0].gameObject.SetActive(true);
                stars[0].localPosition = Vector3.zero;
                break;
            case 2:
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[0].localPosition = new Vector3(-16, 0, 0);
                stars[1].localPosition = new Vector3(16, 0, 0);
                break;
            case 3:
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);
                stars[0].localPosition = Vector3.zero;
                stars[1].localPosition = new Vector3(-32, 0, 0);
                stars[2].localPosition = new Vector3(32, 0, 0);
                break;
            case 4:
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);
                stars[3].gameObject.SetActive(true);
                stars[0].localPosition = new Vector3(-16, 0, 0);
                stars[1].localPosition = new Vector3(-48, 0, 0);
                stars[2].localPosition = new Vector3(16, 0, 0);
                stars[3].localPosition = new Vector3(48, 0, 0);
                break;
            case 5:
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);
                stars[3].gameObject.SetActive(true);
                stars[4].gameObject.SetActive(true);
                stars[0].localPosition = Vector3.zero;
                stars[1].localPosition = new Vector3(-32, 0, 0);
                stars[2].localPosition = new Vector3(-64, 0, 0);
                stars[3].localPosition = new Vector3(32, 0, 0);
                stars[4].localPosition = new Vector3(64, 0, 0);
                break;
        }

    }

    bool checkExistInfo(string code) {
        foreach (PackageSceneInfo info in sceneInfoes) {
            if (info.code == code) return true;
        }
        return false;
    }

    /// <summary>
    /// Resets state so the next open plays its sound and starts with the first panel selected;
    /// StopAllSound stops every sound, not only this popup's.
    /// </summary>
    public void onPopupClose() {
        if (character != null) {
            UnityEngine.Object.Destroy(character);
            character = null;
        }
        dataSet = null;
        playSound = true;
        Singleton<SoundManager>.instance.StopAllSound();
        
    }

    public void onCloseBtn() {
        // Closing is refused while a purchase is in progress, and this includes the countdown's
        // expiry close.
        if(Singleton<Purchaser>.instance.b_Purchasing) return;

        Singleton<PopupManager>.instance.Close(gameObject, 0f);
        
        
    }

    #region button event
    public void onClickCharacter() {
        // The clicked button is a child of its character panel, so its parent is what makeSelect
        // compares against characterPanels.
        Transform trans = UIButton.current.transform.parent;
        makeSelect(trans, false);
    }
    public void onPurchaseBtn() {
        if(Singleton<Purchaser>.instance.b_Purchasing) return;
        // Opens a confirmation popup; only its confirm callback sends the purchase.
        PopupSystem ps = Singleton<PopupManager>.instance.Open<PopupSystem>();
        ps.Init(SYSTEMPOPUP_TYPE.SYSTEM_OK_CLOSE, false, .3f, () =>
        {
        },
        (ctx) =>
        {
            var _data2 = getCurrentData();
            // Buys the package of the panel that is selected when the purchase is confirmed.
            PopupFirstPackage.sendPackageBuying(_data2.pg_code, res => {
                // An empty or missing list means nothing is left on sale, so the package entry is
                // removed and the popup closes; otherwise the popup is redrawn from the new list.
                if( res.packageInfo == null || res.packageInfo.Count == 0) {
                    if (EpisodeManager.uiLeft != null && dataSet != null) {
                        EpisodeManager.uiLeft.destroyPackage(dataSet);
                    }
                    Singleton<PopupManager>.instance.Close(gameObject, 0f);
                }
                else {
                    dataSet.res.packageInfo = res.packageInfo;
                    onPopupOpen(dataSet);
                }
            });
        });

        ps.SetSystemText("POP_PURCHASE_STR_01");
    } 
    #endregion

    /// <summary>
    /// Builds a fixed list of five on-sale entries in one group, each with an empty image URL and
    /// the same remaining time.
    /// </summary>
    public List<PackageSceneInfo> makeFakeInfo() {
        ToC_packagescene ret = new ToC_packagescene();
        ret.packageInfo = new List<PackageSceneInfo>();

        PackageSceneInfo tmp;
        tmp = new PackageSceneInfo();
        tmp.code = "PG_RJ_01";
        tmp.group = "PG_CHAR_01";
        tmp.imgUrl = string.Empty;
        tmp.rmnTime = 604800;
        ret.packageInfo.Add(tmp);

        tmp = new PackageSceneInfo();
        tmp.code = "PG_CHIMMY_01";
        tmp.group = "PG_CHAR_01";
        tmp.imgUrl = string.Empty;
        tmp.rmnTime = 604800;
        ret.packageInfo.Add(tmp);

        tmp = new PackageSceneInfo();
        tmp.code = "PG_COOKY_01";
        tmp.group = "PG_CHAR_01";
        tmp.imgUrl = string.Empty;
        tmp.rmnTime = 604800;
        ret.packageInfo.Add(tmp);

        tmp = new PackageSceneInfo();
        tmp.code = "PG_KOYA_01";
        tmp.group = "PG_CHAR_01";
        tmp.imgUrl = string.Empty;
        tmp.rmnTime = 604800;
        ret.packageInfo.Add(tmp);

        tmp = new PackageSceneInfo();
        tmp.code = "PG_MANG_01";
        tmp.group = "PG_CHAR_01";
        tmp.imgUrl = string.Empty;
        tmp.rmnTime = 604800;
        ret.packageInfo.Add(tmp);

        return ret.packageInfo;
    }
}
