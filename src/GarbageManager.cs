/*
 * Runs a periodic memory cleanup. Awake starts a ten-minute countdown, after which Clear may force
 * garbage collection and unload unused assets and then restart the countdown. Calls to Clear
 * before then do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;

public class GarbageManager : MonoBehaviour {

	public static GarbageManager Instance;

	bool canClaer = false;
	public int nextClearLeft{ get; private set; }

	// Use this for initialization
	void Awake () {
        Instance = this;
		StartAutoClear ();
	}

	public void Clear()
	{
		if(!canClaer)
			return;

		//回收
		System.GC.Collect();
		Resources.UnloadUnusedAssets ();

		StartAutoClear ();
    }

	//计划器
	public void StartAutoClear()
	{
		canClaer = false;
		Timing.RunCoroutine(_ProcessingAutoClear());
	}

	IEnumerator<float> _ProcessingAutoClear()
	{
		nextClearLeft = 10*60;
		while (nextClearLeft > 0) {
			if (nextClearLeft == 0) {
				break;
			}

			yield return Timing.WaitForSeconds (1.0f);
			nextClearLeft--;
		}
		canClaer = true;
	}
}
