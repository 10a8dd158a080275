/*
 * Runs a three-hole tap minigame, with a guided tutorial that plays before it. Each round shuffles
 * sixteen targets, eight 0s that must be tapped on their hole and eight 1s that must be left
 * alone. The per-frame Upr dispatches through Evt by EID: ReStart picks a hole, HandleAnm steps
 * its sprite through AID phases, OnClick routes a valid press to HtChk, then WtSta or EnChk
 * follows depending on limit. While isTeaching is set, SetClass and WaitForPlayer script the first
 * targets and advance dialogs in step with EID and canGo. EnChk's saveNum then chooses the
 * practice round, the full round or the final scoring.
 */
using System.Collections.Generic;
using UnityEngine;

public class MolQt_Tutorial : QMr.Ctl.QTE {
  [SerializeField] private GameObject MolBG;
  bool first;
  /// <summary>
  /// Set once the current target has expired untapped and cleared by ReStart; OnClick ignores
  /// presses while it is true.
  /// </summary>
  bool rtn = false;

  /// <summary>
  /// Hole currently in play: 2 is the template's own slot, 0 and 1 are the clones placed at x -209
  /// and 209.
  /// </summary>
  int NHo;
  /// <summary>
  /// Index of the current target and count of targets already resolved this round; compared against
  /// limit to end the round.
  /// </summary>
  int NTg=0;
  /// <summary>
  /// Phase of HandleAnm, 0 to 3; OnClick only accepts a press while it is 2.
  /// </summary>
  int AID;
  int EID;
  int HID;
  /// <summary>
  /// Tutorial stage read by EnChk: 0 after the scripted intro, 1 after the practice round, 2 before
  /// final scoring.
  /// </summary>
  int saveNum;
  int[] target;

  List<int> Tmp;
  /// <summary>
  /// Sprite names indexed by phase and target value; the last entry is used to clear a hole.
  /// </summary>
  string[] Stg;
  Ctl.QTE.FeBak[] Fbk;
  UISprite[] Usp;
  QMr.Upr[] Evt;
  [SerializeField] private bool skipTest;
  [SerializeField] private GameObject dialog;

  protected override void Awk() {
    ID = E_SummonType.Cat2;
    first = true;
  }
  protected override void St() {
    if (first) {
      first = false;
      UIPos = new Vector2[3];
      Vector2 uiP = new Vector2(0, 100);
      for (int t = 0; t < 3; ++t)
        UIPos[t] = uiP;

      Stg = new string[]{ 
        "MolAS", "MolBS", 
        "MolGS", "MolHS", 
        "MolGH", "MolHH", 
        string.Empty
      };
        Fbk = new Ctl.QTE.FeBak[3];
        Usp = new UISprite[3];
      Transform g = MolBG.transform;
      // MolBG's first child serves both as the centre hole and as the template cloned for holes 0
      // and 1, so each clone's child 0 feeds a FeBak and child 1 a UISprite.
      GameObject fb = g.GetChild(0).gameObject;
      Fbk[2] = new Ctl.QTE.FeBak(fb.transform.GetChild(0), this, 2);
      (Usp[2] = fb.transform.GetChild(1).GetComponent<UISprite>()).spriteName = Stg[6];
      for (int f = 0; f < 2; f++) {
        Transform fbs = NGUITools.AddChild(MolBG, fb).transform;
        fbs.localPosition = new Vector2(f == 0 ? -209 : 209, 0);
        Fbk[f] = new Ctl.QTE.FeBak(fbs.GetChild(0), this, f);
        (Usp[f] = fbs.GetChild(1).GetComponent<UISprite>()).spriteName = Stg[6];
      }
      // EID values used elsewhere index this table, so the order of entries must not change.
      Evt = new QMr.Upr[]{
        new QMr.Upr(HandleAnm), // 0
        new QMr.Upr(HtChk), // 1
        new QMr.Upr(WtSta), // 2
        new QMr.Upr(EnChk), // 3
        new QMr.Upr(ReStart) // 4
      };
      target = new int[16];
      Tmp = new List<int>();
      col = GetComponent<BoxCollider>();
      // Entries 0 and 1 are collider centres and 2 and 3 sizes: centre 1 with size 3 is the large
      // area used while a dialog waits for a tap, centre 0 with size 2 the board.
      colliderPos = new Vector3[] { Vector3.zero, new Vector3(0, 306, 0), new Vector3(617, 374, 0), new Vector3(720, 1285f, 0) };
      isTeaching = true;
      contents = new PerformTutorial[4];
      for (int i = 0; i < contents.Length; i++) {
        GameObject obj = NGUITools.AddChild(this.gameObject, dialog);
        contents[i] = obj.AddComponent<PerformTutorial>();
        contents[i].Set(i, new Vector3(0, 300, 0), ref tutor);
      }
    } else {
      // Objects already exist on later calls, so only the feedback is reset.
      for (int i = 0; i < 3; ++i) {
        Fbk[i].rAc();
      }
    }

    // Draws without replacement from eight 1s and eight 0s to get a random order; Tmp ends empty,
    // so the next call refills it from scratch.
    int num = 8;
    for (int i = 0; i < num; i++) {
      Tmp.Add(1);
    }
    for (int i = 0; i < target.Length - num; i++) {
      Tmp.Add(0);
    }
    for (int i = 0; i < target.Length; i++) {
      int index = Random.Range(0, Tmp.Count);
      target[i] = Tmp[index];
      Tmp.RemoveAt(index);
    }

    // The tutorial path overwrites the first two targets in SetClass; otherwise play starts at
    // ReStart after a 0.6 to 1 s delay.
    if (isTeaching) {
      SetClass();
    } else {
      AID = NTg = 0;
      MolBG.SetActive(true);
      EID = 4;
      tm = new Ctl.QTE.Tmr(Random.Range(0.6f, 1f));
      StUpr(new QMr.Upr(Upr));
    }
  }

  private void Upr() {
    Evt[EID]();
    upr();
  }

  /// <summary>
  /// Phase 0 waits, then shows the rising sprite; phase 1 picks how long the target stays up; phase
  /// 2 is the press window and ends on the rising sprite again; phase 3 resolves a target nobody
  /// pressed.
  /// </summary>
  private void HandleAnm() {
    switch (AID) {
      case 0:
        if (tm.Rch) {
          tm = new Ctl.QTE.Tmr(0.1f);
          Usp[NHo].spriteName = Stg[1];
          AID++;
        }
        break;
      case 1:
        if (tm.Rch) {
          if (isGood) {
            tm = new Ctl.QTE.Tmr(1.5f);
          } else if (NTg <= target.Length - 12) {
            tm = new Ctl.QTE.Tmr(Random.Range(0.5f, 1.2f));
          } else if (NTg <= target.Length - 7) {
            tm = new Ctl.QTE.Tmr(Random.Range(0.5f, 0.9f));
          } else {
            float t = target[NTg] == 0 ? 0.5f : 0.7f;
            tm = new Ctl.QTE.Tmr(t);
          }

          Usp[NHo].spriteName = Stg[2 + target[NTg]];
          AID++;
        }
        break;
      case 2:
        // During the first tutorial step isBad freezes the target in its press window, so it stays
        // up until the player taps it.
        if (isBad) return;
        if (tm.Rch) {
          tm = new Ctl.QTE.Tmr(0.1f);
          // AID is 2 here, so this picks the same sprite phase 0 showed.
          Usp[NHo].spriteName = Stg[3 - AID];
          AID++;
        }
        break;
      case 3:
        if (isBad) return;
        if (tm.Rch) {
          rtn = true;
          tm = new QMr.Ctl.QTE.Tmr(0.2f);
          Usp[NHo].spriteName = Stg[6];
          // An untapped 0 counts as a miss (feedback 2), while an untapped 1 was correctly left
          // alone and scores.
          if (target[NTg] == 0) {
            Fbk[NHo].Run(2);
          } else {
            sco += 1;
            Fbk[NHo].Run(0);
          }
          NTg += 1;
          EID = NTg >= limit ? 3 : 2;
        }
        break;
    }
  }

  /// <summary>
  /// Tapping a 0 on its own hole scores; a press on another hole while a 0 is up is a miss; tapping
  /// a 1 only changes its sprite, with no score or feedback. The 1 s timer is what WtSta or EnChk
  /// then wait on.
  /// </summary>
  private void HtChk() {
    tm = new Ctl.QTE.Tmr(1);
    if (target[NTg] == 0) {
      if (HID != NHo) {
        Fbk[NHo].Run(2);
      } else {
        Usp[NHo].spriteName = Stg[4 + target[NTg]];
        Fbk[NHo].Run(target[NTg]);
        sco += 1;
      }
    } else {
      Usp[NHo].spriteName = Stg[4 + target[NTg]];
    }

    NTg += 1;
    EID = NTg >= limit ? 3 : 2;
  }

  private void EnChk() {
    if (tm.Rch) {
      // Hiding the board below makes the rest run only once per round end.
      if (!MolBG.activeSelf)
        return;
      MolBG.SetActive(false);

      switch (saveNum) {
        // End of the scripted intro: IntroGood is swapped for StartTest and the collider
        // re-enabled, so a tap sets canGo and lets WaitForPlayer start the practice round.
        case 0:
          col.enabled = true;
          col.center = colliderPos[1];
          col.size = colliderPos[3];
          isBad = false;
          isGood = false;
          Usp[NHo].spriteName = Stg[6];
          tutor -= new QMr.Upr(IntroGood);
          tutor += new QMr.Upr(StartTest);
          StUpr(tutor);
          saveNum = 1;
          canGo = false;
          break;
        // End of the practice round: EndTest waits for a tap before the scored round.
        case 1:
          col.center = colliderPos[1];
          col.size = colliderPos[3];
          Usp[NHo].spriteName = Stg[6];
          tutor += new QMr.Upr(EndTest);
          StUpr(tutor);
          saveNum = 2;
          canGo = false;
          break;
        case 2:
          Usp[NHo].spriteName = Stg[6];
          // Once QMr.SaveCount reaches QMr.TutorialCount for this ID, the tutorial is switched off
          // and the first four children destroyed.
          QMr.SaveCount[(int)ID - 1]++;
          if (QMr.SaveCount[(int)ID - 1] >= QMr.TutorialCount[(int)ID - 1]) {
            isTeaching = false;
            for (int i = 0; i < 4; ++i)
              Destroy(transform.GetChild(i).gameObject);
          } else {
            isTeaching = true;
          }

          // Maps hits to 0 to 3 with 16 targets: above 13 gives 3, 12 to 13 gives 2, 10 to 11
          // gives 1, 9 or fewer 0; for example 12 gives 2.
          sco = sco <= target.Length - 3 ? sco <= target.Length - 5 ? (sco <= target.Length - 7 ? 0 : 1) : 2 : 3;
          en();
          End();
          SaveCount((int)ID - 1);
          break;
        default:
          break;
      }


    }
  }

  /// <summary>
  /// Outside teaching this hands over to ReStart; during teaching EID stays 2, which WaitForPlayer
  /// waits for, and the 0.1 s timer simply repeats.
  /// </summary>
  private void WtSta() {
    if (tm.Rch) {
      Usp[NHo].spriteName = Stg[6];
      if (!isTeaching)
        EID = 4;
      tm = new Ctl.QTE.Tmr(0.1f);
    }
  }

  private void ReStart() {
    if (tm.Rch) {
      NHo = Random.Range(0, 3);
      Usp[NHo].spriteName = Stg[0];
      rtn = false;
      EID = 0;
      AID = 0;
      // The second half of the round (NTg 8 and up) gets a shorter lead-in.
      if (NTg < target.Length / 2) {
        tm = new Ctl.QTE.Tmr(Random.Range(0.1f, 0.5f));
      } else {
        tm = new Ctl.QTE.Tmr(Random.Range(0.05f, 0.25f));
      }
    }
  }

  private void OnClick() {
    if(col != null && col.enabled) {
      // Any tap on the enabled collider advances the tutorial, even when the press is not scored.
      canGo = true;
    }
    if (rtn || AID != 2)
      return;
    float posX = UICamera.lastWorldPosition.x;
    // Click x above -35.8 is hole 1, below -36.2 hole 0, and the narrow band in between hole 2.
    HID = posX > -35.8f ? 1 : posX < -36.2f ? 0 : 2;

    if (isTeaching) {
      if (HID != NHo)
        return;
    }

    // A press on the wrong hole still ends a 0 as a miss through HtChk, but is ignored while a 1
    // is up.
    if (HID == NHo || target[NTg] == 0) {
      EID = 1;
      AID = 0;
    }
  }

  #region For Teaching
  private BoxCollider col;
  private Vector3[] colliderPos;
  bool isTeaching;
  bool isEnd;
  bool isBad;
  bool isGood;
  bool canGo;
  int limit;
  QMr.Upr tutor;
  PerformTutorial[] contents;

  /// <summary>
  /// Scripts the tutorial round with a 0 then a 1, and limit 2 ends it after those two.
  /// </summary>
  private void SetClass() {
    saveNum = 0;
    AID = NTg = 0;
    target[0] = 0;
    target[1] = 1;
    limit = 2;
    isEnd = false;
    MEC.Timing.RunCoroutine(WaitForPlayer(), MEC.Segment.SlowUpdate);
  }

  /// <summary>
  /// Stages run in order: an intro dialog until a tap; a frozen 0 on the centre hole until it is
  /// tapped and EID reaches 2; a held 1 with the collider off until EnChk re-enables it and a tap
  /// sets canGo. Finally St runs again with isTeaching off: a 3-target practice round, or with
  /// skipTest the full round scored directly.
  /// </summary>
  private IEnumerator<float> WaitForPlayer() {
    col.center = colliderPos[1];
    col.size = colliderPos[3];
    canGo = false;
    tutor += new QMr.Upr(Enter);
    StUpr(tutor);

    while (!canGo) {
      yield return MEC.Timing.WaitForOneFrame;
    }

    col.center = colliderPos[0];
    col.size = colliderPos[2];
    MolBG.SetActive(true);

    NHo = 2;
    Usp[NHo].spriteName = Stg[0];
    isBad = true;
    rtn = false;
    EID = 0;
    tm = new QMr.Ctl.QTE.Tmr(0.5f);
    // Removing a freshly created delegate works because delegate equality compares target and
    // method.
    tutor -= new QMr.Upr(Enter);
    tutor += new QMr.Upr(Upr);
    tutor += new QMr.Upr(IntroBad);
    StUpr(tutor);
    canGo = false;

    while (EID != 2) {
      yield return MEC.Timing.WaitForOneFrame;
    }

    NHo = 2;
    Usp[NHo].spriteName = Stg[0];
    isBad = false;
    isGood = true;
    rtn = false;
    EID = 0;
    tm = new QMr.Ctl.QTE.Tmr(0.5f);
    tutor -= new QMr.Upr(IntroBad);
    tutor += new QMr.Upr(IntroGood);
    StUpr(tutor);
    col.enabled = false;
    canGo = false;

    while (!canGo) {
      yield return MEC.Timing.WaitForOneFrame;
    }

    col.center = colliderPos[0];
    col.size = colliderPos[2];
    isTeaching = false;
    tutor -= new QMr.Upr(StartTest);
    tutor -= new QMr.Upr(Upr);

    if (skipTest) {
      limit = target.Length;
      saveNum = 2;
    } else {
      limit = 3;
    }

    St();
  }

  private void Enter() {
    if (canGo) return;
    PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_008001"));
    // The collider only takes taps once HasPrepared reports true, so a tap cannot skip the dialog
    // early.
    col.enabled = PerformTutorial.HasPrepared();
  }

  private void IntroBad() {
    if (EID == 2) return;
    PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_008002"));
    col.enabled = PerformTutorial.HasPrepared();
  }

  private void IntroGood() {
    if (EID == 2) return;
    PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_008003"));
  }

  private void StartTest() {
    if (canGo) return;
    if (!skipTest) {
      PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_008004"));
    } else {
      Debug.Log("Start QTE");
    }
    col.enabled = PerformTutorial.HasPrepared();
  }

  private void EndTest() {
    // isEnd keeps the restart from firing twice; it widens limit to all targets, zeroes the score,
    // lets every dialog React and reruns St for the scored round.
    if (canGo && !isEnd) {
      isEnd = true;
      col.center = colliderPos[0];
      col.size = colliderPos[2];
      limit = target.Length;
      sco = 0;
      tutor -= new QMr.Upr(EndTest);
      for (int i = 0; i < contents.Length; i++)
        contents[i].React();
      St();
    } else {
      PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_008005"));
      col.enabled = PerformTutorial.HasPrepared();
    }
  }
  #endregion
}
