/*
 * Shows the rebirth summary: localized captions, the reward numbers computed by BattleManager, and
 * confirm and leave buttons. Awake looks up every label and the confirm button by child name, and
 * Start waits for the UI manager before hiding the form. Each opening runs SetLang, which fills
 * the captions and then calls SetInfo, so the reward is recomputed and cached in TalentPointGot
 * every time the form opens. Confirming stores that value, closes this form and the side form, and
 * starts the rebirth.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class Msg_RebirthInfoUI : BaseForm
{
    private UILabel Title;
    private UILabel Description;
    private UILabel SubDescription;
    private UILabel HeroGet_T;
    private UILabel PartnerGet_T;
    private UILabel SummonGet_T;
    private UILabel TotalGet_T;
    private UILabel BonusGet_T;
    private UILabel HeroGet_N;
    private UILabel PartnerGet_N;
    private UILabel SummonGet_N;
    private UILabel TotalGet_N;
    private UILabel BonusGet_N;
    private UILabel Ask;
    private UILabel SubAsk;
    private GameObject CheckBtnObj;

    /// <summary>
    /// Talent points from the last SetInfo call; it stays 0 until the form has been shown once.
    /// </summary>
    private int TalentPointGot;


    private void Awake()
    {
        // Each name must exist as a direct child; a missing one makes Find return null and the
        // lookup throw.
        Title = transform.Find("Title").GetComponent<UILabel>();
        Description = transform.Find("Description").GetComponent<UILabel>();
        SubDescription = transform.Find("SubDescription").GetComponent<UILabel>();
        HeroGet_T = transform.Find("HeroGet_T").GetComponent<UILabel>();
        PartnerGet_T = transform.Find("PartnerGet_T").GetComponent<UILabel>();
        SummonGet_T = transform.Find("SummonGet_T").GetComponent<UILabel>();
        TotalGet_T = transform.Find("TotalGet_T").GetComponent<UILabel>();
        BonusGet_T = transform.Find("BonusGet_T").GetComponent<UILabel>();
        HeroGet_N = transform.Find("HeroGet_N").GetComponent<UILabel>();
        PartnerGet_N = transform.Find("PartnerGet_N").GetComponent<UILabel>();
        SummonGet_N = transform.Find("SummonGet_N").GetComponent<UILabel>();
        TotalGet_N = transform.Find("TotalGet_N").GetComponent<UILabel>();
        BonusGet_N = transform.Find("BonusGet_N").GetComponent<UILabel>();
        Ask = transform.Find("Ask").GetComponent<UILabel>();
        SubAsk = transform.Find("SubAsk").GetComponent<UILabel>();
        CheckBtnObj = transform.Find("CheckBtn").gameObject;
    }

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
        IsInit = true;
        this.gameObject.SetActive(false);
    }



    public override void Appear()
    {
        if (IsShow) return;
        Timing.RunCoroutine(CheckToAppear());
    }

    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;

        this.gameObject.SetActive(true);
        SetLang();

        // The tween is fetched with GetComponent on every use here instead of being cached in a
        // field.
        GetComponent<TweenAlpha>().PlayForward();
        UIManager.Instance.ScreenBlurEffect.SetActive(true);

        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }

        IsShow = false;
    }

    public override void DisAppear()
    {
        if (IsShow) return;
        Timing.RunCoroutine(CheckToDisAppear());
    }

    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;

        GetComponent<TweenAlpha>().PlayReverse();
        UIManager.Instance.ScreenBlurEffect.SetActive(false);

        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }
        this.gameObject.SetActive(false);

        IsShow = false;
    }

    #region Set

    public override void SetLang()
    {
        Title.text = MainInfo.GetLang("ui_009001");
        // The format string takes the saved round number as its only argument.
        Description.text = string.Format(MainInfo.GetLang("ui_009003"), PlayerSave.Instance.Info.round);
        SubDescription.text = MainInfo.GetLang("ui_009002");
        HeroGet_T.text = MainInfo.GetLang("ui_009004");
        PartnerGet_T.text = MainInfo.GetLang("ui_009005");
        SummonGet_T.text = MainInfo.GetLang("ui_009006");
        TotalGet_T.text = MainInfo.GetLang("ui_009007");
        BonusGet_T.text = MainInfo.GetLang("ui_009008");
        Ask.text = MainInfo.GetLang("ui_009009");
        // The fixed number 300 is put into the sub-question text.
        SubAsk.text = string.Format(MainInfo.GetLang("ui_009010"), 300);
        SetInfo();
    }

    public override void SetInfo()
    {
        // CalRebirthReward writes the per-source, total and bonus amounts into the five number
        // labels and returns the points to grant.
        TalentPointGot = BattleManager.Instance.CalRebirthReward(HeroGet_N, PartnerGet_N, SummonGet_N, TotalGet_N, BonusGet_N);
        // The confirm button is hidden while rebirth is disabled, so CheckBtn cannot be pressed
        // then.
        CheckBtnObj.SetActive(MainInfo.Instance.RebirthEnabled);
    }
    #endregion

    public void CheckBtn()
    {
        // Saves the points computed when the form opened under this cache key, before Rebirth is
        // called.
        MainManager.Instance.MainCacheData.SetInt("RebirthTalentPoint", TalentPointGot);
        UIManager.Instance.CloseForm();
        // The side panel is found by the object name "Side" and closed as well, so both layers are
        // gone before the rebirth starts.
        GameObject.Find("Side").GetComponent<SideManager>().CloseForm();
        BattleManager.Instance.Rebirth(false);
    }

    /// <summary>
    /// Closes only the current form and saves nothing.
    /// </summary>
    public void LeaveBtn()
    {
        UIManager.Instance.CloseForm();
    }
}
