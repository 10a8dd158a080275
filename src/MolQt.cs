/*
 * Runs a 16-round whack-a-mole game over three holes and turns the count of correct outcomes into
 * 0 to 3 stars. St shuffles eight targets of each kind into Tgt. Upr then runs Evt[EID] each
 * frame: ReSta picks a hole, HdAnm raises and lowers the figure, WtSta pauses, HtChk judges a
 * click, and EnChk scores. A 0 target scores only when clicked in its hole, and a 1 target scores
 * only when left unclicked.
 */
using System.Collections.Generic;
using static QMr;
using static QMr.Ctl;
using UnityEngine;

public sealed class MolQt : QTE
{
    [SerializeField] private GameObject Pnt;

    /// <summary>
    /// rtn blocks clicks from the hide step until ReSta raises the next figure.
    /// </summary>
    private bool fst, rtn;
    private int[] Tgt;
    /// <summary>
    /// NHo is the active hole, NTg the round, AID the step within HdAnm, EID the index into Evt,
    /// and HID the hole OnClick resolved.
    /// </summary>
    private int NHo, NTg, AID, EID, HID;

    private List<int> Tmp;

    private string[] Stg;

    private QTE.FeBak[] Fbk;
    private UISprite[] Usp;

    private Upr[] Evt;

    public MolQt()
    {

    }

	protected override void Awk ()
	{
		ID = E_SummonType.Cat2;
        fst = true;
    }

    protected override void St()
    {
        if (fst)
        {
            fst = false;

            UIPos = new Vector2[3];
            Vector2 Epv = new Vector2(0f, 100f);
            for (int pos = 0; pos < 3; pos++) UIPos[pos] = Epv;

            Stg = new string[] { "MolAS", "MolBS", "MolGS", "MolHS", "MolGH", "MolHH", string.Empty };
            Fbk = new QTE.FeBak[3];
            Usp = new UISprite[3];

            Transform UiObj = Pnt.transform;
            GameObject GUi = UiObj.GetChild(0).gameObject;

            Fbk[2] = new QTE.FeBak(GUi.transform.GetChild(0), this, 2);
            Usp[2] = GUi.transform.GetChild(1).GetComponent<UISprite>();
            Usp[2].spriteName = Stg[6];

            // Hole 2 is the existing child, and holes 0 and 1 are copies of it at x -209 and 209.
            for (int spw = 0; spw < 2; spw++)
            {
                Transform Ch = NGUITools.AddChild(Pnt, GUi).transform;
                Ch.localPosition = new Vector2(spw != 0 ? 209 : -209, 0);
                Fbk[spw] = new QTE.FeBak(Ch.GetChild(0), this, spw);
                Usp[spw] = Ch.GetChild(1).GetComponent<UISprite>();
                Usp[spw].spriteName = Stg[6];
            }

            Evt = new Upr[] { HdAnm, HtChk, WtSta, EnChk, ReSta };
            Tgt = new int[16];
            Tmp = new List<int>();
        }
        else
        {
            for (int tc = 0; tc < 3; tc++)
            {
                Fbk[tc].rAc();
            }
        }

        AID = NTg = 0;
        {
            // Eight 1s and eight 0s are drawn without replacement, so each run has exactly eight
            // of each and Tmp ends empty for the next run.
            int lngh = 8;
            for (int lop = 0; lop < lngh; lop++) Tmp.Add(1);
            for (int lop = 0; lop < Tgt.Length - lngh; lop++) Tmp.Add(0);

            for (int lop = 0; lop < Tgt.Length; lop++)
            {
                int Idx = UnityEngine.Random.Range(0, Tmp.Count);
                Tgt[lop] = Tmp[Idx];
                Tmp.RemoveAt(Idx);
            }

            Pnt.SetActive(true);
            // Play starts in ReSta after a 0.6 to 1 s delay.
            EID = 4;
            tm = new Tmr(UnityEngine.Random.Range(.6f, 1f));
            StUpr(Upr);
        }
    }

    private void Upr()
    {
        Evt[EID]();

        upr();
    }

    /// <summary>
    /// Each step waits for tm. AID 0 shows the rising frame for 0.1 s. AID 1 shows the target's
    /// frame and sets how long it stays up. AID 2 is the only window OnClick accepts, and AID 3
    /// hides the figure and judges a round with no click.
    /// </summary>
    private void HdAnm()
    {
        switch (AID)
        {
            case 0:
            {
                if (tm.Rch)
                {
                    tm = new Tmr(0.1f);
                    Usp[NHo].spriteName = Stg[1];
                    ++AID;
                }
                break;
            }
            case 1:
            {
                if (tm.Rch)
                {
                    // The shown time shrinks over the run: 0.5 to 1.2 s for rounds 0 to 4, 0.5 to
                    // 0.9 s for rounds 5 to 9, then a fixed 0.5 s for a 0 target or 0.7 s for a 1
                    // target.
                    if(NTg <= Tgt.Length - 12)
                    {
                        tm = new Tmr(UnityEngine.Random.Range(.5f, 1.2f));
                    }
                    else if(NTg <= Tgt.Length - 7)
                    {
                        tm = new Tmr(UnityEngine.Random.Range(.5f, .9f));
                    }
                    else
                    {
                        tm = new Tmr(Tgt[NTg] == 0 ? .5f : .7f);
                    }
                    Usp[NHo].spriteName = Stg[2 + Tgt[NTg]];
                    ++AID;
                }
                break;
            }
            case 2:
            {
                if (tm.Rch)
                {
                    tm = new Tmr(0.1f);
                    // AID is 2 here, so this shows Stg[1] again as the lowering frame.
                    Usp[NHo].spriteName = Stg[3 - AID];
                    ++AID;
                }
                break;
            }
            case 3:
            {
                if (tm.Rch)
                {
                    rtn = true;
                    tm = new Tmr(0.2f);
                    Usp[NHo].spriteName = Stg[6];
                    // Reaching this step means no click was taken, so a 0 target is a miss and a 1
                    // target scores.
                    if (Tgt[NTg] == 0)
                    {
                        Fbk[NHo].Run(2);
                    }
                    else
                    {
                        ++sco;
                        Fbk[NHo].Run(0);
                    }
                    ++NTg;
                    EID = NTg >= Tgt.Length ? 3 : 2;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Judges a click taken in the shown window, then waits 1 s in WtSta. A 0 target scores only if
    /// the click hit its hole. A 1 target reaches here only when clicked in its own hole, so it
    /// shows its hit frame and does not score.
    /// </summary>
    private void HtChk()
    {
        tm = new Tmr(1f);
        if(Tgt[NTg] == 0)
        {
            if(HID != NHo)
            {
                Fbk[NHo].Run(2);
            }
            else
            {
                Usp[NHo].spriteName = Stg[4 + Tgt[NTg]];
                Fbk[NHo].Run(Tgt[NTg]);
                ++sco;
            }
        }
        else
        {
            Usp[NHo].spriteName = Stg[4 + Tgt[NTg]];
        }
        ++NTg;
        EID = NTg >= Tgt.Length ? 3 : 2;
    }

    private void EnChk()
    {
        if(tm.Rch)
        {
            Pnt.SetActive(false);
            Usp[NHo].spriteName = Stg[6];
            // Out of 16 rounds, more than 13 correct gives 3 stars, more than 11 gives 2 and more
            // than 9 gives 1; for example, 12 correct gives 2.
            sco = sco > Tgt.Length - 3 ? 3 : sco > Tgt.Length - 5 ? 2 : sco > Tgt.Length - 7 ? 1 : 0;
            en();
            End();
        }
    }

    private void WtSta()
    {
        if(tm.Rch)
        {
            Usp[NHo].spriteName = Stg[6];
            EID = 4;
            tm = new Tmr(0.1f);
        }
    }

    private void ReSta()
    {
        if(tm.Rch)
        {
            NHo = UnityEngine.Random.Range(0, 3);
            Usp[NHo].spriteName = Stg[0];
            rtn = false;
            EID = 0;
            AID = 0;
            // The delay before a figure rises is 0.1 to 0.5 s in the first eight rounds and 0.05
            // to 0.25 s after them.
            if(NTg < Tgt.Length / 2)
            {
                tm = new Tmr(UnityEngine.Random.Range(.1f, .5f));
            }
            else
            {
                tm = new Tmr(UnityEngine.Random.Range(.05f, .25f));
            }
        }
    }

    private void OnClick()
    {
        if (rtn || AID != 2) return;
        float x = UICamera.lastWorldPosition.x;
        // The click's world x picks the hole: above -35.8 is 1, below -36.2 is 0, and the narrow
        // band between is 2.
        HID = x > -35.8f ? 1 : x < -36.2f ? 0 : 2;
        // A click in another hole while a 1 target is up is ignored, but any click while a 0
        // target is up ends the round in HtChk.
        if(HID == NHo || Tgt[NTg] == 0)
        {
            EID = 1;
            AID = 0;
        }

    }
}
