/*
 * Runs the six-slot tap game behind a guided first play. On the first St, a MEC coroutine
 * (WaitForPlayer) steps through dialogs added to the tutor delegate, each advanced by a click on a
 * full-screen collider (canGo); one note is shown, frozen at its best moment, and tapped. An
 * optional 2.5 s trial follows (saveNum 1), then the scored 10 s round (saveNum 2). isPause
 * freezes the round clock, and isTeaching stops notes from auto-missing or being rescheduled. Each
 * scored round increments a per-type counter, and once it reaches the required count the collider
 * and a block of children are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public sealed class BaGaQ_Tutorial : QMr.Ctl.QTE
{
    [SerializeField]
    AnimationCurve Cuv;
    /// <summary>
    /// isTeaching is true during guidance; isEnd makes EndTest's switch to the scored round happen
    /// once.
    /// </summary>
    bool first, isTeaching,isEnd;
    /// <summary>
    /// bestMoment is the normalized time (0.8) at which the guided note freezes the clock.
    /// </summary>
    float QteTime, tr,uat,bestMoment;
    float runTime,rg;
    float[] spacingTime;
    float LopTm;
    /// <summary>
    /// RptNm is the live note count and no-repeat window; nextTp counts the IDRan entries handed
    /// out.
    /// </summary>
    int RptNm, nextTp;
    int[] IDRan;
    List<int> IDList;
    string[][] StrSp;
    Tp[] Tps;
    QMr.Ctl.QTE.FeBak[] fbk;
    /// <summary>
    /// Shuffle routine chosen in Shuffle and rerun by React.
    /// </summary>
    QMr.Upr ReSuf;

    UISprite[] Sp;

    // non-MAIN section
    public int curStep;
    [SerializeField]
    bool skipTest;
    [SerializeField]
    GameObject dialog;
    /// <summary>
    /// canGo is set by a collider click and cleared before each wait; isPause stops the round
    /// clock.
    /// </summary>
    bool canGo, isPause;
    /// <summary>
    /// Phase read by En: 0 guidance, 1 trial, 2 scored round.
    /// </summary>
    int saveNum;
    PerformTutorial[] contents;
    /// <summary>
    /// Delegate holding the current guidance step and, from the second step until EndTest, the game
    /// update too.
    /// </summary>
    QMr.Upr tutor;
    BoxCollider inputCollider;

    protected override void Awk()
    {
        ID = E_SummonType.Cat;
        first = true;
    }
    /// <summary>
    /// After the first build, isTeaching decides whether guidance runs again or the plain round
    /// starts.
    /// </summary>
    protected override void St()
    {
        if (first)
        {
            first = false;
            isTeaching = true;
            InstantiateObj();
        }
        else
        {
            React();
        }
        if (isTeaching)
        {
            SetClass();
        }
        else
        {
            StUpr(upr);
        }
    }

    void InstantiateObj()
    {
        // Assigned before the notes are built, since each Tp.Set appends to it.
        upr = new QMr.Upr(TimeUpdate);
        rg = 1f;
        QteTime = 10.0f;
        UIPos = new Vector2[]
        {
            new Vector2(210, -50),
            new Vector2(-210, -50),
            new Vector2(0, -50),
            new Vector2(210, -230),
            new Vector2(-210, -230),
            new Vector2(0, -230)
        };
        StrSp = new string[][]
        {
            new string[]{"GREAT1","GREAT2"},
            new string[]{"GOOD1","GOOD2"},
            new string[]{"MISS1","MISS2"}
        };
        BaGaQ_Tutorial mn = this;
        Transform tra = transform,
            effect = tra.GetChild(1);
        GameObject HolderPrefab = this.gameObject,
            effectPrefab = effect.gameObject;
        fbk = new QMr.Ctl.QTE.FeBak[UIPos.Length];
        for (int i = 1; i < UIPos.Length; i++)
        {
            Transform e = NGUITools.AddChild(HolderPrefab, effectPrefab).transform;
            fbk[i] = new QMr.Ctl.QTE.FeBak(e, mn, i);
        }
        fbk[0] = new QMr.Ctl.QTE.FeBak(effect, mn, 0);
        spacingTime = new float[] { 0.3f, 0.5f };
        uat = 1f;
        bestMoment = 0.8f;
        tr = 1f / uat;
        // floor(1 / 0.3) + 1 = 4 notes, the same count as the no-repeat window.
        RptNm = Mathf.FloorToInt(uat / spacingTime[0]) + 1;
        Shuffle();
        Tps = new Tp[RptNm];
        GameObject go = tra.GetChild(0).gameObject;
        Tps[0] = go.AddComponent<Tp>();
        Tps[0].Set(mn, LopTm, IDRan[0]);
        nextTp = RptNm;
        for (int i = 1; i < RptNm; i++)
        {
            GameObject ngo = NGUITools.AddChild(HolderPrefab, go);
            ngo.transform.localScale = Tps[0].gameObject.transform.localScale;
            Tps[i] = ngo.GetComponent<Tp>();
            Tps[i].Set(mn, LopTm += Random.Range(spacingTime[0], spacingTime[1]), IDRan[i]);
        }

        // non-MAIN section
        contents = new PerformTutorial[4];
        // Four dialog objects, each handed the tutor delegate by ref.
        for (int i = 0; i < contents.Length; i++)
        {
            GameObject dialogGo = NGUITools.AddChild(this.gameObject, dialog);
            contents[i] = dialogGo.AddComponent<PerformTutorial>();
            contents[i].Set(i, new Vector3(0f, 170f, 0f), ref tutor);
        }
    }
    /// <summary>
    /// Replay reset: clock to zero, new slot sequence, fresh random start times, feedback reset.
    /// </summary>
    void React()
    {
        runTime = LopTm = 0f;
        ReSuf.Invoke();
        nextTp = Tps.Length;
        for (int i = 0; i < Tps.Length; i++)
        {
            Tps[i].rac(LopTm += Random.Range(spacingTime[0], spacingTime[1]), IDRan[i]);
        }
        for (int i = 0; i < fbk.Length; i++)
        {
            fbk[i].rAc();
        }
    }
    void Shuffle()
    {
        // 10 / 0.3 gives floor(33.3) + 1 = 34 slot entries.
        IDRan = new int[Mathf.FloorToInt(QteTime / spacingTime[0]) + 1];
        IDList = new List<int>();
        IDList.AsReadOnly();
        for (int i = 0; i < UIPos.Length; i++)
        {
            IDList.Add(i);
        }
        if (RptNm < 6)
        {
            ReSuf = new QMr.Upr(FisrtShuffle);
        }
        else
        {
            ReSuf = new QMr.Upr(ReShuffle);
        }
        ReSuf.Invoke();
    }
    /// <summary>
    /// Keeps the last RptNm picks out of the pool, so a slot never repeats within that window.
    /// </summary>
    void FisrtShuffle()
    {
        List<int> ls = new List<int>(IDList), Bfs = new List<int>();
        for (int i = 0; i < IDRan.Length; i++)
        {
            if (Bfs.Count == RptNm)
            {
                int a = Random.Range(0, ls.Count);
                Bfs.Add(IDRan[i] = ls[a]);
                ls.RemoveAt(a);
                ls.Add(Bfs[0]);
                Bfs.RemoveAt(0);
            }
            else
            {
                int a = Random.Range(0, ls.Count);
                Bfs.Add(IDRan[i] = ls[a]);
                ls.RemoveAt(a);
            }
        }
    }
    /// <summary>
    /// Draws RptNm distinct slots, then cycles them for the rest of IDRan.
    /// </summary>
    void ReShuffle()
    {
        List<int> ls = new List<int>(IDList), Bfs = new List<int>();
        for (int i = 0; i < IDRan.Length; i++)
        {
            if (Bfs.Count == RptNm)
            {
                IDRan[i] = Bfs[i % RptNm];
                Debug.Log(Bfs.Count);
            }
            else
            {
                int a = Random.Range(0, ls.Count);
                Bfs.Add(IDRan[i] = ls[a]);
                ls.RemoveAt(a);
            }
        }
    }
    /// <summary>
    /// A paused clock also stops calls to En, so each end branch in En runs only until it sets
    /// isPause.
    /// </summary>
    void TimeUpdate()
    {
        if (isPause)
            return;
        runTime += Time.deltaTime;
        if (runTime >= QteTime)
        {
            En();
        }
    }
    /// <summary>
    /// Scores the finished note (distance of the curve from 1: under 0.2 gives +3, under 0.4 gives
    /// +1) and returns the next slot and start time.
    /// </summary>
    float NextPos(float _sco, int _d, out int _v)
    {
        nextTp++;
        _v = IDRan[nextTp - 1];
        _sco = Mathf.Abs(1f - Cuv.Evaluate(_sco));
        if (_sco < 0.2f)
        {
            fbk[_d].Run(0);
            sco += 3;
        }
        else if (_sco < 0.4f)
        {
            fbk[_d].Run(1);
            sco++;
        }
        else
        {
            fbk[_d].Run(2);
        }
        return LopTm += Random.Range(spacingTime[0], spacingTime[1]);
    }
    /// <summary>
    /// Trial: waits one extra second past QteTime (3.5 s for a 2.5 s trial), then pauses and shows
    /// EndTest. Scored round: grades the score, sets isTeaching for the next St, counts the play,
    /// and once the count reaches the required number removes the collider and children 2–13
    /// (twelve objects).
    /// </summary>
    void En()
    {
        switch(saveNum)
        {
            case 1:
                if (runTime - QteTime >= 1f)
                {
                    tutor += new QMr.Upr(EndTest);
                    StUpr(tutor);
                    isPause = true;
                }
                break;
            case 2:
                en();
                if (sco <= 20)
                    sco = 0;
                else if (sco > 20 && sco <= 30)
                    sco = 1;
                else if (sco > 30 && sco <= 40)
                    sco = 2;
                else
                    sco = 3;
                isTeaching = true;
                // (int)ID - 1 indexes the per-type arrays, so ID's enum value must be at least 1.
                QMr.SaveCount[(int)ID - 1]++;
                if (QMr.SaveCount[(int)ID - 1]>= QMr.TutorialCount[(int)ID-1])
                {
                    Destroy(GetComponent<BoxCollider>());
                    for (int i = 2; i < 14; i++)
                    {
                        Destroy(transform.GetChild(i).gameObject);
                    }
                }
                End();
                SaveCount((int)ID - 1);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// The first note goes to slot 2 (top middle) at time 0; every note is idled and untappable
    /// before WaitForPlayer starts on MEC's SlowUpdate segment.
    /// </summary>
    void SetClass()
    {
        Tps[0].rac(0f, 2);
        for (int i = 0; i < RptNm; i++)
        {
            Tps[i].lid = 2;
            Tps[i].canTap = false;
        }
        saveNum = 0;
        isEnd = false;

        Timing.RunCoroutine(WaitForPlayer(), Segment.SlowUpdate);
    }

    IEnumerator<float> WaitForPlayer()
    {
        // Full-screen click catcher, created once and reused; it stays disabled until the current
        // dialog is ready.
        BoxCollider collider = (GetComponent<BoxCollider>() == null) ? gameObject.AddComponent<BoxCollider>() : GetComponent<BoxCollider>();
        collider.center = new Vector3(0f, 180f, 0f);
        collider.size = new Vector3(720f, 1285f, 0f);
        collider.enabled = false;

        canGo = false;
        tutor += new QMr.Upr(Enter);
        StUpr(tutor);
        while (!canGo)
        {
            yield return Timing.WaitForOneFrame;
        }
        // Note 0 has start time 0, so it appears on the first tick after upr joins tutor.
        Tps[0].lid = 0;
        tutor -= new QMr.Upr(Enter);
        tutor += upr;
        tutor += new QMr.Upr(IntroNote);
        StUpr(tutor);
        Tps[0].src.gameObject.SetActive(false);
        // The clock is frozen and the inner sprite hidden while the note is introduced.
        isPause = true;

        canGo = false;
        while (!canGo)
        {
            yield return Timing.WaitForOneFrame;
        }
        Tps[0].src.gameObject.SetActive(true);
        tutor -= new QMr.Upr(IntroNote);
        tutor += new QMr.Upr(IntroRange);
        StUpr(tutor);
        canGo = false;
        while (!canGo)
        {
            yield return Timing.WaitForOneFrame;
        }
        tutor -= new QMr.Upr(IntroRange);
        StUpr(tutor);
        // The clock runs until Tp.Ac pauses it at bestMoment, which ends the next wait.
        isPause = false;

        while (!isPause)
        {
            yield return Timing.WaitForOneFrame;
        }
        tutor += new QMr.Upr(IntroOperation);
        StUpr(tutor);
        canGo = false;
        // Waits for the tap sequence to finish; with isTeaching set, it always ends with lid 2.
        while (Tps[0].lid != 2)
        {
            yield return Timing.WaitForOneFrame;
        }
        tutor -= new QMr.Upr(IntroOperation);
        tutor += new QMr.Upr(StartTest);
        StUpr(tutor);
        isPause = true;

        canGo = false;
        while (!canGo)
        {
            yield return Timing.WaitForOneFrame;
        }
        tutor -= new QMr.Upr(StartTest);
        StUpr(tutor);
        isPause = false;
        canGo = false;

        isTeaching = false;
        if(skipTest)
        {
            saveNum = 2;
        }
        else
        {
            saveNum = 1;
            QteTime = 2.5f;
        }
        // first is false now, so St resets through React and starts the plain upr delegate.
        St();
    }

    /// <summary>
    /// Each click step re-sends its looked-up text every tick until clicked and enables the
    /// collider only once PerformTutorial reports it is prepared.
    /// </summary>
    void Enter()
    {
        if (canGo)
            return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_001001"));
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }
    void IntroNote()
    {
        if (canGo)
            return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_001002"));
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }
    void IntroRange()
    {
        if (canGo)
            return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_001003"));
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }
    /// <summary>
    /// No canGo check: this step ends on the note's tap, not a screen click, and tapping opens only
    /// once the dialog is prepared.
    /// </summary>
    void IntroOperation()
    {
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_001004"));
        Tps[0].canTap = PerformTutorial.HasPrepared();
    }
    void StartTest()
    {
        if (canGo)
            return;
        if (skipTest)
            Debug.Log("Start QTE");
        else
            PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_001005"));
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }
    /// <summary>
    /// Shows the trial-end text while waiting. After the click, it switches once to the scored 10 s
    /// round, removes itself and the game update from tutor, resets the dialogs, and restarts
    /// through St.
    /// </summary>
    void EndTest()
    {
        if(GetComponent<BoxCollider>().enabled)
            PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_001006"));
        if (!canGo)
        {
            GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
        }
        else
        {
            GetComponent<BoxCollider>().enabled = false;
            if (!isEnd)
            {
                isEnd = true;
                saveNum = 2;
                QteTime = 10f;
                tutor -= new QMr.Upr(EndTest);
                tutor -= upr;
                for (int i = 0; i < contents.Length; i++)
                {
                    contents[i].React();
                }
                isPause = false;
                St();
            }
        }
    }

    /// <summary>
    /// A click counts only while the collider is enabled; disabling it means each click advances
    /// one step.
    /// </summary>
    void OnClick()
    {
        if (GetComponent<BoxCollider>().enabled)
        {
            canGo = true;
            GetComponent<BoxCollider>().enabled = false;
        }
    }

    /// <summary>
    /// Note whose lid, canTap and src are public so the guidance can drive it.
    /// </summary>
    class Tp : MonoBehaviour
    {
        public int lid;
        public bool canTap;
        public Transform src;
        bool Tap,isLight;
        int pid,nextNum;
        float time,tmr;
        BaGaQ_Tutorial BaGaQ_T;
        Transform bse;
        Vector2 pos;
        Vector3 rot;
        QMr.Upr[] upr;
        UISprite UIsp;
        QMr.Ctl.QTE.Tmr tm;
        public void Set(BaGaQ_Tutorial _mn, float _f, int _pid)
        {
            BaGaQ_T = _mn;
            bse = transform;
            UIsp = bse.GetComponent<UISprite>();
            src = bse.GetChild(0);
            time = _f;
            BaGaQ_T.upr += new QMr.Upr(Upr);
            pos = BaGaQ_T.UIPos[pid = _pid];
            rot = new Vector3();
            upr = new QMr.Upr[]
            {
                new QMr.Upr(Wait),new QMr.Upr(Ac),new QMr.Upr(Stop)
            };
            lid = 0;
            canTap = true;
        }
        public void rac(float _f, int _pid)
        {
            pos = BaGaQ_T.UIPos[pid = _pid];
            time = _f;
            lid = 0;
            canTap = true;
        }
        void Upr()
        {
            upr[lid]();
        }
        void Ac()
        {
            if (Tap)
            {
                TapEnd();
            }
            else
            {
                tmr = BaGaQ_T.runTime - time;
                if (tmr >= BaGaQ_T.uat)
                {
                    // During guidance, an untapped note never auto-misses.
                    if(!BaGaQ_T.isTeaching)
                        End();
                }
                else
                {
                    // With uat 1, the guided note freezes the clock 0.8 s after appearing and
                    // stops updating its scale.
                    if (tmr >= BaGaQ_T.bestMoment && BaGaQ_T.isTeaching)
                    {
                        BaGaQ_T.isPause = true;
                        return;
                    }
                    tmr *= BaGaQ_T.tr;
                    src.localScale = QMr.Ctl.Sc * BaGaQ_T.Cuv.Evaluate(tmr);
                    src.localEulerAngles = rot;
                }
            }
        }
        void TapEnd()
        {
            if (tm.Rch)
            {
                tm = new QMr.Ctl.QTE.Tmr(0.1f);
                if (nextNum == 0)
                {
                    time = BaGaQ_T.NextPos(tmr * BaGaQ_T.tr, pid, out pid);
                    src.gameObject.SetActive(false);
                }
                if (Mathf.Abs(1f - BaGaQ_T.Cuv.Evaluate(tmr)) > 0.4f)
                {
                    nextNum = 5;
                }
                nextNum++;
                if (nextNum >= 5)
                {
                    src.gameObject.SetActive(true);
                    bse.gameObject.SetActive(false);
                    // During guidance, the note always retires after its tap.
                    if (time + BaGaQ_T.uat > BaGaQ_T.QteTime || BaGaQ_T.isTeaching)
                    {
                        lid = 2;
                    }
                    else
                    {
                        lid = 0;
                    }
                    nextNum = 0;
                }
                else if (isLight)
                {
                    isLight = false;
                    UIsp.color = Color.yellow;
                }
                else
                {
                    isLight = true;
                    UIsp.color = Color.white;
                }
            }
        }
        void End()
        {
            bse.gameObject.SetActive(false);
            time = BaGaQ_T.NextPos(tmr * BaGaQ_T.tr, pid, out pid);
            if (time + BaGaQ_T.uat > BaGaQ_T.QteTime || BaGaQ_T.isTeaching)
            {
                lid = 2;
            }
            else
            {
                lid = 0;
            }

        }
        void Wait()
        {
            if (BaGaQ_T.runTime - time >= 0f)
            {
                Tap = false;
                pos = BaGaQ_T.UIPos[pid];
                bse.localPosition = pos;
                UIsp.color = Color.white;
                src.localScale = QMr.Ctl.Sc * BaGaQ_T.Cuv.Evaluate(0f);
                src.localEulerAngles = rot;
                bse.gameObject.SetActive(true);
                lid = 1;
            }
        }
        void OnClick()
        {
            // Needs both the guidance's permission and the active state.
            if (canTap && lid==1)
            {
                Tap = true;
            }
        }
        void Stop()
        {

        }

    }
}
