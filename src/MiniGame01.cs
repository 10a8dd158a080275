/*
 * Runs a timed reflex round: after a countdown, CreateMonster picks one of two monster kinds and
 * slides it in along a DOTween path, and ReadyToKill opens input and restarts the stopwatch only
 * when that path completes. FixedUpdate turns elapsed stopwatch time into a shrinking on-screen
 * countdown and starts GameOver at zero. HI and BYE are the two player answers, and both first
 * clear IsReadyToKill, so only one answer counts per monster. A correct answer leads back to
 * CreateMonster through a tween callback, and NowMonsterKind tells each answer which monster it is
 * facing.
 */
using DG.Tweening;
using MEC;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Timed minigame: each monster must be hit (Valvatec) or spared (Slime) before the stopwatch runs out.
/// </summary>
public class MiniGame01 : MiniGameBase
{
    public static MiniGame01 Instance;
    [SerializeField]
    private GameObject Doushu;
    //怪物種類 
    //Type1 : Valvatec
    //Type2 : Slime
    [SerializeField]
    private GameObject EX_Monster;
    [SerializeField]
    private GameObject Goop;
    [SerializeField]
    private UILabel SWTime;
    [SerializeField]
    private GameObject Hammer;
    [SerializeField]
    private GameObject OX;

    /// <summary>
    /// 1 for Valvatec, 2 for Slime; InitGame sets 0, which matches no branch in HI or BYE.
    /// </summary>
    private int NowMonsterKind;
    private float Time = 3f;
    private bool IsReadyToKill;
    //碼錶
    private Stopwatch sw;
    private void Awake()
    {
        Instance = this;
    }
    protected override void OnStart()
    {
        inputName = "MiniGame_05";
        id = 340500;
        index = 4;
        sw = new Stopwatch();
        base.OnStart();
    }
    private void FixedUpdate()
    {
        if (sw == null)
            return;
        if (!IsReadyToKill)
            return;
        if (!sw.IsRunning)
            return;
        // The window shrinks by 10 ms per point of Score: at Score 5 it is 3000 - 50 = 2950 ms,
        // and after 1200 ms elapsed NowTime is 1750 ms, shown as "1.75". At Score 300 or more the
        // window is zero or below, so the label reads 0.00 and GameOver starts on the first tick.
        float TotalMilTime = Time * 1000;
        TotalMilTime -= Score * 10;
        float NowTime = TotalMilTime - (float)sw.Elapsed.TotalMilliseconds;
        if (NowTime <= 0)
            NowTime = 0;
        NowTime /= 1000;
        string _str = NowTime.ToString("F2");
        SWTime.text = _str;
        // IsReadyToKill is cleared once time reaches zero, so GameOver is started only once.
        if (NowTime <= 0)
        {
            IsReadyToKill = false;
            Timing.RunCoroutine(GameOver());
        }
    }
    public override void Appear()
    {
        base.Appear();
    }
    #region 覆寫虛擬

    /// <summary>
    /// Puts the monster back at its off-screen start, hides the countdown and goop and blocks
    /// answers before the base reset runs; the countdown coroutine then leads to the first monster.
    /// </summary>
    protected override void InitGame()
    {
        Doushu.SetActive(false);
        EX_Monster.transform.localPosition = new Vector3(360, -50, 0);
        Goop.SetActive(false);
        NowMonsterKind = 0;
        IsReadyToKill = false;
        SWTime.text = string.Empty;
        base.InitGame();
        Timing.RunCoroutine(Countdown());
    }
    IEnumerator<float> Countdown()
    {
        Doushu.SetActive(true);
        // Shows 3, 2, 1, 0 for one second each, so the first monster appears about four seconds
        // after InitGame.
        for (int i = 3; i >= 0; i--)
        {
            Doushu.GetComponent<UILabel>().text = i.ToString();
            yield return Timing.WaitForSeconds(1);
        }
        Doushu.SetActive(false);
        CreateMonster();
    }
    // Type1 : Valvatec Type2 : Slime
    //先決定哪一種
    //再決定有幾種外觀
    private void CreateMonster()
    {
        // Score rises once per spawned monster, which is what shortens the answer window in
        // FixedUpdate.
        Score++;
        // The integer overload of UnityEngine's Random.Range excludes its upper bound, so r is 1
        // or 2; the second roll picks one of two looks, and "D2" pads it to names such as
        // "Valvatec01" or "Slime_02".
        int r = Random.Range(1, 3);
        NowMonsterKind = r;
        if (r == 1)
        {
            r = Random.Range(1, 3);
            EX_Monster.GetComponent<UISprite>().spriteName = "Valvatec" + r.ToString("D2");
        }
        else if (r == 2)
        {
            r = Random.Range(1, 3);
            EX_Monster.GetComponent<UISprite>().spriteName = "Slime_" + r.ToString("D2");
        }
        EX_Monster.transform.localPosition = new Vector3(350, -50, 0);
        Vector3[] Path = { new Vector3(0.5282143f, 50.04533f, 0f), new Vector3(0.5282143f, 50.04533f, 0f), new Vector3(0.2806679f, 50.19525f, 0f),
            new Vector3(0.01917532f, 50.02092f, 0), new Vector3(0, 49.90935f, 0) };
        // Answers stay blocked while the 0.3 s entry path plays, because ReadyToKill runs only
        // when it completes.
        EX_Monster.transform.DOPath(Path, 0.3f, PathType.CatmullRom, PathMode.Full3D, 10).OnComplete(ReadyToKill);
    }
    private void ReadyToKill()
    {
        IsReadyToKill = true;
        sw.Reset();
        sw.Start();
    }
    /// <summary>
    /// Waits one second, then hands over to the base game-over routine through BaseGameOver with 1.
    /// </summary>
    public override IEnumerator<float> GameOver(int Result = 0)
    {
        yield return Timing.WaitForSeconds(1);
        Timing.RunCoroutine(BaseGameOver(1));
    }
    protected override void ResetGame()
    {

    }
    protected override void CalculateResult()
    {

    }


    #endregion
    public void HI()
    {
        if (!IsReadyToKill)
            return;
        IsReadyToKill = false;
        SWTime.text = string.Empty;
        // Hitting a Valvatec is correct: the monster moves off and the next one spawns when the path
        // ends. Hitting a Slime ends the game.
        if (NowMonsterKind == 1)
        {
            Vector3[] Path = { new Vector3(-0.1253553f, 50.09373f, 0f), new Vector3(-0.2924926f, 50.21404f, 0f), new Vector3(-0.5748993f, 50.0567f, 0f),
                new Vector3(-0.7524121f, 49.87515f, 0f) };
            EX_Monster.transform.DOPath(Path, 0.3f, PathType.CatmullRom, PathMode.Full3D, 10).OnComplete(CreateMonster);
            // ResetToBeginning before PlayForward restarts the 0.2 s fade even if an earlier fade
            // is still running.
            OX.SetActive(true);
            OX.GetComponent<UISprite>().spriteName = "Yes";
            OX.GetComponent<TweenAlpha>().duration = 0.2f;
            OX.GetComponent<TweenAlpha>().ResetToBeginning();
            OX.GetComponent<TweenAlpha>().PlayForward();
        }
        else if (NowMonsterKind == 2)
        {
            OX.SetActive(true);
            OX.GetComponent<UISprite>().spriteName = "No";
            OX.GetComponent<TweenAlpha>().duration = 1f;
            OX.GetComponent<TweenAlpha>().ResetToBeginning();
            OX.GetComponent<TweenAlpha>().PlayForward();
            Timing.RunCoroutine(GameOver(1));
        }
    }
    /// <summary>
    /// Sparing a Slime is correct and brings the next monster; sparing a Valvatec shows "No" and
    /// ends the game.
    /// </summary>
    public void BYE()
    {
        if (!IsReadyToKill)
            return;
        IsReadyToKill = false;
        SWTime.text = string.Empty;
        if (NowMonsterKind == 1)
        {
            OX.SetActive(true);
            OX.GetComponent<UISprite>().spriteName = "No";
            OX.GetComponent<TweenAlpha>().duration = 1f;
            OX.GetComponent<TweenAlpha>().ResetToBeginning();
            OX.GetComponent<TweenAlpha>().PlayForward();
            Timing.RunCoroutine(GameOver(2));
        }
        else if (NowMonsterKind == 2)
        {
            // The monster jumps straight back to its start point instead of leaving on a path, and
            // the next one spawns only when the hammer tween finishes.
            EX_Monster.transform.localPosition = new Vector3(360, -50, 0);
            Hammer.GetComponent<TweenPosition>().ResetToBeginning();
            Hammer.GetComponent<TweenPosition>().PlayForward();
            Hammer.GetComponent<TweenPosition>().SetOnFinished(new EventDelegate.Callback(CreateMonster));
            // Once shown, the goop stays visible until InitGame hides it again.
            if (!Goop.activeSelf)
                Goop.SetActive(true);
        }
    }
    /// <summary>
    /// Doushu is shown only during Countdown, so leaving works only during the opening countdown
    /// and does nothing at any other time.
    /// </summary>
    public override void OnExit()
    {
        if (!Doushu.activeSelf)
            return;
        gameObject.SetActive(false);
        quanoRexManager.Instance.MainUIPanel.gameObject.SetActive(true);
    }
    private IEnumerator<float> BaseGameOver(int Result)
    {
        return base.GameOver(Result);
    }
}
