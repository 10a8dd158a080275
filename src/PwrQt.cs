/*
 * Runs a five-second tap-mash minigame: St resets the gauge and passes Sta to DeySt, Sta starts
 * the timer and the Upr loop, and Upr counts ended touches into a gauge capped at 90.
 */
using UnityEngine;

public sealed class PwrQt : QMr.Ctl.QTE
{
	public int TpTms;
	[SerializeField]
	private GameObject BG;
	private bool fst;
	private UISprite Usp;
	private ParticleSystem ps;

	protected override void Awk ()
	{
		ID = E_SummonType.Ape;
		fst = true;
	}
	protected override void St ()
	{
		if (fst) {
			fst = false;
			Usp = BG.transform.GetChild (0).GetComponent<UISprite> ();
			ps = transform.GetChild (0).GetComponent<ParticleSystem> ();
			ps.gameObject.SetActive (true);
		}
		Usp.fillAmount = 0;
		TpTms = 0;
		BG.SetActive (true);
		DeySt (0.6f, Sta);
	}
	private void Sta ()
	{
		tm = new Tmr (5);
		StUpr (Upr);
	}
	private void Upr ()
	{
		if (tm.Rch) {
			BG.SetActive (false);
			// Integer division: 90 gives 3, 74 gives 2, 24 gives 0.
			sco = TpTms / 25;
			End ();
		} else {
			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch (i).phase == TouchPhase.Ended) {
					// Each ended touch adds 1, capped at 90; fill is TpTms / 90.
					Usp.fillAmount = (TpTms = TpTms >= 90 ? 90 : TpTms + 1) / 90f;
					ps.Play ();
				}
			}
		}
	}
}
