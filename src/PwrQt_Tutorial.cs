/*
 * Plays the same tap-mash minigame as PwrQt behind a three-page tutorial. The first St also
 * creates four PerformTutorial dialogs bound to the tutor delegate. WaitForPlayer adds Enter,
 * IntroEnergy and IntroOperation to tutor in turn, each waiting for a click on the full-screen
 * collider, then adds a five-second timer and Upr. When time runs out, Upr scores the taps, resets
 * the dialogs and records the run, and removes the tutorial objects after enough runs.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class PwrQt_Tutorial : QMr.Ctl.QTE
{
	public int TpTms;
	[SerializeField]
	private GameObject BG;
	[SerializeField]
	private GameObject dialog;

	private bool first,
				 canGo;
	private UISprite Usp;
	private ParticleSystem ps;
	private PerformTutorial[] contents;
	private QMr.Upr tutor;
	protected override void Awk ()
	{
		ID = E_SummonType.Ape;
		first = true;
	}
	protected override void St ()
	{
		if (first) {
			first = false;
			Usp = BG.transform.GetChild (0).GetComponent<UISprite> ();
			ps = transform.GetChild (0).GetComponent<ParticleSystem> ();
			ps.gameObject.SetActive (true);
			contents = new PerformTutorial[4];
			for (int i = 0; i < contents.Length; i++) {
				GameObject obj = NGUITools.AddChild (gameObject, dialog);
				contents [i] = obj.AddComponent<PerformTutorial> ();
				contents [i].Set (i, new Vector3 (5, 310f), ref tutor);
			}
		}
		Usp.fillAmount = 0;
		TpTms = 0;
		SetClass ();
	}
	private void Upr ()
	{
		if (tm.Rch) {
			BG.SetActive (false);
			sco = TpTms / 25;
			for (int i = 0; i < contents.Length; i++) {
				contents [i].React ();
			}
			// IntroOperation stays in tutor during play; its canGo check keeps it idle.
			tutor -= IntroOperation;
			tutor -= Upr;
			QMr.SaveCount [(int)ID - 1]++;
			if (QMr.SaveCount [(int)ID - 1] >= QMr.TutorialCount [(int)ID - 1]) {
				Destroy (GetComponent<BoxCollider> ());
				// Children 1–4 are the four dialogs when child 0, the particle object, is the only
				// original child.
				for (int i = 1; i < 5; i++) {
					Destroy (transform.GetChild (i).gameObject);
				}
			}
			End ();
			SaveCount ((int)ID - 1);
		} else {
			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch (i).phase == TouchPhase.Ended) {
					Usp.fillAmount = (TpTms = TpTms >= 90 ? 90 : TpTms + 1) / 90f;
					ps.Play ();
				}
			}
		}
	}
	private void SetClass ()
	{
		Timing.RunCoroutine (WaitForPlayer (), Segment.SlowUpdate);
	}
	private IEnumerator<float> WaitForPlayer ()
	{
		// The collider is reused on later runs and starts disabled until the first page's text is
		// in.
		BoxCollider collider = GetComponent<BoxCollider> () != null ? GetComponent<BoxCollider>() : gameObject.AddComponent<BoxCollider> ();
		collider.center = new Vector3 (0, 306, 0);
		collider.size = new Vector3 (720, 1285, 0);
		collider.enabled = false;
		canGo = false;
		tutor += Enter;
		StUpr (tutor);
		while (!canGo) {
			yield return Timing.WaitForOneFrame;
		}
		BG.SetActive (true);
		tutor -= Enter;
		tutor += IntroEnergy;
		StUpr (tutor);
		canGo = false;
		while (!canGo) {
			yield return Timing.WaitForOneFrame;
		}
		tutor -= IntroEnergy;
		tutor += IntroOperation;
		StUpr (tutor);
		canGo = false;
		while (!canGo) {
			yield return Timing.WaitForOneFrame;
		}
		// After the third page is clicked, the timer and Upr join tutor; IntroOperation stays in,
		// idle.
		tm = new Tmr (5);
		tutor += Upr;
		StUpr (tutor);
	}
	private void Enter ()
	{
		if (canGo) {
			return;
		}
		PerformTutorial.InputContent (MainInfo.GetLang ("sTutorial_007001"));
		GetComponent<BoxCollider> ().enabled = PerformTutorial.HasPrepared ();
	}

	private void IntroEnergy ()
	{
		if (canGo) {
			return;
		}
		PerformTutorial.InputContent (MainInfo.GetLang ("sTutorial_007002"));
		GetComponent<BoxCollider> ().enabled = PerformTutorial.HasPrepared ();
	}

	private void IntroOperation ()
	{
		if (canGo) {
			return;
		}
		PerformTutorial.InputContent (MainInfo.GetLang ("sTutorial_007003"));
		GetComponent<BoxCollider> ().enabled = PerformTutorial.HasPrepared ();
	}

	/// <summary>
	/// Accepts a click only while the collider is enabled and disables it at once, so each page
	/// advances on one click.
	/// </summary>
	private void OnClick ()
	{
		if (GetComponent<BoxCollider> ().enabled) {
			canGo = true;
			GetComponent<BoxCollider> ().enabled = false;
		}
	}
}
