/*
 * Shows the hero's level and passive skills in a side menu, and spends crystals to raise them.
 * Init waits for game data, builds one row per skill of the first character entry, then hides the
 * form. SetLang, SetInfo and the button handlers all end in SetUpdataVal, which redraws labels,
 * costs and button states from PlayerSave and BattleManager. Holding the hero level button starts
 * a stopwatch that FixedUpdate watches to reveal 10-level and 100-level buttons. Their costs are
 * cached in fields, so the handlers spend the same amounts the labels showed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MEC;

public class SideHero : BaseForm 
{
	/// <summary>
	/// Template row. It is cloned once per skill, and each clone is placed relative to its position
	/// under the same parent.
	/// </summary>
	[SerializeField]
	private GameObject		SkillPrefab;
	[SerializeField]
	private GameObject		HeroLv;
	[SerializeField]
	private GameObject		LevelUpBtn;
	[SerializeField]
	private UILabel		DPSLabel;
	[SerializeField]
	private UILabel		AddDPSLabel;
	
	/// <summary>
	/// Rows in the order they were created. SetUpdataVal uses the same index i into this list,
	/// skill_id, skillLv and PassiveSkillValue.
	/// </summary>
	List<GameObject>	Skills;
	

	List<baseCharacter>		CharacterData;
	List<baseSkill>			SkillData;
	List<baseSkillValue>	SkillValueData;

	UILabel					HeroLvText;
	GameObject 				Btn10up;
	GameObject 				Btn100up;

	[SerializeField]
	private UILabel[]	LabelArray;

	/// <summary>
	/// Seconds the 10/100 buttons have stayed visible after release. Zero means the countdown is
	/// idle; any other value is a running countdown that hides the buttons once it passes 3
	/// seconds.
	/// </summary>
	private float				UpHeroLvTime;
	/// <summary>
	/// Measures how long the hero level button is held. BtnUpHeroLVDown starts it, and
	/// BtnUpHeroLVUp and SetInfo stop and reset it.
	/// </summary>
	private Stopwatch			UpHeroLvSW;
	
	/// <summary>
	/// While false, SetUpdataVal skips all the 10-level and 100-level cost work.
	/// </summary>
	private bool				_multipleLvBtnShowing;
	private SuperBigNum 		_nextCost1;
	private SuperBigNum			_nextCost10;
	private SuperBigNum			_nextCost100;
	/// <summary>
	/// Target levels for the bulk costs; for example, at level 5 _lvUp10 holds 6 through 15.
	/// </summary>
	private int[]				_lvUp10;
	private int[]				_lvUp100;

	void Start()
	{
		Timing.RunCoroutine(Init());
	}
	/// <summary>
	/// Polls every 0.2 seconds until the data manager exists and reports IsInit, because the skill
	/// tables read below are not available before then.
	/// </summary>
	IEnumerator<float> Init()
	{
		while(DataManager_Super.Instance == null)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}

		while(!DataManager_Super.Instance.IsInit)
		{
			yield return Timing.WaitForSeconds(0.2f);
		}

		HeroLvText = HeroLv.GetComponent<UILabel>();
		Btn10up = LevelUpBtn.transform.Find("10Up").gameObject;
		Btn100up = LevelUpBtn.transform.Find("100Up").gameObject;
		UpHeroLvTime= 0;
		UpHeroLvSW = new Stopwatch();

		CharacterData = DataManager_Super.Instance.GetGameData<baseCharacter>();
		SkillData = DataManager_Super.Instance.GetGameData<baseSkill>();
		SkillValueData = DataManager_Super.Instance.GetGameData<baseSkillValue>();

		Skills = new List<GameObject>();

		GameObject Obj = null;
		int tempVal = -1;

		// Row i sits i*81 units below the template, so row 2 is 162 units lower. It is named with
		// two digits, such as Skill02, which BtnUpLevel parses back into an index.
		for(int i = 0; i < CharacterData[0].skill_id.Length; i++)
		{
			Obj = Instantiate(SkillPrefab);
			Obj.SetActive(true);
			Obj.transform.parent = SkillPrefab.transform.parent;
			Obj.transform.localScale = Vector3.one;
			Obj.transform.name = "Skill" + i.ToString("D2");
			Obj.transform.localPosition = new Vector3(SkillPrefab.transform.localPosition.x, SkillPrefab.transform.localPosition.y - (i * 81) );

			tempVal = -1;

			// When a skill id has no matching table entry, its clone stays active but is not added
			// to Skills.
			tempVal = SkillData.FindIndex(delegate(baseSkill X){return X.id == CharacterData[0].skill_id[i];});
			
			if (tempVal != -1)
			{
				Obj.transform.Find("skSp").GetComponent<UISprite>().spriteName = SkillData[tempVal].icon_sprite;
				Obj.transform.Find("skNameLabel").GetComponent<UILabel>().text = MainInfo.GetLang(SkillData[tempVal].title);
				Obj.transform.Find("skinfoLabel").GetComponent<UILabel>().text = MainInfo.GetLang(SkillData[tempVal].content);
				Skills.Add(Obj);
			}
		}
		IsInit=true;
		// The form stays hidden after building until something activates it again.
		this.gameObject.SetActive(false);
	} 

	/// <summary>
	/// While the button is held, the stopwatch runs and the countdown is frozen. After more than
	/// 1.2 seconds held, the bulk buttons appear and the countdown starts at one frame's delta.
	/// After release, the stopwatch reads zero and the countdown advances each step until it passes
	/// 3 seconds, and then the buttons are hidden again.
	/// </summary>
	void FixedUpdate()
	{
		if (UpHeroLvTime != 0)
		{
			if (UpHeroLvSW.IsRunning==false)
			{
				UpHeroLvTime += Time.deltaTime;
			}

			if (UpHeroLvTime>3)
			{
				UpHeroLvTime = 0;
				Btn10up.SetActive(false);
				Btn100up.SetActive(false);
				
				_multipleLvBtnShowing = false;
			}
		}
		
		if (UpHeroLvSW != null)
		{
			if (UpHeroLvSW.Elapsed.TotalSeconds>1.2f)
			{
				
				// Because the countdown is nonzero after the reveal and stays frozen while held,
				// the reveal and cost refresh happen once per hold rather than every step.
				if (UpHeroLvTime == 0)
				{
					UpHeroLvTime += Time.deltaTime;
					Btn10up.SetActive(true);
					Btn100up.SetActive(true);
					
					_multipleLvBtnShowing = true;
					SetUpdataVal();
				}	
			}	
		}
	}

	public override void SetLang () 
	{
		LabelArray[0].text = MainInfo.GetLang("common_002001");
		SetInfo();
	}
	
	/// <summary>
	/// Clears any hold in progress and hides the bulk buttons before the full refresh.
	/// </summary>
	public override void SetInfo () 
	{
		UpHeroLvTime = 0;
		UpHeroLvSW.Stop();
		UpHeroLvSW.Reset();
		
		Btn10up.SetActive(false);
		Btn100up.SetActive(false);
		
		HeroLvText.text = MainInfo.GetLang("common_000029") + PlayerSave.Instance.Info.lv.ToString();
		SetUpdataVal();
	}
	
	public override void SetUpdataVal () 
	{
		int tempVal = -1;
		string Extra=string.Empty;
		
		GameObject BtnObj = null;
		for (int i=0;i<Skills.Count;++i)
		{
			tempVal = -1;
			tempVal = SkillData.FindIndex(delegate(baseSkill X){return X.id == CharacterData[0].skill_id[i];});

			

			if(tempVal!=-1)
			{
				Skills[i].transform.Find("skNameLabel").GetComponent<UILabel>().text = MainInfo.GetLang(SkillData[tempVal].title);
				
				// For a skill level from 1 up to the maximum, the description shows the current
				// value scaled by 100, so 0.125 shows as 12.5. Above the maximum it shows a dash,
				// and at level 0 or lower it is formatted with 0.
				if(PlayerSave.Instance.Info.skillLv[i]-1 >= 0 && PlayerSave.Instance.Info.skillLv[i]-1 < MainInfo.Instance.Parameter["passive_skill_max_lv"])
				{
					Skills[i].transform.Find("skinfoLabel").GetComponent<UILabel>().text = string.Format(MainInfo.GetLang(SkillData[tempVal].content),((FormulaUtility.PassiveSkillValue(i,PlayerSave.Instance.Info.skillLv[i])*100 )).ToString("0.##"));
				}
				else if(PlayerSave.Instance.Info.skillLv[i] >= MainInfo.Instance.Parameter["passive_skill_max_lv"])
				{
					Skills[i].transform.Find("skinfoLabel").GetComponent<UILabel>().text = " - ";
				}
				else
				{
					Skills[i].transform.Find("skinfoLabel").GetComponent<UILabel>().text = string.Format(MainInfo.GetLang(SkillData[tempVal].content),0);
				}

				BtnObj = Skills[i].transform.Find("LevelUpBtn").Find("1Up").gameObject; 

				// Only the fourth row has its "+" label replaced with "-".
				if (i==3)
				{
					BtnObj.transform.Find("+").GetComponent<UILabel>().text = "-";
				}

				// At or past the maximum level, the row's upgrade button shows dashes and is
				// disabled. Otherwise it previews the next level's value with a % or S suffix, and
				// it is enabled only when the player's crystals cover the cost.
				if(PlayerSave.Instance.Info.skillLv[i] >= MainInfo.Instance.Parameter["passive_skill_max_lv"])
				{
					BtnObj.transform.Find("levelUpDPSLabel").GetComponent<UILabel>().text = " - ";
					BtnObj.transform.Find("ExpLabel").GetComponent<UILabel>().text = " - ";
					BtnObj.GetComponent<UIButton>().isEnabled = false;
				}
				else
				{
					Extra = string.Empty;
					
					baseSkill Skill = SkillData[tempVal];

					switch (Skill.skill_value_amount) 
					{
					case (int)EnumBaseSkill.skill_value_amount.SHOW_PERCENT:
						Extra = "%";
						break;
					case (int)EnumBaseSkill.skill_value_amount.SHOW_SECOND:
						Extra = "S";
						break;
					} 

					BtnObj.transform.Find("levelUpDPSLabel").GetComponent<UILabel>().text = string.Format("{0}{1}", ((FormulaUtility.PassiveSkillValue(i,PlayerSave.Instance.Info.skillLv[i]+1)*100)).ToString("0.##"), Extra); 
					
					SuperBigNum HeroLvCost = BattleManager.Instance.PassiveSkillUpgradeCost(i, new int[] {PlayerSave.Instance.Info.skillLv[i]+1});
					BtnObj.transform.Find("ExpLabel").GetComponent<UILabel>().text = HeroLvCost.ToString(0);
					
					if (PlayerSave.Instance.IsCrystalEnough(HeroLvCost))
					{
						BtnObj.GetComponent<UIButton>().isEnabled = true;
					}
					else 
					{
						BtnObj.GetComponent<UIButton>().isEnabled = false;
					}
				}
			}
			Skills[i].transform.Find("LVLabel").GetComponent<UILabel>().text = MainInfo.GetLang("common_000029") + PlayerSave.Instance.Info.skillLv[i].ToString();
		}

		DPSLabel.text = BattleManager.Instance.HeroDPS.ToString();
		AddDPSLabel.text = BattleManager.Instance.HeroNextDPS.ToString();
		
		// The single-level cost is cached for BtnUpHeroLV and recomputed on every call.
		_nextCost1 = BattleManager.Instance.HeroUpgradeCost(new int[] {PlayerSave.Instance.Info.lv + 1});
		LevelUpBtn.transform.Find("1Up").GetComponent<UIButton>().isEnabled = PlayerSave.Instance.IsCrystalEnough(_nextCost1);
		LevelUpBtn.transform.Find("1Up").Find("ExpLabel").GetComponent<UILabel>().text = _nextCost1.ToString();

		HeroLvText.text = string.Format("{0}{1}", MainInfo.GetLang("common_000029"), PlayerSave.Instance.Info.lv);

		// Bulk costs are computed only while those buttons are visible.
		if (!_multipleLvBtnShowing)
		{
			return;
		}
		
		_lvUp10 = new int[10];
		for (int i = 0; i < 10; i++)
		{
			_lvUp10[i] = PlayerSave.Instance.Info.lv + 1 + i;
		}
		
		// HeroUpgradeCost is given levels lv+1 through lv+10 as one array.
		_nextCost10 = BattleManager.Instance.HeroUpgradeCost(_lvUp10);
		LevelUpBtn.transform.Find("10Up").GetComponent<UIButton>().isEnabled = PlayerSave.Instance.IsCrystalEnough(_nextCost10);
		LevelUpBtn.transform.Find("10Up").Find("Sprite").Find("ExpLabel").GetComponent<UILabel>().text = _nextCost10.ToString();
		
		_lvUp100 = new int[100];
		for (int i = 0; i < 100; i++)
		{
			_lvUp100[i] = PlayerSave.Instance.Info.lv + 1 + i;
		}
		
		_nextCost100 = BattleManager.Instance.HeroUpgradeCost(_lvUp100);
		LevelUpBtn.transform.Find("100Up").GetComponent<UIButton>().isEnabled = PlayerSave.Instance.IsCrystalEnough(_nextCost100);
		LevelUpBtn.transform.Find("100Up").Find("Sprite").Find("ExpLabel").GetComponent<UILabel>().text = _nextCost100.ToString();
	}

	/// <summary>
	/// Recovers the skill index from the row name, so "Skill03" gives 3, and recomputes the
	/// next-level cost. It spends the cost only if the player can afford it, then upgrades by one
	/// level and redraws.
	/// </summary>
	public void BtnUpLevel(string btnName)
	{
		int SkillID = 0;
		SkillID = int.Parse(btnName.Substring(5, 2));

		SuperBigNum HeroLvCost = BattleManager.Instance.PassiveSkillUpgradeCost(SkillID, new int[] {PlayerSave.Instance.Info.skillLv[SkillID]+1});
		if (!PlayerSave.Instance.IsCrystalEnough(HeroLvCost)) return;

		PlayerSave.Instance.UseCrystal(HeroLvCost);
		
		PlayerSave.Instance.HeroPassiveSkillUpgrade(SkillID , 1);	
		SetUpdataVal();
	}

	public void BtnUpHeroLV()
	{
		if (!PlayerSave.Instance.IsCrystalEnough(_nextCost1)) return;

		PlayerSave.Instance.UseCrystal(_nextCost1);

		PlayerSave.Instance.HeroUpgrade(1);
		SetUpdataVal();


	}

	/// <summary>
	/// Spends the cost cached by the last SetUpdataVal, then sets the countdown to a small nonzero
	/// value so the bulk buttons stay for another 3 seconds after the purchase.
	/// </summary>
	public void BtnUpHeroLV10()
	{
		if (!PlayerSave.Instance.IsCrystalEnough(_nextCost10)) return;
		
		PlayerSave.Instance.UseCrystal(_nextCost10);
		
		PlayerSave.Instance.HeroUpgrade(10);
		SetUpdataVal();

		UpHeroLvTime = 0.01f;
	}
	
	public void BtnUpHeroLV100()
	{
		if (!PlayerSave.Instance.IsCrystalEnough(_nextCost100)) return;
		
		PlayerSave.Instance.UseCrystal(_nextCost100);
		
		PlayerSave.Instance.HeroUpgrade(100);
		SetUpdataVal();

		UpHeroLvTime = 0.01f;
	}

	/// <summary>
	/// Restarts the hold timer from zero; FixedUpdate reveals the bulk buttons once it passes 1.2
	/// seconds.
	/// </summary>
	public void BtnUpHeroLVDown()
	{
		UpHeroLvSW.Reset();
		UpHeroLvSW.Start();
	}

	/// <summary>
	/// Stopping and resetting the stopwatch lets FixedUpdate's countdown advance again.
	/// </summary>
	public void BtnUpHeroLVUp()
	{
		UpHeroLvSW.Stop();
		UpHeroLvSW.Reset();
	}
}
