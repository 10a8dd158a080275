/*
 * Confirmation form for saving to the cloud. It shows a localized title and message and fades in
 * with the screen blur. On confirm it starts MainManager's cloud save and closes the current form.
 * Awake finds the labels by child name, and Init waits for UIManager before hiding the form.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class Msg_CloudSave : BaseForm
{
	private UILabel TitleText;

	private UILabel Description;

	private TweenAlpha TweenA;

	private void Awake()
	{
		TitleText = base.transform.Find("Title").GetComponent<UILabel>();
		Description = base.transform.Find("Description").GetComponent<UILabel>();
		TweenA = base.GetComponent<TweenAlpha>();
	}

	private void Start()
	{
		Timing.RunCoroutine(Init());
	}

	private IEnumerator<float> Init()
	{
		IsInit = false;
		while (UIManager.Instance == null)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		while (!UIManager.Instance.IsInit)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		IsInit = true;
		base.gameObject.SetActive(false);
		yield break;
	}

	public override void Appear()
	{
		if (!IsShow)
		{
			Timing.RunCoroutine(CheckToAppear());
		}
	}

	/// <summary>
	/// IsShow is cleared when the fade ends, so it only blocks overlapping transitions.
	/// </summary>
	private IEnumerator<float> CheckToAppear()
	{
		IsShow = true;
		base.gameObject.SetActive(true);
		SetLang();
		TweenA.PlayForward();
		UIManager.Instance.ScreenBlurEffect.SetActive(true);
		while (TweenA.isActiveAndEnabled)
		{
			yield return Timing.WaitForSeconds(0.02f);
		}
		IsShow = false;
	}

	public override void DisAppear()
	{
		if (!IsShow)
		{
			Timing.RunCoroutine(CheckToDisAppear());
		}
	}

	private IEnumerator<float> CheckToDisAppear()
	{
		IsShow = true;
		UIManager.Instance.ScreenBlurEffect.SetActive(false);
		TweenA.PlayReverse();
		while (TweenA.isActiveAndEnabled)
		{
			yield return Timing.WaitForSeconds(0.02f);
		}
		base.gameObject.SetActive(false);
		IsShow = false;
	}

	public override void SetLang()
	{
		TitleText.text = MainInfo.GetLang("ui_005001");
		Description.text = MainInfo.GetLang("msg_000021");
	}

	/// <summary>
	/// The save request is issued before CloseForm runs.
	/// </summary>
	public void Comfirm()
	{
		MainManager.Instance.Cloud_SaveGameData(true);
		UIManager.Instance.CloseForm();
	}
}
