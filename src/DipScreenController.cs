/*
 * Fades a full-screen sprite to solid white or black and back, running a callback at full cover.
 * DipToWhite and DipToBlack set the callbacks and the start colour. DoDipTween then builds one
 * paused DOTween colour tween and plays it forward. Its completion runs the process action and
 * starts PlayBack, which waits, holds until BreakHold if asked, and plays the same tween backwards
 * before running the complete action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MEC;

public class DipScreenController : MonoBehaviour {

	private UISprite Blocker;

	/// <summary>
	/// One tween serves both the fade in and the fade out; a new dip replaces the reference.
	/// </summary>
	private Tween MTween;
	private System.Action ProcessAction;
	private System.Action CompleteAction;
	private Color TransBlack = new Color (0, 0, 0, 0), TransWhite = new Color (1, 1, 1, 0),
				  SolidBlack = new Color (0, 0, 0, 1), SolidWhite = new Color (1, 1, 1, 1);

	[SerializeField]
	private AnimationCurve TweenEase = AnimationCurve.Linear (0, 0, 1, 1);

	/// <summary>
	/// While true, the screen stays covered. It is set at full cover from the dip's _hold argument.
	/// </summary>
	public bool Hold { get; private set; }

	void Awake ()
	{
		Blocker = transform.GetTypeInChildren<UISprite> ("Blocker");
	}

	/// <summary>
	/// The total time is split in thirds: fade in, wait, fade out; 3s gives 1s each. Any earlier
	/// complete action is cleared here.
	/// </summary>
	public void DipToWhite(float _duration = 3.0f, System.Action _processAction = null, bool _hold = false)
	{
		ProcessAction = _processAction;
		CompleteAction = null;
		Blocker.color = TransWhite;
		DoDipTween (SolidWhite, _duration, _hold);
	}

	/// <summary>
	/// Same timing as DipToWhite; _completeAction runs after the fade back out.
	/// </summary>
	public void DipToBlack(float _duration = 3.0f, System.Action _processAction = null, bool _hold = false, System.Action _completeAction = null)
	{
		ProcessAction = _processAction;
		CompleteAction = _completeAction;
		Blocker.color = TransBlack;
		DoDipTween (SolidBlack, _duration, _hold);
	}

	/// <summary>
	/// Lets PlayBack leave its hold loop within 0.1s.
	/// </summary>
	public void BreakHold()
	{
		if (!Hold)
			return;
        Hold = false;
	}

	private void DoDipTween(Color _tarCC, float _duration, bool _hold)
	{
		// Auto-kill is off so the completed tween still exists for PlayBackwards.
		MTween = DOTween.To (() => Blocker.color, x => Blocker.color = x, _tarCC, _duration / 3f).Pause ()
			.SetEase(TweenEase)
			.OnComplete (()=>{
				if (ProcessAction != null)
					ProcessAction();
                Hold = _hold;
				Timing.RunCoroutine(PlayBack (_duration / 3f));
			}).SetAutoKill (false);
		MTween.PlayForward ();
	}

	private IEnumerator<float> PlayBack(float _delay)
	{
		yield return Timing.WaitForSeconds (_delay);
		while (Hold)
		{
			yield return Timing.WaitForSeconds(0.1f);
		}
		// Auto-kill is turned back on so the tween is destroyed once it has rewound to the
		// transparent colour.
		MTween.SetAutoKill (true);
		MTween.PlayBackwards ();
		yield return Timing.WaitForSeconds (_delay);
		// The complete action runs only after the backward leg's wait.
		if (CompleteAction != null)
			CompleteAction ();
		yield break;
	}
}
