/*
 * Drives a partner detail panel that fades in and out over a blurred screen and shows one partner
 * at a time. The Init coroutine waits for UIManager, loads the data tables, caches child widgets,
 * preloads one Spine skeleton asset per partner NPC, and then hides the panel. Appear runs
 * SetLang, which calls SetInfo, which calls SetUpdataVal. Together they fill the panel for the
 * partner whose index is in FormVal[0]. A locked partner gets generated precondition rows, and an
 * unlocked one gets equipment levels and skill rows. EquipUpgrade spends gold to raise a random
 * slot that is not yet maxed. OnSKTypeBtnClick cross-fades between the default model and the skin
 * list.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using Spine.Unity;
using UnityEngine;

public class PartnerInfoUI : BaseForm
{
	#region Serialized Fields
	[SerializeField]
	GameObject LBar;
	[SerializeField]
	GameObject RBar;
	[SerializeField]
	GameObject Logo;
	[SerializeField]
	GameObject PartnerName;
	[SerializeField]
	GameObject PartnerLV;
	[SerializeField]
	SKAnimController PartnerCH;
	[SerializeField]
	UIScrollBar ScrollBar;
	[SerializeField]
	GameObject View;
	[SerializeField]
	UILabel DPS;
	[SerializeField]
	GameObject[] EX_Precondition;
	[SerializeField]
	GameObject Precondition;
	[SerializeField]
	GameObject Line1;
	[SerializeField]
	GameObject Line2;
	[SerializeField]
	GameObject Equip;
	[SerializeField]
	GameObject Skill;
	[SerializeField]
	GameObject EX_Skill;
	[SerializeField]
	GameObject NextLVUP;
	[SerializeField]
	UILabel[] LabelArray;
	#endregion

	#region Fields
	UILabel EquipLvUpDoc;
	UILabel EquipLvUpCost;
	UISprite EquipLvUpBtn;
	/// <summary>
	/// Gold price of one equipment upgrade, set to 50 in Init and shown on the upgrade button by
	/// SetLang.
	/// </summary>
	int EquipCost;
	ParticleSystem EquipUpgradeVFX;
	Transform MoneyHUD;
	UILabel MoneyLeft;

	UISprite Sprite_Btn_SKType_1;
	UISprite Sprite_Btn_SKType_2;
	UIButton Btn_SKType_1;
	UIButton Btn_SKType_2;
	int PartnerIdx;
	List<baseCharacter> CharacterData;
	List<baseCharacter> AllCharacterData;
	List<baseNpc> NpcData;
	List<baseNpc> AllNpcData;
	List<baseJourney> JourneyData;
	List<baseJourneyPrecondition> JourneyPreconditionData;
	List<baseSkill> SkillData;
	List<baseSkillValue> SkillValueData;
	/// <summary>
	/// Holds one asset per NpcData entry, in the same order, so SetInfo can index it with
	/// PartnerIdx just like CharacterData and NpcData.
	/// </summary>
	List<SkeletonDataAsset> SkeletonList;
	List<GameObject> PreconditionList;
	List<GameObject> SkillList;
	/// <summary>
	/// Parallel to PreconditionList: holds whether each generated precondition row was met when
	/// SetInfo built it.
	/// </summary>
	List<bool> PreconditionSaveList;
	UISprite[] Equips = new UISprite[0];
	UILabel[] EquipVals = new UILabel[0];
	UILabel[] EquipDocs = new UILabel[0];
	/// <summary>
	/// Holds one list per saved partner, with the indices (0-3) of equipment slots still below
	/// level 5. EquipUpgrade draws from it and removes a slot once it reaches 5.
	/// </summary>
	List<int>[] equipList;
	string LastClickIconName = string.Empty;
	/// <summary>
	/// Either "SKType_1" (default model shown) or "SKType_2" (skin list shown). The fade code uses
	/// it to decide which skeleton to animate.
	/// </summary>
	string LastSKTypeName = string.Empty;
	#endregion
	#region Skin members
	Kf_SkinMnr SkinLst;
	#endregion
	#region Methods
	#region Unity Engine methods

	private void Start()
	{
		Timing.RunCoroutine(Init());
	}

	private void FixedUpdate()
	{
		//background
		float Val = ScrollBar.value;
		// The first 0.07 of scroll travel is a dead zone, and the rest is scaled by 5 and clamped
		// to 0..1. For example, value 0.17 gives (0.17-0.07)*5 = 0.5, so the bars sit at x = ±330.
		// Any value from 0.27 upward gives the full ±420.
		Val -= 0.07f;
		if (Val < 0.0f)
			Val = 0.0f;
		Val *= 5.0f;
		if (Val > 1.0f)
			Val = 1.0f;

		LBar.transform.localPosition = new Vector3(-240.0f - 180.0f * Val, LBar.transform.localPosition.y);
		RBar.transform.localPosition = new Vector3(240.0f + 180.0f * Val, LBar.transform.localPosition.y);
	}
	#endregion
	#region Private

	IEnumerator<float> Init()
	{
		// Other code can read IsInit to see that the cached widgets and data are not ready until
		// the end of this coroutine.
		IsInit = false;

		SkinLst = transform.parent.parent.Find("MsgUI").Find("SkinMenuWidget").
			GetComponent<Kf_SkinMnr>();

		// Polls every 0.2 s. The data tables and ScreenBlurEffect come from managers that must
		// exist and finish their own setup first.
		while (UIManager.Instance == null)
			yield return Timing.WaitForSeconds(0.2f);

		while (!UIManager.Instance.IsInit)
			yield return Timing.WaitForSeconds(0.2f);

		//===== Data
		{
			CharacterData = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", (int)GameDataEnum.CHARACTER_KIND.PARTNER);
			AllCharacterData = DataManager_Super.Instance.GetGameData<baseCharacter>();
			NpcData = DataManager_Super.Instance.GetGameDataGroupByKey<baseNpc>("kind", (int)GameDataEnum.NPC_KIND.PARTNER);
			AllNpcData = DataManager_Super.Instance.GetGameData<baseNpc>();
			SkillData = DataManager_Super.Instance.GetGameData<baseSkill>();
			SkillValueData = DataManager_Super.Instance.GetGameData<baseSkillValue>();
		}

		//=====
		SkeletonList = new List<SkeletonDataAsset>();
		PreconditionList = new List<GameObject>();
		SkillList = new List<GameObject>();
		PreconditionSaveList = new List<bool>();
		EquipLvUpBtn = Equip.transform.Find("EquipLVUPBtn").GetComponent<UISprite>();
		EquipLvUpDoc = Equip.transform.Find("EquipLVUP_Doc").GetComponent<UILabel>();
		EquipLvUpCost = Equip.transform.Find("EquipLVUPBtn").GetComponentInChildren<UILabel>();

		// Four equipment slots are assumed. Children are found by name, so "Equip01".."Equip04"
		// and their "Value"/"Doc" children must exist under Equip.
		Equips = new UISprite[4];
		for (var i = 0; i < Equips.Length; ++i)
		{
			Equips[i] = Equip.transform.Find(string.Format("Equip{0:D2}", i + 1)).GetComponent<UISprite>();
		}

		EquipVals = new UILabel[4];
		EquipDocs = new UILabel[4];

		for (var i = 0; i < Equips.Length; ++i)
		{
			EquipVals[i] = Equips[i].transform.Find("Value").GetComponent<UILabel>();
			EquipDocs[i] = Equips[i].transform.Find("Doc").GetComponent<UILabel>();
		}

		EquipCost = 50;

		EquipUpgradeVFX = Equip.transform.Find("Feedback_Spark").
			GetComponent<ParticleSystem>();

		// Slots at level 5 are treated as maxed and left out. For example, saved levels {5,2,5,0}
		// give candidates [1,3].
		equipList = new List<int>[PlayerSave.Instance.Info.partnerInfo.Count];
		for (var i = 0; i < PlayerSave.Instance.Info.partnerInfo.Count; ++i)
		{
			equipList[i] = new List<int>();
			for (var j = 0; j < Equips.Length; ++j)
			{
				if (PlayerSave.Instance.Info.partnerInfo[i].equipLv[j] == 5)
					continue;
				equipList[i].Add(j);
			}
		}
		MoneyHUD = transform.Find("MoneyHUD");
		MoneyLeft = MoneyHUD.GetComponentInChildren<UILabel>();

		LastSKTypeName = "SKType_1";
		Btn_SKType_1 = transform.Find("Other").Find("RBar").Find("Btn_SKType_1")
			.GetComponent<UIButton>();
		Btn_SKType_2 = Btn_SKType_1.transform.parent.Find("Btn_SKType_2")
			.GetComponent<UIButton>();
		Sprite_Btn_SKType_1 = Btn_SKType_1.GetComponent<UISprite>();
		Sprite_Btn_SKType_2 = Btn_SKType_2.GetComponent<UISprite>();

		//===== Get the model into SkeletonList
		// 這一段的操作留於 partner 獨有的 SkeletonList 以保障無 UI 時的需求
		{
			string _path = string.Empty;
			SkeletonDataAsset _skData = null;

			for (var _i = 0; _i < NpcData.Count; _i++)
			{
				// Builds a Resources path from the NPC's first two pic entries,
				// "SpineModules/CHPic/{pic0}/{pic1}_SkeletonData". A missing asset adds null,
				// which keeps the list aligned with NpcData.
				_path = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/CHPic/",
					NpcData[_i].pic[0], NpcData[_i].pic[1]);
				_skData = Resources.Load<SkeletonDataAsset>(_path);
				SkeletonList.Add(_skData);
			}
		}

		JourneyData = DataManager_Super.Instance.GetGameData<baseJourney>();
		JourneyPreconditionData = DataManager_Super.Instance.GetGameData<baseJourneyPrecondition>();

		PartnerCH.gameObject.SetActive(false);
		// Make sure all partners have skin
		for (int i = 0; i < PlayerSave.Instance.Info.partnerInfo.Count; i++) if (PlayerSave.Instance.Info.partnerInfo[i].curSkinIdx <= 0) PlayerSave.Instance.Info.partnerInfo[i].curSkinIdx = 1;
		IsInit = true;

		// The panel stays hidden after setup until Appear activates it.
		gameObject.SetActive(false);
		yield break;
	}

	#endregion
	#region Base members
	public override void Appear()
	{
		// IsShow serves as a busy flag while a fade runs, so a second Appear or DisAppear during a
		// transition is ignored.
		if (IsShow) return;
		Timing.RunCoroutine(CheckToAppear());
	}

	IEnumerator<float> CheckToAppear()
	{
		IsShow = true;
		gameObject.SetActive(true);
		SetLang();
		var _ta = GetComponent<TweenAlpha>();
		// The form's TweenAlpha fades the panel in. The loop below copies its value onto the Spine
		// skeleton alpha every 0.02 s so the model fades with it.
		_ta.PlayForward();
		LastSKTypeName = "SKType_1";
		PartnerCH.gameObject.SetActive(true);
		// LastSKTypeName was just reset, so this always plays "00_Idle".
		PartnerCH.SetAnim(LastSKTypeName.Equals("SKType_1") ? "00_Idle" : "Idle", true, 1f, null);
		UIManager.Instance.ScreenBlurEffect.SetActive(true);
		while (_ta.isActiveAndEnabled)
		{
			PartnerCH.SKAnim.skeleton.a = _ta.value;
			yield return Timing.WaitForSeconds(0.02f);
		}
		Btn_SKType_1.isEnabled = false; // 因為開啟此介面時是始於一般外表
		Btn_SKType_2.isEnabled = true;
		// Forces full opacity, because the last sampled tween value may be below 1.
		PartnerCH.SKAnim.skeleton.a = 1;

		IsShow = false;
		yield break;
	}
	public override void DisAppear()
	{
		if (IsShow) return;
		Timing.RunCoroutine(CheckToDisAppear());
	}
	IEnumerator<float> CheckToDisAppear()
	{
		IsShow = true;
		UIManager.Instance.ScreenBlurEffect.SetActive(false);
		// Both skin buttons are disabled so no cross-fade can start during the fade-out.
		Btn_SKType_1.isEnabled = false;
		Btn_SKType_2.isEnabled = false;
		//Skin dispatch anim
		var _tt = GetComponent<TweenAlpha>();
		_tt.PlayReverse();
		//Sk dispatch anim
		var _istyp1 = LastSKTypeName.Equals("SKType_1");
		// Picks whichever model is visible. In the skin view, the skin list widget is faded along
		// with the skin skeleton.
		var _skr = (LastSKTypeName.Equals("SKType_1")) ? PartnerCH.SKAnim.skeleton : SkinLst.SkAnm.skeleton;
		UIWidget _wi = _istyp1 ? null : SkinLst.CloSknLst();
		while (_tt.isActiveAndEnabled)
		{
			if (_istyp1)
			{
				_skr.a = _tt.value;
			}
			else
			{
				_wi.alpha = _skr.a = _tt.value;
			}
			yield return Timing.WaitForSeconds(0.02f);
		}
		// The skin list is given the 1-based partner number, PartnerIdx + 1, the same numbering
		// OpnSknLst receives.
		SkinLst.Clr(PartnerIdx + 1);
		PartnerCH.gameObject.SetActive(false);

		gameObject.SetActive(false);
		IsShow = false;
		yield break;
	}
	public override void SetLang()
	{
		const string PART = "common_0000";
		// The key is built by string concatenation: "common_0000" + 33 gives "common_000033".
		LabelArray[0].text = MainInfo.GetLang(PART + 33);

		EquipLvUpDoc.text = MainInfo.GetLang("ui_900009");
		EquipLvUpCost.text = EquipCost.ToString();
		EquipDocs[0].text = MainInfo.GetLang(PART + 36);
		EquipDocs[1].text = MainInfo.GetLang(PART + 41);
		EquipDocs[2].text = MainInfo.GetLang(PART + 42);
		EquipDocs[3].text = MainInfo.GetLang(PART + 43);

		// Text refresh is followed by a full content refresh, so Appear both localizes and fills
		// the panel.
		SetInfo();
	}

	public override void SetInfo()
	{
		// PartnerIdx is the 0-based row in CharacterData, NpcData, SkeletonList and the saved
		// partnerInfo, and all of these must line up.
		PartnerIdx = (int)FormVal[0];

		Color _areaColor = new Color();
		baseCharacter data = CharacterData[PartnerIdx];
		ColorUtility.TryParseHtmlString(data.bg_color, out _areaColor);
		for (int i = 0; i < Equips.Length; i++)
		{
			// Sprite names use the fixed partner index and the 1-based slot. For example, fixed
			// index 3, slot 1 gives "UI_PartnerEquip_03_01".
			Equips[i].spriteName = string.Format("UI_PartnerEquip_{0:D2}_{1:D2}", MainInfo.Instance.GetPartnerFixIndex(PartnerIdx + 1), i + 1);
		}

		GetComponent<UISprite>().color = _areaColor;
		Logo.GetComponent<UISprite>().spriteName = CharacterData[PartnerIdx].logo_pic;
		ScrollBar.value = 0.0f;

		PartnerCH.SetSkeleton(SkeletonList[PartnerIdx], NpcData[PartnerIdx].pic[2], 5);

		LastSKTypeName = "SKType_1";
		Sprite_Btn_SKType_1.spriteName = string.Format("Btn_PTBigHead{0:D2}_01", MainInfo.Instance.GetPartnerFixIndex(PartnerIdx + 1));
		Sprite_Btn_SKType_2.spriteName = string.Format("Btn_PTBigHead{0:D2}_02", MainInfo.Instance.GetPartnerFixIndex(PartnerIdx + 1));
		Btn_SKType_1.normalSprite = Sprite_Btn_SKType_1.spriteName;
		Btn_SKType_2.normalSprite = Sprite_Btn_SKType_2.spriteName;

		PartnerCH.transform.localPosition = new Vector3(CharacterData[PartnerIdx].site_x, CharacterData[PartnerIdx].site_y);
		PartnerName.GetComponent<UILabel>().text = MainInfo.GetLang(NpcData[PartnerIdx].name[0]);
		PartnerLV.GetComponent<UILabel>().text = MainInfo.GetLang("common_000021") + "." + PlayerSave.Instance.Info.partnerInfo[PartnerIdx].lv.ToString();

		DPS.text = BattleManager.Instance.GetPartnerDPS(PartnerIdx).ToString();

		int tempVal1 = -1;
		baseJourney tempbaseJourney = new baseJourney();
		baseJourneyPrecondition tempJourneyPrecondition = new baseJourneyPrecondition();
		baseSkill tempbaseSkill = new baseSkill();
		List<baseSkillValue> tempList = null;

		if (PlayerSave.Instance.Info.partnerInfo[PartnerIdx].isLock)
		{
			// Turning off the View collider stops scroll input while only the unlock requirements
			// are shown.
			View.GetComponent<BoxCollider>().enabled = false;

			Precondition.SetActive(true);
			Equip.SetActive(false);
			Skill.SetActive(false);

			tempVal1 = CharacterData[PartnerIdx].journey_id;
			tempbaseJourney = JourneyData.Find(X => X.id == tempVal1);

			// The count is captured first, and then element 0 is destroyed and removed each time,
			// which empties the list of rows from the previous partner.
			tempVal1 = PreconditionList.Count;
			for (int i = 0; i < tempVal1; i++)
			{
				Destroy(PreconditionList[0]);
				PreconditionList.RemoveAt(0);
			}
			PreconditionSaveList.Clear();

			GameObject tempObj = null;
			bool tempSaveBool = false;

			for (int i = 0; i < tempbaseJourney.precondition.Length; i++)
			{
				tempJourneyPrecondition = JourneyPreconditionData.Find(X => X.id == tempbaseJourney.precondition[i]);
				tempObj = CreatePrecondition(i + 1, tempbaseJourney.precondition.Length, tempJourneyPrecondition);
				tempSaveBool = CheckPrecondition(tempObj, tempJourneyPrecondition);

				PreconditionList.Add(tempObj);
				PreconditionSaveList.Add(tempSaveBool);
			}
			// The connector lines depend on the row count: none for 1, one centred for 2, and two
			// at ±103 for 3. Any other count leaves the lines as they were.
			switch (tempbaseJourney.precondition.Length)
			{
				case 1:
					Line1.SetActive(false);
					Line2.SetActive(false);
					break;
				case 2:
					Line1.SetActive(true);
					Line2.SetActive(false);
					Line1.transform.localPosition = new Vector3(0.0f, -419.83f);
					break;
				case 3:
					Line1.SetActive(true);
					Line2.SetActive(true);
					Line1.transform.localPosition = new Vector3(-103.0f, -419.83f);
					Line2.transform.localPosition = new Vector3(103.0f, -419.83f);
					break;
			}
		}
		else
		{
			View.GetComponent<BoxCollider>().enabled = true;

			Precondition.SetActive(false);
			Equip.SetActive(true);
			Skill.SetActive(true);
			// Level 5 shows "Max". Lower levels show the localized level word followed by the
			// number.
			for (var i = 0; i < EquipVals.Length; i++)
			{
				if (PlayerSave.Instance.Info.partnerInfo[PartnerIdx].equipLv[i] != 5)
					EquipVals[i].text = string.Format("{0} {1}",
						MainInfo.GetLang("common_000029"),
						PlayerSave.Instance.Info.partnerInfo[PartnerIdx].equipLv[i]);
				else
					EquipVals[i].text = "Max";
			}

			tempVal1 = SkillList.Count;
			for (int i = 0; i < tempVal1; i++)
			{
				Destroy(SkillList[0]);
				SkillList.RemoveAt(0);
			}

			GameObject tempObj = null;

			// One skill row is made per skill_id. The skill's values are all baseSkillValue
			// entries whose id equals the skill's skill_value_id.
			for (int i = 0; i < CharacterData[PartnerIdx].skill_id.Length; i++)
			{
				tempbaseSkill = SkillData.Find(X => X.id == CharacterData[PartnerIdx].skill_id[i]);
				tempList = new List<baseSkillValue>();
				tempList = SkillValueData.FindAll(X => X.id == tempbaseSkill.skill_value_id);

				tempObj = CreateSkill(i, PlayerSave.Instance.Info.partnerInfo[PartnerIdx].lv, tempbaseSkill, tempList);
				SkillList.Add(tempObj);
			}

			bool bNextLVUP = false;
			// Finds the first upgrade whose level_req is above the partner's level and moves the
			// marker to the matching skill row. This relies on upgrade i and row i being the same
			// skill. For example, level 12 with requirements 5, 10 and 20 marks the third row with
			// requirement 20.
			for (var _i = 0; _i < BattleManager.Instance.PartnerList[PartnerIdx].UpgradeSkills.Count; _i++)
			{
				basePartnerUpgrade _bpu = BattleManager.Instance.PartnerList[PartnerIdx].UpgradeSkills[_i];
				if (_bpu.level_req > PlayerSave.Instance.Info.partnerInfo[PartnerIdx].lv)
				{
					NextLVUP.SetActive(true);
					NextLVUP.transform.localPosition = new Vector3(NextLVUP.transform.localPosition.x, SkillList[_i].transform.localPosition.y);
					UILabel _nxtLvUp = NextLVUP.transform.Find("LV").GetComponent<UILabel>();
					_nxtLvUp.text = MainInfo.GetLang("common_000029") + BattleManager.Instance
						.PartnerList[PartnerIdx].UpgradeSkills[_i].level_req;
					bNextLVUP = true;
					break;
				}
			}

			if (!bNextLVUP)
			{
				NextLVUP.SetActive(false);
			}
		}
		UpdateMoneyHUD();
		SetUpdataVal();
	}
	public override void SetUpdataVal()
	{
		// The button is usable only when IsGoldEnough accepts EquipCost and the partner still has
		// a slot below level 5. Otherwise it is grayed and its collider is turned off.
		bool _isGoldEnough = PlayerSave.Instance.IsGoldEnough(EquipCost) &&
			equipList[PartnerIdx].Count != 0;
		EquipLvUpBtn.GetComponent<BoxCollider>().enabled = _isGoldEnough;
		EquipLvUpBtn.color = !_isGoldEnough ? Color.gray : Color.white;
		DPS.text = BattleManager.Instance.GetPartnerDPS(PartnerIdx).ToString();
	}
	#endregion
	#region Methods
	private GameObject CreatePrecondition(int Idx, int All,
		baseJourneyPrecondition JourneyPrecondition)
	{
		GameObject tempObj = null;
		Vector3 tempPos = Vector3.zero;
		// The row position depends on the row total. One row takes template 1's spot, two rows sit
		// at fixed x = ±158, and three rows take the spot of the template matching their index.
		// Any other total leaves the row at the origin.
		switch (All)
		{
			case 1:
				tempPos = EX_Precondition[1].transform.localPosition;
				break;
			case 2:
				switch (Idx)
				{
					case 1:
						tempPos = new Vector3(-158.0f, -418.6798f);
						break;
					case 2:
						tempPos = new Vector3(158.0f, -418.6798f);
						break;
				}
				break;
			case 3:
				tempPos = EX_Precondition[Idx - 1].transform.localPosition;
				break;
		}

		// kind picks the row template. Most kinds use template 0. Kind 19 uses template 3 with an
		// extra "km" label. Kinds 8, 17 and 20 use template 1 with a bracketed character name.
		// Kind 18 uses template 2 with an NPC name. Kind 6 uses the template matching the row
		// index.
		switch (JourneyPrecondition.kind)
		{
			// general
			case 1:
			case 2:
			case 3:
			case 4:
			case 5:
			case 7:
			case 9:
			case 10:
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
			case 16:
				tempObj = Instantiate(EX_Precondition[0]) as GameObject;
				tempObj.transform.Find("Str1").GetComponent<UILabel>().text = JourneyPrecondition.value[0].ToString();
				tempObj.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
				break;

			// say
			case 19:
				tempObj = Instantiate(EX_Precondition[3]) as GameObject;
				tempObj.transform.Find("Str1").GetComponent<UILabel>().text = JourneyPrecondition.value[0].ToString();
				tempObj.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
				tempObj.transform.Find("km").GetComponent<UILabel>().text = MainInfo.GetLang("common_000014");
				break;

			// 8 LOCK_CHARACTER_UNLOCK＆17 LOCK_LEVEL_UP
			case 8:
			case 17:
				tempObj = Instantiate(EX_Precondition[1]) as GameObject;
				// Kinds 8 and 17 read the character id from value[0], whereas kind 20 reads it
				// from value[1].
				tempObj.transform.Find("Str1").GetComponent<UILabel>().text = "[" + MainInfo.GetLang(AllCharacterData.Find(X => X.id == JourneyPrecondition.value[0]).name[0]) + "]";
				tempObj.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
				break;
			case 18:
				tempObj = Instantiate(EX_Precondition[2]) as GameObject;
				tempObj.transform.Find("Str1").GetComponent<UILabel>().text = JourneyPrecondition.value[0].ToString();
				tempObj.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
				tempObj.transform.Find("Str3").GetComponent<UILabel>().text = MainInfo.GetLang(AllNpcData.Find(X => X.id == JourneyPrecondition.value[1]).name[0]);
				break;

			// 6 LOCK_TREASURE
			case 6:
				tempObj = Instantiate(EX_Precondition[Idx - 1]) as GameObject;
				tempObj.transform.Find("Str1").GetComponent<UILabel>().text = JourneyPrecondition.value[0].ToString();
				tempObj.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
				break;

			case 20:
				tempObj = Instantiate(EX_Precondition[1]) as GameObject;
				tempObj.transform.Find("Str1").GetComponent<UILabel>().text = "[" + MainInfo.GetLang(AllCharacterData.Find(X => X.id == JourneyPrecondition.value[1]).name[0]) + "]";
				tempObj.transform.Find("Str2").GetComponent<UILabel>().text = MainInfo.GetLang(JourneyPrecondition.content);
				break;
		}

		// Reparenting keeps the world transform, so the local scale is reset to one after moving
		// the row under the templates' parent.
		tempObj.transform.parent = EX_Precondition[0].transform.parent;
		tempObj.transform.localPosition = tempPos;
		tempObj.transform.localScale = Vector3.one;
		tempObj.name = "Precondition" + Idx.ToString();
		tempObj.SetActive(true);

		return tempObj;
	}
	private bool CheckPrecondition(GameObject Obj, baseJourneyPrecondition JourneyPrecondition)
	{
		bool tempBool = false;

		// BattleManager decides whether the requirement is met. This method only recolors the row:
		// orange labels and "UI_OK_02" when met, grey labels and "UI_OK_01" when not. Only direct
		// children with a UILabel are recolored.
		tempBool = BattleManager.Instance.CheckPrecondition(JourneyPrecondition);

		UILabel tempLabel = null;
		if (tempBool)
		{
			for (int i = 0; i < Obj.transform.childCount; i++)
			{
				tempLabel = null;
				tempLabel = Obj.transform.GetChild(i).GetComponent<UILabel>();
				if (tempLabel != null)
					tempLabel.color = new Color32(255, 167, 75, 255);
			}

			Obj.transform.Find("Check").GetComponent<UISprite>().spriteName = "UI_OK_02";
		}
		else
		{
			for (int i = 0; i < Obj.transform.childCount; i++)
			{
				tempLabel = null;
				tempLabel = Obj.transform.GetChild(i).GetComponent<UILabel>();
				if (tempLabel != null)
					tempLabel.color = new Color32(179, 179, 179, 255);
			}

			Obj.transform.Find("Check").GetComponent<UISprite>().spriteName = "UI_OK_01";
		}

		return tempBool;
	}
	private bool CheckPreconditionVal(int Val, int PreconditionVal, int OP)
	{
		// OP codes 1-6 mean <, <=, ==, >=, >, != in that order, and any other code returns false.
		// For example, Val 3, PreconditionVal 5, OP 1 returns true.
		switch (OP)
		{
			case 1:
				if (Val < PreconditionVal)
					return true;
				break;
			case 2:
				if (Val <= PreconditionVal)
					return true;
				break;
			case 3:
				if (Val == PreconditionVal)
					return true;
				break;
			case 4:
				if (Val >= PreconditionVal)
					return true;
				break;
			case 5:
				if (Val > PreconditionVal)
					return true;
				break;
			case 6:
				if (Val != PreconditionVal)
					return true;
				break;
		}

		return false;
	}
	private GameObject CreateSkill(int Idx, int Lv, baseSkill Skill, List<baseSkillValue> SkillValue)
	{
		PartnerIdx = (int)FormVal[0];

		GameObject tempObj = null;

		tempObj = Instantiate(EX_Skill) as GameObject;
		// Each row is a copy of EX_Skill placed 120 units lower per index. Row 2 sits 240 below
		// the template.
		tempObj.transform.parent = EX_Skill.transform.parent;
		tempObj.transform.localPosition = new Vector3(EX_Skill.transform.localPosition.x,
			EX_Skill.transform.localPosition.y - (Idx * 120));
		tempObj.transform.localScale = Vector3.one;
		tempObj.name = "Skill" + Idx.ToString();
		tempObj.SetActive(true);

		int tempVal1 = -1;
		bool tempBool = false;

		// The test does not use i. The loop stops at i = 0 when the partner's level is below this
		// upgrade's level_req. Otherwise it runs out, and the row is treated as maxed using the
		// last value entry.
		for (int i = 0; i < SkillValue.Count; i++)
		{
			if (Lv < BattleManager.Instance.PartnerList[PartnerIdx].UpgradeSkills[Idx].level_req)
			{
				tempVal1 = i;
				break;
			}
		}

		if (tempVal1 == -1)
		{
			tempVal1 = SkillValue.Count - 1;
			tempBool = true;
		}

		UILabel tempLabel = null;

		tempLabel = tempObj.transform.Find("Name").GetComponent<UILabel>();
		tempLabel.text = MainInfo.GetLang(Skill.title);
		// An index of 0 grays the whole row. That happens below the level requirement, and also
		// for a reached upgrade that has a single value entry.
		if (tempVal1 == 0)
			tempLabel.color = Color.gray;
		else
			tempLabel.color = Color.black;

		tempLabel = tempObj.transform.Find("Value").GetComponent<UILabel>();
		if (tempVal1 == 0)
		{
			tempLabel.text = "0";
			tempLabel.color = Color.gray;
		}
		else
		{
			// param is shown as a percentage without the sign, which is added by the Unit label.
			// For example, 0.25 is shown as "25".
			tempLabel.text = (BattleManager.Instance.PartnerList[PartnerIdx].UpgradeSkills[Idx].param * 100.0f).ToString();
			tempLabel.color = Color.black;
		}

		tempLabel = tempObj.transform.Find("Unit").GetComponent<UILabel>();
		tempLabel.text = "%";
		if (tempVal1 == 0)
			tempLabel.color = Color.gray;
		else
			tempLabel.color = Color.black;

		tempLabel = tempObj.transform.Find("LV").GetComponent<UILabel>();
		// A reached upgrade shows "Max". An unreached one shows the localized level word followed
		// by the required level.
		if (tempBool)
		{
			tempLabel.text = "Max";
		}
		else
		{
			tempLabel.text = MainInfo.GetLang("common_000029") + BattleManager.Instance.PartnerList[PartnerIdx].UpgradeSkills[Idx].level_req;
		}

		if (tempVal1 == 0)
			tempLabel.color = Color.gray;
		else
			tempLabel.color = Color.black;

		tempLabel = tempObj.transform.Find("Doc").GetComponent<UILabel>();
		tempLabel.text = MainInfo.GetLang(Skill.content);
		if (tempVal1 == 0)
			tempLabel.color = Color.gray;
		else
			tempLabel.color = Color.black;

		return tempObj;
	}

	public void EquipUpgrade()
	{
		int cost = EquipCost;
		// Gold is checked before anything changes. If it is short, a message bar appears and
		// nothing is spent.
		if (!PlayerSave.Instance.IsGoldEnough(cost))
		{
			BattleManager.Instance.MsgBarController.ShowMsgBar(new string[] { string.Format("{0}！！", MainInfo.GetLang("msg_000002")) });
			return;
		}

		PartnerIdx = (int)FormVal[0];
		if (equipList[PartnerIdx].Count == 0)
			return;
		// Random.Range with integer bounds excludes the upper bound, so any remaining non-maxed
		// slot can be drawn.
		var upgardeIdx = equipList[PartnerIdx][Random.Range(0, equipList[PartnerIdx].Count)];

		// The save is updated before gold is spent and before the HUD text is refreshed from the
		// saved gold.
		PlayerSave.Instance.PartnerEquipUpgrade(PartnerIdx, upgardeIdx);
		PlayerSave.Instance.UseGold(cost);	//扣錢
		UpdateMoneyHUD();					//更新UI

		EquipUpgradeVFX.transform.localPosition = Equips[upgardeIdx].transform.localPosition;
		EquipUpgradeVFX.Play();

		// Reaching level 5 removes the slot from the candidates, so later upgrades for this
		// partner skip it.
		if (PlayerSave.Instance.Info.partnerInfo[PartnerIdx].equipLv[upgardeIdx] != 5)
			EquipVals[upgardeIdx].text = string.Format("{0} {1}",
				MainInfo.GetLang("common_000029"),
				PlayerSave.Instance.Info.partnerInfo[PartnerIdx].equipLv[upgardeIdx]);
		else
		{
			equipList[PartnerIdx].Remove(upgardeIdx);
			EquipVals[upgardeIdx].text = "Max";
		}
		// When no slot is left, the button is disabled here directly instead of going through
		// SetUpdataVal.
		if (equipList[PartnerIdx].Count == 0)
		{
			EquipLvUpBtn.GetComponent<BoxCollider>().enabled = false;
			EquipLvUpBtn.color = Color.gray;
		}
	}
	void UpdateMoneyHUD()
	{
		MoneyLeft.text = PlayerSave.Instance.Info.gold.ToString();
	}
	#endregion
	#region PartnerInfoUI的按鈕事件
	public void OnSKTypeBtnClick(string _btnName)
	{
		// 點完後將不再是此按鈕名字
		var _iconName = _btnName.Substring(4);

		// The first four characters of the button name are dropped. For example, "Btn_SKType_1"
		// becomes "SKType_1". Clicking the button for the current view does nothing.
		if (_iconName.Equals(LastSKTypeName)) return;

		float _tempVal = 0.0f;

		bool _islock = PlayerSave.Instance.Info.partnerInfo[PartnerIdx].isLock;

		switch (_iconName)
		{
			case "SKType_1":
				// _set 用來判斷是否需要顯示原本所鎖狀態
				var _set = false;
				var _wi = SkinLst.CloSknLst();
				Spine.Skeleton _sk = SkinLst.SkAnm.skeleton;
				// Fades the default skeleton to alpha 1 over 0.2 s. The skin skeleton and skin
				// list widget get the complement (1 - alpha). Once that complement drops below
				// 0.2, the locked or unlocked panels are shown again, and _set ensures this
				// happens once.
				DOTween.To(() => PartnerCH.SKAnim.skeleton.a,
					(float x) => PartnerCH.SKAnim.skeleton.a = x, 1.0f, 0.2f)
					.SetEase(Ease.Linear)
					.OnUpdate(() =>
					{
						_tempVal = 1.0f - PartnerCH.SKAnim.skeleton.a;
						_sk.a = _tempVal;

						if (_tempVal < 0.2f && !_set)
						{
							_set = true;
							if (_islock)
							{
								Precondition.SetActive(true);
							}
							else
							{
								Equip.SetActive(true);
								Skill.SetActive(true);
							}
						}
						_wi.alpha = _tempVal;
					});

				Btn_SKType_1.isEnabled = false; // 此按鈕為已提示按鈕，故不需可按
				Btn_SKType_2.isEnabled = true;
				SkinLst.TnOff();
				break;
			case "SKType_2":
				var _data = NpcData[PartnerIdx].skeleton;
				// Opens the skin list for partner number PartnerIdx + 1 with the NPC's skeleton
				// data. It starts fully transparent and then fades in while the default model
				// fades out.
				UIWidget _helper = SkinLst.OpnSknLst(PartnerIdx + 1, ref _data, MoneyLeft);
				Spine.Skeleton _partnerSK = SkinLst.SkAnm.skeleton;

				_helper.alpha = _partnerSK.a = 0.0f;

				// In the skin view the info panels are hidden at once, not partway through the
				// fade.
				if (_islock)
					Precondition.SetActive(false);
				else
				{
					Equip.SetActive(false);
					Skill.SetActive(false);
				}

				DOTween.To(() => _partnerSK.a, (float x) => _partnerSK.a = x, 1.0f, 0.2f)
					.SetEase(Ease.Linear)
					.OnUpdate(() =>
					{
						_tempVal = 1.0f - _partnerSK.a;
						PartnerCH.SKAnim.skeleton.a = _tempVal;
						_helper.alpha = _partnerSK.a;
					});

				Btn_SKType_1.isEnabled = true; // 此按鈕為未提示按鈕，故需可按
				Btn_SKType_2.isEnabled = false;
				break;
		}

		LastSKTypeName = _iconName;
		// Resetting the scroll value also pulls the side bars back, through FixedUpdate.
		ScrollBar.value = 0.0f;

		return;
	}
	#endregion
	#endregion
}
