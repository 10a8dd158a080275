/*
 * Runs a memory game: sprites flash in a shuffled order and the player must tap them back in that
 * order, with a guided tutorial round first. St builds the objects on the first call and starts
 * SetClass for the tutorial, or StartGo for normal play. Upr runs Evt[EID], so EID steps between
 * showing, waiting for taps, failure and success. Each child's Tp forwards clicks to tapEvt, which
 * points to TapForTutorial during the tutorial and to Tap afterwards. The WaitForPlayer coroutine
 * drives the tutorial and waits on canGo, which OnClick sets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MEC;

public class StrQt_Tutorial : QMr.Ctl.QTE  {

	 /// <summary>
	 /// One sprite per child, seven in all; its index matches the child index and the Tp id.
	 /// </summary>
	 private UISprite[] USp;
	 private Boolean first, waitAnm;
	 /// <summary>
	 /// nextNum is the position in the sequence being shown or expected, Num is the sequence
	 /// length, EID indexes Evt, times counts finished turns, and saveNum selects the SucsAnm
	 /// branch.
	 /// </summary>
	 private int nextNum, Num, times, EID, saveNum;
	 /// <summary>
	 /// The first Num entries hold the sprite indices in the order they must be tapped.
	 /// </summary>
	 private int[] IDList;
	 private QMr.Ctl.QTE.FeBak[] Fbk;
	 private List<int> TmpLt;
	 private Color[] color;
	 private QMr.Upr[] Evt;
	 
	 protected override void Awk () {
		  ID = E_SummonType.Dog;
		  first = true;
	 }

	 private delegate void TapEvent(int id);
	 private TapEvent tapEvt;
	 protected override void St () {
		  if (first) {
				Instantiate();
				IsTeaching = true;
		  } else {
				for (int i=0; i<7; i++) {
					 Fbk[i].rAc();
				}
		  }
		  if (IsTeaching) {
				DeySt(0.6f, new QMr.Upr(SetClass));
		  } else {
				DeySt(0.6f, new QMr.Upr(StartGo));
		  }
	 }

	 [SerializeField]
	 private GameObject dialog;
	 [SerializeField]
	 private GameObject tap_Guide;
	 private bool IsTeaching;
	 private bool canGo;
	 private QMr.Upr tutor;
	 private Vector3[] tapPos;
	 private PerformTutorial[] contents;
	 /// <summary>
	 /// Expects at least seven children, each with a sprite at child 0 and a BoxCollider; the
	 /// second child of child 0 is the template cloned into the other children for FeBak.
	 /// </summary>
	 private void Instantiate() {
		  USp = new UISprite[7];
		  Fbk = new QMr.Ctl.QTE.FeBak[7];
		  UIPos = new Vector2[7];
		  IDList = new int[USp.Length];
		  TmpLt = new List<int>();
		  color = new Color[] {Color.black, Color.white, Color.yellow};
		  Transform tra = transform;
		  Vector2 copyPos = new Vector2(0,30);
		  GameObject copyGmOb = tra.GetChild(0).GetChild(1).gameObject;
		  for (int i=0; i<USp.Length; i++) {
				Transform trT = tra.GetChild(i);
				GameObject goT = trT.gameObject;
				goT.AddComponent<Tp>().Set(i, this);
				USp[i] = trT.GetChild(0).GetComponent<UISprite>();
				UIPos[i] = copyPos;
				Fbk[i] = new QMr.Ctl.QTE.FeBak(i==0 ? copyGmOb.transform : NGUITools.
				AddChild(goT, copyGmOb).transform, this, i);
		  }
		  // The order must match EID: 0 shows the sequence, 1 waits for taps, 2 handles failure
		  // and 3 handles success.
		  Evt = new QMr.Upr[] { 
				new QMr.Upr(Anm),
				new QMr.Upr(WtTap),
				new QMr.Upr(FailAnm),
				new QMr.Upr(SucsAnm)
		  };
		  tapEvt = null;
		  contents = new PerformTutorial[4]; 
		  for (int i=0; i<contents.Length; i++) {
				GameObject goT = NGUITools.AddChild(gameObject, dialog);
				contents[i] = goT.AddComponent<PerformTutorial>();
				contents[i].Set(i, new Vector3(0,350,0), ref tutor);
		  }
		  tap_Guide.transform.localScale = Vector3.one * 500;
		  tapPos = new Vector3[] {new Vector3(-234, 185), new Vector3(29, 0), new Vector3(196, 185)};
	 }

	 private void StartGo() {
		  times = 0;
		  Num = 3;
		  SuffleList();
		  waitAnm = true;
		  StUpr(new QMr.Upr(Upr));
	 }

	 /// <summary>
	 /// Draws without replacement from TmpLt, which ends empty again. For Num 3: [0,1,2] draws 1,
	 /// then [0,2] draws 2, then [0] draws 0, so IDList starts 1,2,0.
	 /// </summary>
	 private void SuffleList() {
		  for (int i=0; i<Num; i++) {
				TmpLt.Add(i);
				USp[i].color = color[0];
		  }
		  for (int i=0; i<Num; i++) {
				IDList[i] = TmpLt[UnityEngine.Random.Range(0,TmpLt.Count)];
				TmpLt.Remove(IDList[i]);

				USp[i].gameObject.SetActive(true);
				transform.GetChild(i).GetComponent<BoxCollider>().enabled = true;
		  }
		  tm = new QMr.Ctl.QTE.Tmr(0.5f);
		  nextNum = 0;
		  // Resetting EID to 0 replays the new sequence before any taps are accepted.
		  EID = 0;
	 }

	 /// <summary>
	 /// In teaching mode waitAnm stays true after the last flash, and the coroutine clears it
	 /// instead.
	 /// </summary>
	 private void Anm() {
		  USp[IDList[nextNum]].color = Color.Lerp(color[0], color[1], tm.O2l);
		  if (tm.Rch) {
				USp[IDList[nextNum]].color = color[0];
				nextNum ++;
				if (nextNum >= Num) {
					 if (!IsTeaching)
						 waitAnm = false;
					 nextNum = 0;
					 EID = 1;
				} else {
					 tm = new QMr.Ctl.QTE.Tmr(0.5f);
				}
		  }
	 }

	 private void WtTap() {
		  upr();
	 }

	 private void Upr() {
		  Evt[EID]();
	 }

	 /// <summary>
	 /// A wrong tap marks the tapped sprite red and the expected one yellow, then ends the turn as
	 /// failed.
	 /// </summary>
	 private void Tap(int _id) {
		  if (waitAnm) 
				return;
		  if (_id == IDList[nextNum]) {
				USp[IDList[nextNum]].color = color[1];
				nextNum ++;
				if (nextNum >= Num) {
					 Fbk[IDList[nextNum - 1]].Run(0);
					 NxtTn(false);
				} else {
					 Fbk[IDList[nextNum - 1]].Run(1);
				}
		  } else {
				USp[_id].color = Color.red;
				USp[IDList[nextNum]].color = Color.yellow;
				NxtTn(true);
		  }
	 }

	 /// <summary>
	 /// Setting waitAnm blocks further taps until the next sequence has been shown. Success resets
	 /// nextNum because SucsAnm reuses it to count fades.
	 /// </summary>
	 private void NxtTn(Boolean _fail) {
		  times ++;
		  waitAnm = true;
		  if (_fail) {
				tm = new QMr.Ctl.QTE.Tmr(1f);
				EID = 2;
		  } else {
				nextNum = 0;
				tm = new QMr.Ctl.QTE.Tmr(0.2f);
				EID = 3;
		  }
	 }

	 /// <summary>
	 /// After the timer, a fresh order of the same length is dealt, unless three turns have been
	 /// used.
	 /// </summary>
	 private void FailAnm() {
		  upr();
		  if (tm.Rch) {
				if (times < 3) {
					 SuffleList();
				} else {
					 Ed();
				}
		  }
	 }

	 /// <summary>
	 /// Alternates the two branches, toggled by first, until the else branch has finished four
	 /// times.
	 /// </summary>
	 private void SucsAnm() {
		  upr();
		  if (first) {
				for (int i=0; i<Num; i++)
					 USp[i].color = Color.Lerp(color[0], color[2], tm.l2O);
				if (tm.Rch) { 
					 first = false;
					 tm = new QMr.Ctl.QTE.Tmr(0.2f);
				}
		  } else {
				for (int i=0; i<Num; i++)
					 USp[i].color = Color.Lerp(color[0], color[2], tm.O2l);
				if (tm.Rch) {
					 nextNum ++;
					 if (nextNum >= 4) {
						  // saveNum 0 follows the tutorial round: the sprites are hidden and the
						  // StartTest prompt is queued. saveNum 2 is normal play, where the length
						  // grows 3, 5, 7 until times reaches 3.
						  switch (saveNum) {
								case 0:
									 for (int i=0; i<Num; i++) {
										  IDList[i] = i;
										  USp[i].color = color[0];
										  USp[i].gameObject.SetActive(false);
										  transform.GetChild(i).GetComponent<BoxCollider>().enabled = false;
									 }
									 saveNum = 2;
									 EID = 1;
									 tutor += new QMr.Upr(StartTest);
									 StUpr(tutor);
									 break;
								case 2:
									 sco ++;
									 if (times < 3) {
										  Num += 2;
										  SuffleList();
									 } else {
										  Ed();
									 }
									 break;
						  }
					 } else {
						  first = true;
						  tm = new QMr.Ctl.QTE.Tmr(0.2f);
					 }
				}
		  }
	 }

	/// <summary>
	/// The tutorial uses the fixed order 0,1,2, so nextNum matches the tapPos entry used by
	/// IndicatePosition.
	/// </summary>
	private void SetClass() {
		 saveNum = 0;
		 times = 0;
		 Num = 3;
		 for (int i=0; i<Num; i++) {
			IDList[i] = i;
			USp[i].color = color[0];
		 }
		 for (int i=0; i<7; i++) {
			transform.GetChild(i).GetComponent<BoxCollider>().enabled = false;
		 }
		 waitAnm = true;
		 Timing.RunCoroutine(WaitForPlayer(), Segment.SlowUpdate);
	 }

	 private IEnumerator<float> WaitForPlayer() {
		 // This full-screen collider on the root receives the clicks that advance the dialog
		 // through OnClick.
		 BoxCollider collider = GetComponent<BoxCollider>() == null ? gameObject.AddComponent<BoxCollider>() : GetComponent<BoxCollider>();
		 collider.center = new Vector3(0, 360, 10);
		 collider.size = new Vector3(720, 1285, 0);
		 collider.enabled = false;
		 canGo = false;
		 tapEvt = TapForTutorial;
		 tutor += new QMr.Upr(Enter);
		 StUpr(tutor);
		 // Waits for the click on the intro prompt.
		 while (!canGo)
			 yield return Timing.WaitForOneFrame;
		 for (int i=0; i<Num; i++)
			 USp[i].gameObject.SetActive(true);
		 tm = new QMr.Ctl.QTE.Tmr(0.5f);
		 nextNum = 0;
		 EID = 0;
		 tutor -= new QMr.Upr(Enter);
		 tutor += new QMr.Upr(Upr);
		 StUpr(tutor);
		 // Waits while the sequence is shown once.
		 while (!tm.Rch)
			 yield return Timing.WaitForOneFrame;
		 waitAnm = false;
		 tutor += new QMr.Upr(IndicatePosition);
		 tap_Guide.gameObject.SetActive(true);
		 tap_Guide.GetComponent<ParticleSystem>().Play();
		 StUpr(tutor);
		 // Waits until all three guided taps are done.
		 while (nextNum < Num)
			 yield return Timing.WaitForOneFrame;
		 tutor -= new QMr.Upr(IndicatePosition);
		 StUpr(tutor);
		 canGo = false;
		 // Waits for the click on the StartTest prompt after the success fade.
		 while (!canGo)
			 yield return Timing.WaitForOneFrame;
		 //通常処理への移行
		 first = false;
		 IsTeaching = false;
		 canGo = false;
		 tapEvt = Tap;
		 tutor -= new QMr.Upr(Upr);
		 tutor -= new QMr.Upr(StartTest);
		 StUpr(upr);
		 for (int i=0; i<7; i++) {
			transform.GetChild(i).GetComponent<BoxCollider>().enabled = true;
		 }
		 for (int i=0; i<contents.Length; i++) {
			contents[i].React();
		 }
		 // Now that first is false, St resets the feedback objects and starts StartGo.
		 St();
	 }

	 private void Enter() {
	 	if (canGo) return;
		PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_004001"));
		// OnClick checks whether this collider is enabled, so clicks do nothing until HasPrepared
		// returns true.
		GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
	 }

	 private void IndicatePosition() {
		if (waitAnm) return;
		switch (nextNum) {
		    case 0:
				PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_004002"));
				tap_Guide.transform.localPosition = tapPos[0];
				break;
		    case 1:
				PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_004003"));
				tap_Guide.transform.localPosition = tapPos[1];
				break;
		    case 2:
				PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_004004"));
				tap_Guide.transform.localPosition = tapPos[2];
				break;
		}
		// Only the expected child's collider is enabled, and only once HasPrepared returns true.
		transform.GetChild(nextNum).GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
	 }

	 /// <summary>
	 /// Wrong taps are ignored here, so the tutorial round cannot fail.
	 /// </summary>
	 private void TapForTutorial(int _id) {
		  if (waitAnm) 
				return;
		  if (_id == IDList[nextNum]) {
				USp[IDList[nextNum]].color = color[1];
				nextNum ++;
				if (nextNum >= Num) {
					 tap_Guide.gameObject.SetActive(false);
					 Fbk[IDList[nextNum - 1]].Run(0);
					 NxtTn(false);
				} else {
					 Fbk[IDList[nextNum - 1]].Run(1);
				}
		  }
	 }

	 private void StartTest() {
	 	if (canGo) return;
		PerformTutorial.InputContent(MainInfo.GetLang("sTutorial_004005"));
		GetComponent<BoxCollider>().enabled = PerformTutorial.HasPrepared();
	 }

	 /// <summary>
	 /// Disabling the collider makes each enabled period yield a single canGo.
	 /// </summary>
	 private void OnClick() {
		  if (GetComponent<BoxCollider>().enabled) {
				canGo = true;
				GetComponent<BoxCollider>().enabled = false;
		  }
	 }

	 private void Ed() {
		for (int i=0; i<USp.Length; i++)
			USp[i].gameObject.SetActive(false);
		 IsTeaching = true;
		 // Once the count for this ID reaches its TutorialCount, the tutorial-only components and
		 // objects are destroyed.
		 QMr.SaveCount[(int)ID-1] ++;
		 if (QMr.SaveCount[(int)ID-1] >= QMr.TutorialCount[(int)ID-1]) {
		 	int childs = transform.childCount;
			Destroy(GetComponent<BoxCollider>());
			for (int i=0; i<USp.Length; i++) {
				Transform trT_1 = transform.GetChild(i);
				Destroy(trT_1.GetComponent<Tp>());
				if (i != 0) {
					Destroy(trT_1.GetChild(1).gameObject);
				}
			}
			tap_Guide.SetActive(false);
			for (int i=USp.Length + 1; i<childs; i++) {
				Destroy(transform.GetChild(i).gameObject);
			}
		 }
		 End();
		 SaveCount((int)ID-1);
	 }

	 /// <summary>
	 /// Forwards a click on its child, along with the child index, to whichever handler tapEvt
	 /// currently holds.
	 /// </summary>
	 private sealed class Tp : MonoBehaviour {
		  private StrQt_Tutorial mr;
		  private int TapID;
		  public void Set(int _id, StrQt_Tutorial _mr) {
				TapID = _id;
				mr = _mr;
		  }

		  private void OnClick() {
				if (mr != null)
					mr.tapEvt(TapID);
		  }
	 }
}
