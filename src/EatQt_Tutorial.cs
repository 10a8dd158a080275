/*
 * Runs a two-lane eating minigame, first as a scripted tutorial and then as a timed run. Upr
 * queues one tapped side per row into TpLineID. The Event table, indexed by eventState, works
 * through that queue: EaChk takes the next tap and looks up the row's content in lineID for that
 * side, then the eat, miss or bomb handler shifts every Mvr by one slot, and MoveForward slides
 * the rows until the shared timer tm is reached. The WaitForPlayer coroutine swaps handlers on the
 * tutor delegate to walk through four fixed rows, then calls St again to start a shuffled run, and
 * EnSco closes each phase.
 */
using System.Collections.Generic;
using MEC;
using static QMr;
using static QMr.Ctl;
using UnityEngine;

public class EatQt_Tutorial : QTE
{
    /// <summary>
    /// BG is the right lane; Instantiate adds a horizontally flipped clone of it as the left lane.
    /// </summary>
    [SerializeField] private GameObject BG;

    private GameObject BG_Clone;

    /// <summary>
    /// isRight tracks which lane's pig is shown; it starts true because Instantiate gives only
    /// PigSp[0] an alpha of 1.
    /// </summary>
    private bool first, isPlaying, isRight = true;
    /// <summary>
    /// curTpID counts taps already consumed by EaChk and TpNext counts taps recorded; limit is how
    /// many consumed taps end the phase: 4 in the tutorial, 20 in a run.
    /// </summary>
    private int curTpID, eventState, AnmID, TpNext, EatNm, saveNum, lineNumber, limit;

    /// <summary>
    /// lineID[side][row] holds 0 for food, 1 for nothing and 2 for a bomb; that value indexes Stg
    /// for the row's sprite and Event for the handler EaChk selects.
    /// </summary>
    private int[][] lineID;
    /// <summary>
    /// TpLineID[row] holds the side tapped for that row: 0 for a tap right of HfScn, 1 for a tap
    /// left of it.
    /// </summary>
    private int[] TpLineID;
    private float[] Sc;
    private float startTimes, HfScn;
    private string[] Stg, Etg;

    private Color[] color;
    private Vector2[][] UPosR;

    /// <summary>
    /// Slots 4 and 5 start null and become multicast delegates as each Mvr adds its Mv and Upr to
    /// them.
    /// </summary>
    private Upr[] Event;
    /// <summary>
    /// animEvent runs after the state handler in the same frame, so a pig animation plays while the
    /// rows slide.
    /// </summary>
    private Upr animEvent;

    /// <summary>
    /// Indices 0 and 1 are the right and left pig bodies, 2 and 3 the lane backgrounds, and 4 and 5
    /// the overlays shown during the miss animation.
    /// </summary>
    private UISprite[] PigSp;

    private Mvr[] MvrDt;

    [SerializeField] private GameObject dialog;

    /// <summary>
    /// lockOp stops taps from being recorded, and isRightTap picks the only side accepted while
    /// isTeaching is set.
    /// </summary>
    private bool                isTeaching, isEnd, canGo, lockOp, isRightTap;
    private Upr                 tutor;
    private PerformTutorial[]   contents;

    public EatQt_Tutorial()
    {

    }

	protected override void Awk ()
	{
        ID = E_SummonType.Pig;
        first = true;
	}

    protected override void St()
    {
        // first is cleared only at the end of WaitForPlayer, so Instantiate builds the scene once
        // and later calls reuse it.
        if (first)
        {
            Instantiate();
            isTeaching = true;
        }
        isEnd = false;
        // EnSco sets isTeaching again after a scored run, so the call after that replays the
        // tutorial rows through SetClass.
        if (isTeaching)
        {
            SetClass();
            return;
        }
        shuffle();
        BG.SetActive(true);
        startTimes = Time.timeSinceLevelLoad;
        curTpID = TpNext = EatNm = 0;
        // State 3 is EaChk, the idle state that waits for a queued tap.
        eventState = 3;
        StUpr(Upr);
    }

    private void Instantiate()
    {
        BG_Clone = NGUITools.AddChild(BG, BG);
        BG_Clone.SetActive(true);
        BG_Clone.transform.localPosition = new Vector2(-248f, 0f);
        BG_Clone.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Horizontally;

        GameObject enCp = BG_Clone.transform.GetChild(0).gameObject;

        // Stg is indexed by lineID values, so rows show entry 0, entry 1 or entry 2; Etg holds the
        // pig's frames, with Etg[0] as its resting frame.
        Stg = new string[] { "EatFo", string.Empty, "EatBm", "EatCs", "EatOp", "EatCo" };
        Etg = new string[] { "EatCs", "EatOp", "EatCo", "EatNo" };

        MvrDt = new Mvr[5];
        // Sc, UPosR and color give scale, position and tint for six slots, from slot 0 to slot 5.
        // Slot 0 has scale 0 and a fully transparent color, so a row grows in from nothing.
        Sc = new float[] { 0f, 0.3f, 0.45f, 0.6f, 0.75f, 1f };

        UPosR = new Vector2[][] {
                                    new Vector2[]
                                    {
                                        new Vector2(-73f, 160f), new Vector2(-73f, 160f), new Vector2(-62f, 119f),
                                        new Vector2(-47f, 66f), new Vector2(-28f, -5f), new Vector2(0f, -96f)
                                    },
                                    new Vector2[6]
                                };

        color = new Color[] { Color.white * 0f, Color.white * 0.2f, Color.white * 0.8f, Color.white, Color.white, Color.white };

        Event = new Upr[] { EaAnm, EaAir, EaBmb, EaChk, null, null, MoveForward };

        // The loop runs six times so that all six slot positions are mirrored for the left lane,
        // and breaks before a sixth mover because only five exist.
        for (int mvr = 0; mvr < MvrDt.Length + 1; mvr++)
        {
            UPosR[1][mvr] = UPosR[0][mvr];
            UPosR[1][mvr].x *= -1;

            if (mvr == MvrDt.Length) break;

            // Movers 0 to 3 are new copies of the clone's first child; mover 4 reuses the first
            // child already under each lane.
            Transform rBt = mvr != MvrDt.Length - 1
                                ? NGUITools.AddChild(BG, enCp).transform
                                : BG.transform.GetChild(0);

            Transform lBt = mvr != MvrDt.Length - 1
                                ? NGUITools.AddChild(BG_Clone, enCp).transform
                                : BG_Clone.transform.GetChild(0);

            MvrDt[mvr] = new Mvr(new Transform[] { rBt, lBt }, this, mvr);
        }

        PigSp = new UISprite[6];
        for (int doup = 0; doup < 2; doup++)
        {
            Transform bg = (doup == 0 ? BG : BG_Clone).transform;
            Transform bs = bg.GetChild(1);
            Transform bg2 = bg.GetChild(2);
            // The left lane's pig and overlay are mirrored and hidden, so play starts with the
            // right pig visible, which matches isRight.
            if (doup == 1)
            {
                bs.localPosition = new Vector2(-bs.localPosition.x, bs.localPosition.y);
                bg2.localPosition = new Vector2(-bg2.localPosition.x, bg2.localPosition.y);

                (PigSp[doup] = bs.GetComponent<UISprite>()).alpha = 0;
                PigSp[doup].flip = UIBasicSprite.Flip.Horizontally;

                (PigSp[doup + 4] = bg2.GetComponent<UISprite>()).alpha = 0;
            }
            else
            {
                (PigSp[doup] = bs.GetComponent<UISprite>()).alpha = 1;
                (PigSp[doup + 4] = bg2.GetComponent<UISprite>()).alpha = 0;
            }

            PigSp[doup + 2] = bg.GetComponent<UISprite>();
        }

        lineNumber = 20;

        lineID = new int[][] { new int[lineNumber], new int[lineNumber] };

        TpLineID = new int[lineNumber];

        // A tap with x above HfScn is recorded for the right lane.
        HfScn = Screen.width / 2f;

        contents = new PerformTutorial[4];
        for (int re = 0; re < contents.Length ; re++)
        {
            GameObject go = NGUITools.AddChild(gameObject, dialog);

            contents[re] = go.AddComponent<PerformTutorial>();
            contents[re].Set(re, new Vector3(0f, 300f, 0f), ref tutor);
        }
    }

    /// <summary>
    /// For each of the 20 rows a 50% draw puts food on one side. The other side gets a bomb on 25
    /// of 100 draws and nothing otherwise. The movers are then restarted to show the first rows.
    /// </summary>
    private void shuffle()
    {
        for (int render = 0; render < TpLineID.Length; render++)
        {
            if (Random.Range(0, 100) > 49)
            {
                lineID[0][render] = 0;
                lineID[1][render] = Random.Range(0, 100) <= 24 ? 2 : 1;
                continue;
            }
            lineID[1][render] = 0;
            lineID[0][render] = Random.Range(0, 100) <= 24 ? 2 : 1;
        }
        for (int mvr = 0; mvr < MvrDt.Length; mvr++)
        {
            MvrDt[mvr].Start();
        }
    }

    /// <summary>
    /// Each frame this records at most one tap, then runs the current state handler and any pig
    /// animation. No more taps are taken once 20 are recorded.
    /// </summary>
    private void Upr()
    {
        if (Input.GetMouseButtonDown(0) && TpNext < TpLineID.Length && !lockOp)
        {
            if (!isTeaching)
                TpLineID[TpNext++] = Input.mousePosition.x > HfScn ? 0 : 1;
            else
            {
                if(Input.mousePosition.x > HfScn && isRightTap)
                {
                    TpLineID[TpNext++] = 0;
                }
                else if(Input.mousePosition.x < HfScn && !isRightTap)
                {
                    TpLineID[TpNext++] = 1;
                }
            }
        }

        Event[eventState]();
        if (animEvent != null)
            animEvent();
    }

    /// <summary>
    /// State 6 slides every mover toward its next slot. When the timer ends, it checks for the next
    /// queued tap in the same frame.
    /// </summary>
    private void MoveForward()
    {
        Event[5]();
        if (tm.Rch)
            EaChk();
    }

    /// <summary>
    /// State 3 consumes the oldest unhandled tap. For example, a left tap on row 2 (TpLineID[2] =
    /// 1) sets eventState to lineID[1][2], so that side's content chooses eat, miss or bomb.
    /// </summary>
    private void EaChk()
    {
        if (curTpID < TpNext)
        {
            AnmID = 0;
            eventState = lineID[TpLineID[curTpID]][curTpID];

            // The pig sprites are swapped only when the tapped side differs from the one shown.
            if (isRight != (TpLineID[curTpID] == 0))
            {
                PigSp[TpLineID[curTpID]].alpha = 1f;
                PigSp[(TpLineID[curTpID] + 1) % 2].alpha = 0f;
                isRight = !isRight;
            }
            PigSp[TpLineID[curTpID]].spriteName = Etg[0];
            ++curTpID;
            return;
        }
        eventState = 3;
        // The phase ends only once limit taps are consumed and isPlaying is false, so the last
        // eating animation finishes first.
        if (curTpID >= limit && !isPlaying)
            EnSco(true);
    }

    /// <summary>
    /// The eat handler shifts all movers one slot and counts the food, which EnSco uses for the
    /// score. It then hands over to MoveForward while the eating animation runs.
    /// </summary>
    private void EaAnm()
    {
        Event[4]();
        ++EatNm;
        eventState = 6;
        PlayAnim(0);
    }

    private void EaAir()
    {
        Event[4]();
        eventState = 6;
        PlayAnim(1);
    }

    /// <summary>
    /// The bomb handler stays in state 2 and steps AnmID every 0.05 s. Steps 1 to 4 chew. Step 5
    /// shifts the rows and tints the pig black and both backgrounds red. Steps 6 to 8 hold, and
    /// step 9 ends the phase with EnSco(false), 0.4 s after step 1. curTpID - 1 is the row EaChk
    /// just consumed.
    /// </summary>
    private void EaBmb()
    {
        if (tm.Rch)
        {
            tm = new Tmr(0.05f);
            switch (++AnmID)
            {
                case 1:
                case 3:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[0];
                    break;
                case 2:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[1];
                    break;
                case 4:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[2];
                    break;
                case 5:
                    Event[4]();
                    PigSp[TpLineID[curTpID - 1]].color = Color.black;
                    PigSp[2].color = PigSp[3].color = Color.red;
                    break;
                case 9:
                    EnSco(false);
                    break;
            }
        }
    }

    private void PlayAnim(int animNum)
    {
        // AnmID is 0 here because EaChk just reset it. If an earlier animation is still playing,
        // both miss overlays are hidden so that a cut-off miss animation leaves none showing.
        if(isPlaying && AnmID == 0)
        {
            PigSp[4].alpha = 0f;
            PigSp[5].alpha = 0f;
        }
        isPlaying = true;
        switch (animNum)
        {
            case 0:
                animEvent = EatAnimPlay;
                break;
            case 1:
                animEvent = AirAnimPlay;
                break;
        }
    }

    /// <summary>
    /// Steps every 0.05 s through Etg frames 0, 1, 0, 2. At step 5 it clears itself and isPlaying,
    /// which lets EaChk end the phase. It shares tm with MoveForward and the movers' interpolation.
    /// </summary>
    private void EatAnimPlay()
    {
        if (tm.Rch)
        {
            tm = new Tmr(0.05f);
            switch (++AnmID)
            {
                case 1:
                case 3:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[0];
                    break;
                case 2:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[1];
                    break;
                case 4:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[2];
                    break;
                case 5:
                    AnmID = 0;
                    animEvent = null;
                    isPlaying = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Steps every 0.1 s: frame 2, then frame 3 with that lane's overlay (PigSp index side + 4)
    /// shown. It holds for steps 3 to 5, and at step 6 it hides the overlay and restores frame 0.
    /// </summary>
    private void AirAnimPlay()
    {
        if (tm.Rch)
        {
            tm = new Tmr(0.1f);
            switch (++AnmID)
            {
                case 1:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[2];
                    break;
                case 2:
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[3];
                    PigSp[TpLineID[curTpID - 1] + 4].alpha = 1f;
                    break;
                case 6:
                    PigSp[TpLineID[curTpID - 1] + 4].alpha = 0f;
                    PigSp[TpLineID[curTpID - 1]].spriteName = Etg[0];
                    AnmID = 0;
                    animEvent = null;
                    isPlaying = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Loads the tutorial rows 0 to 3: the right lane gets food, nothing, food, bomb and the left
    /// lane nothing, food, nothing, food. All later rows are empty, and limit is 4.
    /// </summary>
    private void SetClass()
    {
        lineID[0][0] = 0;
        lineID[0][1] = 1;
        lineID[0][2] = 0;
        lineID[0][3] = 2;
        lineID[1][0] = 1;
        lineID[1][1] = 0;
        lineID[1][2] = 1;
        lineID[1][3] = 0;
        for (int mvr = 0; mvr < MvrDt.Length; mvr++)
        {
            MvrDt[mvr].Start();
        }
        for (int doup = 0; doup < 2; doup++)
            for (int line = 4; line < lineNumber; line++)
                lineID[doup][line] = 1;

        limit = 4;
        curTpID = TpNext = 0;
        saveNum = 0;

        Timing.RunCoroutine(WaitForPlayer(), Segment.SlowUpdate);
    }

    /// <summary>
    /// Runs the tutorial by swapping handlers on tutor and waiting on state. The steps are a click
    /// through the opening dialog, a right tap, a left tap, free taps on rows 2 and 3, and a click
    /// on the closing dialog before a full run starts.
    /// </summary>
    IEnumerator<float> WaitForPlayer()
    {
        BoxCollider tutorialStart = GetComponent<BoxCollider>() != null
                                        ? GetComponent<BoxCollider>()
                                        : gameObject.AddComponent<BoxCollider>();
        {
            tutorialStart.center = new Vector3(0f, 306f, 0f);
            tutorialStart.size = new Vector3(720f, 1285f, 0f);
            tutorialStart.enabled = false;
        }

        canGo = false;

        // Enter runs each update until the collider it enables is clicked; OnClick then sets
        // canGo.
        tutor += Enter;
        StUpr(tutor);

        while (!canGo) yield return Timing.WaitForOneFrame;

        tutor -= Enter;
        tutor += Upr;
        tutor += IntroOpreation;
        StUpr(tutor);

        eventState = 3;
        BG.SetActive(true);

        // Each of these waits ends only when EaChk consumes a tap, since curTpID advances nowhere
        // else.
        isRightTap = true;

        while (curTpID == 0) yield return Timing.WaitForOneFrame;

        isRightTap = false;

        while (curTpID == 1) yield return Timing.WaitForOneFrame;

        // Clearing isTeaching lets rows 2 and 3 take a tap on either side, and row 3 holds the
        // bomb on the right.
        isTeaching = false;

        tutor -= IntroOpreation;
        tutor += IntroMeat;
        StUpr(tutor);

        while (curTpID == 2) yield return Timing.WaitForOneFrame;

        tutor -= IntroMeat;
        tutor += IntroBomb;
        StUpr(tutor);

        while (curTpID == 3) yield return Timing.WaitForOneFrame;

        isTeaching = true;

        tutor -= IntroBomb;
        StUpr(tutor);

        // lockOp stays set so no taps are recorded. StartTest, which EnSco adds when the tutorial
        // rows end, enables the collider whose click sets canGo again.
        lockOp = true;
        canGo = false;

        while(!canGo) yield return Timing.WaitForOneFrame;

        tutor -= StartTest;
        StUpr(tutor);

        foreach (PerformTutorial pf in contents)
        {
            pf.React();
        }

        // Shows the pig of the last tapped lane again, after EnSco hid it, and raises limit to all
        // 20 rows.
        PigSp[(TpLineID[curTpID - 1])].alpha = 1;
        limit = TpLineID.Length;

        first = false;
        isTeaching = false;
        lockOp = false;
        // With first and isTeaching cleared, St now shuffles the rows and starts a scored run.
        St();
        canGo = false;
    }

    void Enter()
    {
        if (canGo)
            return;

        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_002001"));

        // The collider is enabled only while HasPrepared returns true, so OnClick can advance only
        // then.
        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }

    private void IntroOpreation()
    {
        // Returns during the eat state. Otherwise it shows the right-tap or left-tap prompt and
        // blocks taps while HasPrepared returns false.
        if (eventState == 0) return;
        PerformTutorial.InputContent(isRightTap == true ? MainInfo.GetLang("sTutorial_002002") : MainInfo.GetLang("sTutorial_002003"));
        lockOp = !PerformTutorial.HasPrepared();
    }

    void IntroMeat()
    {
        if (eventState == 0) return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_002004"));
        lockOp = !PerformTutorial.HasPrepared();
    }

    void IntroBomb()
    {
        // Returns during the eat and the miss states.
        if (eventState == 0 || eventState == 1) return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_002005"));
        lockOp = !PerformTutorial.HasPrepared();
    }

    void StartTest()
    {
        // Waits until both pig bodies are hidden, as they are once EnSco closes the tutorial rows.
        if (PigSp[0].alpha != 0 || PigSp[1].alpha != 0) return;
        PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_002006"));

        GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
    }

    private void OnClick()
    {
        // A click counts only while the collider is enabled, and disabling it means each prompt
        // takes a single click.
        if(GetComponent<BoxCollider>().enabled)
        {
            canGo = true;
            GetComponent<BoxCollider>().enabled = false;
        }
    }

    /// <summary>
    /// Resets the colors EaBmb may have changed and hides the lanes. The first call, with saveNum
    /// 0, ends the tutorial rows and arms StartTest; the next, with saveNum 2, scores the run.
    /// </summary>
    private void EnSco(bool _b)
    {
        PigSp[TpLineID[TpNext - 1]].color = PigSp[2].color = PigSp[3].color = Color.white;
        BG.SetActive(false);

        // isEnd lets each phase switch or score only once; St clears it.
        if (isEnd) return;        

        switch(saveNum)
        {
            case 0:
                tutor -= Upr;
                tutor += StartTest;
                StUpr(tutor);
                isEnd = true;
                PigSp[TpLineID[curTpID - 1]].alpha = 0f;
                saveNum = 2;
                break;
            case 2:
                saveNum = 0;
                // Setting isTeaching sends the next St back through the tutorial rows.
                isTeaching = true;
                ++QMr.SaveCount[(int)ID - 1];
                // Once this type's save count reaches its tutorial count, these steps destroy the
                // collider, every BG child from index 3 on, and all of this object's children, the
                // dialogs among them.
                if(QMr.SaveCount[(int)ID - 1] >= QMr.TutorialCount[(int)ID - 1])
                {
                    Destroy(GetComponent<BoxCollider>());
                    for (int child = 3; child < BG.transform.childCount; ++child)
                        Destroy(BG.transform.GetChild(child).gameObject);

                    for (int child = 0; child < transform.childCount; ++child)
                        Destroy(transform.GetChild(child).gameObject);
                }
                // Value v = elapsed * 20 / EatNm compared with 20, 24 and 30 gives 3, 2 or 1,
                // otherwise 0. For example, 15 s and 20 eaten gives 15, which is 3 stars. A bomb
                // always gives 0.
                sco = _b ? (((Time.timeSinceLevelLoad - startTimes) * lineNumber) / EatNm) < (1f * lineNumber) ? 3 : ((Time.timeSinceLevelLoad - startTimes) * lineNumber) / EatNm < (1.2f * lineNumber) ? 2 : ((Time.timeSinceLevelLoad - startTimes) * lineNumber) / EatNm < (1.5f * lineNumber) ? 1 : 0 : 0;
                isEnd = true;
                End();
                SaveCount((int)ID - 1);
                break;
        }
    }

    /// <summary>
    /// Moves one row slot in both lanes. Between steps mover id rests at slot id + 1, and on each
    /// step it jumps back to slot id with the next row and slides forward, so the five movers cover
    /// slots 0 to 5.
    /// </summary>
    protected class Mvr
    {
        private EatQt_Tutorial EatQt;

        private Transform[] mvr;
        private UISprite[] Usp;

        private int id;
        private bool Emp;

        /// <summary>
        /// Adding Mv to Event[4] and Upr to Event[5] means one call of either slot moves every
        /// mover.
        /// </summary>
        public Mvr(Transform[] _mvr, EatQt_Tutorial _mn, int _id)
        {
            id = _id;
            EatQt = _mn;

            mvr = _mvr;

            Usp = new UISprite[] { mvr[0].GetComponent<UISprite>(), mvr[1].GetComponent<UISprite>() };

            EatQt.Event[4] += Mv;
            EatQt.Event[5] += Upr;
        }

        /// <summary>
        /// Puts the mover at rest in slot id + 1 showing row 4 - id, so mover 4 at full scale shows
        /// row 0 and mover 0 shows row 4.
        /// </summary>
        public void Start()
        {
            for (int doup = 0; doup < 2; doup++)
            {
                mvr[doup].localPosition = EatQt.UPosR[doup][id + 1];
                mvr[doup].localScale = Vector2.one * EatQt.Sc[id + 1];
                Usp[doup].color = EatQt.color[id + 1];
                Usp[doup].spriteName = EatQt.Stg[EatQt.lineID[doup][EatQt.MvrDt.Length - 1 - id]];

            }
            Emp = false;
        }

        /// <summary>
        /// Jumps back to slot id and loads row num = curTpID + 4 - id. It runs after EaChk
        /// increments curTpID, so with curTpID 3, mover 4 loads row 3 and mover 0 loads row 7. Past
        /// row 19 it shows nothing and sets Emp, after which Mv skips it until Start.
        /// </summary>
        private void Mv()
        {
            if (!Emp)
            {
                int num = (EatQt.curTpID + (EatQt.MvrDt.Length - 1)) - id;
                for (int doup = 0; doup < 2; doup++)
                {
                    mvr[doup].localPosition = EatQt.UPosR[doup][id];
                    mvr[doup].localScale = Vector2.one * EatQt.Sc[id];
                    Usp[doup].color = EatQt.color[id];
                    Emp = num >= EatQt.lineID[doup].Length;
                    if (!Emp)
                        Usp[doup].spriteName = EatQt.Stg[EatQt.lineID[doup][num]];
                    else
                        Usp[doup].spriteName = string.Empty;

                }
            }
        }

        /// <summary>
        /// Interpolates position, scale and tint from slot id to id + 1 by tm.O2l.
        /// </summary>
        private void Upr()
        {
            float t = EatQt.tm.O2l;
            for (int doup = 0; doup < 2; doup++)
            {
                mvr[doup].localPosition = Vector2.Lerp(EatQt.UPosR[doup][id], EatQt.UPosR[doup][id + 1], t);
                mvr[doup].localScale = Vector2.one * Mathf.Lerp(EatQt.Sc[id], EatQt.Sc[id + 1], t);
            }
            Usp[1].color = Usp[0].color = Color.Lerp(EatQt.color[id], EatQt.color[id + 1], t);
        }
    }
}
