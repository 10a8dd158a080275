/*
 * Animates collected crystals flying to a counter, adds their amount to the player save and
 * refreshes the crystal label with a short shine. RunCrystalAnim chooses a start root and target
 * from _rootKind, starts BattleManager's curve animation with the crystal prefab and plays a sound
 * at once. The curve's finish callback adds the amount and triggers the shine. The shine flag and
 * counter are shared by ExpShinePort and the ExpShine coroutine, so repeated gains extend one
 * shine instead of stacking several.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MEC;

public class CrystalController : MonoBehaviour {

	private Transform MainRoot;
	private Transform OfflineResourcesRoot;
	private GameObject CrystalPrefab;
	private GameObject MainTarget;
	private GameObject OfflineResourcesTarget;
	private TweenAlpha CrystalShineTween;
	private UILabel CrystalLabel;
	private Transform GoblinCrystalRoot;
	private Transform GoblinCrystalTarget;

	private Transform MoveTarget;
	/// <summary>
	/// True while an ExpShine chain is running. CrystalShine counts that chain's 0.1s steps and is
	/// reset to 0 by every new shine request.
	/// </summary>
	private bool IsCrystalShining = false;
	private int CrystalShine = 0;
	public bool Break;

	private CS_SEPlayer SEPlayer;

	public Transform EnemyCreateRoot { get { return MainRoot; } }
	public GameObject CrystalPic { get { return CrystalPrefab; } }
	public Transform CrystalRoot { get { return MainTarget.transform; } }
	void Awake ()
	{
		MainRoot = transform.GetTypeInChildren<Transform> ("Exp");
		OfflineResourcesRoot = transform.GetTypeInChildren<Transform>("OfflineResources");
		CrystalPrefab = transform.GetTypeInChildren<Transform> ("expPrfb").gameObject;
		MainTarget = MainRoot.GetTypeInChildren<Transform> ("ExpSprite").gameObject;
		OfflineResourcesTarget = OfflineResourcesRoot.GetTypeInChildren<Transform>("ExpSprite").gameObject;
		CrystalShineTween = MainTarget.transform.GetTypeInChildren<TweenAlpha> ("ExpShine");
		CrystalLabel = GetComponent<UILabel> ();
		GoblinCrystalRoot = GameObject.Find("GoblinCrystalRoot").transform;
		GoblinCrystalTarget = GameObject.Find("GoblinCrystalTarget").transform;

		SEPlayer = GetComponent<CS_SEPlayer>();
	}

	/// <summary>
	/// _crystalCount is how many sprites fly; _crystalAmount is what is added to the save when they
	/// land. Kind 0 flies into the main counter and 1 into the offline-resources counter. Kinds 2
	/// and 3 both start from the goblin root placed at local (0,-230,0) and land on a goblin target
	/// moved to the main counter's world position.
	/// </summary>
	public void RunCrystalAnim(int _crystalCount, SuperBigNum _crystalAmount, int _rootKind = 0)
	{
		Transform _root = null, _target = null;
		switch(_rootKind)
		{
			case 0:
				_root = MainRoot;
				_target = MainTarget.transform;
				break;
			case 1:
				_root = OfflineResourcesRoot;
				_target = OfflineResourcesTarget.transform;
				break;
			case 2:
				GoblinCrystalRoot.localPosition = new Vector3(0, -230, 0);
				_root = GoblinCrystalRoot;
				GoblinCrystalTarget.position = MainTarget.transform.position;
				_target = GoblinCrystalTarget;
				break;
			case 3:
				GoblinCrystalRoot.localPosition = new Vector3(0, -230, 0);
				_root = GoblinCrystalRoot;
				GoblinCrystalTarget.position = MainTarget.transform.position;
				_target = GoblinCrystalTarget;
				break;
		}

		BattleManager.Instance.StartCurveAnim (
			CrystalPrefab, 1, _crystalCount, _root, _target, () => OnCurveFinished(_crystalAmount));

		// The sound plays when the crystals start flying, not when they land.
		SEPlayer.SEPlayOneShot(0, 1.0f);
	}

	private void OnCurveFinished(SuperBigNum _exp)
	{
		UpdateCrystal (_exp);
		ExpShinePort ();
	}

	public void ExpShinePort()
	{
		if (IsCrystalShining == false)
		{
			// Only a new shine restarts the alpha tween. During a running shine, the counter reset
			// below just extends it.
			CrystalShineTween.ResetToBeginning ();
			CrystalShineTween.PlayForward ();
			IsCrystalShining = true;
			Timing.RunCoroutine (ExpShine());
		}
		CrystalShine = 0;
	}

	/// <summary>
	/// Reruns itself every 0.1s until the counter reaches 3. From a reset this takes four waits, so
	/// the flag clears about 0.4s after the last ExpShinePort call.
	/// </summary>
	private IEnumerator<float> ExpShine()
	{
		yield return Timing.WaitForSeconds(0.1f);
		if (CrystalShine < 3)
		{
			CrystalShine++;
			Timing.RunCoroutine (ExpShine ());
		}
		else
		{
			IsCrystalShining = false;
		}
		yield break;
	}

	private void UpdateCrystal(SuperBigNum _exp)
	{
		var _lvInfo = PlayerSave.Instance.AddCrystal (_exp);

		// The label shows whatever AddCrystal returns, turned to text, not _exp itself.
		CrystalLabel.text = _lvInfo.ToString();
	}

	/// <summary>
	/// Sets the label text without touching the save, then shines.
	/// </summary>
	public void UpdateCrystalLabel(string _expString)
	{
		CrystalLabel.text = _expString;
		ExpShinePort ();
	}

}
