/*
 * Plays the transition overlays shown when the battle changes scenery: a map card for main levels,
 * a partner reveal for partner levels, and the loading screen for gem levels. SetActiveCutScene is
 * the single entry point. It refuses to start while IsPlaying is set, enables the box collider as
 * an input blocker, and dispatches by battle type. Each sequence runs as an MEC coroutine that
 * first pauses the battle change through BattleManager; once its tweens end, it resumes the change
 * and calls OnFinish, which clears IsPlaying and the blocker. MapIsActive and PartnerIsActive
 * remember whether each overlay is shown, so enter and exit calls must alternate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DG.Tweening;

public class ChangeSceneryCutScene : MonoBehaviour
{
	public bool IsPlaying = false;
	public bool MapIsActive = false;
	public bool PartnerIsActive = false;

	/// <summary>
	/// Box collider on this object, enabled for the whole of a sequence so input is caught while it
	/// plays.
	/// </summary>
	private BoxCollider Blocker;

	private Transform MapScene;
	private UISprite MapBG;
	private UILabel MapMiles;
	private UILabel MapName;
	private UIWidget DTController;
	private Transform map_background;
	private TweenWidth DTController_tween;

	private Transform PartnerScene;
	private UISprite PartnerIcon;
	private UILabel PartnerName;
	private Transform partnerBG;
	private Transform coin;
	private CS_ParticleObj waveParticle;
	private TweenAlpha whiteBG_tween;
	private TweenPosition partnerBlin_tween;

	/// <summary>
	/// Partner data read when the partner scene enters, kept so the delayed head-icon swap can
	/// still reach its id.
	/// </summary>
	private baseCharacter _tempInfo;

	/// <summary>
	/// Resolves all overlay parts once by child name. The sequences use these fields directly, so
	/// the MapScene and PartnerScene hierarchies must contain every name looked up here.
	/// </summary>
	void Awake()
	{
		MapScene = transform.Find ("MapScene");
		MapBG = MapScene.GetTypeInChildren<UISprite> ("MapBG");
		MapMiles = MapBG.transform.GetTypeInChildren<UILabel> ("MapMiles");
		MapName = MapBG.transform.GetTypeInChildren<UILabel> ("MapName");
		DTController = MapBG.transform.GetTypeInChildren<UIWidget> ("DTController");
		map_background = MapScene.Find ("BackGround");
		DTController_tween = DTController.GetComponent<TweenWidth> ();

		PartnerScene = transform.Find ("PartnerScene");
		PartnerIcon = PartnerScene.GetTypeInChildren<UISprite> ("icon");
		PartnerName = PartnerScene.GetTypeInChildren<UILabel> ("name");
		partnerBG = PartnerScene.Find ("BG");
		coin = PartnerScene.Find ("coin");
		waveParticle = PartnerScene.GetTypeInChildren<CS_ParticleObj> ("Wave_03_forChangeScene");
		whiteBG_tween = PartnerScene.GetTypeInChildren<TweenAlpha> ("WhiteBG");
		partnerBlin_tween = PartnerScene.GetTypeInChildren<TweenPosition> ("Partner_Blin_Sprite");

		Blocker = GetComponent<BoxCollider> ();
	}

	/// <summary>
	/// _id is only read for PartnerLevel, where it is the instance_id of the partner to show. A
	/// call made while a sequence is running is dropped, not queued.
	/// </summary>
	public void SetActiveCutScene(bool _isActive, E_BattleType _type, int _id=0)
	{
		if (IsPlaying == true)
			return;
		IsPlaying = true;
		Blocker.enabled = true;
		switch (_type)
		{
		case E_BattleType.MainLevel:
			StartMapSceneAnim(_isActive);
			break;
		case E_BattleType.PartnerLevel:
			StartPartnerSceneAnim(_isActive, _id);
			break;
		case E_BattleType.GemLevel:
			StratCrystalLevelLoad(_isActive);
			break;

		}

	}

	private void StartMapSceneAnim(bool _isActive)
	{
		// Repeating the current state finishes at once without playing the scene.
		if (MapIsActive == _isActive)
		{
			OnFinish ();
			return;
		}
		// The flag is set before the coroutine starts, so it already holds the requested state
		// while the slide plays.
		MapIsActive = _isActive;
		Timing.RunCoroutine (_MapSceneProcess(_isActive));
	}

	private IEnumerator<float> _MapSceneProcess(bool _isActive)
	{
		CallBattleChangePause ();

		if (_isActive == true)
		{
			//--initialze
			MapBG.spriteName = string.Format ("BGSmall_{0:D2}", BattleManager.Instance.CurSceneryIdx);
			MapName.text = MainInfo.GetLang (BattleManager.Instance.CurSceneName);
			MapMiles.text = string.Format ("{0} KM", PlayerSave.Instance.Info.miles);
			// Width starts at zero so the TweenWidth played below grows it from nothing.
			DTController.width = 0;
			// Starts off to the right at x=1000. The slide to x=0 takes 1s, and its completion
			// callback, not the coroutine, resumes the battle and ends the sequence.
			map_background.localPosition = new Vector3 (1000, 187, 0);

			//--Start
			map_background.DOLocalMoveX (0f, 1f).SetEase (Ease.OutSine).OnComplete(()=>{
				CallBattleChangeContinue ();
				OnFinish ();
			});
			// Half way through the slide, the card alpha is reset to 0 and faded to 1 over 0.4s,
			// ending at 0.9s, before the slide finishes.
			yield return Timing.WaitForSeconds(0.5f);
			MapBG.color = new Color (1f, 1f, 1f, 0f);
			DOTween.ToAlpha (() => MapBG.color, x => MapBG.color = x, 1f, 0.4f).SetEase (Ease.OutCubic);
			yield return Timing.WaitForSeconds(0.05f);
			// The width tween starts 0.55s after the sequence began.
			DTController_tween.PlayForward ();
		}
		else
		{
			// Exit slides out to x=-1000 over 1s and ends the sequence from the tween callback.
			// After 0.2s the card fades to alpha 0 over 0.4s, well before the slide completes. The
			// position is left off screen, and the next entry moves it back to x=1000.
			map_background.DOLocalMoveX (-1000f, 1f).SetEase (Ease.InSine).OnComplete(()=>{
				CallBattleChangeContinue ();
				OnFinish ();
			});
			yield return Timing.WaitForSeconds(0.2f);
			DOTween.ToAlpha (() => MapBG.color, x => MapBG.color = x, 0f, 0.4f).SetEase (Ease.InCubic);
		}
		yield break;
	}



	private void StartPartnerSceneAnim(bool _isActive, int _id)
	{
		if (PartnerIsActive == _isActive)
		{
			OnFinish ();
			return;
		}
		PartnerIsActive = _isActive;
		Timing.RunCoroutine (_PartnerSceneProcess (_isActive, _id));
	}

	private IEnumerator<float> _PartnerSceneProcess(bool _isActive, int _id)
	{
		CallBattleChangePause ();

		if (_isActive == true)
		{
			// initialze
			_tempInfo = DataManager_Super.Instance.GetGameDataByKey<baseCharacter>("instance_id", _id);

			PartnerIcon.spriteName = MainInfo.Instance.GetPartnerTotemIconName(_tempInfo.id);

			PartnerName.text = MainInfo.GetLang (_tempInfo.name [3]);
			// The background enters from x=1000 over 1.6s. The coin starts 0.2s later and runs for
			// 1.4s, so both arrive together at 1.6s.
			partnerBG.localPosition = new Vector3 (1000, 0f, 0f);

			// Start
			partnerBG.DOLocalMoveX (0, 1.6f).SetEase (Ease.OutCubic);
			yield return Timing.WaitForSeconds (0.2f);
			coin.localPosition = new Vector3 (1000f, 0f, 0f);
			coin.DOLocalMoveX (0f, 1.4f).SetEase(Ease.OutCubic);

			yield return Timing.WaitForSeconds (0.31f);

			// At 0.51s the wave effect plays and the icon slides to x=0 over 1.2s. When it
			// arrives, the totem sprite is replaced by the head sprite.
			waveParticle.PlayForward ();
			PartnerIcon.transform.DOLocalMoveX (0f, 1.2f).SetEase(Ease.Linear).OnComplete(()=>{
					PartnerIcon.spriteName = MainInfo.Instance.GetPartnerHeadIconName(_tempInfo.id);
			});

			yield return Timing.WaitForSeconds (1);
			// At 1.51s the white background alpha tween restarts from its start values, and the
			// sequence ends 1.5s later, at 3.01s.
			whiteBG_tween.ResetToBeginning ();
			whiteBG_tween.PlayForward ();
			yield return Timing.WaitForSeconds (1.5f);
			CallBattleChangeContinue ();
			OnFinish ();

		}
		else
		{
			// Exit mirrors the entry timing. The background takes 1.6s and the coin moves from
			// 0.2s for 1.4s, so the sequence finishes at 1.6s with both at x=-1000.
			partnerBG.DOLocalMoveX (-1000, 1.6f).SetEase (Ease.InCubic);
			yield return Timing.WaitForSeconds (0.2f);
			coin.DOLocalMoveX (-1000f, 1.4f).SetEase (Ease.InCubic);
			yield return Timing.WaitForSeconds (1.4f);
			CallBattleChangeContinue ();
			OnFinish ();
		}
		yield break;
	}

	private void StratCrystalLevelLoad(bool _isActive)
	{
		// Unlike the other two scenes, no shown/hidden flag is kept, so each call runs the full
		// sequence.
		Timing.RunCoroutine (_CrystalLevelLoadPorocess (_isActive));
	}

	private IEnumerator<float> _CrystalLevelLoadPorocess(bool _isActive)
	{
		CallBattleChangePause ();
		if (_isActive == true)
		{
			// Entry shows the loading screen with both borders; exit hides it. Either way, the
			// battle resumes and the sequence ends after a fixed 1s.
			UIManager.Instance.SceneLoading.SetActive (true);
			UIManager.Instance.SceneLoading.SetBorder (true, true);
		}
		else
		{
			UIManager.Instance.SceneLoading.SetActive (false);
			UIManager.Instance.SceneLoading.SetBorder (false);
		}
		yield return Timing.WaitForSeconds (1.0f);
		CallBattleChangeContinue ();
		OnFinish();
		yield break;
	}



	public void CallBattleChangePause()
	{
		BattleManager.Instance.PauseChangeBattle ();
	}

	public void CallBattleChangeContinue()
	{
		BattleManager.Instance.ContinueChangeBattle ();
	}

	/// <summary>
	/// Must run once at the end of every sequence. Until it does, SetActiveCutScene ignores all
	/// calls and the blocker stays on.
	/// </summary>
	public void OnFinish()
	{
		IsPlaying = false;
		Blocker.enabled = false;
	}

	/// <summary>
	/// Swaps the partner icon to its head sprite 1.2s from now, the same time the entry slide
	/// takes. _tempInfo must already have been set by a partner entry.
	/// </summary>
	public void DoChangePartnerIcon()
	{
		// Invoke finds the method by its name string, so renaming _LateChangePI also requires
		// changing this string.
		Invoke ("_LateChangePI", 1.2f);
	}

	private void _LateChangePI()
	{
		PartnerIcon.spriteName = MainInfo.Instance.GetPartnerHeadIconName(_tempInfo.id);
		Debug.Log (PartnerIcon.spriteName);
	}

}
