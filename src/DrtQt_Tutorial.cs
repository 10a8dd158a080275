/*
 * Plays the same three-throw game, preceded by a guided tutorial whenever isTeaching is set.
 * WaitForPlayer steps through tutorial texts by swapping handlers in the tutor delegate, each step
 * waiting until OnClick sets canGo through a BoxCollider. The tutorial allows one throw, then
 * calls St again for a scored round. At the end of a scored round the run count in QMr.SaveCount
 * is raised and stored.
 */
using System.Collections.Generic;
using UnityEngine;
using QTE = QMr.Ctl.QTE;

public class DrtQt_Tutorial : global::QMr.Ctl.QTE
{
    [SerializeField] private GameObject BG;

    private bool first;
    private int NwDrt;
    private const float Lop = 25.132742f;
    private float Ang;
    private float k = 0.75f, spd;
    private Transform[] Drt;
    private GameObject[] DrtObj;
    private QTE.FeBak fbk;

    [SerializeField] private GameObject dialog;
    /// <summary>
    /// True from the first St and again after each scored round, so St starts the tutorial;
    /// WaitForPlayer clears it before the scored round.
    /// </summary>
    private bool isTeaching;
    /// <summary>
    /// canGo is set by OnClick and polled by WaitForPlayer to reach the next step; lockOp makes Upr
    /// ignore clicks while it is true.
    /// </summary>
    private bool canGo, lockOp;
    private PerformTutorial[] contents;

    /// <summary>
    /// Passed by ref to each dialog and given to StUpr; WaitForPlayer and Upr add and remove
    /// handlers to change which tutorial step runs.
    /// </summary>
    private QMr.Upr tutor;

    protected override void Awk()
    {
        ID = E_SummonType.Bear;
        first = true;
    }

    protected override void St()
    {
        if (first)
        {
            Drt = new Transform[3];
            DrtObj = new GameObject[9];
            GameObject goPar = gameObject, goPer;
            UIPos = new Vector2[] { new Vector2(0f, 100f) };
            fbk = new QTE.FeBak(transform.GetChild(1), this, 0);
            goPer = (Drt[2] = transform.GetChild(0)).gameObject;
            for (int i = 0; i < 3; i++) DrtObj[6 + i] = Drt[2].GetChild(i).gameObject;
            for (int i0 = 0; i0 < 2; i0++)
            {
                Drt[i0] = NGUITools.AddChild(goPar, goPer).transform;
                for (int i1 = 0; i1 < 3; i1++) DrtObj[i0 * 3 + i1] = Drt[i0].GetChild(i1).gameObject;
            }

            isTeaching = true;
            contents = new PerformTutorial[4];
            for (int i = 0; i < contents.Length; i++)
            {
                GameObject obj = NGUITools.AddChild(gameObject, dialog);
                contents[i] = obj.AddComponent<PerformTutorial>();
                contents[i].Set(i, new Vector3(0f, 300f, 0f), ref tutor);
            }
        }

        if (isTeaching)
            DeySt(0.6f, SetClass);
        else
        {
            spd = 8f;
            BG.SetActive(true);
            DeySt(.5f, StaGo);
        }
    }

    private void StaGo()
    {
        first = false;
        Ang = Random.Range(0f, Lop);
        // Fixed angle π: RoCur(π) is about (0.53, 0), so the marker starts about 106 units right
        // of the centre.
        Drt[NwDrt = 0].localPosition = RoCur(Mathf.PI) * 200f;
        for (int i = 0; i < 3; i++) Drt[i].gameObject.SetActive(true);
        DrtObj[0].SetActive(true);
        StUpr(Upr);
    }

    private void Upr()
    {
        if (first) { upr(); if (tm.Rch) {
                if (NwDrt >= 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Drt[i].gameObject.SetActive(false);
                        DrtObj[i * 3 + 1].SetActive(false);
                    }
                    BG.SetActive(false);
                    if (sco <= 3) sco = 0;
                    else if (sco > 3 && sco <= 7) sco = 1;
                    else if (sco > 7 && sco <= 11) sco = 2;
                    else sco = 3;
                    first = false;
                    // Makes the next St begin with the tutorial again.
                    isTeaching = true;

                    // Indexed by the summon type's integer value minus one; once the count reaches
                    // QMr.TutorialCount, children 2 to 7 and the collider are destroyed.
                    ++QMr.SaveCount[(int)ID - 1];
                    if (QMr.SaveCount[(int)ID - 1] >= QMr.TutorialCount[(int)ID - 1])
                    {
                        for (int i = 2; i < 8; i++) Destroy(transform.GetChild(i).gameObject);
                        Destroy(GetComponent<BoxCollider>());
                    }
                    End();
                    SaveCount((int)ID - 1);
                }
                else if (isTeaching)
                {
                    // In the tutorial only one throw is made: Upr and the operation text give way
                    // to StartTest, which leaves the marker still and waits for the click that
                    // ends the tutorial.
                    tutor -= Upr;
                    tutor -= IntroOperation;
                    tutor += StartTest;

                    StUpr(tutor);
                    DrtObj[(NwDrt - 1) * 3 + 1].SetActive(false);
                    DrtObj[(NwDrt - 1) * 3 + 2].SetActive(false);
                    BG.SetActive(false);
                }
                else
                {
                    Drt[NwDrt].localPosition = RoCur(Ang = Random.Range(0f, Lop)) * 250f;
                    DrtObj[NwDrt * 3].SetActive(true);
                    first = false;
                }
            }
        }
        else
        {
            Ang = Mathf.Repeat(Ang + Time.deltaTime * spd, Lop);
            Drt[NwDrt].localPosition = RoCur(Ang) * 250f;
            // During the tutorial clicks wait until IntroOperation's text is ready.
            if (!lockOp && Input.GetMouseButtonDown(0))
            {
                tm = new QTE.Tmr(1f);
                first = true;
                float M = Drt[NwDrt].localPosition.magnitude;
                if (M <= 13f)
                {
                    sco += 5; fbk.Run(0);
                }
                else if (M <= 36.4f)
                {
                    sco += 4; fbk.Run(0);
                }
                else if (M <= 73.2f)
                {
                    sco += 3; fbk.Run(1);
                }
                else if (M <= 108.5f)
                {
                    sco += 2; fbk.Run(1);
                }
                else if (M <= 159.4f)
                {
                    sco++; fbk.Run(1);
                }
                else { fbk.Run(2); fbk.Run(2); }
                DrtObj[NwDrt * 3].SetActive(false);
                DrtObj[NwDrt * 3 + 1].SetActive(true);
                DrtObj[NwDrt * 3 + 2].SetActive(true);
                DrtObj[NwDrt * 3 + 2].GetComponent<ParticleSystem>().Play();
                Ang = Random.Range(0f, Lop);
                ++NwDrt;
                spd = 8 + NwDrt * 2;
            }
        }
    }

    private Vector2 RoCur(float _ang)
    { return new Vector2(Mathf.Cos(_ang), Mathf.Sin(_ang)) * k * Mathf.Cos(k * _ang); }

    private void SetClass()
    {
        // The coroutine runs on MEC's SlowUpdate segment, separate from the tutor handlers
        // registered through StUpr.
        MEC.Timing.RunCoroutine(WaitForPlayer(), MEC.Segment.SlowUpdate);
    }

    IEnumerator<float> WaitForPlayer()
    {
        // Reuses an existing collider; it stays disabled until a step's text is ready, so OnClick
        // ignores earlier clicks.
        BoxCollider collider = GetComponent<BoxCollider>() != null ? GetComponent<BoxCollider>() : gameObject.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, 306f, 0f);
        collider.size = new Vector3(720f, 1285f, 0f);
        collider.enabled = false;

        canGo = false;

        tutor += Enter;
        StUpr(tutor);
        while (!canGo) yield return MEC.Timing.WaitForOneFrame;
        
        spd = 8f;
        BG.SetActive(true);
        first = false;
        // The demo marker sits at angle π at scale 175 and stays still, because Upr is not in
        // tutor yet.
        Drt[NwDrt = 0].localPosition = RoCur(Mathf.PI) * 175f;
        for (int i = 0; i < 3; i++) Drt[i].gameObject.SetActive(true);
        lockOp = true;

        tutor -= Enter;
        tutor += IntroTarget;
        StUpr(tutor);

        canGo = false;
        DrtObj[0].SetActive(true);
        while (!canGo) yield return MEC.Timing.WaitForOneFrame;

        tutor -= IntroTarget;
        // Adding Upr lets the marker move and take the single tutorial throw; Upr later swaps
        // these handlers for StartTest.
        tutor += Upr;
        tutor += IntroOperation;
        StUpr(tutor);

        canGo = false;
        while (!canGo) yield return MEC.Timing.WaitForOneFrame;

        // Reached after StartTest's click: dialogs react, the score resets, and St with isTeaching
        // and first both false starts a normal round after 0.5 s without rebuilding.
        tutor -= StartTest;

        for (int i = 0; i < contents.Length; i++) contents[i].React();
        sco = 0;
        isTeaching = false;
        first = false;
        for (int i = 0; i < 3; i++) Drt[i].gameObject.SetActive(false);

        St();
        canGo = false;
    }

    private void Enter()
    {
        // After the click this step stops re-enabling the collider during the frames before
        // WaitForPlayer removes the handler.
        if (canGo) return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_006001"));
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }
    private void IntroTarget()
    {
        if (canGo) return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_006002"));
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }
    private void IntroOperation()
    {
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_006003"));
        // This step ends through a throw rather than the collider, so only lockOp is lifted once
        // the text is ready.
        lockOp = !PerformTutorial.HasPrepared();
    }
    private void StartTest()
    {
        // Does nothing once the tutorial has ended.
        if (!isTeaching) return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_006004"));
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }

    /// <summary>
    /// NGUI sends this for clicks on the collider; acting only while it is enabled, then disabling
    /// it, makes each click advance one step.
    /// </summary>
    private void OnClick()
    {
        if (GetComponent<BoxCollider>().enabled)
        {
            canGo = true;
            GetComponent<BoxCollider>().enabled = false;
        }
    }
}
