/*
 * Runs a four-lane rhythm tap minigame with a guided tutorial in front of it. The first St builds
 * the lanes. After that, St either starts the MEC coroutine WaitForPlayer, which swaps handlers in
 * and out of the tutor delegate to walk the player through one note, or starts Upr, which launches
 * a note every 0.3 s. Each nested TpMvr moves one note sprite from UIFrm to UIPos and scores the
 * tap that its lane's Tp component routes to it. FrntID tells each lane which of its two movers is
 * due next. Ed moves saveNum from tutorial (0) to a four-note practice (1) to a sixteen-note test
 * (2), then records the run and finishes.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class MscQt_Tutorial : QMr.Ctl.QTE
{
	[SerializeField]
	private GameObject BG;
	private bool first;
	/// <summary>
	/// noteNum is how many notes Upr launches in the current round: 4 in practice, RnrID.Length
	/// (16) in the test.
	/// </summary>
	private int StpNm,//已經顯示出來的節奏點數
				endTpNum,//點過的數
				saveNum,//看看是初始化還是結束了
				noteNum;
	/// <summary>
	/// RnrID holds the lane of each note in launch order; FrntID holds, per lane, which of its two
	/// movers (0 or 1) the next tap goes to.
	/// </summary>
	private int[] RnrID,
				FrntID;
	private List<int> ShuLs;
	private Color Wte = Color.white;
	/// <summary>
	/// time is a Time.timeSinceLevelLoad deadline set when a note resolves: 0.75 s after a tap,
	/// 0.05 s after a timeout. The tutorial and the practice wait for it to pass.
	/// </summary>
	private float time;
	private Vector2[] UIFrm;
	private GameObject[] Tap;
	/// <summary>
	/// RAc collects every mover's RAc, so one call resets all feedback objects before a replay.
	/// </summary>
	private QMr.Upr RAc;
	private TpMvr[][] TpMvrs;
	private ParticleSystem[] particles;
	protected override void Awk ()
	{
		ID = E_SummonType.Dodo;
		first = true;
	}
	protected override void St ()
	{
		// Only the first St builds objects; later runs reset feedback through RAc instead.
		if (first) {
			Instantiate ();
			isTeaching = true;
		} else {
			RAc ();
		}
		endTpNum =
		StpNm = 0;
		FrntID [0] =
		FrntID [1] =
		FrntID [2] =
		FrntID [3] = 0;
		if (isTeaching) {
			SetClass ();
		} else {
			isEnd = false;
			StUpr (Upr);
			BG.SetActive (true);
		}
	}
	private void Instantiate ()
	{
		int sz = 4;
		RnrID = new int[sz * 4];
		ShuLs = new List<int> ();
		// Each block of four RnrID entries is a random permutation of lanes 0–3. The pool is
		// refilled with 0..3 and every pick is removed, so it is empty again when the next block
		// starts.
		for (int i = 0; i < sz; i++) {
			for (int j = 0; j < 4; j++) {
				ShuLs.Add (j);
			}
			for (int j = i * 4; j < (i + 1) * 4; j++) {
				ShuLs.Remove (RnrID [j] = ShuLs [UnityEngine.Random.Range (0, ShuLs.Count)]);
			}
		}
		UIPos = new Vector2[4];
		UIFrm = new Vector2[4];
		Tap = new GameObject[4];
		particles = new ParticleSystem[4];
		var bg = transform.GetChild (0);
		// Child 1 is the lane 3 tap button and the template that lanes 0–2 are cloned from.
		Tap [3] = transform.GetChild (1).gameObject;
		particles [3] = Tap [3].transform.GetChild (0).GetComponent<ParticleSystem> ();
		var v = transform.GetChild (2);
		var reaction = bg.gameObject;
		var mvr = v.gameObject;
		var ori = gameObject;
		TpMvrs = new TpMvr[4][];
		for (int i = 0; i < 3; i++) {
			TpMvrs [i] = new TpMvr[2];
			Tap [i] = NGUITools.AddChild (ori, Tap [3]);
			Tap [i].AddComponent<TpMvr.Tp> ().Set (this, i);
			particles [i] = Tap [i].transform.GetChild (0).GetComponent<ParticleSystem> ();
			// Each lane gets two movers, each with its own feedback clone. j = 0 gets lid 1 and j
			// = 1 gets lid 0, so when a mover finishes, FrntID points at its partner.
			for (int j = 0; j < 2; j++) {
				TpMvrs [i] [j] = new TpMvr (this, NGUITools.AddChild (ori, mvr).transform, new FeBak (NGUITools.AddChild (ori, reaction).transform, this, i), i, (j + 1) % 2);
			}
		}
		// Lane 3's second mover reuses the original child 2 sprite and child 0 feedback object.
		TpMvrs [3] = new TpMvr[] {
			new TpMvr (this,NGUITools.AddChild(ori,mvr).transform,new FeBak (NGUITools.AddChild (ori, reaction).transform,this,3),3,1),
			new TpMvr(this,v,new FeBak(bg,this,3),3,0)
		};
		Tap [3].AddComponent<TpMvr.Tp> ().Set (this, 3);
		// Taps sit at x = -204, -68, 68, 204 (y -215); notes start at x = -69, -18, 18, 69 (y 35),
		// so they fan out from near the centre.
		for (int i = 0; i < 4; i++) {
			UIPos [i] = new Vector2 (-204 + 136 * i, -215);
			UIFrm [i] = new Vector2 ((i != 1 && i != 2 ? 69 : 18) * (i < 2 ? -1 : 1), 35);
			Tap [i].transform.localPosition = UIPos [i];
			Tap [i].SetActive (true);
		}
		FrntID = new int[4];
		// Each dialog registers itself in tutor through ref, so it only animates while tutor is
		// the running update.
		contents = new PerformTutorial[4];
		for (int i = 0; i < contents.Length; i++) {
			GameObject obj = NGUITools.AddChild (gameObject, dialog);
			contents [i] = obj.AddComponent<PerformTutorial> ();
			contents [i].Set (i, new Vector3 (0, 170f, 0), ref tutor);
		}
	}
	/// <summary>
	/// Ticks all movers through upr, launches the next note each time the 0.3 s timer is reached,
	/// and once every note of the round is resolved acts on saveNum.
	/// </summary>
	private void Upr ()
	{
		upr ();
		if (tm.Rch) {
			tm = new Tmr (0.3f);
			if (StpNm < noteNum) {
				// StpNm / 4 % 2 picks mover 0 for notes 0–3 and 8–11 and mover 1 for notes 4–7 and
				// 12–15. Each block uses every lane once, so a lane alternates between its two
				// movers, matching the FrntID hand-off.
				TpMvrs [RnrID [StpNm]] [StpNm / 4 % 2].Run ();
				StpNm++;
			} else if (endTpNum >= noteNum) {
				first = false;
				// When the practice ends, stop the note loop once time has passed, and wait in
				// EndTest for a click.
				if (saveNum == 1) {
					if (time <= Time.timeSinceLevelLoad) {
						en ();
						StUpr (EndTest);
					}
				} else if (saveNum == 2) {
					en ();
					BG.SetActive (false);
					// Maps the test score (at most 16 × 3 = 48) to 0–3: above 36 gives 3, above 24
					// gives 2, above 12 gives 1; e.g. 30 gives 2.
					sco = sco > 12 ? sco > 24 ? sco > 36 ? 3 : 2 : 1 : 0;
					// Ed case 2 sets isEnd, so End runs only after the run is recorded.
					Ed ();
					if (isEnd) {
						End ();
					}
				}
			}
		}
	}
	#region 教學部分
	private PerformTutorial[] contents;
	private QMr.Upr tutor;
	private void SetClass ()
	{
		isEnd = false;
		// The tutorial demonstrates with lane 1's first mover.
		Timing.RunCoroutine (WaitForPlayer (TpMvrs [1] [0]), Segment.SlowUpdate);
	}
	[SerializeField]
	private GameObject dialog;
	private bool canGo,
				 isEnd,
				 isTeaching,
				 isPause;
	/// <summary>
	/// Each stage adds a handler to tutor, re-registers tutor with StUpr and yields until its
	/// condition holds. Enter, IntroNote and StartTest enable the full-screen collider so that
	/// OnClick can set canGo.
	/// </summary>
	private IEnumerator<float> WaitForPlayer (TpMvr _mvr)
	{
		BoxCollider collider = GetComponent<BoxCollider> () != null ? GetComponent<BoxCollider> () : gameObject.AddComponent<BoxCollider> ();
		collider.center = new Vector3 (0, 180, 0);
		collider.size = new Vector3 (720, 1285, 0);
		collider.enabled = false;
		saveNum = 0;
		for (int i = 0; i < Tap.Length; i++) {
			Tap [i].SetActive (false);
		}
		tutor += Enter;
		StUpr (tutor);
		canGo = false;
		while (!canGo) {
			yield return Timing.WaitForOneFrame;
		}
		BG.SetActive (true);
		_mvr.Run ();
		tutor -= Enter;
		tutor += _mvr.UprForTutorial;
		StUpr (tutor);
		yield return Timing.WaitForSeconds (0.4f);
		// After 0.4 s the note freezes mid-flight, because UprForTutorial copies isPause into its
		// timer while IntroNote explains it.
		isPause = true;
		tutor += IntroNote;
		StUpr (tutor);
		canGo = false;
		while (!canGo) {
			yield return Timing.WaitForOneFrame;
		}
		isPause = false;
		tutor -= IntroNote;
		StUpr (tutor);
		collider.enabled = false;
		while (!_mvr.stop) {
			yield return Timing.WaitForOneFrame;
		}
		tutor -= _mvr.UprForTutorial;
		tutor += IntroOperation;
		StUpr (tutor);
		// Waits for the lane 1 tap that IntroOperation reveals; TryTp raises endTpNum.
		while (endTpNum == 0) {
			yield return Timing.WaitForOneFrame;
		}
		tutor -= IntroOperation;
		tutor += upr;
		StUpr (tutor);
		// Waits out the 0.75 s that TryTp set.
		while (time > Time.timeSinceLevelLoad) {
			yield return Timing.WaitForOneFrame;
		}
		tutor -= upr;
		tutor += StartTest;
		StUpr (tutor);
		BG.SetActive (false);
		for (int i = 0; i < Tap.Length; i++) {
			Tap [i].SetActive (true);
		}
		canGo = false;
		while (!canGo) {
			yield return Timing.WaitForOneFrame;
		}
		tutor -= StartTest;
		StUpr (tutor);
		// With skipTest, saveNum 1 sends Ed straight to the 16-note test; otherwise saveNum 0
		// leads to the four-note practice.
		if (skipTest) {
			saveNum = 1;
		}
		Ed ();
		canGo = false;
	}
	[SerializeField]
	private bool skipTest;

	/// <summary>
	/// Runs every frame while in tutor. InputContent ignores repeated text, so the dialog advances
	/// once, and the canGo check stops the collider being re-enabled after the click.
	/// </summary>
	private void Enter ()
	{
		if (canGo) {
			return;
		}
		PerformTutorial.InputContent (MainInfo.GetLang ("sTutorial_003001"));
		GetComponent<BoxCollider> ().enabled = PerformTutorial.HasPrepared ();
	}


	private void IntroNote ()
	{
		if (canGo) {
			return;
		}
		PerformTutorial.InputContent (MainInfo.GetLang ("sTutorial_003002"));
		GetComponent<BoxCollider> ().enabled = PerformTutorial.HasPrepared ();
	}

	/// <summary>
	/// Reveals only the lane 1 button, so a tap there, not a screen click, moves the tutorial on.
	/// </summary>
	private void IntroOperation ()
	{
		PerformTutorial.InputContent (MainInfo.GetLang ("sTutorial_003003"));
		Tap [1].SetActive (PerformTutorial.HasPrepared ());
	}

	private void StartTest ()
	{
		if (canGo) {
			return;
		}
		if (!skipTest) {
			Debug.Log ("StartTest");
		} else {
			PerformTutorial.InputContent (MainInfo.GetLang ("sTutorial_003004"));
		}
		GetComponent<BoxCollider> ().enabled = PerformTutorial.HasPrepared ();
	}

	/// <summary>
	/// Enables the collider until OnClick sets canGo, then disables it and calls Ed with saveNum 1.
	/// Through St, that replaces this handler with Upr for the test.
	/// </summary>
	private void EndTest ()
	{
		//按下結束測試鑑定之後...
		if (GetComponent<BoxCollider> ().enabled) {
			Debug.Log ("Test is end, Start QTE");
		}
		if (!canGo) {
			GetComponent<BoxCollider> ().enabled = PerformTutorial.HasPrepared ();
		} else {
			GetComponent<BoxCollider> ().enabled = false;
			Ed ();
		}
	}
	#endregion

	/// <summary>
	/// Accepts a click only while the collider is enabled and disables it at once, so each enabled
	/// period yields one canGo.
	/// </summary>
	private void OnClick ()
	{
		if (GetComponent<BoxCollider> ().enabled) {
			canGo = true;
			GetComponent<BoxCollider> ().enabled = false;
		}
	}


	/// <summary>
	/// Does nothing while isEnd is set.
	/// </summary>
	private void Ed ()
	{
		if (!isEnd) {
			first = false;
			switch (saveNum) {
			// Practice: the first four RnrID notes, restarted through St with isTeaching false.
			case 0://初始化
				noteNum = 4;
				saveNum = 1;
				isTeaching = false;
				en ();
				St ();
				break;
			// Test: all 16 notes, dialogs reset and sco cleared. isEnd is set here, but St clears
			// it again because isTeaching is false.
			case 1://測試
				noteNum = RnrID.Length;
				saveNum = 2;
				isTeaching = false;
				for (int i = 0; i < contents.Length; i++) {
					contents [i].React ();
				}
				sco = 0;
				isEnd = true;
				St ();
				break;
			// Prepares the next tutorial run and counts this one. Once SaveCount reaches
			// TutorialCount for this ID, the objects Instantiate added are destroyed.
			case 2://結束
				noteNum = 1;
				saveNum = 0;
				isTeaching = true;
				QMr.SaveCount [(int)ID - 1]++;
				if (QMr.SaveCount [(int)ID - 1] >= QMr.TutorialCount [(int)ID - 1]) {
					// Instantiate adds 21 children (3 tap clones, 7 mover and 7 feedback clones, 4
					// dialogs). With three original children at 0–2, these sit at indices 3–23.
					for (int i = 3; i < 24; i++) {
						Destroy (transform.GetChild (i).gameObject);
					}
					Destroy (GetComponent<BoxCollider> ());
					Destroy (Tap [3].GetComponent<TpMvr.Tp> ());
				}
				isEnd = true;
				SaveCount ((int)ID - 1);
				break;
			}
		}
	}
	private sealed class TpMvr
	{
		private MscQt_Tutorial MscQt_T;
		public bool stop;
		private bool wat;
		private int id, lid;
		private Tmr tm;
		private FeBak Fbk;
		private Transform mvr;
		private UISprite Usp;
		public TpMvr (MscQt_Tutorial _mn, Transform _mvr, FeBak _fbk, int _id, int _lid)
		{
			lid = _lid;
			MscQt_T = _mn;
			mvr = _mvr;
			Usp = mvr.GetComponent<UISprite> ();
			Fbk = _fbk;
			id = _id;
			// Subscribing here means every mover ticks whenever the owner runs upr.
			MscQt_T.upr += Upr;
			MscQt_T.RAc += RAc;
			mvr.localScale = Vector3.zero;
			// wat true means idle or resolved; Upr and TryTp ignore the mover then.
			wat = true;
		}
		public void RAc ()
		{
			Fbk.rAc ();
		}
		public void Run ()
		{
			tm = new Tmr (1);
			mvr.localPosition = MscQt_T.UIFrm [id];
			mvr.localScale = Vector3.zero;
			mvr.gameObject.SetActive (true);
			stop = false;
			wat = false;
		}
		/// <summary>
		/// Tutorial motion: x is not scaled, so the note reaches UIPos when the timer completes,
		/// and isPause can freeze it. stop leaves wat false, so the player's tap still scores.
		/// </summary>
		public void UprForTutorial ()
		{
			if (stop) {
				return;
			}
			tm.isPause = MscQt_T.isPause;
			float x = tm.O2l;
			mvr.localPosition = MscQt_T.UIFrm [id] + (MscQt_T.UIPos [id] - MscQt_T.UIFrm [id]) * x;
			mvr.localScale = Vector3.one * x;
			// Colour stays full white until x passes 1, then fades linearly to zero at 1.5; e.g. x
			// = 1.25 gives 0.5.
			Usp.color = MscQt_T.Wte * (1.5f - Mathf.Clamp (x, 1f, 1.5f)) * 2f;
			if ((mvr.localPosition - new Vector3 (MscQt_T.UIPos [id].x, MscQt_T.UIPos [id].y, 0f)).x <= 0f) {
				mvr.localPosition = new Vector3 (MscQt_T.UIPos [id].x, -221, 0);
				tm.isPause = true;
				stop = true;
			}
		}
		/// <summary>
		/// Game motion: x = O2l × 1.5 reaches UIPos at two thirds of the timer, then overshoots
		/// while fading. An untapped note counts as a miss (feedback 2) and hands the lane to the
		/// partner mover.
		/// </summary>
		private void Upr ()
		{
			if (!wat) {
				float x = tm.O2l * 1.5f;
				mvr.localPosition = MscQt_T.UIFrm [id] + (MscQt_T.UIPos [id] - MscQt_T.UIFrm [id]) * x;
				mvr.localScale = Vector3.one * x;
				Usp.color = MscQt_T.Wte * (1.5f - Mathf.Clamp (x, 1f, 1.5f)) * 2f;
				if (tm.Rch) {
					wat = true;
					MscQt_T.FrntID [id] = lid;
					mvr.gameObject.SetActive (false);
					MscQt_T.endTpNum++;
					MscQt_T.time = Time.timeSinceLevelLoad + 0.05f;
					Fbk.Run (2);
				}
			}
		}
		private void TryTp ()
		{
			if (wat) {
				return;
			}
			wat = true;
			MscQt_T.FrntID [id] = lid;
			MscQt_T.endTpNum++;
			// Accuracy is how far the scaled progress is from 1, the tap line. Under 0.1 scores
			// +3, under 0.3 scores +1, otherwise it is a miss; e.g. in game, O2l = 0.6 gives |0.9
			// − 1| = 0.1, which is in the +1 band.
			float x = Mathf.Abs (tm.O2l * (MscQt_T.isTeaching ? 1f : 1.5f) - 1f);
			mvr.gameObject.SetActive (false);
			if (x < 0.1f) {
				Fbk.Run (0);
				MscQt_T.sco += 3;
			} else if (x < 0.3f) {
				Fbk.Run (1);
				MscQt_T.sco++;
			} else {
				Fbk.Run (2);
			}
			MscQt_T.time = Time.timeSinceLevelLoad + 0.75f;

		}
		/// <summary>
		/// Lane button: sends a click to the mover that FrntID marks as due in its lane and plays
		/// that lane's particles.
		/// </summary>
		public sealed class Tp : MonoBehaviour
		{
			private MscQt_Tutorial mr;
			private int id;
			public void Set (MscQt_Tutorial _mn, int _id)
			{
				mr = _mn;
				id = _id;
			}
			private void OnClick ()
			{
				mr.TpMvrs [id] [mr.FrntID [id]].TryTp ();
				mr.particles [id].Play ();
			}
		}
	}
}
