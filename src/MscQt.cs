/*
 * Runs a timed-tap minigame across four columns. Setup builds 16 launches as four shuffled passes
 * over columns 0 to 3, plus two TpMvr movers per column whose Upr and RAc hook into the owner's
 * delegates. Every 0.3 s, Upr launches the next mover, which slides from UIFrm toward UIPos over
 * its timer. A Tp click on a column taps whichever mover FrntID marks as in front. Each mover that
 * is tapped or runs out raises EnTNm, and once all 16 have, the score is reduced to 0 to 3 and End
 * is called.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class MscQt : QMr.Ctl.QTE
{
  [SerializeField] private  GameObject BG;
  bool fst;
  int StpNm; // 動物の動きの詳細
  int EnTNm;
  int[] RnrID; // 動物IDを格納
  int[] FrntID;

  Color Wte = Color.white; // 透過に使う

  List<int> ShuLs; // 世話の種類を入れておく場所
  Vector2[] UIFrm; // 動物の始点
  QMr.Upr RAc; // 初期化
  TpMvr[][] MvrDt; // Tp動物
  ParticleSystem[] particles;

  protected override void Awk(){
    ID = E_SummonType.Dodo;
    fst = true;
  }

  protected override void St(){
    if(fst){
      int SetCnA = 4;
      RnrID = new int[SetCnA * 4];
      ShuLs = new List<int>();
      // Each pass adds 0 to 3 and draws them back out at random, so ShuLs ends empty and each
      // column appears once in every group of four.
      for(int i = 0; i < SetCnA; ++i){
        for(int j = 0; j < 4; ++j)
          ShuLs.Add(j);
        for(int j = i * 4; j < 4 + i * 4; ++j)
          ShuLs.Remove(RnrID[j] = ShuLs[Random.Range(0, ShuLs.Count)]);
      }

      UIPos = new Vector2[4];
      UIFrm = new Vector2[4];

      GameObject[] TpPrb = new GameObject[4];
      particles = new ParticleSystem[4];

      MscQt MrN = this;
      Transform MvTr = transform;
      Transform InUis = transform.GetChild(0);
      TpPrb[3] = transform.GetChild(1).gameObject;
      particles[3] = TpPrb[3].transform.GetChild(0).GetComponent<ParticleSystem>();
      Transform PeTr = transform.GetChild(2);

      GameObject OwoO = MvTr.gameObject;
      GameObject ToUi = InUis.gameObject;
      GameObject PetR = PeTr.gameObject;

      MvrDt = new TpMvr[4][];
      for(int i = 0; i < 3; ++i){
        MvrDt[i] = new TpMvr[2];

        TpPrb[i] = NGUITools.AddChild(OwoO, TpPrb[3]);
        TpPrb[i].AddComponent<TpMvr.Tp>().Set(MrN, i);

        particles[i] = TpPrb[i].transform.GetChild(0).GetComponent<ParticleSystem>();
        // j 0 gets lid 1 and j 1 gets lid 0, so lid always names the other mover of the same
        // column.
        for(int j = 0; j < 2; ++j)
          MvrDt[i][j] = new TpMvr(MrN, NGUITools.AddChild(OwoO, PetR).transform,
                                  new Ctl.QTE.FeBak(NGUITools.AddChild(OwoO, ToUi).transform, MrN, i),
                                  i, (j + 1) % 2);
      }
      // Column 3's second mover reuses the template objects themselves instead of clones.
      MvrDt[3] = new TpMvr[]{
                              // アタリ
                              new TpMvr(MrN, NGUITools.AddChild(OwoO, PetR).transform,
                                        new Ctl.QTE.FeBak(NGUITools.AddChild(OwoO, ToUi).transform, MrN, 3), 3, 1),
                              // ハズレ
                              new TpMvr(MrN, PeTr,
                                        new Ctl.QTE.FeBak(InUis, this, 3), 3, 0)
                            };
      TpPrb[3].AddComponent<TpMvr.Tp>().Set(MrN, 3);

      for(int i = 0; i < 4; ++i){ // 飼育場に着地するようにズレを追加
        UIPos[i] = new Vector2(-204 + 136 * i, -215);
        // UIPos x values are -204, -68, 68 and 204; the UIFrm starts are -69, -18, 18 and 69 at y
        // 35.
        UIFrm[i] = new Vector2((i == 1 || i == 2 ? 18 : 69) * (i >= 2 ? 1 : -1), 35);
        TpPrb[i].transform.localPosition = UIPos[i];
        TpPrb[i].SetActive(true);
      }

      FrntID = new int[4];
    }else
      RAc();
    // FrntID 0 matches the movers launched in the first group.
    StpNm = EnTNm = FrntID[3] = FrntID[2] = FrntID[1] = FrntID[0] = 0;
    StUpr(new QMr.Upr(Upr));
    BG.SetActive(true);
  }

  private void Upr(){
    upr();
    if(tm.Rch){
      tm = new Ctl.QTE.Tmr(0.3f);
      if(StpNm < RnrID.Length) {
        // StpNm 0 to 3 and 8 to 11 launch mover 0 of a column, 4 to 7 and 12 to 15 mover 1, so a
        // column's next launch uses the mover not just sent.
        MvrDt[RnrID[StpNm]][(StpNm / 4) % 2].Run();
        ++StpNm;
      }else if(EnTNm >= RnrID.Length){
        en();
        // Scores top out at 48: above 36 gives 3, 25 to 36 gives 2, 13 to 24 gives 1, else 0; for
        // example 30 gives 2.
        sco = sco > 12 ? sco > 24 ? sco > 36 ? 3 : 2 : 1 : 0;
        fst = false;
        BG.SetActive(false);
        End();
      }
    }
  }

  sealed class TpMvr {
    MscQt mr;

    Ctl.QTE.FeBak Fbk;
    Transform mvr;
    UISprite Usp;
    Ctl.QTE.Tmr tm;

    int id, lid;
    bool wat;

    public sealed class Tp : MonoBehaviour {
      MscQt mr;
      int id;

      public void Set(MscQt _mn, int _id) { mr = _mn; id = _id; }
      /// <summary>
      /// The particle plays on every click, even when the front mover is idle and ignores the tap.
      /// </summary>
      private void OnClick() { mr.MvrDt[id][mr.FrntID[id]].TryTp(); mr.particles[id].Play(); }
    }

    public TpMvr(MscQt _mn, Transform _mvr, Ctl.QTE.FeBak _fbk, int _id, int _lid){
      lid = _lid;
      mr = _mn;
      mvr = _mvr;
      Usp = mvr.GetComponent<UISprite>();
      Fbk = _fbk;
      id = _id;
      mr.upr += new QMr.Upr(Upr);
      mr.RAc += new QMr.Upr(RAc);
      mvr.localScale = Vector3.zero;
      // wat true means idle: the mover does not move and ignores taps.
      wat = true;
    }

    public void RAc(){ Fbk.rAc(); }

    public void Run(){
      tm = new Ctl.QTE.Tmr(1); // スライドにかかる時間をセット
      mvr.localPosition = mr.UIFrm[id];
      mvr.localScale = Vector3.zero;
      mvr.gameObject.SetActive(true);
      wat = false;
    }

    private void Upr(){
      if(!wat){
        // nm is tm.O2l times 1.5. Position and scale grow with it, passing UIPos once nm exceeds
        // 1. The colour stays white up to nm 1 and fades to zero at 1.5; for example, nm 1.25
        // gives white times 0.5.
        float nm = tm.O2l * 1.5f, C2f = Mathf.Clamp(nm, 1, 1.5f);
        mvr.localPosition = mr.UIFrm[id] + (mr.UIPos[id] - mr.UIFrm[id]) * nm;
        mvr.localScale = Vector3.one * nm;
        Usp.color =  mr.Wte * (1.5f - C2f) * 2;
        // Expired untapped: a miss, and the column's front passes to the other mover.
        if(tm.Rch) {
          wat = true;
          mr.FrntID[id] = lid;
          mvr.gameObject.SetActive(false);
          ++mr.EnTNm;
          Fbk.Run(2);
        }
      }
    }

    private void TryTp(){
      if(wat) return;
      else wat = true;
      mr.FrntID[id] = lid;
      ++mr.EnTNm;
      // Distance of nm from 1, where the mover sits on UIPos: for example, O2l 0.7 gives |1.05 -
      // 1| = 0.05, a full 3 points.
      float nm = Mathf.Abs(tm.O2l * 1.5f - 1);
      mvr.gameObject.SetActive(false);
      if(nm < 0.1f){
        Fbk.Run(0);
        mr.sco += 3;
      }else if(nm < 0.3f){
        Fbk.Run(1);
        ++mr.sco;
      }else
        Fbk.Run(2);
    }
  }
}
