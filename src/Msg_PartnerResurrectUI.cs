/*
 * Resurrect dialog for a dead partner, indexed by FormVal[0] into BattleManager's partner list and
 * the kind-2 character and NPC data. On showing, it starts a timer coroutine that prints the
 * partner's remaining dead time and refreshes the gold cost, then fades in with the partner
 * playing its Die animation. The player can pay the cost in gold to resurrect at once, watch a
 * rewarded ad that resurrects only if the ad reports a reward, or cancel. The ad and cancel
 * buttons share the IsActive and IsCancel flags checked by _CheckAdResurrect, and _uiShowing stops
 * the timer loop when DisAppear clears it.
 */
using MEC;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class Msg_PartnerResurrectUI : BaseForm
{
    [SerializeField]
    UILabel Name,
            Time,
            NeedCost;
    [SerializeField]
    UILabel[] LabelArray;
    [SerializeField]
    GameObject PartnerCH,
               AdCheckBtn,
               GoldCheckBtn,
               ExitBtn;
    [SerializeField]
    UILabel description;
    [SerializeField]
    GameObject MainCam;

    List<baseCharacter> CharacterData;
    List<baseNpc> NpcData;

    public int GetParnterInstanceID
    {
        get { return CharacterData[(int)FormVal[0]].instance_id; }
    }

    /// <summary>
    /// _idx is -1 until the first showing copies FormVal[0] into it; _cost is the gold price,
    /// recomputed from the remaining timer.
    /// </summary>
    [HideInInspector]
    int _idx = -1,
        _cost;
    [HideInInspector]
    bool _uiShowing,
         IsCancel,
         IsActive;

    private void Start()
    {
        Timing.RunCoroutine(Init());
    }

    private IEnumerator<float> Init()
    {
        IsInit = false;
        while (UIManager.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        while (!UIManager.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        CharacterData = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", 2);
        NpcData = DataManager_Super.Instance.GetGameDataGroupByKey<baseNpc>("kind", 2);
        PartnerCH.SetActive(false);
        IsInit = true;
        gameObject.SetActive(false);
    }

    public override void Appear()
    {
        if (IsShow)
        {
            return;
        }
        Timing.RunCoroutine(CheckToAppear());
    }

    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;
        gameObject.SetActive(true);
        // _idx is set before the timer and SetLang start, since both index with it.
        _idx = (int)FormVal[0];
        // Besides the _uiShowing flag, the timer coroutine is also bound to this GameObject
        // through MEC's CancelWith.
        Timing.RunCoroutine(UpdateTimerView().CancelWith(gameObject));
        // The cost is computed from the whole seconds left on the partner's DeadCDTimer; the cast
        // drops any fraction.
        _cost = FormulaUtility.PartnerResurrectCost((int)BattleManager.Instance.PartnerList[_idx].DeadCDTimer.TimeLeft.TotalSeconds);
        SetLang();
        GetComponent<TweenAlpha>().PlayForward();
        Spine.Skeleton skeleton = PartnerCH.GetComponent<SkeletonAnimation>().skeleton;
        PartnerCH.SetActive(true);
        // This overrides the Idle animation that SetLang just set, so the partner is shown in its
        // Die animation.
        PartnerCH.GetComponent<SKAnimController>().SetAnim("Die",true,1f);
        UIManager.Instance.ScreenBlurEffect.SetActive(true);
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            skeleton.a = GetComponent<TweenAlpha>().value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        skeleton.a = 1f;
        IsShow = false;
    }

    public override void DisAppear()
    {
        if (IsShow)
        {
            return;
        }
        // Clearing _uiShowing ends the timer loop on its next pass.
        _uiShowing = false;
        Timing.RunCoroutine(CheckToDisAppear());
    }

    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;
        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        GetComponent<TweenAlpha>().PlayReverse();
        // Buttons hidden during an ad are restored here, so the next showing starts with all three
        // visible.
        AdCheckBtn.SetActive(true);
        GoldCheckBtn.SetActive(true);
        ExitBtn.SetActive(true);
        Spine.Skeleton skeleton = PartnerCH.GetComponent<SkeletonAnimation>().skeleton;
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            skeleton.a = GetComponent<TweenAlpha>().value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        skeleton.a = 0f;
        PartnerCH.SetActive(false);
        gameObject.SetActive(false);
        IsShow = false;
    }

    public override void SetLang()
    {
        LabelArray[0].text = MainInfo.GetLang("ui_900010");
        LabelArray[1].text = MainInfo.GetLang("ui_900008");
        LabelArray[2].text = MainInfo.GetLang("common_000035");
        LabelArray[3].text = MainInfo.GetLang("ui_900011");
        LabelArray[4].text = MainInfo.GetLang("ui_900001");
        LabelArray[5].text = MainInfo.GetLang("ui_900001");
        // Clears any ad message left from a previous showing.
        description.text = string.Empty;

        Name.text = MainInfo.GetLang(NpcData[_idx].name[3]);
        {
            SkeletonDataAsset skeletonData = Resources.Load<SkeletonDataAsset>("SpineModules/Hero/" + NpcData[_idx].skeleton[0] + "/" + NpcData[_idx].skeleton[1] + "_SkeletonData");
            PartnerCH.GetComponent<SKAnimController>().SetSkeleton(skeletonData, NpcData[_idx].skeleton[2], 5);
            PartnerCH.GetComponent<SKAnimController>().SetAnim("Idle",true,1f);
            {
                PartnerCH.transform.localPosition = new Vector3(CharacterData[_idx].spine_x, CharacterData[_idx].spine_y);
                NeedCost.text = _cost.ToString();
            }
        }
    }

    /// <summary>
    /// Cancel is ignored once the ad button has been pressed.
    /// </summary>
    public void CancelBtn()
    {
        if (IsActive)
        {
            return;
        }
        IsCancel = true;
        Timing.RunCoroutine(_CheckAdResurrect());
    }

    public void SeeADToResurrectU()
    {
        if (IsCancel)
        {
            return;
        }
        IsActive = true;
        Timing.RunCoroutine(_CheckAdResurrect());
    }

    /// <summary>
    /// With both flags set it stops without changing them. Otherwise, after 0.02 s, cancel closes
    /// the form, and the ad path hides all buttons and waits for one of the two callbacks.
    /// </summary>
    private IEnumerator<float> _CheckAdResurrect()
    {
        if (IsCancel && IsActive)
        {
            yield break;
        }
        yield return Timing.WaitForSeconds(0.02f);
        if (IsCancel)
        {
            IsCancel = IsActive = false;
            UIManager.Instance.CloseForm();
            yield break;
        }
        if (IsActive)
        {
            description.text = "Loading...";
            AdCheckBtn.SetActive(false);
            GoldCheckBtn.SetActive(false);
            ExitBtn.SetActive(false);
            //run ads
            GoogleMobileAdsManager.ShowAd(
                (bool _rwd) => //User Earn Reward != error 會觸發
                {
                    // The form closes after any completed ad; the partner is resurrected only when
                    // _rwd is true.
                    IsCancel = IsActive = false;
                    if (_rwd)
                    {
                        BattleManager.Instance.PartnerList[_idx].Resurrect();
                    }
                    description.text = string.Empty;
                    UIManager.Instance.CloseForm();
                },
                (string _str) => //廣告失敗Event
                {
                    IsCancel = IsActive = false;
                    // Failure leaves the form open with the message, or msg_000038 when it is
                    // null, and brings back all three buttons for another try.
                    description.text = (null == _str) ? MainInfo.GetLang("msg_000038") : _str;
                    AdCheckBtn.SetActive(true);
                    GoldCheckBtn.SetActive(true);
                    ExitBtn.SetActive(true);
                });
            yield break;
        }
    }

    /// <summary>
    /// Refreshes the gold display and returns if gold is short. Otherwise it spends _cost and
    /// animates that amount from the gold icon to the lock under this partner's level-up button in
    /// side menu 1, then resurrects and closes. This path does not use the IsActive and IsCancel
    /// flags.
    /// </summary>
    public void PayCocoToResurrectU()
    {
        BattleManager.Instance.MoneyController.ShowGold();
        if (!PlayerSave.Instance.IsGoldEnough(_cost)) return;
        PlayerSave.Instance.UseGold(_cost);
        BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, 0.8f, _cost, BattleManager.Instance.MoneyController.GoldPicTrans, SideManager.Instance.GetMenu(1).GetComponent<SidePartner>().PartnerBtnTrans(_idx).Find("PartnerLevelUpBtn").Find("lock"), () => { });
        BattleManager.Instance.PartnerList[_idx].Resurrect();
        UIManager.Instance.CloseForm();
    }
    /// <summary>
    /// Every 0.2 s rewrites the HH:MM:SS label. The cost is recomputed only when TotalSeconds
    /// modulo partner_dead_gold_param falls within the last second of a period. With a parameter of
    /// 60 and 125.5 s left, 125.5 % 60 = 5.5, so the cost is kept; at 119.4 s, 59.4 &gt; 59, so it
    /// is refreshed.
    /// </summary>
    private IEnumerator<float> UpdateTimerView()
    {
        _uiShowing = true;
        while (_uiShowing)
        {
            Time.text = string.Format("{0:D2}:{1:D2}:{2:D2}", BattleManager.Instance.PartnerList[_idx].DeadCDTimer.TimeLeft.Hours, BattleManager.Instance.PartnerList[_idx].DeadCDTimer.TimeLeft.Minutes, BattleManager.Instance.PartnerList[_idx].DeadCDTimer.TimeLeft.Seconds);
            System.TimeSpan _rtime = BattleManager.Instance.PartnerList[_idx].DeadCDTimer.TimeLeft;
            if (_rtime.TotalSeconds % MainInfo.Instance.Parameter["partner_dead_gold_param"] > MainInfo.Instance.Parameter["partner_dead_gold_param"] - 1f)
            {
                _cost = FormulaUtility.PartnerResurrectCost((int)BattleManager.Instance.PartnerList[_idx].DeadCDTimer.TimeLeft.TotalSeconds);
                NeedCost.text = _cost.ToString();
            }
            yield return Timing.WaitForSeconds(0.2f);
        }
    }
}
