/*
 * A tap-to-fly mini game in which each tap lifts buhor by UpVal units in total. buhor rises itself
 * until it reaches valvatecTopVal, and any climb beyond that becomes a downward scroll of the
 * cloud plus growth of the background sprites. OnTouch splits the climb, Movebuhor plays the rise,
 * MoveBG the scroll, and MovebuhorDown the fall that ends the game at GameOverVal. Each running
 * tween is kept in a field so InitGame, ResetGame and each new tap can kill it first.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;

public class MiniGame02 : MiniGameBase
{
    public static MiniGame02 Instance;
    [SerializeField] private UISprite[] BGB;
    [SerializeField] private UISprite[] BGT;
    [SerializeField] private GameObject buhor;
    [SerializeField] private GameObject EX_Cloud;
    [SerializeField] private GameObject TapStart;

    /// <summary>
    /// Highest y that buhor climbs to by itself; any climb above this line is shown by scrolling
    /// instead, and InitGame places buhor exactly here.
    /// </summary>
    private int valvatecTopVal = -72;
    private int UpVal = 300;
    private float UpTime = 0.3f;
    /// <summary>
    /// The y at which the fall ends the game; falling from valvatecTopVal to here takes
    /// GameOverTime.
    /// </summary>
    private int GameOverVal = -620;
    private float GameOverTime = 1f;
    private int NowMovebuhorVal;
    private int NowMoveBGVal;
    private float NowMovebuhorTime;
    private float NowMoveBGTime;

    /// <summary>
    /// Holds one height tween per background sprite, in BGB[0], BGB[1], BGT[0], BGT[1] order; only
    /// the last one's completion starts the fall.
    /// </summary>
    private Tweener[] Tweeners;
    private Tweener TweenerUp;
    private Tweener TweenerDown;
    private Tweener TweenerCloud;

    private bool IsReadyToFly = true;

    private void Awake()
    {
        Instance = this;
    }

    protected override void OnStart()
    {
        inputName = "MiniGame_04";
        id = 340400;
        index = 3;
        Tweeners = new Tweener[4];
        base.OnStart();
    }

    public override void Appear()
    {
        base.Appear();
    }

    protected override void InitGame()
    {
        BGB[0].height = 858;
        BGB[1].height = 858;
        BGT[0].height = 840;
        BGT[1].height = 840;

        for (int i = 0; i < Tweeners.Length; i++)
        {
            if (Tweeners[i] != null)
                Tweeners[i].Kill();
        }

        if (TweenerUp != null)
            TweenerUp.Kill();

        if (TweenerDown != null)
            TweenerDown.Kill();

        if (TweenerCloud != null)
            TweenerCloud.Kill();

        EX_Cloud.transform.Find("Item").GetComponent<TweenPosition>().enabled = true;
        TapStart.SetActive(true);
        buhor.transform.localPosition = new Vector3(0, -72, 0);
        buhor.GetComponent<UISprite>().spriteName = "Valvatec_02";
        CreateCloud();
        IsReadyToFly = true;
        base.InitGame();
    }

    public override IEnumerator<float> GameOver(int Result = 0)
    {
        Timing.RunCoroutine(base.GameOver(Result));
        yield break;
    }

    protected override void ResetGame()
    {
        IsReadyToFly = false;
        for (int i = 0; i < Tweeners.Length; i++)
        {
            if (Tweeners[i] != null)
                Tweeners[i].Kill();
        }

        if (TweenerUp != null)
            TweenerUp.Kill();

        if (TweenerDown != null)
            TweenerDown.Kill();

        if (TweenerDown != null)
            TweenerDown.Kill();

        if (TweenerCloud != null)
            TweenerCloud.Kill();

        EX_Cloud.transform.Find("Item").GetComponent<TweenPosition>().enabled = false;
    }

    protected override void CalculateResult()
    {
        // Score is the growth of BGB[0] over its start height, divided by 100. BGB grows by a
        // third of each scroll, so 900 scrolled units give 300 height and a score of 3.
        Score = BGB[0].height - 858;
        Score /= 100;
    }

    public override void OnTouch()
    {
        if (!IsReadyToFly)
            return;

        // Hiding the prompt on the first tap also makes OnExit refuse from then on.
        if (TapStart.activeSelf)
            TapStart.SetActive(false);

        if (TweenerDown != null)
            TweenerDown.Kill();

        if (TweenerUp != null)
            TweenerUp.Kill();

        int temp = 0;
        // temp is how far buhor sits below the top line, or 0 at or above it; the (int) cast drops
        // the fraction.
        if (buhor.transform.localPosition.y >= valvatecTopVal)
        {
            temp = 0;
        }
        else
        {
            temp = Mathf.Abs((int)buhor.transform.localPosition.y - valvatecTopVal);
        }

        // Splits the UpVal climb between buhor and the scroll, giving each a time in proportion.
        // At y = -200, temp = 128, so buhor rises 128 in 0.128 s and the scroll covers 172 in
        // 0.172 s. At y = -500, temp = 428 > 300, so buhor takes all 300 in 0.3 s and nothing
        // scrolls.
        if (temp > UpVal)
        {
            NowMovebuhorVal = UpVal;
            NowMoveBGVal = 0;
            NowMovebuhorTime = UpTime;
            NowMoveBGTime = 0;
        }
        else
        {
            NowMovebuhorVal = temp;
            NowMoveBGVal = UpVal - NowMovebuhorVal;
            NowMovebuhorTime = UpTime * ((float)NowMovebuhorVal / (float)UpVal);
            NowMoveBGTime = UpTime - NowMovebuhorTime;
        }

        buhor.GetComponent<UISprite>().spriteName = "Valvatec_01";
        Movebuhor();
    }

    public override void OnExit()
    {
        // Leaving is allowed only while the tap prompt shows, before the first tap of a round.
        if (!TapStart.activeSelf)
            return;
            
        base.OnExit();
    }

    private void Movebuhor()
    {
        // Linear rise; its completion calls MoveBG, so the rise and the scroll run one after the
        // other.
        TweenerUp = buhor.transform.DOLocalMoveY(buhor.transform.localPosition.y + NowMovebuhorVal, NowMovebuhorTime).OnComplete(() =>
        {
            MoveBG();
        }).SetEase(Ease.Linear);
    }

    private void MoveBG()
    {
        // With nothing to scroll, the fall starts right after the rise.
        if(NowMoveBGVal != 0)
        {
            for (int i = 0; i < Tweeners.Length; i++)
            {
                if (Tweeners[i] != null)
                    Tweeners[i].Kill();
            }

            if (TweenerCloud != null)
                TweenerCloud.Kill();

            CheckCloud();
            TweenerCloud = EX_Cloud.transform.DOLocalMoveY(EX_Cloud.transform.localPosition.y - NowMoveBGVal, NowMoveBGTime).SetEase(Ease.Linear);
            // BGB grows by a third of the scroll, using integer division (172 gives 57), while BGT
            // grows by the full amount; all four run over NowMoveBGTime.
            Tweeners[0] = DOTween.To(() => BGB[0].height, x => BGB[0].height = x, BGB[0].height + (NowMoveBGVal / 3), NowMoveBGTime).SetEase(Ease.Linear);
            Tweeners[1] = DOTween.To(() => BGB[1].height, x => BGB[1].height = x, BGB[1].height + (NowMoveBGVal / 3), NowMoveBGTime).SetEase(Ease.Linear);
            Tweeners[2] = DOTween.To(() => BGT[0].height, x => BGT[0].height = x, BGT[0].height + NowMoveBGVal, NowMoveBGTime).SetEase(Ease.Linear);
            Tweeners[3] = DOTween.To(() => BGT[1].height, x => BGT[1].height = x, BGT[1].height + NowMoveBGVal, NowMoveBGTime).OnComplete(() =>
            {
                MovebuhorDown();
            }).SetEase(Ease.Linear);
        }
        else
        {
            MovebuhorDown();
        }
    }

    private void MovebuhorDown()
    {
        // Fall time scales with the distance left, so the speed stays 548 units per GameOverTime:
        // the fall takes 1 s from -72 and 0.5 s from -346.
        float total = (GameOverVal - valvatecTopVal);
        float left = (GameOverVal - buhor.transform.localPosition.y);
        float newtime = GameOverTime * (left / total);
        
        buhor.GetComponent<UISprite>().spriteName = "Valvatec_02";
        TweenerDown = buhor.transform.DOLocalMoveY(GameOverVal, newtime).SetEase(Ease.Linear).OnComplete(() =>
        {
            Timing.RunCoroutine(GameOver());
        });
    }

    private void CheckCloud()
    {
        if (EX_Cloud.transform.localPosition.y < -600f)
            CreateCloud();
    }

    private void CreateCloud()
    {
        // Random.Range with int bounds excludes the maximum, so this picks Cloud_01 or Cloud_02,
        // and the next test picks one of two drift directions.
        EX_Cloud.transform.Find("Item").GetComponent<UISprite>().spriteName = "Cloud_" + Random.Range(1,3).ToString("D2");
        EX_Cloud.transform.localScale = Vector3.one;
        if (Random.Range(0,2) == 0)
        {
            EX_Cloud.transform.Find("Item").GetComponent<TweenPosition>().from = new Vector3(-400, 0, 0);
            EX_Cloud.transform.Find("Item").GetComponent<TweenPosition>().to = new Vector3(400, 0, 0);
        }
        else
        {
            EX_Cloud.transform.Find("Item").GetComponent<TweenPosition>().from = new Vector3(400, 0, 0);
            EX_Cloud.transform.Find("Item").GetComponent<TweenPosition>().to = new Vector3(-400, 0, 0);
        }
        // Places the cloud 451 to 749 units up, well above the -600 limit that CheckCloud tests.
        EX_Cloud.transform.localPosition = new Vector3(0,450 + Random.Range(1, 300), 0);
        EX_Cloud.SetActive(true);
    }
}
