/*
 * Builds the achievement list panel. Once the UI manager reports ready, it clones a template row
 * for each achievement record and then hides itself. SetInfo(int) refreshes each row's bar, reward
 * button and progress numbers from the player's saved progress and from the tier records that
 * share the achievement's content id. Appear and DisAppear run fade coroutines and use IsShow as a
 * busy flag, so a call made during a fade is ignored. Row names encode the row index, which the
 * button handlers parse back. An exclamation mark on a main-screen button is cached and switched
 * on when rewards become claimable.
 */
using MEC;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class AchieveUI : BaseForm
{
    [SerializeField]
    private GameObject  EX_Achieve;             //成就範例物件

    [SerializeField]
    private UIGrid      Grid;                   //成就物件的 Grid

    [SerializeField]
    private BoxCollider CloseBtn;               //關閉按鈕

    /// <summary>
    /// Both data lists stay null until Init loads them, and SetInfo() returns early while
    /// AchievementData is null.
    /// </summary>
    private List<baseAchievement>       AchievementData         ;   //Data : Achievement
    private List<baseAchievementContent>AchievementContentData  ;   //Data : AchievementContent
    /// <summary>
    /// Achieves[i], AchievementData[i] and PlayerSave achieve[i] all describe the same achievement,
    /// so every loop here indexes them by the same position.
    /// </summary>
    private List<GameObject>            Achieves                ;   //成就物件陣列

    //有新獲得獎勵的提醒 : 按鈕
    private Transform _parentBtn    ;
    //有新獲得獎勵的提醒 : 驚嘆號
    private Transform _promptObj    ;

    #region MonoBehaviour
    /// <summary>
    /// Init
    /// </summary>
    private void Start()
    {
        Timing.RunCoroutine(Init());
    }
    #endregion

    #region Init and Set
    /// <summary>
    /// 初始化成就資訊
    /// </summary>
    private IEnumerator<float> Init()
    {
        //讀取成就資料
        IsInit = false;

        // Polls every 0.2 s, first until the UIManager singleton exists and then until it reports
        // IsInit, so rows are built only after the UI manager has finished initializing.
        while (UIManager.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        while (!UIManager.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
                
        AchievementData         = DataManager_Super.Instance.GetGameData<baseAchievement>();
        AchievementContentData  = DataManager_Super.Instance.GetGameData<baseAchievementContent>();

        Achieves = new List<GameObject>();

        GameObject Obj = null;
        for (int i = 0; i < AchievementData.Count; i++)
        {
            Obj = Instantiate(EX_Achieve);          //實例化物件

            Obj.SetActive(true);                    //場景上物件為非啟用狀態,若是透過實例化進來的就自動轉為啟用狀態,所以需手動調整啟用狀態
            // Each clone is reparented beside the template so the Grid lays it out. Local scale is
            // reset because assigning transform.parent keeps the world scale.
            Obj.transform.parent = EX_Achieve.transform.parent;
            Obj.transform.localScale = Vector3.one;
            // A row gets "Achieve" plus a two-digit index, so row 5 is named "Achieve05".
            // GetReward and ShareAchieve read the index back from characters 7–8 of this name,
            // which fits indexes 0 through 99.
            Obj.transform.name = "Achieve" + i.ToString("D2");

            //設定圖示
            Obj.transform.Find("Icon").GetComponent<UISprite>().spriteName = AchievementData[i].icon_sprite;

            Achieves.Add(Obj);
        }

        Grid.Reposition();

        InitPrompt();

        IsInit = true;
        // The panel stays hidden once built; Appear reactivates it.
        gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// 初始化驚嘆號
    /// </summary>
    private void InitPrompt()
    {
        _parentBtn = GameObject.Find("Achievement").transform;
        _promptObj = _parentBtn.Find("NewItemPrompt");

        // Restores the prompt state from the cache, which SetPrompt writes on every change.
        SetPrompt(MainManager.Instance.MainCacheData.GetBool("AchievementPrompt"));
    }

    /// <summary>
    /// 按鈕動畫 Open
    /// </summary>
    public override void Appear()
    {
        // IsShow is true only while a fade coroutine runs, so a call during a fade is dropped, not
        // queued.
        if (IsShow)
        {
            return;
        }

        Timing.RunCoroutine(CheckToAppear());
    }

    /// <summary>
    /// 按鈕動畫 Open一半時,畫面模糊漸現
    /// </summary>
    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;
        gameObject.SetActive(true);
        SetLang();

        // Checks every 0.05 s while the tween component is still active and enabled, and turns the
        // screen blur on once alpha reaches 0.2.
        GetComponent<TweenAlpha>().PlayForward();
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.05f);
            if (GetComponent<TweenAlpha>().value >= 0.2f)
            {
                UIManager.Instance.ScreenBlurEffect.SetActive(true);
            }
        }

        // Opening the panel clears the new-reward prompt.
        SetPrompt(false);
        IsShow = false;
    }

    /// <summary>
    /// 按鈕動畫 Close
    /// </summary>
    public override void DisAppear()
    {
        if (IsShow)
        {
            return;
        }

        Timing.RunCoroutine(CheckToDisAppear());
    }

    /// <summary>
    /// 關閉畫面模糊後,播放按鈕動畫 Close
    /// </summary>
    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;
        // The blur is switched off before the fade-out starts, which is the reverse of the opening
        // order.
        UIManager.Instance.ScreenBlurEffect.SetActive(false);

        GetComponent<TweenAlpha>().PlayReverse();
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        gameObject.SetActive(false);
        IsShow = false;
    }

    /// <summary>
    /// 設定成就文字
    /// </summary>
    public override void SetLang()
    {
        // Writes each row's localized text, then calls SetInfo so opening the panel also refreshes
        // all progress.
        for (int i = 0; i < AchievementData.Count; i++)
        {
            Achieves[i].transform.Find("Doc").GetComponent<UILabel>().text = MainInfo.GetLang(AchievementData[i].content);
        }

        SetInfo();
    }

    /// <summary>
    /// 設定成就資訊
    /// </summary>
    public override void SetInfo()
    {
        if(AchievementData == null)
        {
            return;
        }

        for (int i = 0; i < AchievementData.Count; i++)
        {
            SetInfo(i);
        }
    }

    /// <summary>
    /// 設定成就資訊
    /// </summary>
    /// <param name="Idx">編號</param>
    /// <return>是否能領獎勵</return>
    private bool SetInfo(int Idx)
    {
        // Returns true only in the branch where the next tier's requirement is met and its reward
        // can be claimed.
        bool Ret_bool = false;

        int LvTemp = -1;
        SuperBigNum AchieveVal_sBigNum = new SuperBigNum();                             //玩家在此成就的目前紀錄
        SuperBigNum NextLvVal_sBigNum = new SuperBigNum();                              //玩家在此成就下級領獎的需求

        // getRewardLv counts the tiers already claimed and also serves as the index in DataList of
        // the next tier to claim.
        LvTemp              = PlayerSave.Instance.Info.achieve[Idx].getRewardLv;        //玩家目前此成就的領獎狀態
        AchieveVal_sBigNum  = PlayerSave.Instance.Info.achieve[Idx].val;                //玩家目前此成就的累積完成次數

        if (Idx >= AchievementData.Count)
        {
            return Ret_bool;
        }

        // DataList keeps the tiers in content-data order, and position n is tier n.
        List<baseAchievementContent> DataList = AchievementContentData.FindAll(X => X.id == AchievementData[Idx].AchievementContent_id);    //尋找屬於這成就的分層設置

        // When every tier is claimed there is no next requirement, so it is set to zero.
        if (LvTemp >= DataList.Count)
        {
            NextLvVal_sBigNum = new SuperBigNum(0, 0);
        }
        else
        {
            baseAchievementContent Element = DataList[LvTemp];

            NextLvVal_sBigNum = new SuperBigNum(Element.count, DataList[LvTemp].unit);
            NextLvVal_sBigNum.RefreshMetric();
        }

        GameObject BarObj = Achieves[Idx].transform.Find("Bar").gameObject;                     //Bar Object
        GameObject Reward = Achieves[Idx].transform.Find("RewardIcon").gameObject;              //讓玩家領取獎勵的按鈕 Object
        GameObject VarObj = Achieves[Idx].transform.Find("Vals").gameObject;                    //Bar上方的數值區 Object
        UISprite BGImg1 = Achieves[Idx].transform.Find("BG2").GetComponent<UISprite>();         //Bar Fillsprite Image
        UISprite BGImg2 = Achieves[Idx].transform.Find("BG3").GetComponent<UISprite>();         //已達成了的顏色 Image

        float BgImg2_Alpha_temp = 0;

        // There are three display states. All tiers claimed shows a full bar, completion text and
        // an opaque overlay. A reached tier shows a full bar and the reward button, and returns
        // true. Otherwise the row shows partial progress.
        if (LvTemp == DataList.Count)
        {
            BarObj.SetActive(true);
            BarObj.GetComponentInChildren<UILabel>().text = MainInfo.GetLang("ui_008999");
            Reward.SetActive(false);
            DOTween.To(() => BGImg1.fillAmount, x => BGImg1.fillAmount = x, 1, 0.5f);
            BGImg2.color = new Color(1, 1, 1, 1);
            VarObj.SetActive(false);
        }
        else if (AchieveVal_sBigNum >= NextLvVal_sBigNum)
        {
            BarObj.SetActive(true);
            BarObj.GetComponentInChildren<UILabel>().text = MainInfo.GetLang("common_000017");
            Reward.SetActive(true);
            DOTween.To(() => BGImg1.fillAmount, x => BGImg1.fillAmount = x, 1, 0.5f);
            // The overlay alpha is the share of tiers already claimed; for example, 2 of 4 tiers
            // gives 0.5.
            BgImg2_Alpha_temp = (float)LvTemp / DataList.Count;
            BGImg2.color = new Color(1, 1, 1, BgImg2_Alpha_temp);
            VarObj.SetActive(false);

            Ret_bool = true;
        }
        else
        {
            BarObj.SetActive(false);
            Reward.SetActive(false);
            // The fill is the current value divided by the requirement; for example, 30 of 100
            // animates to 0.3 over 2 s. Results above 1 are capped.
            BgImg2_Alpha_temp = AchieveVal_sBigNum / NextLvVal_sBigNum;
            if(BgImg2_Alpha_temp > 1)
            {
                BgImg2_Alpha_temp = 1;
            }
            DOTween.To(() => BGImg1.fillAmount, x => BGImg1.fillAmount = x, BgImg2_Alpha_temp, 2);
            BgImg2_Alpha_temp = (float)LvTemp / DataList.Count;
            BGImg2.color = new Color(1, 1, 1, BgImg2_Alpha_temp);
            VarObj.SetActive(true);
            VarObj.GetComponent<UITable>().Reposition();
            // Shows the values as, for example, "30" and "/100".
            GeneralUtility.GetTypeInChildren<UILabel>(Achieves[Idx].transform, "Val1").text = AchieveVal_sBigNum.ToString(0);
            GeneralUtility.GetTypeInChildren<UILabel>(Achieves[Idx].transform, "Val2").text = "/" + NextLvVal_sBigNum.ToString(0);
        }

        return Ret_bool;
    }
    #endregion

    #region UI Event Function
    /// <summary>
    /// 領取成就獎勵
    /// </summary>
    /// <param name="btnName">按鈕名稱</param>
    public void GetReward(string btnName)
    {
        int tempVal = 0;
        // Parses the row index from a name that follows Init's scheme: "Achieve05" gives
        // Substring(7, 2) = "05", which parses to 5.
        tempVal = int.Parse(btnName.Substring(7, 2));

        int LvTemp = -1;
        SuperBigNum AchieveVal_sBigNum = new SuperBigNum();                             //玩家在此成就的目前紀錄
        SuperBigNum NextLvVal_sBigNum = new SuperBigNum();                              //玩家在此成就下級領獎的需求

        LvTemp              = PlayerSave.Instance.Info.achieve[tempVal].getRewardLv;        //玩家目前此成就的領獎狀態
        AchieveVal_sBigNum  = PlayerSave.Instance.Info.achieve[tempVal].val;                //玩家目前此成就的累積完成次數

        List<baseAchievementContent> DataList = AchievementContentData.FindAll(X => X.id == AchievementData[tempVal].AchievementContent_id);    //尋找屬於這成就的分層設置
        
        NextLvVal_sBigNum = new SuperBigNum(DataList[LvTemp].count, DataList[LvTemp].unit);

        // Claims only while tiers remain and the value meets the requirement. The gold is added
        // and the level advanced, so the SetInfo call below shows the next tier.
        if (LvTemp < DataList.Count && AchieveVal_sBigNum >= NextLvVal_sBigNum)
        {
            //發送獎勵
            PlayerSave.Instance.AddGold(DataList[LvTemp].reward_count);

            //玩家成就進度更改
            PlayerSave.Instance.Info.achieve[tempVal].getRewardLv += 1;
        }

        //重新Set行為
        SetInfo(tempVal);

        //獎勵展示演出
        GeneralUtility.GetTypeInChildren<ParticleSystem>(Achieves[tempVal].transform, "Feedback").Play();

        //播放獎勵領取的提示
        UIManager.Instance.AppearForm(FormType.Msg_GetAchieve, AppearType.OnlyAppear, tempVal);

        //統計事件 : 完成成就
        AnalyticsManager.instance.SendEvent(E_AnalyticsType.ACHIEVEMENT, new Dictionary<string, object>()
        {
            {((AchieveEnum)tempVal).ToString(), LvTemp }
        });
    }

    /// <summary>
    /// 分享成就
    /// </summary>
    /// <param name="btnName">按鈕名稱</param>
    public void ShareAchieve(string btnName)
    {
        int tempVal = 0;
        tempVal = int.Parse(btnName.Substring(7, 2));
        // Sharing is refused while a reward is waiting or before any tier has been claimed. The
        // preview receives the last claimed tier, getRewardLv - 1.
        if(Achieves[tempVal].transform.Find("RewardIcon").gameObject.activeSelf || PlayerSave.Instance.Info.achieve[tempVal].getRewardLv == 0)
        {
            return;
        }
        UIManager.Instance.AppearForm(FormType.Msg_ScreenshotPreview, AppearType.OnlyAppear, tempVal, PlayerSave.Instance.Info.achieve[tempVal].getRewardLv -1, MainInfo.GetLang(AchievementData[tempVal].title), MainInfo.GetLang(AchievementData[tempVal].content));
    }
    #endregion

    #region Update 內容
    /// <summary>
    /// 外部更新,呼叫PlayerSava傳來的資訊
    /// </summary>
    public override void SetUpdataVal()
    {
        // Refreshes only while the panel is inactive. FormVal[0] carries the achievement index
        // from the caller.
        if (gameObject.activeSelf)
        {
            return;
        }

        bool Achieve_getPrompt = SetInfo((int)FormVal[0]);

        // Equivalent to Achieve_getPrompt || the prompt is already shown, so once shown the prompt
        // stays on until Appear clears it.
        bool ButtonPrompt_active = Achieve_getPrompt || !Achieve_getPrompt && _promptObj.gameObject.activeSelf;

        SetPrompt(ButtonPrompt_active);
    }

    /// <summary>
    /// 控制驚嘆號開關
    /// </summary>
    /// <param name="_active"></param>
    public void SetPrompt(bool _active)
    {
        _promptObj.gameObject.SetActive(_active);
        // Caching the state lets InitPrompt restore it on the next start.
        MainManager.Instance.MainCacheData.SetBool("AchievementPrompt", _active);
    }
    #endregion
}
