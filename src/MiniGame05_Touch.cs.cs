/*
 * Any 2D trigger contact starts MiniGame05's game-over coroutine, which kills the stone tween.
 */
using UnityEngine;
using MEC;
using DG.Tweening;

public class MiniGame05_Touch : MonoBehaviour {

	void OnTriggerEnter2D(Collider2D other){
        Timing.RunCoroutine(MiniGame05.Instance.GameOver(0));
	}
}
