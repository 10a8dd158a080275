/*
 * Shows the goblin reward dialog. After waiting for the UI manager it hides itself; Appear then
 * fades it in, with the goblin skeleton's alpha following the form's alpha tween, and fills the
 * labels for the reward passed in FormVal[0]. The confirm and cancel buttons set the IsActive and
 * IsCancel flags, which CheckBtnEvent then resolves. Cancel closes the form. Confirm either grants
 * the reward at once through BattleManager.RunGoblinBuff, or first plays a rewarded ad and grants
 * it only if the ad reports a reward. IsShow is a busy flag shared by the fade-in and fade-out
 * coroutines, so show or hide calls made during a fade are dropped.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class Msg_GoblinFoundUI : BaseForm
{
    private UILabel TitleText;
    private UILabel GetText;
    private UILabel DescriptionText;
    private UILabel SubDescriptionText;
    private UILabel AskText;
    private UISprite MoneyIcon;
    private UISprite SmallIcon;
    private SKAnimController GoblinSK;
    private TweenAlpha TweenA;
    private GameObject CheckBtn;
    private GameObject ExitBtn;
    /// <summary>
    /// Reward kind read from FormVal[0] in SetInfo; CheckBtnEvent passes this same value to
    /// RunGoblinBuff, so the reward granted is the one the labels described.
    /// </summary>
    public GoblinReward CurReward;
    /// <summary>
    /// IsCancel and IsActive record which button was pressed first; each button refuses to act
    /// while the other's flag is set, and both are cleared once the press is handled or an ad
    /// callback runs.
    /// </summary>
    private bool IsCancel;
    private bool IsActive;
    /// <summary>
    /// Child widgets are found by fixed names; if a child is renamed or missing, Find returns null
    /// and the GetComponent call on it throws here.
    /// </summary>
    private void Awake()
    {
        TitleText = transform.Find("Title").GetComponent<UILabel>();
        GetText = transform.Find("Get").GetComponent<UILabel>();
        DescriptionText = transform.Find("Description").GetComponent<UILabel>();
        SubDescriptionText = transform.Find("SubDescription").GetComponent<UILabel>();
        AskText = transform.Find("Ask").GetComponent<UILabel>();
        MoneyIcon = transform.Find("Icon").GetComponent<UISprite>();
        SmallIcon = transform.Find("SmallIcon").GetComponent<UISprite>();
        GoblinSK = transform.Find("GoblinSK").GetComponent<SKAnimController>();
        TweenA = GetComponent<TweenAlpha>();
        CheckBtn = transform.Find("CheckBtn").gameObject;
        ExitBtn = transform.Find("ExitBtn").gameObject;
    }
    private void Start()
    {
        Timing.RunCoroutine(Init());
    }
    /// <summary>
    /// Polls every 0.2 s until UIManager exists and reports IsInit, then hides the goblin and
    /// deactivates the whole form; IsInit stays false until then.
    /// </summary>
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
        GoblinSK.gameObject.SetActive(false);
        IsInit = true;
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Ignored while a fade is running, because IsShow stays true for the whole transition.
    /// </summary>
    public override void Appear()
    {
        if (IsShow)
        {
            return;
        }
        Timing.RunCoroutine(CheckToAppear());
    }
    /// <summary>
    /// SetLang runs before the tween starts and calls SetInfo in turn, so FormVal[0] must already
    /// hold a GoblinReward when Appear is called.
    /// </summary>
    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;
        gameObject.SetActive(true);
        SetLang();
        TweenA.PlayForward();
        GoblinSK.gameObject.SetActive(true);
        GoblinSK.SetAnim("Run_Chest", true, 1f);
        CheckBtn.SetActive(true);
        ExitBtn.SetActive(true);
        UIManager.Instance.ScreenBlurEffect.SetActive(true);
        // Loops until the tween component disables itself at the end of play, copying its current
        // alpha onto the goblin skeleton every 0.02 s so the form and the goblin fade together.
        while (TweenA.isActiveAndEnabled)
        {
            GoblinSK.SKAnim.skeleton.a = TweenA.value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        // Snaps the skeleton to fully opaque in case the last sampled tween value was short of 1.
        GoblinSK.SKAnim.skeleton.a = 1f;
        IsShow = false;
    }
    public override void DisAppear()
    {
        if (IsShow)
        {
            return;
        }
        Timing.RunCoroutine(CheckToDisAppear());
    }
    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;
        // The blur is removed at once, before the fade-out, while the goblin and the form are only
        // hidden after the tween ends.
        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        TweenA.PlayReverse();
        while (TweenA.isActiveAndEnabled)
        {
            GoblinSK.SKAnim.skeleton.a = TweenA.value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        GoblinSK.SKAnim.skeleton.a = 0f;
        GoblinSK.gameObject.SetActive(false);
        gameObject.SetActive(false);
        IsShow = false;
    }

    /// <summary>
    /// Title and question labels are fixed text; everything that depends on the reward is set in
    /// SetInfo.
    /// </summary>
    public override void SetLang()
    {
        TitleText.text = MainInfo.GetLang("msg_000004");
        AskText.text = MainInfo.GetLang("msg_000017");
        SetInfo();
    }
    public override void SetInfo()
    {
        this.CurReward = (GoblinReward)FormVal[0];
        // isSpeeding is true when the saved AvoidAd flag is off; it then selects the ad-related
        // description keys and shows AskText, otherwise msg_000026 is used and AskText is hidden.
        var isSpeeding = !PlayerSave.Instance.Info.AvoidAd;
        SuperBigNum amount;
        // Each case sets the text and visibility of every widget it uses, because the same form is
        // reused for different rewards; a value with no case leaves the widgets as the previous
        // call set them.
        switch (this.CurReward)
        {
            case GoblinReward.AdGold:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000008" : "msg_000026");
                SubDescriptionText.gameObject.SetActive(false);
                SmallIcon.gameObject.SetActive(false);
                MoneyIcon.spriteName = "UI_DiamondBig";
                MoneyIcon.gameObject.SetActive(true);
                // The amounts shown for the two gold-type rewards are fixed text, 5 here and 1 for
                // DirectlyGold, not computed values.
                GetText.text = $"{MainInfo.GetLang("gold_000001")} 5";
                GetText.gameObject.SetActive(true);
                AskText.gameObject.SetActive(isSpeeding);
                break;
            case GoblinReward.DirectlyGold:
                DescriptionText.text = MainInfo.GetLang("msg_000026");
                SubDescriptionText.gameObject.SetActive(false);
                SmallIcon.gameObject.SetActive(false);
                MoneyIcon.spriteName = "UI_DiamondBig";
                MoneyIcon.gameObject.SetActive(true);
                GetText.text = $"{MainInfo.GetLang("gold_000001")} 1";
                GetText.gameObject.SetActive(true);
                AskText.gameObject.SetActive(false);
                break;
            case GoblinReward.AdCrystal:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000008" : "msg_000026");
                SubDescriptionText.gameObject.SetActive(false);
                SmallIcon.gameObject.SetActive(false);
                MoneyIcon.spriteName = "UI_DiamondSele_03";
                MoneyIcon.gameObject.SetActive(true);
                // The ad crystal amount is the base crystal drop for a factor of 1, scaled by 0.6
                // × 30, which is 18 times the drop; with a drop of 10 that gives 180, against 60
                // (0.2 × 30 = 6 times) for DirectlyCrystal.
                amount = FormulaUtility.EnemyCrystalDrop(E_GrowthType.Crystal, 1f) * 0.6f * 30f;
                GetText.text = $"{MainInfo.GetLang("gold_000001")} {amount.ToString()}";
                GetText.gameObject.SetActive(true);
                AskText.gameObject.SetActive(isSpeeding);
                break;
            case GoblinReward.DirectlyCrystal:
                DescriptionText.text = MainInfo.GetLang("msg_000026");
                SubDescriptionText.gameObject.SetActive(false);
                SmallIcon.gameObject.SetActive(false);
                MoneyIcon.spriteName = "UI_DiamondSele_03";
                MoneyIcon.gameObject.SetActive(true);
                amount = FormulaUtility.EnemyCrystalDrop(E_GrowthType.Crystal, 1f) * 0.2f * 30f;
                GetText.text = $"{MainInfo.GetLang("gold_000001")} {amount.ToString()}";
                GetText.gameObject.SetActive(true);
                AskText.gameObject.SetActive(false);
                break;
            case GoblinReward.AdBuff_ClickDmg:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000025" : "msg_000026");
                // Buff cases show their strength through SubDescriptionText, with a number
                // formatted into the localized template (50 here), and hide the money icon and
                // amount label.
                SubDescriptionText.text = string.Format(MainInfo.GetLang("goblin_001001"), 50);
                SubDescriptionText.gameObject.SetActive(true);
                SmallIcon.spriteName = "UI_Buff_01";
                SmallIcon.gameObject.SetActive(true);
                MoneyIcon.gameObject.SetActive(false);
                GetText.gameObject.SetActive(false);
                AskText.gameObject.SetActive(isSpeeding);
                break;
            case GoblinReward.AdBuff_CriticalChance:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000025" : "msg_000026");
                SubDescriptionText.text = MainInfo.GetLang("goblin_001002");
                SubDescriptionText.gameObject.SetActive(true);
                SmallIcon.spriteName = "UI_Buff_02";
                SmallIcon.gameObject.SetActive(true);
                MoneyIcon.gameObject.SetActive(false);
                GetText.gameObject.SetActive(false);
                AskText.gameObject.SetActive(isSpeeding);
                break;
            case GoblinReward.AdBuff_AtkSpeed:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000025" : "msg_000026");
                SubDescriptionText.text = string.Format(MainInfo.GetLang("goblin_001003"), 50);
                SubDescriptionText.gameObject.SetActive(true);
                SmallIcon.spriteName = "UI_Buff_03";
                SmallIcon.gameObject.SetActive(true);
                MoneyIcon.gameObject.SetActive(false);
                GetText.gameObject.SetActive(false);
                AskText.gameObject.SetActive(isSpeeding);
                break;
            case GoblinReward.AdBuff_StarFallChance:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000025" : "msg_000026");
                SubDescriptionText.text = string.Format(MainInfo.GetLang("goblin_001004"), 200);
                SubDescriptionText.gameObject.SetActive(true);
                SmallIcon.spriteName = "UI_Buff_04";
                SmallIcon.gameObject.SetActive(true);
                MoneyIcon.gameObject.SetActive(false);
                GetText.gameObject.SetActive(false);
                AskText.gameObject.SetActive(isSpeeding);
                break;
            case GoblinReward.AdBuff_AutoClick:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000025" : "msg_000026");
                SubDescriptionText.text = string.Format(MainInfo.GetLang("goblin_001005"), 60);
                SubDescriptionText.gameObject.SetActive(true);
                // AutoClick is the one buff case that shows no small icon.
                SmallIcon.gameObject.SetActive(false);
                MoneyIcon.gameObject.SetActive(false);
                GetText.gameObject.SetActive(false);
                AskText.gameObject.SetActive(isSpeeding);
                break;
            case GoblinReward.AdBuff_ComboMax:
                DescriptionText.text = MainInfo.GetLang(isSpeeding ? "msg_000025" : "msg_000026");
                SubDescriptionText.text = MainInfo.GetLang("goblin_001006");
                SubDescriptionText.gameObject.SetActive(true);
                SmallIcon.spriteName = "UI_Buff_06";
                SmallIcon.gameObject.SetActive(true);
                MoneyIcon.gameObject.SetActive(false);
                GetText.gameObject.SetActive(false);
                AskText.gameObject.SetActive(isSpeeding);
                break;
        }
    }
    /// <summary>
    /// Confirm is ignored once cancel has been pressed; otherwise it marks IsActive and leaves the
    /// decision to CheckBtnEvent.
    /// </summary>
    public void Btn()
    {
        if (IsCancel)
        {
            return;
        }
        IsActive = true;
        Timing.RunCoroutine(CheckBtnEvent());
    }
    /// <summary>
    /// Cancel is ignored once confirm has been pressed.
    /// </summary>
    public void BtnCancel()
    {
        if (IsActive)
        {
            return;
        }
        IsCancel = true;
        Timing.RunCoroutine(CheckBtnEvent());
    }
    /// <summary>
    /// If both flags are set it clears them and does nothing. Otherwise, after 0.1 s, cancel is
    /// checked first and closes the form; confirm either grants CurReward directly or goes through
    /// an ad.
    /// </summary>
    private IEnumerator<float> CheckBtnEvent()
    {
        if (IsCancel && IsActive)
        {
            IsCancel = IsActive = false;
            StopCoroutine("CheckBtnEvent");
            yield break;
        }
        yield return Timing.WaitForSeconds(0.1f);
        if (IsCancel)
        {
            IsCancel = IsActive = false;
            UIManager.Instance.CloseForm();
            StopCoroutine("CheckBtnEvent");
            yield break;
        }
        if (IsActive)
        {
            //判斷是否為看廣告相關獎勵
            if (PlayerSave.Instance.Info.AvoidAd
                 || CurReward == GoblinReward.DirectlyCrystal
                 || CurReward == GoblinReward.DirectlyGold)
            {
                // The ad is skipped when AvoidAd is set or the reward is a Directly kind; every
                // grant path passes 30 as the second argument to RunGoblinBuff.
                BattleManager.Instance.RunGoblinBuff(CurReward, 30f);
                IsCancel = IsActive = false;
                UIManager.Instance.CloseForm();
                yield break;
            }
            // Both buttons are hidden while the ad loads, so no further press can start another
            // CheckBtnEvent until one of the ad callbacks runs.
            CheckBtn.SetActive(false);
            ExitBtn.SetActive(false);
            DescriptionText.text = "Loading...";
            GoogleMobileAdsManager.ShowAd(
            (bool _rwd) => //User Earn Reward != error 會觸發
            {
                // Flags are cleared first, and the form closes whether or not _rwd is true; only a
                // true value grants the reward.
                IsCancel = IsActive = false;
                if (_rwd)
                {
                    BattleManager.Instance.RunGoblinBuff(CurReward, 30f);
                }
                UIManager.Instance.CloseForm();
            },
            (string _str) => //廣告失敗Event
            {
                IsCancel = IsActive = false;
                // On failure the form stays open, showing the given message or the msg_000038
                // fallback when it is null, and both buttons return so the player can retry or
                // leave.
                DescriptionText.text = (null == _str) ? MainInfo.GetLang("msg_000038") : _str;
                CheckBtn.SetActive(true);
                ExitBtn.SetActive(true);
            });
            yield break;
        }
    }
}
