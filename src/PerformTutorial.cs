/*
 * Shows tutorial text in a stack of four dialog instances driven by shared static state.
 * InputContent stores new text and cycles step through 1–4. The instance whose id matches step
 * shows the text, and every other visible instance moves up 155 units per step, dimming, until its
 * third move hides it.
 */
using UnityEngine;

public sealed class PerformTutorial : MonoBehaviour
{
	private static int step;
	private static string recent;
	private int EID,
				id,
				moveNum,
				curStep;
	private Vector3 UIPos;
	private QMr.Upr[] performance;
	private UITexture UItex;
	private TweenPosition tween;
	/// <summary>
	/// Registers PerformUpdate in the caller's delegate through ref, so the dialog only updates
	/// while its owner runs that delegate.
	/// </summary>
	public void Set (int _id, Vector3 _pos, ref QMr.Upr upr)
	{
		EID = 0;
		id = _id + 1;
		UIPos = _pos;
		transform.localPosition = UIPos;
		moveNum = 0;
		performance = new QMr.Upr[2] { Show, MoveForward };
		UItex = GetComponent<UITexture> ();
		tween = GetComponent<TweenPosition> ();
		upr += PerformUpdate;
		gameObject.SetActive (false);
	}
	public void React ()
	{
		transform.localPosition = UIPos;
		UItex.color = Color.white;
		gameObject.SetActive (false);
		EID =
		moveNum =
		curStep =
		step = 0;
		recent = string.Empty;
	}
	private void PerformUpdate ()
	{
		performance [EID].Invoke ();
	}
	private void Show ()
	{
		if (id == step) {
			gameObject.SetActive (true);
			transform.GetChild (0).GetComponent<UILabel> ().text = recent;
			EID = 1;
		}
	}
	private void MoveForward ()
	{
		// curStep stops one step from moving a dialog twice, and the tween.enabled check waits for
		// the previous move to finish.
		if (id != step && gameObject.activeSelf && !tween.enabled) {
			if (curStep == step) {
				return;
			}
			curStep = step;
			moveNum++;
			tween.ResetToBeginning ();
			switch (moveNum) {
			case 1:
				UItex.color = Color.white * 0.5f;
				break;
			case 2:
				UItex.color = Color.white * 0.25f;
				break;
			case 3:
				End ();
				return;

			}
			tween.from = UIPos + new Vector3 (0, 155f, 0) * (moveNum - 1);
			tween.to = UIPos + new Vector3 (0, 155f, 0) * moveNum;
			tween.PlayForward ();
		}
	}

	private void End ()
	{
		transform.localPosition = UIPos;
		UItex.color = Color.white;
		gameObject.SetActive (false);
		moveNum = 0;
		EID = 0;
	}
	public static void InputContent (string content)
	{
		// Repeated calls with the same text, as from per-frame handlers, change nothing.
		if (recent == content) {
			return;
		}
		recent = content;
		if (step == 4) {
			step = 1;
		} else {
			step++;
		}
	}
	public static bool HasPrepared ()
	{
		return true;
	}
}
