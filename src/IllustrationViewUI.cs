/*
 * Shows the detail view for one NPC, chosen by the form value that IllustrationUI passes. It
 * displays the NPC's localized name and description. It also shows either a scrollable row of hero
 * Spine models (value 0) or a single model in NPCCH. Init builds the row once, with one NPCCH
 * clone per entry of kind 1 or 3. On Appear, SetInfo fills the text and SetSpine runs after the
 * fade-in. The scroll view's centering callback, GetCenterHero, rewrites the text as the player
 * scrolls.
 */
using System;
using System.Collections.Generic;
using MEC;
using Spine.Unity;
using UnityEngine;

public class IllustrationViewUI : BaseForm
{
	[SerializeField]
	private GameObject BG2;

	[SerializeField]
	private GameObject ScrollView;

	[SerializeField]
	private GameObject NPCCH;

	[SerializeField]
	private UILabel Name;

	[SerializeField]
	private UILabel Doc;

	[SerializeField]
	private UILabel[] LabelArray;

	[SerializeField]
	private GameObject MainCam;

	private List<baseNpc> NPCData;

	private List<GameObject> HeroSpines;

	private E_GemType _gemType;

	private void Start()
	{
		Timing.RunCoroutine(Init());
	}

	/// <summary>
	/// Polls every 0.2 s until UIManager is ready, because the game data is read only after that;
	/// then it hides the form.
	/// </summary>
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
		NPCData = DataManager_Super.Instance.GetGameData<baseNpc>();
		HeroSpines = new List<GameObject>();
		GameObject Obj = null;
		string _path = string.Empty;
		int tempIdx = 0;
		for (int i = 0; i < NPCData.Count; i++)
		{
			baseNpc baseNpc = NPCData[i];
			if (baseNpc.kind != 1)
			{
				baseNpc = NPCData[i];
				if (baseNpc.kind != 3)
				{
					continue;
				}
			}
			// Each clone sits at x = i and is named "Hero" plus its two-digit data index, which
			// GetCenterHero parses back. Every clone uses entry 0's skeleton. tempIdx counts
			// clones only and picks the skin skeleton[2 + tempIdx], the sorting order tempIdx + 1
			// and the idle animation. For example, the third qualifying entry gets skin
			// skeleton[4] and sorting order 3.
			Obj = UnityEngine.Object.Instantiate(NPCCH);
			Obj.transform.parent = ScrollView.transform;
			Obj.transform.localScale = new Vector3(20f, 20f, 1f);
			Obj.transform.localPosition = new Vector3(i, 0f);
			Obj.transform.name = "Hero" + i.ToString("D2");
			_path = $"{"SpineModules/Hero/"}{NPCData[0].skeleton[0]}/{NPCData[0].skeleton[1]}_SkeletonData";
			SkeletonDataAsset skeletonDataAsset = Resources.Load<SkeletonDataAsset>(_path);
			Obj.GetComponent<SKAnimController>().SetSkeleton(skeletonDataAsset, NPCData[0].skeleton[2 + tempIdx], 5);
			Obj.GetComponent<SKAnimController>().GetComponent<MeshRenderer>().sortingOrder = tempIdx + 1;
			Obj.GetComponent<SKAnimController>().SetAnim(HeroIdleName(tempIdx), true, 1f, null);
			HeroSpines.Add(Obj);
			tempIdx++;
		}
		ScrollView.GetComponent<UICenterOnChild>().onCenter = GetCenterHero;
		IsInit = true;
		base.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Clone positions 0–8 map to summon types in a fixed order, and position 8 appends "_Index".
	/// From position 9 on, the result is empty.
	/// </summary>
	private string HeroIdleName(int _idx)
	{
		switch (_idx)
		{
		case 0:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.None);
		case 1:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Cat);
		case 2:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Pig);
		case 3:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Dodo);
		case 4:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Dog);
		case 5:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Bird);
		case 6:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Bear);
		case 7:
			return MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Ape);
		case 8:
			return $"{MainInfo.Instance.GetSummonHeroIdle(E_SummonType.Cat2)}_Index";
		default:
			return string.Empty;
		}
	}

	public override void Appear()
	{
		if (!IsShow)
		{
			Timing.RunCoroutine(CheckToAppear());
		}
	}

	/// <summary>
	/// NPCCH is both the template for Init's clones and the single-model display, so it and the row
	/// are hidden before the fade. SetSpine reveals the right one afterwards. IsShow only blocks
	/// overlapping transitions.
	/// </summary>
	private IEnumerator<float> CheckToAppear()
	{
		IsShow = true;
		base.gameObject.SetActive(true);
		BG2.SetActive(false);
		ScrollView.SetActive(false);
		NPCCH.SetActive(false);
		SetLang();
		base.GetComponent<TweenAlpha>().PlayForward();
		while (base.GetComponent<TweenAlpha>().isActiveAndEnabled)
		{
			yield return Timing.WaitForSeconds(0.05f);
			if (base.GetComponent<TweenAlpha>().value >= 0.2f)
			{
				UIManager.Instance.ScreenBlurEffect.SetActive(true);
			}
		}
		SetSpine();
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
		base.GetComponent<TweenAlpha>().PlayReverse();
		BG2.SetActive(false);
		ScrollView.SetActive(false);
		NPCCH.SetActive(false);
		while (base.GetComponent<TweenAlpha>().isActiveAndEnabled)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		base.gameObject.SetActive(false);
		IsShow = false;
	}

	public override void SetLang()
	{
		SetInfo();
	}

	/// <summary>
	/// Decodes IllustrationUI's slot number. Values 20, 21 and 22 all select data index 20, with a
	/// Small, Medium or Large _gemType, and values above 22 drop by 3; for example, 25 becomes
	/// index 22. Kind 2 takes name[3], the 130000 entry takes the name index for _gemType, and the
	/// rest take name[0].
	/// </summary>
	public override void SetInfo()
	{
		int num = (int)FormVal[0];
		if (num >= 20)
		{
			if (num.Equals(20))
			{
				_gemType = E_GemType.Small;
			}
			else if (num.Equals(21))
			{
				num = 20;
				_gemType = E_GemType.Medium;
			}
			else if (num.Equals(22))
			{
				num = 20;
				_gemType = E_GemType.Large;
			}
			else
			{
				num -= 3;
			}
		}
		baseNpc baseNpc = NPCData[num];
		int kind = baseNpc.kind;
		if (kind != 2)
		{
			int num2 = 0;
			baseNpc baseNpc2 = NPCData[num];
			num2 = (baseNpc2.id.Equals(130000) ? MainInfo.Instance.GetGemTypeNameIdx(_gemType) : 0);
			Name.text = MainInfo.GetLang(NPCData[num].name[num2]);
		}
		else
		{
			UILabel name = Name;
			baseNpc baseNpc3 = NPCData[num];
			name.text = MainInfo.GetLang(baseNpc3.name[3]);
		}
		Doc.text = MainInfo.GetLang(NPCData[num].info);
	}

	private void SetSpine()
	{
		int num = (int)FormVal[0];
		string text = string.Empty;
		// Value 0 shows the hero row. The panel position, clip offset and any SpringPanel target
		// are reset to x = 0, so the row opens at the first hero.
		if (num == 0)
		{
			BG2.SetActive(true);
			ScrollView.SetActive(true);
			NPCCH.SetActive(false);
			ScrollView.transform.localPosition = new Vector3(0f, ScrollView.transform.localPosition.y);
			ScrollView.GetComponent<UIPanel>().clipOffset = new Vector2(0f, 0f);
			SpringPanel component = ScrollView.GetComponent<SpringPanel>();
			if (component != null)
			{
				component.target = new Vector3(0f, ScrollView.transform.localPosition.y);
			}
			Name.text = MainInfo.GetLang(NPCData[0].name[0]);
			Doc.text = MainInfo.GetLang(NPCData[0].info);
			int num2 = 0;
			Spine.Skeleton skeleton = null;
			int num3 = 0;
			baseNpc baseNpc;
			// Uses the same kind 1 or 3 filter as Init, so num2 walks HeroSpines in order. Heroes
			// missing from the saved illustration ids are tinted black; the others are tinted
			// white.
			while (num3 < NPCData.Count)
			{
				baseNpc = NPCData[num3];
				if (baseNpc.kind != 1 && NPCData[num3].kind != 3)
				{
					num3++;
					continue;
				}
				skeleton = HeroSpines[num2].GetComponent<SkeletonAnimation>().skeleton;
				if (PlayerSave.Instance.Info.illustration.FindIndex((int X) => X == NPCData[num3].id) == -1)
				{
					skeleton.SetColor(Color.black);
				}
				else
				{
					skeleton.SetColor(Color.white);
				}
				num2++;
				num3++;
			}
			ScrollView.GetComponent<UIWrapContent>().SortBasedOnScrollMovement();
		}
		else
		{
			// Repeats SetInfo's decoding, because num is local here and must select the same
			// entry.
			if (num >= 20)
			{
				if (num.Equals(20))
				{
					_gemType = E_GemType.Small;
				}
				else if (num.Equals(21))
				{
					num = 20;
					_gemType = E_GemType.Medium;
				}
				else if (num.Equals(22))
				{
					num = 20;
					_gemType = E_GemType.Large;
				}
				else
				{
					num -= 3;
				}
			}
			BG2.SetActive(false);
			ScrollView.SetActive(false);
			NPCCH.SetActive(true);
			baseNpc baseNpc2 = NPCData[num];
			int kind = baseNpc2.kind;
			// Kinds 1 and 2 load from the Hero folder. Kind 4 loads from Monster, except the four
			// listed ids, which also use Hero. Any other kind leaves the path empty.
			if (kind != 1)
			{
				if (kind != 2)
				{
					if (kind == 4)
					{
						string text2 = "SpineModules/Monster/";
						baseNpc baseNpc3 = NPCData[num];
						switch (baseNpc3.id)
						{
						case 139006:
						case 139007:
						case 139009:
						case 132200:
							text2 = "SpineModules/Hero/";
							break;
						}
						text = $"{text2}{NPCData[num].skeleton[0]}/{NPCData[num].skeleton[1]}_SkeletonData";
					}
				}
				else
				{
					text = $"{"SpineModules/Hero/"}{NPCData[num].skeleton[0]}/{NPCData[num].skeleton[1]}_SkeletonData";
				}
			}
			else
			{
				text = $"{"SpineModules/Hero/"}{NPCData[num].skeleton[0]}/{NPCData[num].skeleton[1]}_SkeletonData";
			}
			SkeletonDataAsset skeletonDataAsset = Resources.Load<SkeletonDataAsset>(text);
			int skinIdx = 0;
			baseNpc baseNpc4 = NPCData[num];
			// Skin slot 2 is the default; the 130000 entry takes its skin from the _gemType set
			// just above.
			skinIdx = ((!baseNpc4.id.Equals(130000)) ? 2 : MainInfo.Instance.GetGemTypeSkinIdx(_gemType));
			NPCCH.GetComponent<SKAnimController>().SetSkeleton(skeletonDataAsset, NPCData[num].skeleton[skinIdx], 5);
			NPCCH.GetComponent<SKAnimController>().SetAnim("Idle", true, 1f, null);
		}
	}

	public void ClostBtn()
	{
		UIManager.Instance.AppearForm(FormType.IllustrationUI, AppearType.CloseNowUI);
	}

	/// <summary>
	/// Reads characters 4–5 of a "HeroNN" name, which holds for indexes 0–99. Index 0 shows name[0]
	/// and the others show name[3].
	/// </summary>
	private void GetCenterHero(GameObject _centeredItem)
	{
		int num = int.Parse(_centeredItem.transform.name.Substring(4, 2));
		if (num != 0)
		{
			Name.text = MainInfo.GetLang(NPCData[num].name[3]);
		}
		else
		{
			Name.text = MainInfo.GetLang(NPCData[num].name[0]);
		}
		Doc.text = MainInfo.GetLang(NPCData[num].info);
	}

	public bool IsIgnored(int _npcId)
	{
		switch (_npcId)
		{
		case 120001:
		case 120002:
			return true;
		default:
			return false;
		}
	}
}
