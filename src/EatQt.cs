/*
 * Runs a 20-row tapping game on two mirrored sides: each tap on the right or left half of the
 * screen takes that side's item in the current row, whose lane value leads to eating, biting air
 * or a bomb. Upr queues taps in TpLneID and EaChk consumes them one at a time, setting EvSte to
 * pick the Evt handler that runs on later frames: an outcome, then MvMvr moving the item queue,
 * then EaChk again. Five Mvr objects draw the upcoming items on both sides and shift one slot per
 * consumed tap through the shared Evt[4] and Evt[5]. Finishing all rows grades time per eaten item
 * 0–3; a bomb ends the run with 0.
 */
using UnityEngine;
using QTE = QMr.Ctl.QTE;

public sealed class EatQt : global::QMr.Ctl.QTE
{
    [SerializeField] private GameObject BG;

    private Color[] Col;

    private float StTms, Hf_Scn;
    private bool fst, isPlaying;
    /// <summary>
    /// Stg maps a lane value 0, 1 or 2 to an item sprite, the same value EaChk uses to pick
    /// Evt[0..2]; Etg holds face sprites for the animations.
    /// </summary>
    private string[] Stg, Etg;
    /// <summary>
    /// NRn counts taps consumed, TpLRn taps recorded, EatNm items eaten; EvSte indexes Evt; AnmID
    /// is the current animation step.
    /// </summary>
    private int NRn, EvSte, AnmID, TpLRn, LnNum, EatNm;
    /// <summary>
    /// LneID[side][row] holds lane values; TpLneID[n] is the side of the n-th tap, 0 right and 1
    /// left.
    /// </summary>
    private int[][] LneID;
    private bool isRight = true;

    private float[] Sc;
    private Vector2[][] UPosR;
    /// <summary>
    /// Evt[4] and Evt[5] start null and collect each Mvr's Mv and Upr.
    /// </summary>
    private QMr.Upr[] Evt;
    private QMr.Upr animEvent;
    private int[] TpLneID;
    /// <summary>
    /// Indices 0–1 are faces per side, 2–3 the side bodies, 4–5 mouths.
    /// </summary>
    private UISprite[] PigSp;

    private Mvr[] MvrDt;

    protected override void Awk()
    {
        ID = E_SummonType.Pig;
        fst = true;
    }
    protected override void St()
    {
        if (fst)
        {
            // The left side is a copy of BG inside BG, moved 248 left and flipped; BG's own
            // content is the right side.
            GameObject goR = NGUITools.AddChild(BG, BG), goPig;
            goR.SetActive(true);
            goR.transform.localPosition = new Vector2(-248f, 0f);
            goR.GetComponent<UISprite>().flip = UIBasicSprite.Flip.Horizontally;
            goPig = goR.transform.GetChild(0).gameObject;
            Stg = new string[] { "EatFo", string.Empty, "EatBm", "EatCs", "EatOp", "EatCo" };
            Etg = new string[] { "EatCs", "EatOp", "EatCo", "EatNo" };

            Sc = new float[] { 0f, .3f, .45f, .6f, .75f, 1f };
            MvrDt = new Mvr[5];
            UPosR = new Vector2[][] { new Vector2[]
            {
                new Vector2(-73f, 160f),
                new Vector2(-73f, 160f),
                new Vector2(-62f, 119f),
                new Vector2(-47f, 66f),
                new Vector2(-28f, -5f),
                new Vector2(0f, -96f)
            }, new Vector2[6] };
            // Multiplying white scales alpha too, so slot 0 is invisible and slot 1 faint.
            Col = new Color[] { Color.white * 0f, Color.white * .2f, Color.white * .8f, Color.white, Color.white, Color.white };
            // Indexed by EvSte: 0 to 2 match lane values, 3 waits for a tap, 6 moves the queue; 4
            // and 5 are filled by Mvr.
            Evt = new QMr.Upr[7]
            {
                new QMr.Upr(EaAnm),
                new QMr.Upr(EaAir),
                new QMr.Upr(EaBmb),
                new QMr.Upr(EaChk),
                null,
                null,
                new QMr.Upr(MvMvr)
            };
            for (int i = 0; i < 6; i++)
            {
                UPosR[1][i] = UPosR[0][i];
                UPosR[1][i].x = -UPosR[1][i].x;
                if (i == 5) break;
                // Slot 4 uses each side's existing child 0; the others are clones of it.
                Transform tR = i != 4 ? NGUITools.AddChild(BG, goPig).transform : BG.transform.GetChild(0);
                Transform tL = i != 4 ? NGUITools.AddChild(goR, goPig).transform : goR.transform.GetChild(0);
                MvrDt[i] = new Mvr(new Transform[] { tR, tL }, this, i);
            }

            PigSp = new UISprite[6];
            for (int i = 0; i < 2; i++)
            {
                Transform tPar;
                Transform tFace, tMouth;
                // isRight starts true, so side 0 uses BG with its face shown and side 1 the
                // flipped copy, whose face and mouth are mirrored in x and hidden.
                tPar = (i == (isRight ? 0 : 1) ? BG : goR).transform;
                tFace = tPar.GetChild(1);
                tMouth = tPar.GetChild(2);
                if (i != (isRight? 0 : 1))
                {
                    tFace.localPosition = new Vector2(-tFace.localPosition.x, tFace.localPosition.y);
                    tMouth.localPosition = new Vector2(-tMouth.localPosition.x, tMouth.localPosition.y);
                    (PigSp[i] = tFace.GetComponent<UISprite>()).alpha = 0f;
                    PigSp[i].flip = UIBasicSprite.Flip.Horizontally;
                    (PigSp[i + 4] = tMouth.GetComponent<UISprite>()).alpha = 0f;
                }
                else
                {
                    (PigSp[i] = tFace.GetComponent<UISprite>()).alpha = 1f;
                    (PigSp[i + 4] = tMouth.GetComponent<UISprite>()).alpha = 0f;
                }
                PigSp[i + 2] = tPar.GetComponent<UISprite>();
            }

            LneID = new int[2][];
            LnNum = 20;
            for (int i = 0; i < 2; i++) LneID[i] = new int[LnNum];
            TpLneID = new int[LnNum];

            Hf_Scn = Screen.width / 2f;
        }

        StTms = Time.timeSinceLevelLoad;
        for (int i = 0; i < TpLneID.Length; i++)
        {
            // Each row gives 0 to one side, picked 50/50 (50–99 out of 0–99), and 2 or 1 to the
            // other, 2 on 0–24, a quarter of the time.
            if (Random.Range(0, 100) > 49)
            {
                LneID[0][i] = 0;
                LneID[1][i] = Random.Range(0, 100) <= 24 ? 2 : 1;
            }
            else
            {
                LneID[1][i] = 0;
                LneID[0][i] = Random.Range(0, 100) <= 24 ? 2 : 1;
            }
        }
        for (int i = 0; i < MvrDt.Length; i++) MvrDt[i].Sta();

        BG.SetActive(true);
        NRn = TpLRn = EatNm = 0;
        // EaChk runs first, waiting for a tap.
        EvSte = 3;
        StUpr(Upr);
    }

    private void Upr()
    {
        // Taps queue ahead of the one being handled, at most one per row; taps after the 20th are
        // dropped.
        if (Input.GetMouseButtonDown(0) && TpLRn < TpLneID.Length) { TpLneID[TpLRn] = Input.mousePosition.x > Hf_Scn ? 0 : 1; TpLRn++;}
        Evt[EvSte]();
        animEvent?.Invoke();
    }

    /// <summary>
    /// Consumes the next queued tap: the lane value on the tapped side picks the handler run from
    /// the next frame.
    /// </summary>
    private void EaChk()
    {
        if (NRn < TpLRn)
        {
            AnmID = 0;
            EvSte = LneID[TpLneID[NRn]][NRn];

            // Tapping the other side swaps which face is shown; (100 + x) % 2 is x for 0 or 1.
            if (isRight != (TpLneID[NRn] == 0))
            {
                PigSp[(100 + (TpLneID[NRn])) % 2].alpha = 1f;
                PigSp[(100 + (TpLneID[NRn] + 1)) % 2].alpha = 0f;
                isRight = !isRight;
            }
            PigSp[TpLneID[NRn]].spriteName = Etg[0];
            ++NRn;
        }
        else
        {
            EvSte = 3;
            // All rows taken with no animation running ends the run as a success.
            if (NRn >= TpLneID.Length && !isPlaying)
            {
                EnSco(true);
            }
        }
    }
    private void EaAnm()
    {
        // Every Mvr.Mv runs, snapping the queue forward one slot; EvSte 6 then animates the move.
        Evt[4]();
        ++EatNm;
        
        EvSte = 6;
        PlayAnim(0);
    }
    private void EaAir()
    {
        Evt[4]();
        EvSte = 6;
        PlayAnim(1);
    }
    private void EaBmb()
    {
        // Only EnSco leaves this state: steps come every 0.05 s, step 5 tints the face black and
        // both bodies red, step 9 scores 0.
        if (tm.Rch)
        {
            tm = new QTE.Tmr(.05f);
            switch (++AnmID)
            {
                case 2: PigSp[TpLneID[NRn - 1]].spriteName = Etg[1];break;
                case 3:
                case 1: PigSp[TpLneID[NRn - 1]].spriteName = Etg[0];break;
                case 4: PigSp[TpLneID[NRn - 1]].spriteName = Etg[2];break;
                case 5:
                    Evt[4]();
                    PigSp[TpLneID[NRn - 1]].color = Color.black;
                    PigSp[3].color = PigSp[2].color = Color.red;break;
                case 9: EnSco(false);break;
            }
        }
    }
    private void MvMvr()
    {
        // Lerps the items, and returns to EaChk when tm runs out, the same timer that paces the
        // animation steps.
        Evt[5]();
        if (tm.Rch) EaChk();
    }

    private void EnSco(bool _b)
    {
        BG.SetActive(false);
        // Undoes the bomb's tints before leaving.
        PigSp[3].color = PigSp[2].color = PigSp[TpLneID[NRn - 1]].color = Color.white;
        if (_b)
        {
            // Elapsed time, times LnNum, over items eaten. With 20 eaten in 18 s
            // the result is 18, under 20, which gives 3.
            float tmp = (Time.timeSinceLevelLoad - StTms) * LnNum / EatNm;
            // With nothing eaten the float division gives infinity or NaN, and both fall through
            // to 0.
            sco = tmp < (1f * LnNum) ? 3 : (tmp < (1.2f * LnNum) ? 2 : (tmp < (1.5f * LnNum) ? 1 : 0));
        }
        else sco = 0;
        fst = false;
        End();
    }
    private void PlayAnim(int animNum)
    {
        // An animation starting over a running one, with AnmID just reset by EaChk, first hides
        // both mouths AirAnimPlay may have shown.
        if (isPlaying && AnmID == 0)
        {
            PigSp[4].alpha = 0f;
            PigSp[5].alpha = 0f;
        }
       isPlaying = true;

        switch (animNum)
        {
            case 0: animEvent = new QMr.Upr(EatAnimPlay);  break;
            case 1: animEvent = new QMr.Upr(AirAnimPlay);  break;
        }
    }
    /// <summary>
    /// Every 0.05 s the face goes Etg 0, 1, 0, 2, and step 5 ends the animation leaving the last
    /// sprite.
    /// </summary>
    private void EatAnimPlay()
    {
        if (tm.Rch)
        {
            tm = new QTE.Tmr(.05f);
            switch (++AnmID)
            {
                case 2: PigSp[TpLneID[NRn - 1]].spriteName = Etg[1]; break;
                case 3:
                case 1: PigSp[TpLneID[NRn - 1]].spriteName = Etg[0]; break;
                case 4: PigSp[TpLneID[NRn - 1]].spriteName = Etg[2]; break;
                case 5:
                    {
                        AnmID = 0;
                        animEvent = null;
                        isPlaying = false;
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Every 0.1 s: step 2 shows the mouth, steps 3 to 5 hold, step 6 hides it and restores Etg[0].
    /// </summary>
    private void AirAnimPlay()
    {
        if (tm.Rch)
        {
            tm = new QTE.Tmr(.1f);
            switch (++AnmID)
            {
                case 1: PigSp[TpLneID[NRn - 1]].spriteName = Etg[2]; break;
                case 2:
                    PigSp[TpLneID[NRn - 1]].spriteName = Etg[3];
                    PigSp[TpLneID[NRn - 1] + 4].alpha = 1f; break;
                case 6:
                    {
                        PigSp[TpLneID[NRn - 1] + 4].alpha = 0f;
                        PigSp[TpLneID[NRn - 1]].spriteName = Etg[0];
                        AnmID = 0;
                        animEvent = null;
                        isPlaying = false;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Draws one queue slot on both sides: Mvr id shows row NRn + 4 − id between slots id and id +
    /// 1 of UPosR, Sc and Col.
    /// </summary>
    private sealed class Mvr
    {
        private EatQt mn;
        private Transform[] mvr;
        private UISprite[] Usp;
        private int id;
        private bool Emp;

        public Mvr(Transform[] _mvr, EatQt _mn, int _id)
        {
            id = _id;
            mn = _mn;
            mvr = _mvr;
            Usp = new UISprite[] { mvr[0].GetComponent<UISprite>(), mvr[1].GetComponent<UISprite>() };
            mn.Evt[4] += Mv;
            mn.Evt[5] += Upr;
        }
        /// <summary>
        /// At the start Mvr 4 sits at slot 5 with row 0 and Mvr 0 at slot 1 with row 4.
        /// </summary>
        public void Sta()
        {
            for (int i = 0; i < 2; i++)
            {
                mvr[i].localPosition = mn.UPosR[i][id + 1];
                mvr[i].localScale = Vector2.one * mn.Sc[id + 1];
                Usp[i].color = mn.Col[id + 1];
                Usp[i].spriteName = mn.Stg[mn.LneID[i][4 - id]];
            }
            Emp = false;
        }

        /// <summary>
        /// After each consumed tap it jumps back to slot id with a later row; NRn = 3 gives Mvr 4
        /// row 3 and Mvr 0 row 7. Past row 19 the sprite is blanked and Emp stops further updates
        /// until Sta.
        /// </summary>
        private void Mv()
        {
            if (!Emp)
            {
                int tmp = mn.NRn + 4 - id;
                for (int i = 0; i < 2; i++)
                {
                    mvr[i].localPosition = mn.UPosR[i][id];
                    mvr[i].localScale = Vector2.one * mn.Sc[id];
                    Usp[i].color = mn.Col[id];
                    if ((Emp = tmp >= mn.LneID[i].Length))
                        Usp[i].spriteName = string.Empty;
                    else Usp[i].spriteName = mn.Stg[mn.LneID[i][tmp]];
                }
            }
        }
        /// <summary>
        /// Interpolates from slot id to id + 1 by tm.O2l, one fraction for position, scale and
        /// colour.
        /// </summary>
        private void Upr()
        {
            float M = mn.tm.O2l;
            for (int i = 0; i < 2; i++)
            {
                mvr[i].localPosition = Vector2.Lerp(mn.UPosR[i][id], mn.UPosR[i][id + 1], M);
                mvr[i].localScale = Vector2.one * Mathf.Lerp(mn.Sc[id], mn.Sc[id + 1], M);
            }
            Usp[0].color = Usp[1].color = Color.Lerp(mn.Col[id], mn.Col[id + 1], M);
        }
    }
}
