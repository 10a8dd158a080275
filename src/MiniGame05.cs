/*
 * A jump-over-stones runner. A touch makes buhor jump with an NGUI TweenPosition, and a DOTween
 * moves the stone from the right to x -350. Each completed pass adds one point and spawns the next
 * stone. The first touch hides the prompt and starts the stone chain, and a trigger collision
 * calls GameOver.
 */
using System;
using UnityEngine;
using System.Collections;
using MEC;
using System.Collections.Generic;
using DG.Tweening;

public class MiniGame05 : MiniGameBase {
	public static MiniGame05 Instance;

	[SerializeField] GameObject BG03, BG02, Play, buhor, EX_Stone, TapStart;
	Tweener StonrTweener;
	bool IsReadyToJump;

	void Awake(){
		Instance = this;
	}

	protected override void OnStart(){
		inputName = "MiniGame_01";
		id = 340100;
		index = 0;
		base.OnStart();
	}

	public override void Appear(){
		base.Appear();
	}

	protected override void InitGame(){
		// Backgrounds restart their scroll tweens from the beginning on every new round.
		IsReadyToJump = true;
		BG02.GetComponent<TweenPosition>().enabled = true;
		BG02.GetComponent<TweenPosition>().ResetToBeginning();
		BG02.GetComponent<TweenPosition>().PlayForward();
		BG03.GetComponent<TweenPosition>().enabled = true;
		BG03.GetComponent<TweenPosition>().ResetToBeginning();
		BG03.GetComponent<TweenPosition>().PlayForward();
		EX_Stone.transform.localPosition = new Vector3(350,-243,0);
		TapStart.SetActive(true);
		base.InitGame();
	}

	public override IEnumerator<float> GameOver(int Result = 0){
		// The stone tween is killed before the one-second wait, so no point is scored after the
		// hit.
		if(StonrTweener != null){
			StonrTweener.Kill();
		}
		yield return Timing.WaitForSeconds(1);
		Timing.RunCoroutine(base.GameOver(1));
	}

	protected override void ResetGame(){
		// Clearing the flag blocks any jump after game over.
		IsReadyToJump = false;
		BG02.GetComponent<TweenPosition>().enabled = false;
		BG03.GetComponent<TweenPosition>().enabled = false;
		StonrTweener.Kill();
	}

	protected override void CalculateResult(){
		base.CalculateResult();
	}

	void CrateStone(){
		// The start x is 350 plus 0 to 700, with the first stone fixed at 850. Duration 1 +
		// _val*0.00143 keeps the speed near 700 units per second: _val 700 gives 1400 units in
		// about 2 s.
		int _val = 0;
		_val = UnityEngine.Random.Range(0, 701);
		if(Score == 0){
			_val = 500;
		}
		EX_Stone.transform.localPosition = new Vector3(350 + _val,-243,0);

		// Stone2 shows on one stone in three, and Stone3 on one in ten.
		if(UnityEngine.Random.Range(1,4) == 1){
			EX_Stone.transform.Find("Stone2").gameObject.SetActive(true);
		}else{
			EX_Stone.transform.Find("Stone2").gameObject.SetActive(false);
		}
		if(UnityEngine.Random.Range(1,11) == 1){
			EX_Stone.transform.Find("Stone3").gameObject.SetActive(true);
		}else{
			EX_Stone.transform.Find("Stone3").gameObject.SetActive(false);
		}
		StonrTweener = EX_Stone.transform.DOLocalMoveX(-350, 1 + (float)_val*0.00143f).SetEase (Ease.Linear).OnComplete (()=>{
			Score++;
			CrateStone();
		});
	}

	public override void OnTouch(){
		// The first touch both starts the stone chain and makes a jump.
		if(TapStart.activeSelf){
			TapStart.SetActive(false);
			CrateStone();
		}
		// A new jump waits until the current jump tween fires its finish callback.
		if(!IsReadyToJump){
			return;
		}
		IsReadyToJump = false;
		TweenPosition _TPB = buhor.GetComponent<TweenPosition>();
		_TPB.ResetToBeginning();
		_TPB.PlayForward();
		_TPB.SetOnFinished (new EventDelegate.Callback (()=>{
			IsReadyToJump = true;
		}));
	}

    public override void OnExit()
    {
        if (!TapStart.activeSelf)
        {
            return;
        }
        base.OnExit();
    }

}
