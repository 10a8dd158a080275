/*
 * A vertical scrolling minigame in which the scene appears to move because DOTween keeps growing
 * the heights of two bottom and two top background sprites. MoveBG starts four height tweens, and
 * the last one calls MoveBG again when it completes, so the growth loops until IsOver is set. Each
 * touch toggles IsFact, which slows the growth to a quarter of its speed for up to two seconds;
 * FixedUpdate counts that timer down and then restores normal speed. FixedUpdate also recycles the
 * vine obstacle at a random side and depth. The score is how far the top background has grown past
 * 878, divided by 100.
 */
using System;
using UnityEngine;
using System.Collections;
using MEC;
using System.Collections.Generic;
using DG.Tweening;

public class MiniGame04 : MiniGameBase {
	public static MiniGame04 Instance;

	[SerializeField] UISprite[] BGB;
	[SerializeField] UISprite[] BGT;
	[SerializeField] GameObject Play, buhor, EX_Vine, TapStart;
	/// <summary>
	/// Number of units the top backgrounds grow per tween cycle. The bottom backgrounds grow
	/// (int)500/3 = 166 units per cycle.
	/// </summary>
	float NowMoveBGVal;
	float NowMoveBGTime;
	/// <summary>
	/// The slowed mode switched by touch. FactTime holds the seconds left before FixedUpdate
	/// switches it off.
	/// </summary>
	bool IsFact;
	float FactTime;
	List<GameObject> Vines;
	/// <summary>
	/// The four live height tweens, kept so that every restart can kill them before it adds new
	/// ones.
	/// </summary>
	List<Tweener> Tweeners;
	/// <summary>
	/// Public so MiniGame04_Touch can skip a repeat game over. It is separate from the base class's
	/// isOver.
	/// </summary>
	public bool IsOver;

	void Awake(){
		Instance = this;
	}

	protected override void OnStart(){
		inputName = "MiniGame_02";
		id = 340200;
		index = 1;
		Vines = new List<GameObject>();
		Tweeners = new List<Tweener>();
		NowMoveBGVal = 500;
		NowMoveBGTime = 0.4f;
		base.OnStart();
	}

	void FixedUpdate(){
		// Once the vine has risen past 600, it is re-anchored to BGT[0] so it reappears below the
		// visible area.
		if(EX_Vine.transform.localPosition.y > 600){
			EX_Vine.transform.localPosition = new Vector3(216,0,0);
			UISprite _sprT = EX_Vine.GetComponent<UISprite>();
			_sprT.SetAnchor(BGT[0].gameObject.transform);
			_sprT.leftAnchor.relative = 0.5f;
			_sprT.rightAnchor.relative = 0.5f;
			_sprT.bottomAnchor.relative = 0;
			_sprT.topAnchor.relative = 0;
			// Range(1,3) on ints returns 1 or 2, so each side is chosen half the time.
			if(UnityEngine.Random.Range(1,3) == 1){
				_sprT.flip = UISprite.Flip.Nothing;
				_sprT.pivot = UIWidget.Pivot.TopRight;
				_sprT.leftAnchor.absolute = 116;
				_sprT.rightAnchor.absolute = 386;
			}else{
				_sprT.flip = UISprite.Flip.Horizontally;
				_sprT.pivot = UIWidget.Pivot.TopLeft;
				_sprT.leftAnchor.absolute = -45;
				_sprT.rightAnchor.absolute = 224;
			}
			int _val = UnityEngine.Random.Range(600,801);
			// Example: with _val 700 and BGT[1] grown to 978, bottom = -556-100-700 = -1356 and
			// top = -1170. The vine is always 186 units tall, and subtracting the growth keeps it
			// level with the scrolled background.
			_sprT.bottomAnchor.absolute = -556 - (BGT[1].height - 878) - _val;
			_sprT.topAnchor.absolute = -370 - (BGT[1].height - 878) - _val;
			// Resetting and then updating the anchors applies the new values in this frame rather
			// than the next one.
			_sprT.ResetAnchors();
			_sprT.UpdateAnchors();
		}
		// The timer only runs here, so it stops while the timer is already at zero. When it
		// expires, MoveBG restarts the tweens at normal speed.
		if(IsFact){
			FactTime -= Time.deltaTime;
			if(FactTime <= 0){
				IsFact = false;
				buhor.GetComponent<UISprite>().spriteName = "Pug2";
				FactTime = 0;
				MoveBG();
			}
		}
	}

	public override void Appear(){
		base.Appear();
	}

	protected override void InitGame(){
		// These starting heights are the baselines used by the score and by the vine's anchor
		// offset.
		BGB[0].height = 884;
		BGB[1].height = 884;
		BGT[0].height = 878;
		BGT[1].height = 878;
		Vines.Clear();
		// Leftover tweens are killed before the list is cleared, otherwise their OnComplete would
		// call MoveBG again.
		for(int _for = 0; _for < Tweeners.Count; _for++){
			Tweeners[_for].Kill();
		}
		Tweeners.Clear();
		TapStart.SetActive(true);
		buhor.transform.parent = Play.transform;
		buhor.transform.localPosition = new Vector3(0,170,0);
		buhor.transform.localRotation = Quaternion.identity;
		buhor.GetComponent<UISprite>().spriteName = "Pug2";
		EX_Vine.transform.localPosition = new Vector3(0,600,0);
		// With BGT[1] reset to 878, the growth term is 0, which gives bottom -1156 and top -970.
		// This matches a recycled vine with _val 600.
		EX_Vine.GetComponent<UISprite>().bottomAnchor.absolute = -556 - (BGT[1].height - 878) - 600;
		EX_Vine.GetComponent<UISprite>().topAnchor.absolute = -370 - (BGT[1].height - 878) - 600;
		EX_Vine.GetComponent<UISpriteAnimation>().enabled = true;
		IsOver = false;
		base.InitGame();
	}

	/// <summary>
	/// The Result argument is ignored. The method waits one second and then calls the base GameOver
	/// with 1, which waits another second before scoring.
	/// </summary>
	public override IEnumerator<float> GameOver(int Result = 0){
		yield return Timing.WaitForSeconds(1);
		Timing.RunCoroutine(base.GameOver(1));
	}

	protected override void ResetGame(){
		// Setting IsOver stops OnTouch and MoveBG. The killed tweens stay in the list until
		// CalculateResult clears it.
		IsOver = true;
		EX_Vine.GetComponent<UISpriteAnimation>().enabled = false;
		for(int _for = 0; _for < Tweeners.Count; _for++){
			Tweeners[_for].Kill();
		}
	}

	protected override void CalculateResult(){
		Tweeners.Clear();
		// Integer division: a height of 1378 gives 500 / 100 = 5.
		Score = BGT[1].height - 878;
		Score /= 100;
	}

	public override void OnTouch(){
        if (IsOver)
        {
            return;
        }
        if (TapStart.activeSelf){
			TapStart.SetActive(false);
		}
		// A second tap within two seconds cancels the slowed mode at once. Every tap resets the
		// timer to 2.
		IsFact = !IsFact;
		FactTime = 2;
		if(IsFact){
			buhor.GetComponent<UISprite>().spriteName = "Pug";
		}else{
			buhor.GetComponent<UISprite>().spriteName = "Pug2";
		}
		MoveBG();
	}

	public override void OnExit(){
        // Exit is only allowed while the start prompt is still shown, before the first tap.
        if (!TapStart.activeSelf)
        {
            return;
        }
        base.OnExit();
	}

	void MoveBG(){
		if(IsOver){
			return;
		}
		for(int _for = 0; _for < Tweeners.Count; _for++){
			Tweeners[_for].Kill();
		}
		Tweeners.Clear();
		if(IsFact){
			// In slowed mode, the same 500-unit step takes 1.6 s instead of 0.4 s.
			Tweeners.Add(DOTween.To(()=>BGB[0].height, x=> BGB[0].height = x, BGB[0].height + (int)NowMoveBGVal/3, NowMoveBGTime*4).SetEase (Ease.Linear));
			Tweeners.Add(DOTween.To(()=>BGB[1].height, x=> BGB[1].height = x, BGB[1].height + (int)NowMoveBGVal/3, NowMoveBGTime*4).SetEase (Ease.Linear));
			Tweeners.Add(DOTween.To(()=>BGT[0].height, x=> BGT[0].height = x, BGT[0].height + (int)NowMoveBGVal, NowMoveBGTime*4).SetEase (Ease.Linear));
			Tweeners.Add(DOTween.To(()=>BGT[1].height, x=> BGT[1].height = x, BGT[1].height + (int)NowMoveBGVal, NowMoveBGTime*4).SetEase (Ease.Linear).OnComplete (()=>{
				MoveBG();
			}));
		}else{
			Tweeners.Add(DOTween.To(()=>BGB[0].height, x=> BGB[0].height = x, BGB[0].height + (int)NowMoveBGVal/3, NowMoveBGTime).SetEase (Ease.Linear));
			Tweeners.Add(DOTween.To(()=>BGB[1].height, x=> BGB[1].height = x, BGB[1].height + (int)NowMoveBGVal/3, NowMoveBGTime).SetEase (Ease.Linear));
			Tweeners.Add(DOTween.To(()=>BGT[0].height, x=> BGT[0].height = x, BGT[0].height + (int)NowMoveBGVal, NowMoveBGTime).SetEase (Ease.Linear));
			Tweeners.Add(DOTween.To(()=>BGT[1].height, x=> BGT[1].height = x, BGT[1].height + (int)NowMoveBGVal, NowMoveBGTime).SetEase (Ease.Linear).OnComplete (()=>{
				MoveBG();
			}));
		}
	}
}
