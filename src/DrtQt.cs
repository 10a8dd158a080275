/*
 * Runs a three-throw timing game: each marker travels along a rose-shaped curve around the centre,
 * a click stops it and scores it by its distance from the centre, and the summed points become a
 * 0–3 grade before End. St builds the markers once, then after 0.6 s StaGo places the first one
 * and registers Upr. Upr alternates between a moving phase and a one-second pause after each
 * click, with fst telling them apart and NwDrt counting throws.
 */
using UnityEngine;
using QTE = QMr.Ctl.QTE;

public sealed class DrtQt : global::QMr.Ctl.QTE
{
    [SerializeField] private GameObject BG;

    /// <summary>
    /// Set in Awk so the first St builds the markers; from StaGo on it marks the pause after a
    /// click, and End leaves it false so later runs skip the build.
    /// </summary>
    private bool fst;
    private int NwDrt;
    private const float Lop = 25.132742f;
    private float Ang;
    private float k = 0.75f, spd;
    private Transform[] Drt;
    /// <summary>
    /// Three objects per marker at marker * 3 + n: n = 0 shows while it moves, 1 and 2 after the
    /// throw, 2 holding a ParticleSystem.
    /// </summary>
    private GameObject[] DrtObj;
    private QTE.FeBak fbk;

    protected override void Awk()
    {
        ID = E_SummonType.Bear;
        fst = true;
    }

    protected override void St()
    {
        if (fst)
        {
            Drt = new Transform[3];
            DrtObj = new GameObject[9];
            GameObject goPar = gameObject, goPer;
            UIPos = new Vector2[] { new Vector2(0f, 100f) };
            fbk = new QTE.FeBak(transform.GetChild(1), this, 0);
            // Child 0 is the third marker and the template cloned for the other two.
            goPer = (Drt[2] = transform.GetChild(0)).gameObject;
            for (int i = 0; i < 3; i++) DrtObj[6 + i] = Drt[2].GetChild(i).gameObject;
            for (int i0 = 0; i0 < 2; i0++)
            {
                Drt[i0] = NGUITools.AddChild(goPar, goPer).transform;
                for (int i1 = 0; i1 < 3; i1++) DrtObj[i0 * 3 + i1] = Drt[i0].GetChild(i1).gameObject;
            }
        }

        spd = 8f;
        BG.SetActive(true);
        DeySt(0.6f, StaGo);
    }

    private void StaGo()
    {
        fst = false;
        Ang = Random.Range(0f, Lop);
        Drt[NwDrt = 0].localPosition = RoCur(Ang = Random.Range(0f, Lop)) * 200f;
        for (int i = 0; i < 3; i++) Drt[i].gameObject.SetActive(true);
        DrtObj[0].SetActive(true);
        StUpr(Upr);
    }

    private void Upr()
    {
        if (fst) { upr(); if (tm.Rch)
            {
                if (NwDrt >= 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Drt[i].gameObject.SetActive(false);
                        DrtObj[i * 3 + 1].SetActive(false);
                    }
                    BG.SetActive(false);
                    // Raw points run 0–15; bands 0–3, 4–7, 8–11 and 12 or more give grades 0 to 3,
                    // so 9 points gives 2.
                    if (sco <= 3) sco = 0;
                    else if (sco > 3 && sco <= 7) sco = 1;
                    else if (sco > 7 && sco <= 11) sco = 2;
                    else sco = 3;
                    fst = false;
                    End();
                }
                else
                {
                    Drt[NwDrt].localPosition = RoCur(Ang = Random.Range(0f, Lop)) * 250f;
                    DrtObj[NwDrt * 3].SetActive(true);
                    fst = false;
                }
            }
        }
        else
        {
            Ang = Mathf.Repeat(Ang + Time.deltaTime * spd, Lop);
            Drt[NwDrt].localPosition = RoCur(Ang) * 250f;
            if (Input.GetMouseButtonDown(0))
            {
                tm = new QTE.Tmr(1f);
                fst = true;
                // At Ang = 2π/3 the factor cos(0.75 · Ang) is 0, so the marker is on the centre
                // and earns 5; at Ang = 0 it is 187.5 away, past 159.4, and earns nothing.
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
                // Later markers are faster: 10, then 12.
                spd = 8 + NwDrt * 2;
            }
        }
    }

    /// <summary>
    /// Radius k · cos(k · angle) may be negative, placing the point on the opposite side; its size
    /// is at most 0.75.
    /// </summary>
    private Vector2 RoCur(float _ang)
    { return new Vector2(Mathf.Cos(_ang), Mathf.Sin(_ang)) * k * Mathf.Cos(k * _ang); }
}
