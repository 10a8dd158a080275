/*
 * Shows gold by default and swaps to talent points on demand by cross-fading two alpha tweens.
 * ShowTalentPoint keeps talent points up for at least 3 s, and each further call restarts that
 * time. ShowGold cuts the display short, and UpdateMoney caps both saved amounts and refreshes the
 * labels.
 */
using MEC;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoneyWidgetController : MonoBehaviour
{

    public UIWidget GoldWidget;
    public UIWidget TalentPointWidget;
    public Transform GoldPicTrans;
    public Transform TalentPointPicTrans;

    private UILabel GoldAmountText;
    private UILabel TalentPointAmountText;

    private TweenAlpha GoldTween;
    private TweenAlpha TalentPointTween;

    public GameObject TalentFlyObj;

    private float TalentShowingDuration;
    private bool IsTalentShowing;

    private void Awake()
    {
        GoldWidget = transform.Find("Gold").GetComponent<UIWidget>();
        TalentPointWidget = transform.Find("TalentPoint").GetComponent<UIWidget>();
        GoldAmountText = GeneralUtility.GetTypeInChildren<UILabel>(GoldWidget.transform, "Money");
        TalentPointAmountText = GeneralUtility.GetTypeInChildren<UILabel>(TalentPointWidget.transform, "Money");
        GoldPicTrans = GoldWidget.transform.Find("MoneyKind");
        TalentPointPicTrans = TalentPointWidget.transform.Find("MoneyKind");
        GoldTween = GoldWidget.GetComponent<TweenAlpha>();
        TalentPointTween = TalentPointWidget.GetComponent<TweenAlpha>();
        TalentFlyObj = transform.Find("TalentFlyObj").gameObject;
    }

    public void UpdateMoney()
    {
        // The cap is written back into the save, so amounts above 9999999 are lost, not only
        // hidden.
        if(PlayerSave.Instance.Info.gold >= 9999999)
        {
            PlayerSave.Instance.Info.gold = 9999999;
        }

        if (PlayerSave.Instance.Info.talentPoint >= 9999999)
        {
            PlayerSave.Instance.Info.talentPoint = 9999999;
        }

        // "N0" adds group separators and drops decimals, e.g. 1234567 shows as 1,234,567 under an
        // English culture.
        GoldAmountText.text = PlayerSave.Instance.Info.gold.ToString("N0");
        TalentPointAmountText.text = PlayerSave.Instance.Info.talentPoint.ToString("N0");
    }

    public void ShowTalentPoint()
    {
        // The duration resets before the running check, so a call while shown extends the display:
        // calls at 0 s and 2 s keep it up until about 5 s.
        TalentShowingDuration = 3f;

        if (IsTalentShowing) { return; }

        Timing.RunCoroutine(ProcessTalentPointDuration(), "ProcessTalentPointDuration");
    }

    private IEnumerator<float> ProcessTalentPointDuration()
    {
        IsTalentShowing = true;
        ShowTalent();

        while (TalentShowingDuration > 0)
        {
            // Counts down in 0.5 s steps, so the end can land up to half a step late.
            yield return Timing.WaitForSeconds(0.5f);
            TalentShowingDuration -= 0.5f;
        }

        IsTalentShowing = false;
        HideTalent();
    }

    public void ShowGold()
    {
        if (IsTalentShowing)
        {
            // This tag must match the one given in ShowTalentPoint.
            Timing.KillCoroutines("ProcessTalentPointDuration");
            IsTalentShowing = false;
        }
        // Runs even when talent points were not showing, which replays the fade back to gold.
        HideTalent();
    }

    private void ShowTalent()
    {
        
            GoldTween.from = 1;
            GoldTween.to = 0;
            // Setting from and to, then resetting, lets the same tweens run in either direction
            // from their start values.
            GoldTween.ResetToBeginning();

            TalentPointTween.from = 0;
            TalentPointTween.to = 1;
            TalentPointTween.ResetToBeginning();

            GoldTween.PlayForward();
            TalentPointTween.PlayForward();

    }

    private void HideTalent()
    {

        GoldTween.from = 0;
        GoldTween.to = 1;
        GoldTween.ResetToBeginning();

        TalentPointTween.from = 1;
        TalentPointTween.to = 0;
        TalentPointTween.ResetToBeginning();

        GoldTween.PlayForward();
        TalentPointTween.PlayForward();

    }
}
