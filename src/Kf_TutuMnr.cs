/*
 * Shows a Spine character with a random speech bubble under "UI Root" once the save holds flag
 * 301040. UnlockTutu adds the component, or reruns Start on the stored instance. Start keeps the
 * instance as Mnr if the flag is set and destroys it otherwise. OneRn and Rpt then loop: a Show,
 * Idle, Back cycle, then a 30-second wait, repeated.
 */
using Newtonsoft.Json;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class Kf_TutuMnr : MonoBehaviour
{
	static Kf_TutuMnr Mnr;
	const string TutuSwitchKey = "TutuSwitchOpen";
	SkeletonAnimation Sk;
	GameObject Tok;
	UIWidget BubbleWidget;
	TweenScale BubbleTween;
	UILabel BubbleContent;
	public static void UnlockTutu()
	{
		if (!Mnr)
			GameObject.Find("UI Root").AddComponent<Kf_TutuMnr>();
		else
			Mnr.Start();
	}
	public static bool TutuSwitchOpen
	{
		// An absent key reads as 0, so only a stored 1 counts as on; off is stored as 2.
		get { return PlayerPrefs.GetInt(TutuSwitchKey) == 1; }
		set { PlayerPrefs.SetInt(TutuSwitchKey, value ? 1 : 2); }
	}
	public static bool HasTutu => PlayerSave.Instance.ContainsFlag(301040);
	void Start()
	{
		if (HasTutu)
		{
			ActTu();
			Mnr = this;
		}
		else
			Destroy(this);
	}
	void ActTu()
	{
		if (!PlayerPrefs.HasKey(TutuSwitchKey))
			TutuSwitchOpen = true;
		if (Sk == null)
		{
			var dataAsset = Resources.Load<SkeletonDataAsset>(string.Format("{0}{1}/{2}_SkeletonData",
				ResourcePath.Skeleton_Hero, "Hero_Tutu", "Tutu"));
			Sk = SkeletonAnimation.KF_NwSkaObj(dataAsset, "Tutu", 7, 0);
			Resources.UnloadAsset(dataAsset);
		}
		var skT = Sk.transform;
		skT.position = new Vector3(-17.75f, 9.82f);
		skT.localScale = new Vector3(0.6f, 0.6f, 1);
		Tok = Tok ? Tok : Instantiate(Resources.Load<GameObject>("KF/Talk_Panel"));
		var tokT = Tok.transform;
		tokT.parent = transform;
		tokT.localPosition = Vector3.zero;
		tokT.localScale = Vector3.one;
		BubbleWidget = tokT.Find("BubbleWidget").GetComponent<UIWidget>();
		BubbleTween = BubbleWidget.GetComponent<TweenScale>();
		BubbleContent = BubbleWidget.GetComponentInChildren<UILabel>();
		BubbleWidget.transform.localScale = Vector3.zero;
		BubbleTween.ResetToBeginning();
		// Stops a pending wait so that rerunning ActTu does not start a second loop. Starting Rpt
		// by its string name elsewhere is what lets it be stopped by name here.
		StopCoroutine("Rpt");
		Sk.gameObject.SetActive(TutuSwitchOpen);
		OneRn();
	}
	void OneRn()
	{
		if (TutuSwitchOpen)
		{
			// Each Complete handler starts the next stage, so the cycle moves on only when the
			// current animation ends.
			Sk.state.SetAnimation(0, "Show", false).Complete += e =>
			{
				Tok.SetActive(true);
				// Range excludes 20, so the keys run from rabbit_00001 to rabbit_00019.
				var text = MainInfo.GetLang("rabbit_000" + UnityEngine.Random.Range(1, 20).ToString("D2"));
				MainInfo.ReplaceSymbols(ref text);
				BubbleContent.text = text;
				BubbleTween.PlayForward();
				Sk.state.SetAnimation(0, "Idle", false).Complete += e1 =>
				{
					BubbleTween.PlayReverse();
					Sk.state.SetAnimation(0, "Back", false).Complete += e2 =>
					{
						BubbleTween.ResetToBeginning();
						BubbleWidget.transform.localScale = Vector3.zero;
						Tok.SetActive(false);
						Sk.gameObject.SetActive(false);
						StartCoroutine("Rpt");
					};
				};
			};
		}
		else
			StartCoroutine("Rpt");
	}
	System.Collections.IEnumerator Rpt()
	{
		yield return new WaitForSeconds(30f);
		Sk.gameObject.SetActive(TutuSwitchOpen);
		OneRn();
	}
}
