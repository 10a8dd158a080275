/*
 * Confirmation form for loading a cloud save. It lists the save time, round, gold, talent points
 * and distance of the PlayerInfo passed as FormVal[0]. On confirm it changes to the battle scene
 * and replaces the live save data with that PlayerInfo. Awake looks up every label by its exact
 * child name, so renaming a child breaks the lookup. Init waits for UIManager and then hides the
 * form.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class Msg_CloudLoad : BaseForm
{
	private UILabel TitleText;

	private UILabel Description_0;

	private UILabel SubDescription_0;

	private UILabel Description_1;

	private UILabel SubDescription_1;

	private UILabel Description_2;

	private UILabel SubDescription_2;

	private UILabel Description_3;

	private UILabel SubDescription_3;

	private UILabel Description_4;

	private UILabel SubDescription_4;

	private UILabel Ask;

	private TweenAlpha TweenA;

	private void Awake()
	{
		TitleText = base.transform.Find("Title").GetComponent<UILabel>();
		Description_0 = base.transform.Find("Description").GetComponent<UILabel>();
		SubDescription_0 = base.transform.Find("SubDescription").GetComponent<UILabel>();
		Description_1 = base.transform.Find("Description (1)").GetComponent<UILabel>();
		SubDescription_1 = base.transform.Find("SubDescription (1)").GetComponent<UILabel>();
		Description_2 = base.transform.Find("Description (2)").GetComponent<UILabel>();
		SubDescription_2 = base.transform.Find("SubDescription (2)").GetComponent<UILabel>();
		Description_3 = base.transform.Find("Description (3)").GetComponent<UILabel>();
		SubDescription_3 = base.transform.Find("SubDescription (3)").GetComponent<UILabel>();
		Description_4 = base.transform.Find("Description (4)").GetComponent<UILabel>();
		SubDescription_4 = base.transform.Find("SubDescription (4)").GetComponent<UILabel>();
		Ask = base.transform.Find("Ask").GetComponent<UILabel>();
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
	/// The blur turns on at once, and the fade is polled every 0.02 s. IsShow blocks overlapping
	/// Appear and DisAppear calls until the tween stops.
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

	/// <summary>
	/// Fixed headings come from language keys, and rows 2 and 3 each join two keys. SetInfo then
	/// fills the value labels.
	/// </summary>
	public override void SetLang()
	{
		TitleText.text = MainInfo.GetLang("ui_005002");
		Description_0.text = MainInfo.GetLang("ui_005003");
		Description_1.text = MainInfo.GetLang("ui_004017");
		Description_2.text = $"{MainInfo.GetLang("common_001002")}{MainInfo.GetLang("common_001005")}";
		Description_3.text = $"{MainInfo.GetLang("common_001003")}{MainInfo.GetLang("common_001005")}";
		Description_4.text = MainInfo.GetLang("ui_005004");
		Ask.text = MainInfo.GetLang("msg_000022");
		SetInfo();
	}

	/// <summary>
	/// Does nothing when FormVal or its first value is null. The time shows as year/month/day with
	/// a 24-hour clock. The distance line shows miles over the Distance achievement value, for
	/// example "12 / 300 km".
	/// </summary>
	public override void SetInfo()
	{
		if (FormVal != null && FormVal[0] != null)
		{
			PlayerInfo playerInfo = (PlayerInfo)FormVal[0];
			SubDescription_0.text = playerInfo.LastCloudSaveTime.ToString("yyyy/MM/dd HH:mm:ss");
			SubDescription_1.text = playerInfo.round.ToString();
			SubDescription_2.text = playerInfo.gold.ToString();
			SubDescription_3.text = playerInfo.talentPoint.ToString();
			SubDescription_4.text = $"{playerInfo.miles} / {playerInfo.achieve[(int)AchieveEnum.Distance].val.ToStringForever()} km";
		}
	}

	/// <summary>
	/// Requests the scene change first and then swaps PlayerSave's Info for the loaded PlayerInfo.
	/// Without a form value, nothing happens.
	/// </summary>
	public void Comfirm()
	{
		if (FormVal != null && FormVal[0] != null)
		{
			MainManager.Instance.ChangeScene(E_Scene.Battle);
			PlayerSave.Instance.Info = (PlayerInfo)FormVal[0];
		}
	}
}
