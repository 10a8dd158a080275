/*
 * Drives the summon detail panel: Init waits for UIManager, loads the table data and a skeleton
 * asset per NPC, then hides the panel. Appear and DisAppear run coroutines that fade the panel
 * with its TweenAlpha and copy that alpha onto the character skeleton, with IsShow blocking
 * overlapping transitions. SetLang fills static labels and calls SetInfo, which reads FormVal[0]
 * as the summon index: a negative index shows the Tutu entry, otherwise character data. Locked
 * entries rebuild precondition widgets via CreatePrecondition, CheckPrecondition and LineSet;
 * unlocked ones fill timing labels and skill rows via SetSkill, and LevelUpBtn spends crystals and
 * re-runs SetInfo.
 */
using MEC;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SummonInfoUI : BaseForm
{
	[SerializeField]
	private GameObject Logo;

	[SerializeField]
	private GameObject SummonName;

	[SerializeField]
	private GameObject SummonCH;

	/// <summary>
	/// Template widgets cloned per precondition: element 0 serves the numeric kinds and is also the
	/// parent of every clone, element 1 the character-name kinds 8 and 17, element 2 kinds 18 and
	/// 19. Their local positions also place clones in the one- and three-item layouts.
	/// </summary>
	[SerializeField]
	private GameObject[] EX_Precondition;

	[SerializeField]
	private GameObject Precondition;

	[SerializeField]
	private GameObject Line1;

	[SerializeField]
	private GameObject Line2;

	[SerializeField]
	private GameObject Time;

	/// <summary>
	/// Element 0 shows the effect duration, element 1 the cooldown; both are filled only for
	/// unlocked summons.
	/// </summary>
	[SerializeField]
	private GameObject[] Times;

	[SerializeField]
	private GameObject Skill;

	/// <summary>
	/// One row per entry of the character's skill_id array, matched by position.
	/// </summary>
	[SerializeField]
	private GameObject[] Skills;

	/// <summary>
	/// Three labels whose texts SetLang sets on every appearance.
	/// </summary>
	[SerializeField]
	private UILabel[] LabelArray;

	private Transform MoneyHUD;

	private UILabel MoneyLeft;

	[SerializeField]
	private GameObject MainCam;

	/// <summary>
	/// Kind-3 subsets indexed by the summon index from FormVal[0], so CharacterData[i] and
	/// NpcData[i] must describe the same summon; the All* lists serve name lookups across every
	/// row.
	/// </summary>
	private List<baseCharacter> CharacterData;

	private List<baseCharacter> AllCharacterData;

	private List<baseNpc> NpcData;

	private List<baseNpc> AllNpcData;

	private List<baseJourney> JourneyData;

	private List<baseJourneyPrecondition> JourneyPreconditionData;

	private List<baseSkill> SkillData;

	private List<baseSkillValue> SkillValueData;

	/// <summary>
	/// Filled in Init in NpcData order, so SkeletonList[i] belongs to NpcData[i].
	/// </summary>
	private List<SkeletonDataAsset> SkeletonList;

	/// <summary>
	/// Parallel lists: each created precondition widget and whether its condition was met, rebuilt
	/// together on every SetInfo that shows preconditions.
	/// </summary>
	private List<GameObject> PreconditionList;

	private List<bool> PreconditionSaveList;

	private void Start()
	{
		Timing.RunCoroutine(Init());
	}

	private IEnumerator<float> Init()
	{
		IsInit = false;
		// Polls every 0.2 s; nothing below runs until UIManager exists and reports IsInit, so the
		// data reads happen only after that.
		while (UIManager.Instance == null)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		while (!UIManager.Instance.IsInit)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}
		CharacterData = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", 3);
		AllCharacterData = DataManager_Super.Instance.GetGameData<baseCharacter>();
		NpcData = DataManager_Super.Instance.GetGameDataGroupByKey<baseNpc>("kind", 3);
		AllNpcData = DataManager_Super.Instance.GetGameData<baseNpc>();
		SkillData = DataManager_Super.Instance.GetGameData<baseSkill>();
		SkillValueData = DataManager_Super.Instance.GetGameData<baseSkillValue>();
		SkeletonList = new List<SkeletonDataAsset>();
		PreconditionList = new List<GameObject>();
		PreconditionSaveList = new List<bool>();
		MoneyHUD = base.transform.Find("MoneyHUD");
		MoneyLeft = MoneyHUD.GetComponentInChildren<UILabel>();
		string path = string.Empty;
		SkeletonDataAsset skeletonData = null;
		for (int i = 0; i < NpcData.Count; i++)
		{
			// With pic {"A","B"} the path is "SpineModules/CHPic/A/B_SkeletonData"; the result is
			// added even when null so indices stay aligned with NpcData.
			path = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/CHPic/", NpcData[i].pic[0], NpcData[i].pic[1]);
			skeletonData = Resources.Load<SkeletonDataAsset>(path);
			SkeletonList.Add(skeletonData);
		}
		JourneyData = DataManager_Super.Instance.GetGameData<baseJourney>();
		JourneyPreconditionData = DataManager_Super.Instance.GetGameData<baseJourneyPrecondition>();
		SummonCH.SetActive(false);
		// IsInit is raised before the object is deactivated, leaving the panel hidden until
		// Appear.
		IsInit = true;
		base.gameObject.SetActive(false);
	}

	public override void Appear()
	{
		// IsShow stays true for the whole fade, so calls during either transition are ignored.
		if (!IsShow)
		{
			Timing.RunCoroutine(CheckToAppear());
		}
	}

	private IEnumerator<float> CheckToAppear()
	{
		IsShow = true;
		base.gameObject.SetActive(true);
		SetLang();
		base.GetComponent<TweenAlpha>().PlayForward();
		// The skeleton is taken before SummonCH is activated, so SetInfo (via SetLang) has already
		// chosen the skeleton while SummonCH was still inactive.
		Skeleton _SummonIdol = SummonCH.GetComponent<SkeletonAnimation>().skeleton;
		SummonCH.SetActive(true);
		SummonCH.GetComponent<SKAnimController>().SetAnim("00_Idle", true, 1f);
		UIManager.Instance.ScreenBlurEffect.SetActive(true);
		// The tween stays enabled while playing; every 0.02 s its current value is copied to the
		// skeleton alpha so the character fades with the panel.
		while (base.GetComponent<TweenAlpha>().isActiveAndEnabled)
		{
			_SummonIdol.a = base.GetComponent<TweenAlpha>().value;
			yield return Timing.WaitForSeconds(0.02f);
		}
		// Pins alpha to fully opaque in case the last sampled value fell short.
		_SummonIdol.a = 1f;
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
		// Blur goes off immediately, while the panel and character fade out over the reversed
		// tween.
		UIManager.Instance.ScreenBlurEffect.SetActive(false);
		base.GetComponent<TweenAlpha>().PlayReverse();
		Skeleton _SummonIdol = SummonCH.GetComponent<SkeletonAnimation>().skeleton;
		while (base.GetComponent<TweenAlpha>().isActiveAndEnabled)
		{
			_SummonIdol.a = base.GetComponent<TweenAlpha>().value;
			yield return Timing.WaitForSeconds(0.02f);
		}
		// Forces full transparency before SummonCH and the panel are deactivated.
		_SummonIdol.a = 0f;
		SummonCH.SetActive(false);
		base.gameObject.SetActive(false);
		IsShow = false;
	}

	public override void SetLang()
	{
		LabelArray[0].text = MainInfo.GetLang("common_000033");
		LabelArray[1].text = MainInfo.GetLang("common_000031");
		LabelArray[2].text = MainInfo.GetLang("common_000032");
		// Calling SetInfo here means every Appear re-renders the content for the current FormVal.
		SetInfo();
	}

	public override void SetInfo()
	{
		// A negative index selects the Tutu entry; any other value indexes CharacterData, NpcData
		// and SkeletonList.
		int Obj = (int)FormVal[0];
		if (Obj < 0)
		{
			GetComponent<UISprite>().color = new Color(0.8f, 0.2f, 0.3f);
			Logo.SetActive(false);
			// The skeleton is replaced only while SummonCH is inactive, so refreshes during
			// display keep the current model.
			if (!SummonCH.activeSelf)
			{
				SkeletonDataAsset skeletonDataAsset = Resources.Load<SkeletonDataAsset>(string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/CHPic/", "CH_Tutu", "CH_Tutu"));
				SummonCH.GetComponent<SKAnimController>().SetSkeleton(skeletonDataAsset, "CH_Tutu", 5);
				Resources.UnloadAsset(skeletonDataAsset);
			}
			SummonName.GetComponent<UILabel>().text = MainInfo.GetLang("npc_002009");
			Time.SetActive(false);
			Skill.SetActive(false);
			// Without Tutu the panel lists the preconditions of the journey with the fixed id
			// below.
			if (!Kf_TutuMnr.HasTutu)
			{
				SummonCH.transform.localPosition = new Vector3(0f, -300f);
				Precondition.SetActive(true);
				int tempVal1 = 301040;
				baseJourney baseJourney = default(baseJourney);
				baseJourney tempJourney = baseJourney;
				baseJourneyPrecondition baseJourneyPrecondition = default(baseJourneyPrecondition);
				tempJourney = JourneyData.Find((baseJourney X) => X.id == tempVal1);
				// tempVal1 is reused as the old widget count; removing index 0 that many times
				// empties the list, since Destroy alone does not remove list entries.
				tempVal1 = PreconditionList.Count;
				for (int i = 0; i < tempVal1; i++)
				{
					UnityEngine.Object.Destroy(PreconditionList[0]);
					PreconditionList.RemoveAt(0);
				}
				PreconditionSaveList.Clear();
				GameObject preconditionObj = null;
				bool isMet = false;
				for (int j = 0; j < tempJourney.precondition.Length; j++)
				{
					baseJourneyPrecondition = JourneyPreconditionData.Find((baseJourneyPrecondition X) => X.id == tempJourney.precondition[j]);
					// Idx is 1-based, and the total count lets CreatePrecondition choose the
					// layout slot.
					preconditionObj = CreatePrecondition(j + 1, tempJourney.precondition.Length, baseJourneyPrecondition);
					isMet = CheckPrecondition(preconditionObj, baseJourneyPrecondition);
					PreconditionList.Add(preconditionObj);
					PreconditionSaveList.Add(isMet);
				}
				LineSet(tempJourney.precondition.Length);
			}
			else
			{
				SummonCH.transform.localPosition = new Vector3(0f, -384f);
				Precondition.SetActive(false);
				GameObject gameObject = base.transform.Find("TutuSwitch").gameObject;
				gameObject.SetActive(true);
				UISprite _TutuSwitchSprite = gameObject.GetComponent<UISprite>();
				// The click handler is attached only once, so repeated SetInfo calls do not stack
				// handlers that would toggle the switch several times per click.
				if (gameObject.GetComponent<KFBtn>() == null)
				{
					gameObject.AddComponent<KFBtn>().onClick = delegate
					{
						Kf_TutuMnr.TutuSwitchOpen = !Kf_TutuMnr.TutuSwitchOpen;
						_TutuSwitchSprite.spriteName = ((!Kf_TutuMnr.TutuSwitchOpen) ? "Btn_OnOff_02" : "Btn_OnOff_01");
					};
				}
				// Sets the sprite for the current state on every refresh, independent of clicks.
				_TutuSwitchSprite.spriteName = ((!Kf_TutuMnr.TutuSwitchOpen) ? "Btn_OnOff_02" : "Btn_OnOff_01");
				GameObject tutuLabelObj = base.transform.Find("TutuLbl").gameObject;
				tutuLabelObj.SetActive(true);
				// Random.Range with ints excludes the upper bound, giving 1 to 19; "D2" pads, so 5
				// yields "rabbit_00005".
				string text = MainInfo.GetLang("rabbit_000" + UnityEngine.Random.Range(1, 20).ToString("D2"));
				MainInfo.ReplaceSymbols(ref text);
				tutuLabelObj.GetComponent<UILabel>().text = text;
			}
		}
		else
		{
			Color color = default(Color);
			baseCharacter baseCharacter = CharacterData[Obj];
			ColorUtility.TryParseHtmlString(baseCharacter.bg_color, out color);
			GetComponent<UISprite>().color = color;
			Logo.SetActive(false);
			// Same guard as the Tutu branch; SkeletonList[Obj] matches NpcData[Obj] by Init order.
			if (!SummonCH.activeSelf)
			{
				SKAnimController component = SummonCH.GetComponent<SKAnimController>();
				SkeletonDataAsset skeletonData = SkeletonList[Obj];
				baseNpc baseNpc = NpcData[Obj];
				component.SetSkeleton(skeletonData, baseNpc.pic[2], 5);
			}
			Transform transform = SummonCH.transform;
			baseCharacter = CharacterData[Obj];
			float x = baseCharacter.site_x;
			baseCharacter character = CharacterData[Obj];
			transform.localPosition = new Vector3(x, character.site_y);
			UILabel nameLabel = SummonName.GetComponent<UILabel>();
			string nameKey = "npc_00200";
			int value = Obj + 1;
			// Obj 2 yields the key "npc_002003".
			nameLabel.text = MainInfo.GetLang(nameKey + value.ToString());
			int tempVal1 = -1;
			baseJourney baseJourney = default(baseJourney);
			baseJourney tempJourney = baseJourney;
			baseJourneyPrecondition baseJourneyPrecondition = default(baseJourneyPrecondition);
			baseJourneyPrecondition tempPrecondition = baseJourneyPrecondition;
			baseSkill baseSkill = default(baseSkill);
			baseSkill tempSkill = baseSkill;
			List<baseSkillValue> list = null;
			// Locked summons show the preconditions of the character's journey_id instead of
			// timings and skills.
			if (PlayerSave.Instance.Info.summonInfo[Obj].isLock)
			{
				Precondition.SetActive(true);
				Time.SetActive(false);
				Skill.SetActive(false);
				baseCharacter = CharacterData[Obj];
				tempVal1 = baseCharacter.journey_id;
				tempJourney = JourneyData.Find((baseJourney X) => X.id == tempVal1);
				tempVal1 = PreconditionList.Count;
				for (int i = 0; i < tempVal1; i++)
				{
					UnityEngine.Object.Destroy(PreconditionList[0]);
					PreconditionList.RemoveAt(0);
				}
				PreconditionSaveList.Clear();
				GameObject preconditionObj = null;
				bool isMet = false;
				for (int j = 0; j < tempJourney.precondition.Length; j++)
				{
					tempPrecondition = JourneyPreconditionData.Find((baseJourneyPrecondition X) => X.id == tempJourney.precondition[j]);
					preconditionObj = CreatePrecondition(j + 1, tempJourney.precondition.Length, tempPrecondition);
					isMet = CheckPrecondition(preconditionObj, tempPrecondition);
					PreconditionList.Add(preconditionObj);
					PreconditionSaveList.Add(isMet);
				}
				LineSet(tempJourney.precondition.Length);
			}
			else
			{
				Precondition.SetActive(false);
				Time.SetActive(true);
				Skill.SetActive(true);
				// Displayed duration is the base effect duration multiplied by the duration buff's
				// plus value.
				Times[0].transform.Find("Val").GetComponent<UILabel>().text = string.Format("{0}s", BattleManager.Instance.SummonLaunchController.EffectDuration * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonEffectDuration));
				float tempVal2 = MainInfo.Instance.Parameter["summon_cooldown_duration"] * (1f - BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonCDTimeReduce, false));
				// Cooldown is base × (1 − reduction); with base 60 and reduction 0.25 it shows
				// 45s, while a reduction of 1 or more would give ≤ 0 and falls back to the base
				// 60s.
				tempVal2 = ((!(tempVal2 <= 0f)) ? tempVal2 : MainInfo.Instance.Parameter["summon_cooldown_duration"]);
				Times[1].transform.Find("Val").GetComponent<UILabel>().text = string.Format("{0}s", tempVal2);
				// Each skill row i uses the summon's saved level skillLv[i] and every skill-value
				// row sharing the skill's skill_value_id.
				for (int i = 0; i < CharacterData[Obj].skill_id.Length; i++)
				{
					int skillId = CharacterData[Obj].skill_id[i];
					tempSkill = SkillData.Find((baseSkill X) => X.id == skillId);
					list = new List<baseSkillValue>();
					int skill_value_id = tempSkill.skill_value_id;
					list = SkillValueData.FindAll((baseSkillValue X) => X.id == skill_value_id);
					SetSkill(Skills[i], PlayerSave.Instance.Info.summonInfo[Obj].skillLv[i], tempSkill, list);
				}
			}
			UpdateMoneyHUD();
			// Hides the Tutu widgets that the negative-index branch may have shown earlier.
			if (Kf_TutuMnr.HasTutu)
			{
				base.transform.Find("TutuLbl").gameObject.SetActive(false);
				base.transform.Find("TutuSwitch").gameObject.SetActive(false);
			}
		}
	}

	private GameObject CreatePrecondition(int Idx, int All, baseJourneyPrecondition JourneyPrecondition)
	{
		GameObject gameObject = null;
		Vector3 vector = Vector3.zero;
		// Position depends on the total count: 1 uses template 1's spot, 2 uses fixed spots at x =
		// ±158, 3 uses template Idx−1's spot; any other count leaves the zero vector.
		switch (All)
		{
		case 1:
			vector = EX_Precondition[1].transform.localPosition;
			break;
		case 2:
			if (Idx == 1)
			{
				vector = new Vector3(-158f, -418.6798f);
			}
			else if (Idx == 2)
			{
				vector = new Vector3(158f, -418.6798f);
			}
			break;
		case 3:
			vector = EX_Precondition[Idx - 1].transform.localPosition;
			break;
		}
		switch (JourneyPrecondition.kind)
		{
		case 0:
			gameObject = UnityEngine.Object.Instantiate(EX_Precondition[0]);
			gameObject.transform.Find("Str1").GetComponent<UILabel>().text = "TEST";
			gameObject.transform.Find("Str2").GetComponent<UILabel>().text = "TEST2";
			break;
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
			gameObject = UnityEngine.Object.Instantiate(EX_Precondition[0]);
			gameObject.transform.Find("Str1").GetComponent<UILabel>().text = JourneyPrecondition.value[0].ToString();
			gameObject.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
			break;
		case 8:
		case 17:
			gameObject = UnityEngine.Object.Instantiate(EX_Precondition[1]);
			// Looks up value[0] as a character id across all characters and shows its first name
			// key, bracketed.
			gameObject.transform.Find("Str1").GetComponent<UILabel>().text = "[" + MainInfo.GetLang(AllCharacterData.Find((baseCharacter X) => X.id == JourneyPrecondition.value[0]).name[0]) + "]";
			gameObject.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
			break;
		case 18:
		case 19:
			gameObject = UnityEngine.Object.Instantiate(EX_Precondition[2]);
			gameObject.transform.Find("Str1").GetComponent<UILabel>().text = JourneyPrecondition.value[0].ToString();
			gameObject.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
			gameObject.transform.Find("km").GetComponent<UILabel>().text = MainInfo.GetLang("common_000014");
			break;
		}
		// Setting transform.parent keeps world scale and position, so local scale and position are
		// reset afterwards to fit the layout.
		gameObject.transform.parent = EX_Precondition[0].transform.parent;
		gameObject.transform.localPosition = vector;
		gameObject.transform.localScale = Vector3.one;
		gameObject.name = "Precondition" + Idx;
		// Clones copy the template's active state, so each is switched on explicitly.
		gameObject.SetActive(true);
		return gameObject;
	}

	private void LineSet(int _length)
	{
		// Separator lines between widgets: one item shows none, two one centered line, three two
		// lines at x = ±103; other counts leave the lines as they were.
		switch (_length)
		{
		case 1:
			Line1.SetActive(false);
			Line2.SetActive(false);
			break;
		case 2:
			Line1.SetActive(true);
			Line2.SetActive(false);
			Line1.transform.localPosition = new Vector3(0f, -419.83f);
			break;
		case 3:
			Line1.SetActive(true);
			Line2.SetActive(true);
			Line1.transform.localPosition = new Vector3(-103f, -419.83f);
			Line2.transform.localPosition = new Vector3(103f, -419.83f);
			break;
		}
	}

	private bool CheckPrecondition(GameObject Obj, baseJourneyPrecondition JourneyPrecondition)
	{
		bool result = false;
		// BattleManager decides whether the condition is met; this method only restyles the widget
		// and passes the result on to PreconditionSaveList.
		result = BattleManager.Instance.CheckPrecondition(JourneyPrecondition);
		UILabel label = null;
		if (result)
		{
			// Only direct children are recolored; labels nested deeper keep their color.
			for (int i = 0; i < Obj.transform.childCount; i++)
			{
				label = null;
				label = Obj.transform.GetChild(i).GetComponent<UILabel>();
				if (label != null)
				{
					label.color = new Color32(byte.MaxValue, 167, 75, byte.MaxValue);
				}
			}
			Obj.transform.Find("Check").GetComponent<UISprite>().spriteName = "UI_OK_02";
		}
		else
		{
			for (int j = 0; j < Obj.transform.childCount; j++)
			{
				label = null;
				label = Obj.transform.GetChild(j).GetComponent<UILabel>();
				if (label != null)
				{
					label.color = new Color32(179, 179, 179, byte.MaxValue);
				}
			}
			Obj.transform.Find("Check").GetComponent<UISprite>().spriteName = "UI_OK_01";
		}
		return result;
	}

	private bool CheckPreconditionVal(int Val, int PreconditionVal, int OP)
	{
		// OP codes map to comparisons of Val against PreconditionVal: 1 <, 2 <=, 3 ==, 4 >=, 5 >,
		// 6 !=; any other code returns false.
		switch (OP)
		{
		case 1:
			if (Val < PreconditionVal)
			{
				return true;
			}
			break;
		case 2:
			if (Val <= PreconditionVal)
			{
				return true;
			}
			break;
		case 3:
			if (Val == PreconditionVal)
			{
				return true;
			}
			break;
		case 4:
			if (Val >= PreconditionVal)
			{
				return true;
			}
			break;
		case 5:
			if (Val > PreconditionVal)
			{
				return true;
			}
			break;
		case 6:
			if (Val != PreconditionVal)
			{
				return true;
			}
			break;
		}
		return false;
	}

	private GameObject SetSkill(GameObject Obj, int LV, baseSkill Skill, List<baseSkillValue> SkillValue)
	{
		Obj.transform.Find("Icon").GetComponent<UISprite>().spriteName = Skill.icon_sprite;
		Obj.transform.Find("Name").GetComponent<UILabel>().text = MainInfo.GetLang(Skill.title);
		// The upgrade table is chosen by the displayed summon's upgrade_table, and LV is 1-based
		// into it.
		int summonIdx = (int)FormVal[0];
		Dictionary<int, List<baseSummonUpgrade>> upgradeSkills = BattleManager.Instance.SummonLaunchController.SummonUpgradeSkills;
		List<baseSummonUpgrade> upgrades;
		baseCharacter val = CharacterData[summonIdx];
		upgrades = upgradeSkills[val.upgrade_table];
		// In range, row LV−1 supplies the value: skill type 30 with param 0.15 shows "+ 15" with
		// unit "%".
		if (LV - 1 >= 0 && LV - 1 < upgrades.Count)
		{
			Obj.transform.Find("Value").GetComponent<UILabel>().text = string.Concat(new string[3]
			{
				OperatorDisplay(upgrades[LV - 1].skillType),
				" ",
				(upgrades[LV - 1].param * (float)DigitDisplay(upgrades[LV - 1].skillType)).ToString()
			});
			Obj.transform.Find("LV").GetComponent<UILabel>().text = MainInfo.GetLang("common_000029") + LV;
		}
		else if (LV >= upgrades.Count)
		{
			Obj.transform.Find("Value").GetComponent<UILabel>().text = string.Concat(new string[3]
			{
				OperatorDisplay(upgrades[upgrades.Count - 1].skillType),
				" ",
				(upgrades[upgrades.Count - 1].param * (float)DigitDisplay(upgrades[LV - 1].skillType)).ToString()
			});
			Obj.transform.Find("LV").GetComponent<UILabel>().text = string.Concat(new string[3]
			{
				MainInfo.GetLang("common_000029"),
				string.Empty,
				upgrades[upgrades.Count - 1].level.ToString()
			});
		}
		else
		{
			Obj.transform.Find("Value").GetComponent<UILabel>().text = "0";
			Obj.transform.Find("LV").GetComponent<UILabel>().text = MainInfo.GetLang("common_000029") + "0";
		}
		Obj.transform.Find("Unit").GetComponent<UILabel>().text = UnitDisplay(upgrades[Mathf.Max(LV - 1, 0)].skillType);
		Obj.transform.Find("Doc").GetComponent<UILabel>().text = MainInfo.GetLang(Skill.content);
		GameObject gameObject = Obj.transform.Find("LevelUpBtn").gameObject;
		int nextVal = -1;
		string text = string.Empty;
		// A maxed level disables the button and shows dashes instead of a next-level preview.
		if (LV >= upgrades.Count)
		{
			gameObject.transform.Find("levelUpATKLabel").GetComponent<UILabel>().text = " - ";
			gameObject.transform.Find("ExpLabel").GetComponent<UILabel>().text = " - ";
			gameObject.GetComponent<UIButton>().isEnabled = false;
		}
		else
		{
			// Previews the next level from row LV, floored: type 30 with param 0.155 shows "15 %".
			nextVal = Mathf.FloorToInt(upgrades[LV].param * (float)DigitDisplay(upgrades[LV].skillType));
			text = " " + UnitDisplay(upgrades[LV].skillType);
			gameObject.transform.Find("levelUpATKLabel").GetComponent<UILabel>().text = nextVal + text;
			// The cost comes from the row at the summon's first skill level, the same lookup
			// LevelUpBtn uses, so button state and actual charge agree.
			SuperBigNum cost = BattleManager.Instance.SummonUpgradeCost(summonIdx, upgrades[PlayerSave.Instance.Info.summonInfo[summonIdx].skillLv[0]].cost_base_km);
			gameObject.transform.Find("ExpLabel").GetComponent<UILabel>().text = cost.ToString(0);
			gameObject.GetComponent<UIButton>().isEnabled = PlayerSave.Instance.IsCrystalEnough(cost);
		}
		return Obj;
	}

	public void LevelUpBtn(string btnName)
	{
		int slot = 0;
		// The sixth character of btnName must be a digit, or int.Parse throws; "Skill2" gives slot
		// 1 after the decrement.
		slot = int.Parse(btnName.Substring(5, 1));
		slot--;
		int summonIdx = (int)FormVal[0];
		List<baseSummonUpgrade> _table = BattleManager.Instance.SummonLaunchController.SummonUpgradeSkills[CharacterData[summonIdx].upgrade_table];
		SuperBigNum cost = BattleManager.Instance.SummonUpgradeCost(summonIdx, _table[PlayerSave.Instance.Info.summonInfo[summonIdx].skillLv[0]].cost_base_km);
		// When crystals fall short nothing changes; otherwise the cost is spent, the summon is
		// upgraded by one, and both this panel and the side menu are refreshed.
		if (PlayerSave.Instance.IsCrystalEnough(cost))
		{
			PlayerSave.Instance.UseCrystal(cost);
			PlayerSave.Instance.SummonUpgrade(summonIdx, 1);
			SetInfo();
			SideManager.Instance.UpDateNowMenu();
		}
	}

	/// <summary>
	/// OperatorDisplay, DigitDisplay and UnitDisplay share one type set: those types show a sign,
	/// are scaled by 100 and get "%", so type 11 with param 2 reads "x 200 %"; other types show the
	/// raw number without sign or unit.
	/// </summary>
	private string OperatorDisplay(int _skillType)
	{
		switch (_skillType)
		{
		case 29:
		case 30:
		case 31:
		case 32:
		case 34:
		case 99:
			return "+";
		case 33:
			return "-";
		case 11:
			return "x";
		default:
			return string.Empty;
		}
	}

	private int DigitDisplay(int _skillType)
	{
		switch (_skillType)
		{
		case 11:
		case 29:
		case 30:
		case 31:
		case 32:
		case 33:
		case 34:
		case 99:
			return 100;
		default:
			return 1;
		}
	}

	private string UnitDisplay(int _skillType)
	{
		switch (_skillType)
		{
		case 11:
		case 29:
		case 30:
		case 31:
		case 32:
		case 33:
		case 34:
		case 99:
			return "%";
		default:
			return string.Empty;
		}
	}

	private void UpdateMoneyHUD()
	{
		// The money HUD shows the player's Exp value.
		MoneyLeft.text = PlayerSave.Instance.Info.Exp.ToString();
	}

	/// <summary>
	/// Any external value update re-renders the whole panel through SetInfo.
	/// </summary>
	public override void SetUpdataVal()
	{
		SetInfo();
	}
}
