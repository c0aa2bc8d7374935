/*
 * Manages the left column: the quest button and a list of package purchase buttons. addPackage
 * loads a button prefab named by the package icon and fills in its price or discount and an
 * optional character preview. It stores the button in packageObjs, lays the buttons out again and
 * starts PanelUIRight.timeCheck, which removes the button when its time runs out. A click finds
 * the button's record by its GameObject, asks the server for the package scene and opens the popup
 * named in the package data. Layout puts the i-th record on the child of parent named i, so list
 * order is screen order.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelUILeft : MonoBehaviour
{
    public GameObject questBtn;
    public BadgeEvent obj_QuestNew;
    public Transform parent;

    /// <summary>
    /// Per-button record; res is filled in only when the server answers a click on that button.
    /// </summary>
    public class PackageDataSet
    {
        public GameObject btnObj;
        public PackageData data;
        public PackageInfo info;
        public Coroutine coroutine;
        public ToC_packagescene res;
    }
    List<PackageDataSet> packageObjs = new List<PackageDataSet>();

    /// <summary>
    /// 임무 버튼
    /// </summary>
    public void onQuestBtnClick()
    {
        // Requests quests for the current episode number plus one.
        PopupQuestList.sendEpisodeQuest(GlobalDataManager.UserData.userCurEpisode + 1);
    }

    public void destroyPackages()
    {
        foreach (var obj in packageObjs)
        {
            Destroy(obj.btnObj);
        }
        // Removing every record leaves refreshBtnsPosition with nothing to place.
        packageObjs.Clear();

        refreshBtnsPosition();
    }

    public void destroyPackage(PackageDataSet obj)
    {
        Destroy(obj.btnObj);
        packageObjs.Remove(obj);

        refreshBtnsPosition();
    }

    public void addPackage(PackageData data, PackageInfo info)
    {
        PackageDataSet dataSet = new PackageDataSet();

        // load and instanitate;
        GameObject source = Singleton<ResourceManager>.instance.Load<GameObject>("PackageBtns", data.icon);
        dataSet.btnObj = Singleton<ResourceManager>.instance.Instantiate(source, EpisodeManager.uiLeft.transform, false, false);
        dataSet.data = data;
        dataSet.info = info;

        UIButton button = dataSet.btnObj.GetComponent<UIButton>();
        button.onClick.Add(new EventDelegate(onPackageClick));
        // 시간
        BTLabel timeLabel = dataSet.btnObj.transform.Find("Time/txt").GetComponent<BTLabel>();
        // This label is handed to the countdown; in price mode it becomes null, so the countdown
        // keeps the price text but still removes the button when time ends.
        BTLabel timeLabelOrg = timeLabel;
        if (data.icondisplay == "PRICE")
        {
            // 가격으로 교체
            string priceWithID = Singleton<Purchaser>.instance.GetPriceWithID(info.code);
            timeLabel.text = priceWithID;
            timeLabelOrg = null;
        }

        // 할인 퍼센트
        if (data.discountpoint <= 0) dataSet.btnObj.transform.Find("Sale/Badge").gameObject.SetActive(false);
        else
        {
            // A discount of 20, for example, shows "20%" as plain text rather than a string table
            // key.
            var saleLabel = dataSet.btnObj.transform.Find("Sale/Badge/Per").GetComponent<BTLabel>();
            saleLabel.usingStrTable = false;
            saleLabel.text = string.Format("{0}%", data.discountpoint);
        }

        // packageType별로 자투리 추가 처리
        if (info.packageType == "CHAR") // 캐릭터
        {
            // Every character slot is hidden first so exactly one is shown afterwards.
            Transform charRoot = dataSet.btnObj.transform.Find("Spine_Cha");
            foreach (Transform t in charRoot)
                t.gameObject.SetActive(false);

            // 번들 처리
            // 캐릭터 중 1명을 무작위로 고름
            if (info.characters != null)
            {
                // Picks one bundled character at random. The slot name is the first four
                // characters of its name upper-cased; for example "abcd_01" picks "ABCD". This
                // needs a non-empty array, names of at least four characters and a matching slot.
                int randomIndex = Random.Range(0, info.characters.Length);
                var charName = info.characters[randomIndex];

                string name = charName.Substring(0, 4);
                Transform target = charRoot.Find(name.ToUpper());
                target.gameObject.SetActive(true);

                GOHelper.InstantiateCharacter(charName, target, Vector3.zero, Vector3.one, 260);
            }
        }

        // Adding before the refresh gives the new button the next free position.
        packageObjs.Add(dataSet);
        refreshBtnsPosition();

        // 시간 쓰레드
        StartCoroutine(PanelUIRight.timeCheck(GOHelper.GetUnixTimeAtNow(), info.rmnTime, timeLabelOrg, () =>
        {
            // Runs when the countdown started with the package's remaining time ends, and removes
            // this button.
            destroyPackage(dataSet);
        }));
    }

    /// <summary>
    /// Linear search by reference; returns null when no record owns the object.
    /// </summary>
    public PackageDataSet findPackageDataSet(GameObject obj)
    {
        foreach (var item in packageObjs)
        {
            if (item.btnObj == obj)
            {
                return item;
            }
        }

        return null;
    }

    public void enablePackageAnim()
    {
        foreach (var obj in packageObjs)
        {
            var animator = obj.btnObj.GetComponent<Animator>();

            // Only animators that are present and currently disabled are switched on.
            if( animator != null && !animator.enabled)
            {
                animator.enabled = true;
            }
        }
    }

    public void onPackageClick()
    {
        // UIButton.current is the button whose click is being handled, which ties this shared
        // handler to one record.
        var packageDataSet = findPackageDataSet(UIButton.current.gameObject);
        if (packageDataSet == null)
        {
            Debug.LogError("can't find package data set.");
            return;
        }

        // 패키지 팝업 요청한다.
        var req = new ToS_packagescene();
        req.packageType = packageDataSet.info.packageType;
        Singleton<NetworkManager>.instance.sendPacket(req, (ToC_Base _res) =>
        {
            var res = _res as ToC_packagescene;
            // The server reply is kept on the record, and the record itself is passed to the
            // popup.
            packageDataSet.res = res;

            Singleton<PopupManager>.instance.Open(packageDataSet.data.ui, packageDataSet);
        });
    }

    /// <summary>
    /// 버튼들 다시 위치를 바꾼다.
    /// </summary>
    public void refreshBtnsPosition()
    {
        // parent needs children named "0", "1" and so on, one per button; world position is copied
        // from each.
        for (int i=0;i < packageObjs.Count;i++)
        {
            var point = parent.Find(i.ToString());
            packageObjs[i].btnObj.transform.position = point.position;
        }
    }
}
