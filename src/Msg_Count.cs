/*
 * Shows a statistics panel of two label groups: battle figures and lifetime counters. Start
 * launches Init, which waits for UIManager, caches each row's EX_Doc and EX_Num labels, and then
 * hides the object. Appear fades the panel in and calls SetLang, which fills the titles and then
 * calls SetInfo to fill the values and start a once-per-second play-time refresh. DisAppear sets
 * _readyToClose so that refresh loop ends, then fades the panel out. IsShow is true only while a
 * fade runs, so Appear or DisAppear calls made during a fade are ignored.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class Msg_Count : BaseForm
{
    [SerializeField] UILabel[] Titles;
    /// <summary>
    /// These label arrays start empty and stay empty until Init fills them from the Statistics and
    /// Counts rows.
    /// </summary>
    UILabel[] StatisticsTitle = new UILabel[0];
    UILabel[] StatisticsNum = new UILabel[0];
    [SerializeField] Transform[] Statistics;
    UILabel[] CountsTitle = new UILabel[0];
    UILabel[] CountsNum = new UILabel[0];
    [SerializeField] Transform[] Counts;

    /// <summary>
    /// Set by CheckToDisAppear and cleared at the end of CheckToAppear; UpdateGameDurationTimer
    /// checks it to stop its loop.
    /// </summary>
    bool _readyToClose;

    void Start()
    {
        Timing.RunCoroutine(Init());
    }

    IEnumerator<float> Init()
    {
        IsInit = false;

        // Polls every 0.2 s, first until the UIManager singleton exists and then until it reports
        // itself initialised.
        while (UIManager.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        while (!UIManager.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        StatisticsTitle = new UILabel[Statistics.Length];
        StatisticsNum = new UILabel[Statistics.Length];
        // Each Statistics row must have children named EX_Doc and EX_Num; SetLang needs at least 8
        // rows here and 12 in Counts.
        for (int i = 0; i < Statistics.Length; i++)
        {
            StatisticsTitle[i] = Statistics[i].Find("EX_Doc").GetComponent<UILabel>();
            StatisticsNum[i] = Statistics[i].Find("EX_Num").GetComponent<UILabel>();
        }

        CountsTitle = new UILabel[Counts.Length];
        CountsNum = new UILabel[Counts.Length];
        for (int i = 0; i < Counts.Length; i++)
        {
            CountsTitle[i] = Counts[i].Find("EX_Doc").GetComponent<UILabel>();
            CountsNum[i] = Counts[i].Find("EX_Num").GetComponent<UILabel>();
        }

        IsInit = true;
        // Hides the form once it is ready; it stays hidden until Appear activates it.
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

    IEnumerator<float> CheckToAppear()
    {
        // IsShow is raised for the length of the fade, so repeated Appear calls are dropped until
        // the fade ends.
        IsShow = true;
        gameObject.SetActive(true);

        // ---- Set lang ---- //
        SetLang();

        // ---- TweenAlpha ---- //
        GetComponent<TweenAlpha>().PlayForward();
        UIManager.Instance.ScreenBlurEffect.SetActive(true);

        // Polls every 0.02 s while the TweenAlpha component stays active and enabled, which ends
        // the fade wait.
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }

        IsShow = false;
        // Clearing the flag here lets the refresh loop started by SetInfo during this appearance
        // keep running.
        _readyToClose = false;
    }

    public override void DisAppear()
    {
        // A fade in progress blocks closing; the call is dropped, not queued.
        if (IsShow)
        {
            return;
        }

        Timing.RunCoroutine(CheckToDisAppear());
    }

    IEnumerator<float> CheckToDisAppear()
    {
        // Raised before the fade-out so the play-time loop exits after its next one-second wait.
        _readyToClose = true;

        IsShow = true;
        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        GetComponent<TweenAlpha>().PlayReverse();

        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }
        gameObject.SetActive(false);
        IsShow = false;
    }

    // ---- Call this ---- //
    public override void SetLang()
    {
        Titles[0].text = MainInfo.GetLang("ui_004001");
        StatisticsTitle[0].text = MainInfo.GetLang("ui_004002");
        StatisticsTitle[1].text = MainInfo.GetLang("ui_004003");
        StatisticsTitle[2].text = MainInfo.GetLang("ui_004004");
        StatisticsTitle[3].text = MainInfo.GetLang("ui_004005");
        StatisticsTitle[4].text = MainInfo.GetLang("ui_004006");
        StatisticsTitle[5].text = MainInfo.GetLang("ui_004007");
        StatisticsTitle[6].text = MainInfo.GetLang("ui_004008");
        StatisticsTitle[7].text = MainInfo.GetLang("ui_004009");
        Titles[1].text = MainInfo.GetLang("ui_004010");
        CountsTitle[0].text = MainInfo.GetLang("ui_004011");
        CountsTitle[1].text = MainInfo.GetLang("ui_004012");
        CountsTitle[2].text = MainInfo.GetLang("ui_004013");
        CountsTitle[3].text = MainInfo.GetLang("ui_004014");
        CountsTitle[4].text = MainInfo.GetLang("ui_004015");
        CountsTitle[5].text = MainInfo.GetLang("ui_004017");
        CountsTitle[6].text = MainInfo.GetLang("ui_004018");
        CountsTitle[7].text = MainInfo.GetLang("ui_004019");
        CountsTitle[8].text = MainInfo.GetLang("ui_004020");
        CountsTitle[9].text = MainInfo.GetLang("ui_004021");
        CountsTitle[10].text = MainInfo.GetLang("ui_004022");
        CountsTitle[11].text = MainInfo.GetLang("ui_004023");

        // ---- Call again ---- //
        SetInfo();
    }

    // ---- Call this ---- //
    public override void SetInfo()
    {
        StatisticsNum[0].text = BattleManager.Instance.HeroDamage.ToString();
        // Chance values are shown with at most two decimals, so 12.5 becomes "12.5 %" and 12
        // becomes "12 %".
        StatisticsNum[1].text = BattleManager.Instance.HeroCriticalChance.ToString("0.##") + " %";
        StatisticsNum[2].text = BattleManager.Instance.HeroCriticalDmg.ToString();
        StatisticsNum[3].text = BattleManager.Instance.StarFallChance.ToString("0.##") + " %";
        StatisticsNum[4].text = BattleManager.Instance.StarFallDamage.ToString();
        StatisticsNum[5].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.PartnerLv).ToStringForever();
        StatisticsNum[6].text = BattleManager.Instance.AllPartnerDPS.ToString();
        // The rebirth counter is parsed as an int; when it is zero the label shows "0", otherwise
        // it shows Info.rebirthTime.
        StatisticsNum[7].text = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.Rebirth).ToStringForever()) != 0 ? (PlayerSave.Instance.Info.rebirthTime).ToString() : "0";

        CountsNum[0].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.TotalHeroLv).ToStringForever();
        CountsNum[1].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.Click).ToStringForever();
        CountsNum[2].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.FarestMiles).ToStringForever();
        CountsNum[3].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.MonsterKill).ToStringForever();
        CountsNum[4].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.BossKill).ToStringForever();
        CountsNum[5].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.Rebirth).ToStringForever();
        CountsNum[6].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.SummonCall).ToStringForever();
        CountsNum[7].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.Gnome).ToStringForever();
        CountsNum[8].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.Crystal).ToString();
        CountsNum[9].text = PlayerSave.Instance.GetAchieveValue(AchieveEnum.TalentPoint).ToStringForever();
        // Only whole days count, since TimeSpan.Days truncates: a game started 36 hours ago shows
        // 1.
        CountsNum[10].text = (System.DateTime.Now - PlayerSave.Instance.Info.GameStartTime).Days.ToString();
        // Each SetInfo call starts its own refresh loop for CountsNum[11].
        Timing.RunCoroutine(UpdateGameDurationTimer());
    }

    IEnumerator<float> UpdateGameDurationTimer()
    {
        while (true)
        {
            // GameDuration is read as a date counted from DateTime.MinValue, so its third day shows "2 Days".
            CountsNum[11].text = string.Format("{0} Days, {1}", 
                (MainManager.Instance.GameDuration - System.DateTime.MinValue).Days, 
                MainManager.Instance.GameDuration.ToString("HHHH : mm : ss"));
            // The stop flag is checked only after the wait, so the label updates at least once
            // more after DisAppear begins.
            yield return Timing.WaitForSeconds(1f);

            if (_readyToClose)
            {
                break;
            }
        }
    }

    // ---- Call this ---- //
    public override void SetUpdataVal()
    {
        // The value refresh is deferred to a coroutine because the label arrays stay empty until
        // Init finishes.
        Timing.RunCoroutine(_LateSetVal());
    }

    IEnumerator<float> _LateSetVal()
    {
        // Polls every 0.1 s until Init sets IsInit, so SetInfo never writes into the empty arrays.
        while (!IsInit)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }

        SetInfo();
    }


}
