/*
 * Contact with any 2D trigger ends MiniGame04 once, unless it is already over.
 */
using UnityEngine;
using MEC;
using DG.Tweening;

public class MiniGame04_Touch : MonoBehaviour {

	void OnTriggerEnter2D(Collider2D other){
        if (!MiniGame04.Instance.IsOver)
        {
            Timing.RunCoroutine(MiniGame04.Instance.GameOver(0));
        }
	}
}
