/*
 * Plays one of two credits cut scenes in front of a dedicated camera and, for the normal credits,
 * goes on to restart the game. StartCredits picks the sequence by number. Each sequence loads a
 * credits prefab from Resources, parents it here, aligns the camera to the prefab's CamPos child
 * and plays a Spine animation. The normal sequence waits on the animation's finish callback and
 * then runs End, which raises the loading screen, updates the save's round counters and reloads
 * the battle scene. StartToEnd reaches End directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DG.Tweening;

public class CreditPlayer : MonoBehaviour {

	private Camera cam;
	private SpriteRenderer dipScreen;
    private SceneLoading sceneLoading;

	[HideInInspector]
	private bool _waitForCredits = false;

	private string objPath = "Prefab/Credits/";

	void Awake ()
	{
		cam = transform.GetTypeInChildren<Camera> ("CG Camera");
		dipScreen = transform.Find ("DipScreenForCG").GetComponent<SpriteRenderer> ();
        sceneLoading = GameObject.Find("SceneLoading").GetComponent<SceneLoading>();
    }

	/// <summary>
	/// 1 plays the normal credits and 2 the studio credits; any other number does nothing.
	/// _onComplete is only passed on for 2.
	/// </summary>
	public void StartCredits(int _num, System.Action _onComplete = null)
	{
		switch (_num)
		{
		case 1:
			Timing.RunCoroutine (ProcessNormalCredits ());
			break;
		case 2:
			Timing.RunCoroutine (ProcessStudioCredits (_onComplete));
			break;
		}
	}

	IEnumerator<float> ProcessNormalCredits ()
	{
		// initialze
		GameObject _obj = null;
		// The dip sprite goes from clear to opaque in 0.1s and fighting is flagged paused,
		// covering the battle before the credits load 1.1s later.
		dipScreen.color = Color.clear;
		dipScreen.GetComponent<SpriteRenderer> ().DOFade (1, 0.1f);
		BattleManager.IsPauseFight = true;

		yield return Timing.WaitForSeconds (1.0f);
		AudioManager.Instance.PlayBGM (eBGM.NormalCredits, true, null);

		yield return Timing.WaitForSeconds (0.1f);
		_obj = Resources.Load<GameObject> (objPath + "Credits_Normal");
		_obj = Instantiate (_obj);
		_obj.transform.parent = transform;
		// Local position, rotation and scale are reset so the prefab sits at this object's origin
		// whatever its saved transform is.
		_obj.transform.localPosition = Vector3.zero;
		_obj.transform.localEulerAngles = Vector3.zero;
		_obj.transform.localScale = Vector3.one;
		Transform _camPos = _obj.transform.Find ("CamPos");
		SKAnimController _skAnim = _obj.GetComponentInChildren<SKAnimController> ();

		// The camera copies CamPos's local position and angles, so each prefab sets its own view.
		cam.transform.localPosition = _camPos.localPosition;
		cam.transform.localEulerAngles = _camPos.localEulerAngles;
		cam.enabled = true;

		// do Credits
		_waitForCredits = true;
		_skAnim.SetAnim ("End_2", false, 1.0f,
			()=>{
				_waitForCredits = false;
			});
		// Polls every 0.2s, so the sequence moves on up to 0.2s after the animation ends.
		while (_waitForCredits)
		{
			yield return Timing.WaitForSeconds (0.2f);
		}

		// going to End
		AudioSetting _audioSet = new AudioSetting ();
		// The music fades out over 2s, matching the wait before the prefab is destroyed and End
		// starts.
		_audioSet.fadeTime = 2.0f;
		AudioManager.Instance.BGMPlayer.FadeOutAnyway (_audioSet);
		yield return Timing.WaitForSeconds (2.0f);
		Destroy (_obj);
        Timing.RunCoroutine(End ());
	}

	IEnumerator<float> ProcessStudioCredits (System.Action _onComplete)
	{
		// initialze
		GameObject _obj = null;

		AudioManager.Instance.PlayBGM (eBGM.StudioCredits, true, null);

		yield return Timing.WaitForSeconds (0.1f);
		_obj = Resources.Load<GameObject> (objPath + "Credits_Studio");
		_obj = Instantiate (_obj);
		_obj.transform.parent = transform;
		_obj.transform.localPosition = Vector3.zero;
		_obj.transform.localEulerAngles = Vector3.zero;
		_obj.transform.localScale = Vector3.one;
		Transform _camPos = _obj.transform.Find ("CamPos");
		SKAnimController _skAnim = _obj.GetComponentInChildren<SKAnimController> ();

		cam.transform.localPosition = _camPos.localPosition;
		cam.transform.localEulerAngles = _camPos.localEulerAngles;

		// do Credits
		_skAnim.SetAnim ("End_3", false, 1.0f, null);
		// The studio credits run for a fixed 59s instead of waiting for an animation callback.
		yield return Timing.WaitForSeconds (59.0f);

		// going to Event
		if (_onComplete != null)
		{
			// The caller's callback runs before the music fades. The prefab is destroyed 2s later,
			// and this sequence does not go on to End.
			_onComplete ();
		}
		AudioSetting _audioSet = new AudioSetting ();
		_audioSet.fadeTime = 0.1f;
		AudioManager.Instance.BGMPlayer.FadeOutAnyway (_audioSet);
		yield return Timing.WaitForSeconds (2.0f);
		Destroy (_obj);
		yield break;
	}

    public void StartToEnd()
    {
        Timing.RunCoroutine(End());
    }

    /// <summary>
    /// Covers the screen, frees unreferenced assets, marks the next load as a rebirth, adds one
    /// Rebirth achievement and increments both round and storyRound. After 1s it loads the battle
    /// scene.
    /// </summary>
    IEnumerator<float> End()
    {
        sceneLoading.SetActive(true);
        sceneLoading.SetBorder(true, true);
        Resources.UnloadUnusedAssets();
        MainManager.Instance.IsRebirth = true;

        PlayerSave.Instance.addAchieve(AchieveEnum.Rebirth, new SuperBigNum(1f, 0));
        PlayerSave.Instance.Info.round += 1;
        PlayerSave.Instance.Info.storyRound += 1;
        yield return Timing.WaitForSeconds(1f);
        MainManager.Instance.ChangeScene(E_Scene.Battle);
    }

}
