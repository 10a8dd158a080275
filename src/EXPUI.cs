/*
 * Shows a popup form that lets the player enter the crystal level once per calendar day, with
 * further entries granted through a rewarded ad. Init waits for UIManager, loads a Spine partner
 * character from NPC data, hooks the check button to StartCrystalLevel and hides the form. Appear
 * and DisAppear run fades that copy the TweenAlpha value onto the partner skeleton. SetLang fills
 * the texts and calls SetInfo, which reads LevelRemaining and LastEnterLevelTime to set the button
 * state that StartCrystalLevel then acts on.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class EXPUI : BaseForm
{

    //===========================================================
    // - public
    //===========================================================
    [SerializeField]
    UILabel Limit1Num;
    [SerializeField]
    UILabel Limit2Num;
    [SerializeField]
    GameObject PartnerCH;
    [SerializeField]
    GameObject CheckBtn;
    [SerializeField]
    UILabel[] LabelArray;
    [SerializeField]
    UILabel content;

    //===========================================================
    // - Private
    //===========================================================
    TweenAlpha TAlpha;
    SKAnimController PartnerSK;
    SZUIRenderQueue PartnerRQ;
    Msg_LoadingUI LoadingUI;
    UIButton CBtn;
    [SerializeField]
    GameObject MainCam;
    [SerializeField]
    GameObject Msg_LoadingUI;

    List<baseNpc> NpcData;
    
    private static Action<bool> RewardWatchFinished;
    // Delegates
    private static Action<string> PlayerWatchADInterrupt;

    void Start()
    {
        Timing.RunCoroutine(Init());
    }

    /// <summary>
    /// Polls every 0.2 s until UIManager exists and reports IsInit, because the setup below reads
    /// its data.
    /// </summary>
    IEnumerator<float> Init()
    {
        while (UIManager.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        while (!UIManager.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        NpcData = DataManager_Super.Instance.GetGameData<baseNpc>();

        int _id = 130000;
        // The NPC data must hold an entry with this id, since FindIndex returns -1 otherwise and
        // the skeleton lookups below would fail.
        int _idx = NpcData.FindIndex(X => X.id == _id);

        TAlpha = GetComponent<TweenAlpha>();
        LoadingUI = Msg_LoadingUI.GetComponent<Msg_LoadingUI>();
        CBtn = CheckBtn.GetComponent<UIButton>();

        // skeleton holds the folder, file prefix and skin. For { "A", "B", "C" } the path is
        // "SpineModules/Monster/A/B_SkeletonData" and the skin is "C".
        string _path = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/Monster/", NpcData[_idx].skeleton[0], NpcData[_idx].skeleton[1]);
        Spine.Unity.SkeletonDataAsset _skData = Resources.Load<Spine.Unity.SkeletonDataAsset>(_path);
        PartnerSK = PartnerCH.GetComponent<SKAnimController>();
        PartnerRQ = PartnerCH.GetComponent<SZUIRenderQueue>();
        PartnerSK.SetSkeleton(_skData, NpcData[_idx].skeleton[2]);
        PartnerSK.SetAnim("Idle", true);
        PartnerCH.SetActive(false);

        content = transform.Find("Content").GetComponent<UILabel>();

        IsInit = true;
        transform.Find("CheckBtn").gameObject.AddComponent<KFBtn>().onClick = StartCrystalLevel;
        // The form starts hidden and is shown by Appear.
        gameObject.SetActive(false);
    }

    public override void Appear()
    {
        // IsShow is true only while a fade coroutine runs, so a call during a fade is dropped.
        // DisAppear uses the same guard.
        if (IsShow) return;
        Timing.RunCoroutine(CheckToAppear());
    }

    IEnumerator<float> CheckToAppear()
    {
        IsShow = true;
        gameObject.SetActive(true);
        PartnerRQ.renderQueue = 2501;
        SetLang();
        TAlpha.PlayForward();
        var skeleton = PartnerSK.SKAnim.skeleton;
        PartnerCH.SetActive(true);
        PartnerSK.SetAnim("Idle", true);
        UIManager.Instance.ScreenBlurEffect.SetActive(true);
        // Every 0.02 s the widget tween value is copied to the skeleton alpha, until the tween
        // component stops being active and enabled. The alpha is then pinned to the end value.
        while (TAlpha.isActiveAndEnabled)
        {
            skeleton.A = TAlpha.value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        skeleton.A = 1f;
        IsShow = false;
    }

    public override void DisAppear()
    {
        if (IsShow) return;
        Timing.RunCoroutine(CheckToDisAppear());
    }

    IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;
        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        TAlpha.PlayReverse();
        var skeleton = PartnerSK.SKAnim.skeleton;
        while (TAlpha.isActiveAndEnabled)
        {
            skeleton.A = TAlpha.value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        skeleton.A = 0;
        PartnerCH.SetActive(false);
        gameObject.SetActive(false);
        IsShow = false;
        BattleManager.Instance.AllHerosIdle();
    }

    public override void SetLang()
    {
        LabelArray[0].text = MainInfo.GetLang("ui_010003");
        LabelArray[1].text = MainInfo.GetLang("ui_010010");
        LabelArray[2].text = MainInfo.GetLang("common_000012");
        // Both numbers come from the previous round. With round 5 and
        // gold_dungeon_drop_rate_rebirth of 100, the message gets 4 and 400.
        content.text = string.Format(MainInfo.GetLang("msg_000053"), PlayerSave.Instance.Info.round - 1, (PlayerSave.Instance.Info.round - 1) * MainInfo.Instance.Parameter["gold_dungeon_drop_rate_rebirth"]);
        SetInfo();
    }

    public override void SetInfo()
    {
        var _watchVideo = transform.Find("WatchVideo").gameObject;
        DateTime _dt = DateTime.Now;
        // Compares calendar dates only. A current date earlier than the saved entry date shows 0
        // and hides the button and the video hint.
        if (_dt.Date < PlayerSave.Instance.Info.LastEnterLevelTime.Date)
        {
            Limit1Num.text = string.Format("{0}", 0);
            CheckBtn.SetActive(false);
            _watchVideo.SetActive(false);
        }
        else if (System.DateTime.Now.Date == PlayerSave.Instance.Info.LastEnterLevelTime.Date)
        {
            //已領取時的顯示狀態
            bool _isDone = PlayerSave.Instance.Info.LevelRemaining > 0;

            Limit1Num.text = PlayerSave.Instance.Info.LevelRemaining.ToString();
            // On the same day, a positive count shows the "Btn_OK" sprite. At zero, "Btn_AD" and
            // the msg_000017 hint appear, and StartCrystalLevel takes the ad path.
            CheckBtn.GetComponent<UISprite>().spriteName = !_isDone ? "Btn_AD" : "Btn_OK";
            _watchVideo.SetActive(!_isDone);

            if (!_isDone)
            {
                _watchVideo.GetComponent<UILabel>().text = MainInfo.GetLang("msg_000017");
            }

            CheckBtn.SetActive(true);
        }
        else
        {
            // A later day grants one entry again. The count is reset when SetInfo runs, not at
            // midnight.
            PlayerSave.Instance.Info.LevelRemaining = 1;
            Limit1Num.text = PlayerSave.Instance.Info.LevelRemaining.ToString();
            CheckBtn.SetActive(true);
            _watchVideo.SetActive(false);
        }

    }

    public void StartCrystalLevel()
    {
        if (PlayerSave.Instance.Info.miles % 1 == 0)
        {
            BattleManager.Instance.MsgBarController.ShowMsgBar(new string[] { MainInfo.GetLang("msg_000028") });
        }
        else
        {
            // A free entry decrements the count and stamps the time that SetInfo compares by date.
            if (PlayerSave.Instance.Info.LevelRemaining > 0)
            {
                PlayerSave.Instance.Info.LevelRemaining--;
                PlayerSave.Instance.Info.LastEnterLevelTime = DateTime.Now;
                UIManager.Instance.CloseAllForm();
                BattleManager.Instance.StartCrystalLevel();

            }
            else
            {
                // Ad entries change neither LevelRemaining nor LastEnterLevelTime. The level
                // starts only when the callback reports a reward, and the failure message is
                // ignored.
                GoogleMobileAdsManager.ShowAd((bool _rwd) =>
                {
                    if (_rwd)
                    {
                        UIManager.Instance.CloseAllForm();
                        BattleManager.Instance.StartCrystalLevel();
                    }
                }, (string _msg) =>
                {
                });
            }
        }
        
    }
}
