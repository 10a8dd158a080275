/*
 * A hop-between-stones mini game in which Stones holds pooled stones stacked NowMoveBGVal apart
 * and each tap launches buhor upward. When MiniGame03_Touch reports a landing, CheckBox parents
 * buhor to the stone, adds a point and calls MoveBG. MoveBG scrolls the stones and background
 * down, then spawns the next stone and culls the oldest. IsReadyToFly is cleared on each tap and
 * set again by CreateStone, so one jump is in flight at a time, and FixedUpdate crumbles Stones[0]
 * on a timer meanwhile.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;

public class MiniGame03 : MiniGameBase
{
    public static MiniGame03 Instance;
    [SerializeField] private UISprite[] BGB;
    [SerializeField] private UISprite[] BGT;
    [SerializeField] private GameObject Play;
    [SerializeField] private GameObject buhor;
    [SerializeField] private GameObject EX_Stone;
    [SerializeField] private GameObject TapStart;
    /// <summary>
    /// Scroll per landing and the gap between spawned stones; the jump is 50 units more than this.
    /// </summary>
    private int UpVal = 450;
    private float UpTime = 0.3f;
    private float GameOverTime = 1f;
    private int NowMovebuhorVal;
    private int NowMoveBGVal;
    private float NowMovebuhorTime;
    private float NowMoveBGTime;

    private Tweener[] Tweeners;
    private Tweener TweenerUp;
    private Tweener TweenerDown;
    private Tweener TweenerStone;

    /// <summary>
    /// Kept oldest first: new stones are appended on top and KillStone removes from index 0.
    /// </summary>
    private List<GameObject> Stones;

    /// <summary>
    /// Counts down from MaxDestructStoneTime after each landing; the crumble steps run only while
    /// it is above zero.
    /// </summary>
    private float NowDestructStoneTime;
    private float MaxDestructStoneTime = 3f;
    private bool ChangeStonePic;
    public bool IsReadyToFly = true;

    private void Awake()
    {
        Instance = this;
    }

    protected override void OnStart()
    {
        inputName = "MiniGame_02";
        id = 340300;
        index = 2;
        Tweeners = new Tweener[4];
        Stones = new List<GameObject>();
        base.OnStart();
    }
    void FixedUpdate()
    {
        // Runs only when buhor is not mid-jump, a countdown is pending, and Score is above zero.
        if (IsReadyToFly && NowDestructStoneTime > 0)
        {
            if (Score > 0)
            {
                NowDestructStoneTime -= Time.deltaTime;
                // With one second left, the oldest stone switches to Stone_02 once. At zero it
                // loses its sprite and collider, and because the timer is then no longer above
                // zero, this block idles until the next landing.
                if (NowDestructStoneTime <= 1f && !ChangeStonePic)
                {
                    Stones[0].transform.Find("Item").GetComponent<UISprite>().spriteName = "Stone_02";
                    ChangeStonePic = true;
                }
                else if (NowDestructStoneTime <= 0f)
                {
                    Stones[0].transform.Find("Item").GetComponent<UISprite>().spriteName = string.Empty;
                    Stones[0].transform.Find("Item").GetComponent<BoxCollider2D>().enabled = false;
                }
            }
        }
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

        // The jump overshoots one stone gap by 50 units.
        NowMovebuhorVal = UpVal + 50;
        NowMovebuhorTime = UpTime;
        NowMoveBGVal = UpVal;
        NowMoveBGTime = UpTime;

        for (int i = 0; i < Tweeners.Length; i++)
        {
            if (Tweeners[i] != null)
                Tweeners[i].Kill();
        }

        if (TweenerUp != null)
            TweenerUp.Kill();

        if (TweenerDown != null)
            TweenerDown.Kill();

        if (TweenerStone != null)
            TweenerStone.Kill();

        for (int i = 0; i < Stones.Count; i++)
        {
            ObjectPoolManager.DestroyPooled(Stones[i]);
        }
        Stones.Clear();

        EX_Stone.SetActive(true);
        TapStart.SetActive(true);
        EX_Stone.transform.localPosition = new Vector3(0,-400,0);
        buhor.transform.parent = Play.transform;
        buhor.transform.localPosition = new Vector3(0, -227, 0);
        buhor.transform.localRotation = Quaternion.identity;
        buhor.GetComponent<UISprite>().spriteName = "Dodo_01";
        for (int i = 0; i < 2; i++)
        {
            CreateStone();
        }
        IsReadyToFly = true;
        base.InitGame();
    }

    void CreateStone()
    {
        var nD = ObjectPoolManager.CreatePooled(EX_Stone, EX_Stone.transform.localPosition, Quaternion.identity);
        nD.name = "Stone";
        nD.transform.parent = Play.transform;
        nD.transform.localScale = Vector3.one;
        // The first stone sits one gap above EX_Stone. After a drifting stone, the new one keeps
        // the same y step with a random x offset of -150 to 150. After a still stone, it is
        // centred and drifts over a random 0.8 to 2 s.
        if (Stones.Count == 0)
        {
            nD.transform.localPosition = EX_Stone.transform.localPosition + new Vector3(0, NowMoveBGVal, 0);
        }
        else if(Stones[Stones.Count-1].transform.Find("Item").GetComponent<TweenPosition>().enabled == true)
            nD.transform.localPosition = Stones[Stones.Count - 1].transform.localPosition + new Vector3(Random.Range(-150, 151), NowMoveBGVal, 0);
        else
        {
            nD.transform.localPosition = new Vector3(0, Stones[Stones.Count - 1].transform.localPosition.y + NowMoveBGVal, 0);
            nD.transform.Find("Item").GetComponent<TweenPosition>().enabled = true;
            nD.transform.Find("Item").GetComponent<TweenPosition>().duration = Random.Range(0.8f,2f);
        }
            nD.transform.Find("Item").GetComponent<UISprite>().spriteName = "Stone_01";
            // Colliders start off; Movebuhor turns one on only at the top of a jump.
            nD.transform.Find("Item").GetComponent<BoxCollider2D>().enabled = false;
        nD.SetActive(true);
        Stones.Add(nD);
        Play.SetActive(false);
        Play.SetActive(true);
        IsReadyToFly = true;
    }

    void KillStone()
    {
        Vector3 temp = Stones[0].transform.localPosition;
        // Removes at most one object per call: the oldest stone once it is below -800, otherwise
        // EX_Stone is hidden once it has fallen that low.
        if (temp.y < -800f)
        {
            ObjectPoolManager.DestroyPooled(Stones[0]);
            Stones.RemoveAt(0);
        }
        else if(EX_Stone.transform.localPosition.y < -800f)
        {
            EX_Stone.SetActive(false);
        }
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

        if (TweenerStone != null)
            TweenerStone.Kill();

        EX_Stone.transform.Find("Item").GetComponent<TweenPosition>().enabled = false;
    }
    protected override void CalculateResult()
    {
    }

    public override void OnTouch()
    {
        if (!IsReadyToFly)
            return;

        if (TapStart.activeSelf)
            TapStart.SetActive(false);

        if (TweenerDown != null)
            TweenerDown.Kill();

        if (TweenerUp != null)
            TweenerUp.Kill();

        // Detaching buhor from the stone stops it riding the stone's drift and scroll during the
        // jump.
        buhor.transform.parent = Play.transform;
        buhor.GetComponent<UISprite>().spriteName = "Dodo_02";
        // Cleared here so further taps are ignored and the crumble timer pauses until CreateStone
        // runs.
        IsReadyToFly = false;
        Movebuhor();
    }

    public override void OnExit()
    {
        if (!TapStart.activeSelf)
            return;
            
        base.OnExit();
    }
    private void Movebuhor()
    {
        TweenerUp = buhor.transform.DOLocalMoveY(buhor.transform.localPosition.y + NowMovebuhorVal, NowMovebuhorTime).OnComplete(() =>
        { 
            // At the top of the jump, the second-newest stone becomes landable and the one below
            // it stops being so. The list always holds at least two stones here, because InitGame
            // creates two and each MoveBG completion adds one before KillStone removes at most
            // one.
            Stones[Stones.Count-2].transform.Find("Item").GetComponent<BoxCollider2D>().enabled = true;
            if(Stones.Count >= 3)
                Stones[Stones.Count-3].transform.Find("Item").GetComponent<BoxCollider2D>().enabled = false;
        }).SetEase(Ease.Linear);
    }

    public void CheckBox(GameObject Obj)
    {
        Score++;
        // Parenting buhor to the stone it landed on keeps it there through the scroll and any
        // sideways drift.
        buhor.transform.parent = Obj.transform;
        buhor.GetComponent<UISprite>().spriteName = "Dodo_01";
        MoveBG();
        ChangeStonePic = false;
        NowDestructStoneTime = MaxDestructStoneTime;
    }

    private void MoveBG()
    {
        if (isOver) return;

        for (int i = 0; i < Tweeners.Length; i++)
        {
            if (Tweeners[i] != null)
                Tweeners[i].Kill();
        }

        if (TweenerStone != null)
            TweenerStone.Kill();

        if (EX_Stone.transform.localPosition.y > -800f)
            EX_Stone.transform.DOLocalMoveY(EX_Stone.transform.localPosition.y - NowMoveBGVal, NowMoveBGTime).SetEase(Ease.Linear);
        for (int i = 0; i < Stones.Count; i++)
        {
            Stones[i].transform.DOLocalMoveY(Stones[i].transform.localPosition.y - NowMoveBGVal, NowMoveBGTime).SetEase(Ease.Linear);
        }
        // BGB grows by a third of the scroll (150 of 450) and BGT by the full 450, all over
        // NowMoveBGTime.
        Tweeners[0] = DOTween.To(() => BGB[0].height, x => BGB[0].height = x, BGB[0].height + (NowMoveBGVal / 3), NowMoveBGTime).SetEase(Ease.Linear);
        Tweeners[1] = DOTween.To(() => BGB[1].height, x => BGB[1].height = x, BGB[1].height + (NowMoveBGVal / 3), NowMoveBGTime).SetEase(Ease.Linear);
        Tweeners[2] = DOTween.To(() => BGT[0].height, x => BGT[0].height = x, BGT[0].height + NowMoveBGVal, NowMoveBGTime).SetEase(Ease.Linear);
        // The new stone and the cull wait for this tween, so spawning happens only after
        // everything has moved down.
        Tweeners[3] = DOTween.To(() => BGT[1].height, x => BGT[1].height = x, BGT[1].height + NowMoveBGVal, NowMoveBGTime).OnComplete(() =>
        {
            CreateStone();
            KillStone();
        }).SetEase(Ease.Linear);
    }
}
