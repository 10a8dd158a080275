/*
 * Runs a timed tap game in which notes appear on six fixed screen slots, grow along an animation
 * curve, and score best when tapped as the curve's value nears 1. The round update (TRn) and every
 * note's Upr are chained into one upr delegate, which St hands to StUpr. The first St builds
 * everything and later calls reset it for a replay. Notes draw their next slot from a precomputed
 * sequence (IDRan) through NxPos, which also scores the note that just finished. When runTime
 * reaches QteTime, the accumulated score is reduced to a 0–3 grade and the round ends.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class BaGaQ : QMr.Ctl.QTE
{
    [SerializeField]
    AnimationCurve Cuv;
    /// <summary>
    /// True until the first St, which then builds the notes instead of resetting them.
    /// </summary>
    bool fst;
    /// <summary>
    /// QteTime is the round length in seconds and uat how long a note stays up; tr is 1/uat and
    /// turns elapsed seconds into the 0–1 curve input.
    /// </summary>
    float QteTime,tr,uat;
    float runTime;
    /// <summary>
    /// Minimum and maximum gap in seconds between consecutive note start times.
    /// </summary>
    float[] tmRan;
    /// <summary>
    /// RptNm is both the number of live notes and the shuffle's no-repeat window; nTp counts the
    /// IDRan entries already handed out.
    /// </summary>
    int RptNm,nTp;
    int[] IDRan;
    /// <summary>
    /// Running spawn time; every scheduled note adds a random gap to it.
    /// </summary>
    float LopTm;
    UISprite[] Sp;
    QMr.Ctl.QTE.FeBak[] fbk;
    Tp[] Tps;
    List<int> mLt;
    /// <summary>
    /// Shuffle routine chosen in ShufP and rerun on each replay, so slots change between rounds.
    /// </summary>
    QMr.Upr RSf;

    protected override void Awk()
    {
        ID = E_SummonType.Cat;
        fst = true;
    }
    /// <summary>
    /// In both branches, upr is only started after every note has added its Upr to it.
    /// </summary>
    protected override void St()
    {
        if (fst)
        {
            fst = false;
            Ins();
        }
        else
        {
            rAc();
        }
        StUpr(upr);
    }

    void Ins()
    {
        // Must be assigned before the notes are built, because each Tp.Set appends its Upr to this
        // delegate.
        upr = new QMr.Upr(TRn);
        QteTime = 10f;
        // Two rows of three slots; IDRan values index this array.
        UIPos = new Vector2[]
        {
            new Vector2(210, -50),
            new Vector2(-210, -50),
            new Vector2(0, -50),
            new Vector2(210, -230),
            new Vector2(-210, -230),
            new Vector2(0, -230)
        };
        BaGaQ mn = this;
        Transform tra = transform,
            effect =tra.GetChild(1);
        GameObject HolderPrefab = this.gameObject,
            effectPrefab = effect.gameObject;
        // Slot 0 reuses the existing effect child and slots 1–5 get clones, giving one feedback
        // object per slot.
        fbk = new QMr.Ctl.QTE.FeBak[UIPos.Length];
        for (int i = 1; i < UIPos.Length; i++)
        {
            Transform e = NGUITools.AddChild(HolderPrefab, effectPrefab).transform;
            fbk[i] = new QMr.Ctl.QTE.FeBak(e, mn, i);
        }
        fbk[0] = new QMr.Ctl.QTE.FeBak(effect, mn, 0);
        tmRan = new float[] { 0.3f, 0.5f };
        uat = 1f;
        tr = 1f / uat;
        // floor(1 / 0.3) + 1 = 4 notes.
        RptNm = Mathf.FloorToInt(uat / tmRan[0]) + 1;
        ShufP();
        Tps = new Tp[RptNm];
        GameObject go = tra.GetChild(0).gameObject;
        // Child 0 becomes the first note; the others are clones that already carry Tp, so they use
        // GetComponent instead.
        Tps[0] = go.AddComponent<Tp>();
        Tps[0].Set(mn, LopTm, IDRan[0]);
        // The initial notes take the first RptNm entries, so NxPos continues from there.
        nTp = RptNm;
        for (int i = 1; i < RptNm; i++)
        {
            GameObject ngo = NGUITools.AddChild(HolderPrefab, go);
            ngo.transform.localScale = Tps[0].gameObject.transform.localScale;
            Tps[i] = ngo.GetComponent<Tp>();
            // Start times accumulate: the first note starts at 0, and each later one starts
            // 0.3–0.5 s after the previous one.
            Tps[i].Set(mn, LopTm += Random.Range(tmRan[0], tmRan[1]), IDRan[i]);
        }
    }
    void rAc()
    {
        // Unlike the first build, the reset gives the first note a random delay as well.
        runTime = LopTm = 0f;
        RSf.Invoke();
        nTp = Tps.Length;
        for (int i = 0; i < Tps.Length; i++)
        {
            Tps[i].rac(LopTm += Random.Range(tmRan[0], tmRan[1]), IDRan[i]);
        }
        for (int i = 0; i < fbk.Length; i++)
        {
            fbk[i].rAc();
        }
    }
    void ShufP()
    {
        // Sized for the densest round: 10 / 0.3 gives floor(33.3) + 1 = 34 entries.
        IDRan = new int[Mathf.FloorToInt(QteTime / tmRan[0]) + 1];
        mLt = new List<int>();
        mLt.AsReadOnly();
        for (int i = 0; i < UIPos.Length; i++)
        {
            mLt.Add(i);
        }
        // With 4 notes and 6 slots, FtShf is used; ReShf applies only once the window would take
        // every slot.
        if (RptNm < 6)
        {
            RSf = new QMr.Upr(FtShf);
        }
        else
        {
            RSf = new QMr.Upr(ReShf);
        }
        RSf.Invoke();
    }
    /// <summary>
    /// Keeps the last RptNm picks out of the pool, so each slot differs from the RptNm before it.
    /// With 4 notes, two slots remain after 4 picks; each further pick takes one of them and
    /// returns the oldest buffered slot to the pool.
    /// </summary>
    void FtShf()
    {
        List<int> ls = new List<int>(mLt), Bfs = new List<int>();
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
    /// Draws RptNm distinct slots, then repeats them in the same order for the rest of IDRan, e.g.
    /// a,b,c,d,a,b,c,d.
    /// </summary>
    void ReShf()
    {
        List<int> ls = new List<int>(mLt), Bfs = new List<int>();
        for (int i = 0; i < IDRan.Length; i++)
        {
            if (Bfs.Count == RptNm)
            {
                IDRan[i] = Bfs[i % RptNm];
            }
            else
            {
                int a = Random.Range(0, ls.Count);
                Bfs.Add(IDRan[i] = ls[a]);
                ls.RemoveAt(a);
            }
        }
    }
    void TRn()
    {
        runTime += Time.deltaTime;
        if (runTime >= QteTime)
        {
            En();
        }
    }
    /// <summary>
    /// Called when a note finishes, hit or missed. It judges the normalized time _sco by how far
    /// the curve value is from 1, plays feedback on slot _d, and returns the next slot through _v
    /// plus the next start time. A curve value of 0.85 (distance 0.15) gives feedback 0 and +3, 0.7
    /// gives feedback 1 and +1, and a distance of 0.4 or more scores nothing.
    /// </summary>
    float NxPos(float _sco,int _d,out int _v)
    {
        nTp++;
        _v = IDRan[nTp - 1];
        _sco = Mathf.Abs(1f - Cuv.Evaluate(_sco));
        if (_sco < 0.2f)
        {
            fbk[_d].Run(0);
            sco+=3;
        }
        else if(_sco<0.4f)
        {
            fbk[_d].Run(1);
            sco++;
        }
        else
        {
            fbk[_d].Run(2);
        }
        return LopTm += Random.Range(tmRan[0], tmRan[1]);
    }
    void En()
    {
        en();
        // Grades: up to 20 gives 0, over 20 up to 30 gives 1, over 30 up to 40 gives 2, and above
        // 40 gives 3.
        if (sco <= 20)
            
            sco = 0;
        else if (sco > 20 && sco <= 30)
            sco = 1;
        else if (sco > 30 && sco <= 40)
            sco = 2;
        else
            sco = 3;
        End();
    }
    /// <summary>
    /// One note, a state machine where lid selects Wet (waiting for its start time), Ac (shown and
    /// growing) or Stp (retired).
    /// </summary>
    class Tp : MonoBehaviour
    {
        bool Tap,isLight;
        int lid,pid,nextNum;
        float time, tmr;
        BaGaQ mr;
        Transform src,Bse;
        Vector2 pos;
        Vector3 rot;
        UISprite UIsp;
        QMr.Upr[] upr;
        QMr.Ctl.QTE.Tmr tm;
        public void Set(BaGaQ _mn, float _f,int _pid)
        {
            mr = _mn;
            Bse = transform;
            src = Bse.GetChild(0);
            UIsp = transform.GetComponent<UISprite>();
            time = _f;
            // Only Set adds this, and rac does not repeat it, so each note ticks once per frame.
            mr.upr += new QMr.Upr(Upr);
            pos = mr.UIPos[pid =_pid ];
            rot = new Vector3();
            upr = new QMr.Upr[]
            {
                new QMr.Upr(Wet),new QMr.Upr(Ac),new QMr.Upr(Stp)
            };
            lid = 0;
        }
        /// <summary>
        /// Replay reset: new slot and start time, normal colour, inner sprite visible, back to
        /// waiting.
        /// </summary>
        public void rac(float _f,int _pid)
        {
            pos = mr.UIPos[pid = _pid];
            time = _f;
            nextNum = 0;
            isLight = false;
            UIsp.color = Color.white;
            src.gameObject.SetActive(true);
            lid = 0;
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
                // Seconds since the note appeared; once it reaches uat without a tap, the note
                // counts as missed.
                tmr = mr.runTime - time;
                if (tmr >= mr.uat)
                {
                    End();
                }
                else
                {
                    tmr *= mr.tr;
                    src.localScale = QMr.Ctl.Sc * mr.Cuv.Evaluate(tmr);
                    src.localEulerAngles = rot;
                }
            }
        }
        /// <summary>
        /// Runs a short hit sequence, one step each time tm.Rch holds, with a fresh Tmr(0.1f) per
        /// step. The first step scores the tap and fetches the next slot and time. A poor tap
        /// (curve more than 0.4 from 1) jumps straight to the finish; otherwise the sprite flashes
        /// white, yellow, white, yellow over four steps before finishing.
        /// </summary>
        void TapEnd()
        {
            if (tm.Rch)
            {
                tm = new QMr.Ctl.QTE.Tmr(0.1f);
                if (nextNum == 0)
                {
                    time = mr.NxPos(tmr*mr.tr,pid,out pid);
                    src.gameObject.SetActive(false);
                }
                if (Mathf.Abs(1f - mr.Cuv.Evaluate(tmr)) > 0.4f)
                {
                    nextNum = 5;
                }
                nextNum++;
                if (nextNum >= 5)
                {
                    src.gameObject.SetActive(true);
                    Bse.gameObject.SetActive(false);
                    // A note whose next lifetime would pass the round end, e.g. 9.2 + 1 > 10, is
                    // retired instead of rescheduled.
                    if (time + mr.uat > mr.QteTime)
                    {
                        lid = 2;
                    }
                    else
                    {
                        lid = 0;
                    }
                    nextNum = 0;
                }
                else if(isLight)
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
        /// <summary>
        /// Miss path: hides the note at once, lets NxPos judge the expired time, then schedules or
        /// retires it as TapEnd does.
        /// </summary>
        void End()
        {
            Bse.gameObject.SetActive(false);
            time = mr.NxPos(tmr * mr.tr, pid, out pid);
            if (time + mr.uat > mr.QteTime)
            {
                lid = 2;
            }
            else
            {
                lid = 0;
            }

        }
        /// <summary>
        /// Once the clock reaches this note's start time, it is placed on its slot at the curve's
        /// starting scale and activated.
        /// </summary>
        void Wet()
        {
            if (mr.runTime - time >= 0f)
            {
                Tap = false;
                pos = mr.UIPos[pid];
                Bse.localPosition = pos;
                UIsp.color = Color.white;
                src.localScale = QMr.Ctl.Sc * mr.Cuv.Evaluate(0f);
                src.localEulerAngles = rot;
                Bse.gameObject.SetActive(true);
                lid = 1;
            }
        }
        /// <summary>
        /// Taps count only while the note is active; the next Ac then runs TapEnd.
        /// </summary>
        void OnClick()
        {
            if (lid == 1)
            {
                Tap = true;
            }
        }
        /// <summary>
        /// Idle state: nothing happens until rac sets lid back to 0.
        /// </summary>
        void Stp()
        {

        }

    }
}
