/*
 * Holds the player's whole save state as one PlayerInfo object on a scene singleton and provides
 * the operations that read and change it. ResetPlayerInfo builds a profile from the loaded game
 * data tables and saves it at once. On rebirth it resets only the run state and keeps the rest.
 * LoadPlayerData and SavePlayerData move the entire object to and from the main cache as one
 * serialized string. The currency, achievement, flag and upgrade methods change Info in place, and
 * many of them then notify battle systems or UI managers. Several lists are read by position, so
 * partner, summon, talent and achievement indices follow the order of the data rows that built
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MEC;
using valvatec.EasyTimer;

public class PlayerSave : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake that finds it empty. Later instances leave it pointing at the first
    /// one.
    /// </summary>
    public static PlayerSave Instance;

    /// <summary>
    /// Stays null until ResetPlayerInfo finishes or LoadPlayerData succeeds.
    /// </summary>
    PlayerInfo _info;
    public PlayerInfo Info
    {
        get { return _info; }
        set { _info = value; }
    }
    void Awake()
    {
        if(!Instance)
            Instance = this;
    }

    /// <summary>
    /// The reset runs as a coroutine, so this returns before Info is rebuilt. Code that reads Info
    /// straight after the call still sees the old profile.
    /// </summary>
    public void ResetPlayerInfo(bool _isRebirth)
    {
        Timing.RunCoroutine(_DoResetPlayer(_isRebirth));
    }
    IEnumerator<float> _DoResetPlayer(bool _isRebirth)
    {
        // Polls every 0.1 s until the data tables are loaded, because every lookup below reads
        // from them.
        while (!DataManager_Super.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        // The row with id 140000 supplies the hero's skill count. Partners and summons are picked
        // by their "kind" column. The order of these lists fixes the index of every per-partner
        // and per-summon entry built below.
        baseCharacter _hero = DataManager_Super.Instance.GetGameDataByID<baseCharacter>(140000);
        List<baseCharacter> _totalPartners = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", (int)CharacterKind.Partner);
        List<baseCharacter> _totalSummons = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", (int)CharacterKind.Summon);
        List<baseTalent> _totalTalents = DataManager_Super.Instance.GetGameData<baseTalent>();

        // Only a new game rebuilds this block. A rebirth keeps gold, talent points, talents,
        // achievements, flags, lock lists, skins and the other fields set here from the current
        // Info, so Info must already exist.
        if (!_isRebirth)
        {
            Info = new PlayerInfo();
            // Both starting values come from the MainInfo parameter table and are floored, e.g.
            // 99.7 becomes 99.
            Info.gold = Mathf.FloorToInt(MainInfo.Instance.Parameter["initial_gold"]);
            Info.talentPoint = Mathf.FloorToInt(MainInfo.Instance.Parameter["initial_talent_point"]);

            // Every partner and summon starts locked. These lists run parallel to _totalPartners
            // and _totalSummons.
            Info.isPartnerLock = new List<bool>();
            for (int a = 0; a < _totalPartners.Count; a++)
            {
                Info.isPartnerLock.Add(true);
            }

            Info.isSummonLock = new List<bool>();
            for (int a = 0; a < _totalSummons.Count; a++)
            {
                Info.isSummonLock.Add(true);
            }

            Info.partnerAlpha = new List<float>();
            for (int a = 0; a < _totalPartners.Count; a++)
            {
                Info.partnerAlpha.Add(1.0f);
            }


            List<baseTotalSave> _dTotalSave = DataManager_Super.Instance.GetGameData<baseTotalSave>();
            Info.achieve = new List<AchieveInfo>();
            // Adds one achievement entry per baseTotalSave row, in row order. addAchieve indexes
            // this list by the AchieveEnum value, so each kind reads the row at that position.
            for (int a = 0; a < _dTotalSave.Count; a++)
            {
                AchieveInfo _new = new AchieveInfo();
                _new.id = _dTotalSave[a].achievement_id;
                _new.getRewardLv = 0;
                _new.val = SuperBigNum.Zero;
                Info.achieve.Add(_new);
            }


            // A new profile starts with the story-start flag as its only flag, stamped with local
            // time.
            Info.flags = new List<Flag>();
            Flag _f = new Flag();
            _f.id = (int)FlagType.Normal_Story_Start;
            _f.time = DateTime.Now;
            Info.flags.Add(_f);

            Info.illustration = new List<int>();
            Info.illustration.Add(100000);

            Info.round = 1;
            Info.storyRound = 1;

            Info.quanoRexFlag = new List<Flag>();

            Info.valvatecGameReward = new List<AchieveInfo>();
            // Five reward slots, each with id 0 and a zero value.
            for (int a = 0; a < 5; a++)
            {
                AchieveInfo _ach = new AchieveInfo();
                _ach.id = 0;
                _ach.getRewardLv = 0;
                _ach.val = SuperBigNum.Zero;
                Info.valvatecGameReward.Add(_ach);
            }

            Info.curHeroSkin = 1;
            // Hero skin slot 0 starts unlocked and the other four start locked.
            Info.heroSkinUnlock = new List<bool> { true, false, false, false, false };
            Info.lastquanoRexEventIdx = 0;

            Info.lastSceneIdx = 2;

            Info.GameStartTime = DateTime.Now;
            // default(DateTime) is DateTime.MinValue, the same value presentStartTime gets below.
            Info.GameDuration = default(DateTime);
            Info.LastEnterLevelTime = default(DateTime);
            Info.LevelRemaining = 0;

            Info.presentStartTime = DateTime.MinValue;
            Info.GetPresent = false;
            Info.AvoidAd = false;

            Info.tutorialInfo.tutorialType = 0;
            Info.tutorialInfo.eventID = string.Empty;
            Info.tutorialInfo.finishedID = new List<string>();

            // Adds one entry per baseTalent row at level 0. HeroTalentUpgrade later addresses
            // these entries by position.
            Info.talent = new List<TalentInfo>();
            for (int a = 0; a < _totalTalents.Count; a++)
            {
                TalentInfo _new = new TalentInfo();
                _new.id = _totalTalents[a].id;
                _new.lv = 0;
                Info.talent.Add(_new);
            }

            Info.Version = string.Empty;
        }

        // Both paths run from here. Level, miles, crystals (kept in Exp), scenery, enemy, skills,
        // partners and summons reset on every rebirth too.
        Info.lv = 1;
        Info.miles = 0.0f;
        Info.Exp = SuperBigNum.Zero;

        // Scenery starts from the first baseScene row.
        baseScene _dScene = DataManager_Super.Instance.GetGameData<baseScene>()[0];
        Info.sceneryInfo.Set(_dScene.bg_id, _dScene.name_start, 1);
        Info.enemyId = 130801;
        Info.enemyGrouthType = E_GrowthType.Normal;
        Info.enemyHp = SuperBigNum.Zero;
        Info.isEscape = false;
        Info.bossCache = 0;

        // Both dictionaries are rebuilt empty, so a rebirth drops all saved timers and skill
        // bonuses.
        Info.SkillValues = new Dictionary<E_SkillType, List<BattlePlusValue>>(100, new BuffManager.SkillTypeComparer());
        Info.TimerSave = new Dictionary<string, TimeSpan>(100, new EasyTimer.StringComparer());
        // Adds one hero passive-skill level per skill_id of the hero row, each starting at 0.
        Info.skillLv = new List<int>();
        for (int a = 0; a < _hero.skill_id.Length; a++)
        {
            Info.skillLv.Add(0);
        }
        // Keeps the old partner list before replacing it, so a rebirth can carry equipment and
        // skins across by index. On that path _partnerCache[a] is read for every current partner
        // index, so it needs at least as many entries as the partner table.
        List<PartnerInfo> _partnerCache = Info.partnerInfo;
        Info.partnerInfo = new List<PartnerInfo>();
        for (int a = 0; a < _totalPartners.Count; a++)
        {
            PartnerInfo _new = new PartnerInfo();
            _new.id = _totalPartners[a].id;
            _new.lv = 1;
            _new.isDead = false;
            // On rebirth isPartnerLock is the kept list, so unlocked partners stay unlocked.
            _new.isLock = Info.isPartnerLock[a];
            _new.skillLv = new List<int>();
            for (int b = 0; b < _totalPartners[a].skill_id.Length; b++)
            {
                _new.skillLv.Add(0);
            }
            if (!_isRebirth)
            {
                _new.equipLv = new List<int>();
                for (int b = 0; b < 4; ++b)
                    _new.equipLv.Add(0);
                // The partner at index 2 gets four skin slots, with the first and last unlocked.
                // Every other partner gets three slots with only the first unlocked.
                _new.skinUnlock = a == 2 ? new List<bool> { true, false, false, true } : new List<bool> { true, false, false };
                _new.curSkinIdx = 1;
                _new.isLeaveTeam = false;
            }
            else
            {
                // Assigns the old lists themselves, not copies. isLeaveTeam is not set on this
                // path, so it keeps whatever a new PartnerInfo starts with.
                _new.equipLv = _partnerCache[a].equipLv;
                _new.skinUnlock = _partnerCache[a].skinUnlock;
                _new.curSkinIdx = _partnerCache[a].curSkinIdx;
            }
            Info.partnerInfo.Add(_new);
        }

        // Summons restart at lv 0 with every skill level at 1. SummonUpgrade treats skillLv[0] as
        // the summon's level.
        Info.summonInfo = new List<SummonInfo>();
        for (int a = 0; a < _totalSummons.Count; a++)
        {
            SummonInfo _new = new SummonInfo();
            _new.id = _totalSummons[a].id;
            _new.lv = 0;
            _new.isLock = Info.isSummonLock[a];
            _new.skillLv = new List<int>();
            for (int b = 0; b < _totalSummons[a].skill_id.Length; b++)
            {
                _new.skillLv.Add(1);
            }
            Info.summonInfo.Add(_new);
        }
        // Stamped on both paths before the new profile is written to the cache.
        Info.rebirthTime = System.DateTime.Now;
        SavePlayerData();
    }

    /// <summary>
    /// Deserializes the cached "PlayerSave" string into Info. If the conversion or the cast throws,
    /// it returns false and Info keeps its previous value. On success with _ischeck true, Info is
    /// still replaced but MainManager.IsReady is not set.
    /// </summary>
    public bool LoadPlayerData(bool _ischeck = false)
    {
        string _binarySource = MainManager.Instance.MainCacheData.GetString("PlayerSave");
        try
        {
			Info = (PlayerInfo)valvatecCryptography.BinaryToObject(_binarySource);
		}
        catch
        {
            return false;
        }

        if (!_ischeck)
        {
            MainManager.IsReady = true;
        }
        return true;
    }

    /// <summary>
    /// Writes to the same key that LoadPlayerData reads, marks MainManager ready and returns the
    /// serialized string.
    /// </summary>
    public string SavePlayerData()
    {
        string _binaries = valvatecCryptography.ObjectToBinary(Info);
		MainManager.Instance.MainCacheData.SetString("PlayerSave", _binaries);
        MainManager.IsReady = true;
        return _binaries;
    }

    /// <summary>
    /// Adds Num to the stored value, or replaces it when _dirSet is true, then returns the new
    /// value. UI refreshes happen only in the battle scene. Kinds at or before StopWatch in enum
    /// order also get a per-kind AchieveUI update there.
    /// </summary>
    public SuperBigNum addAchieve(AchieveEnum Kind, SuperBigNum Num, bool _dirSet = false)
    {
        if (!_dirSet)
            Info.achieve[(int)Kind].val += Num;
        else
            Info.achieve[(int)Kind].val = Num;

        if (MainManager.Instance.Scene == E_Scene.Battle)
        {
            UIGameManager.Instance.UpdateAchieveUI();
			UIManager.Instance.SetUpdataVal (FormType.Msg_Count, true);
        }

        if ((int)Kind <= (int)AchieveEnum.StopWatch && MainManager.Instance.Scene == E_Scene.Battle)
            UIManager.Instance.SetUpdataVal(FormType.AchieveUI, false, Kind);

        return Info.achieve[(int)Kind].val;
    }

    public SuperBigNum GetAchieveValue(AchieveEnum _kind)
    {
        return Info.achieve[(int)_kind].val;
    }

    /// <summary>
    /// Flags are unique by id. A repeated id is ignored, so the first time stamp stays.
    /// </summary>
    public void AddFlag(int _flagID)
    {
		if (ContainsFlag (_flagID))
			return;
		
        Flag _flagNew = new Flag();
        _flagNew.id = _flagID;
        _flagNew.isChecked = false;
        _flagNew.time = DateTime.Now;
        Instance.Info.flags.Add(_flagNew);
    }

    /// <summary>
    /// Ignores duplicate ids. A new entry also calls SettingUI's SignPrompt with (1, 0).
    /// </summary>
    public void AddIllustration(int _npcID)
    {
		if (ContainsIllustration (_npcID))
			return;

		Info.illustration.Add(_npcID);
        SettingUI.Instance.SignPrompt(1, 0);
    }

    /// <summary>
    /// For an existing flag, _step is added to its step. Otherwise a new flag is created with _step
    /// added to its initial step. Two calls with _step 2 leave one entry whose step grew by 4.
    /// </summary>
    public void AddbuhoFlag(int _flagID, int _step = 0)
    {
        int idx = GetbuhoFlagIdx(_flagID);
        if (idx > -1)
        {
            Instance.Info.quanoRexFlag[idx].step += _step;
            return;
        }

        Flag _flagNew = new Flag();
        _flagNew.id = _flagID;
        _flagNew.isChecked = false;
        _flagNew.step += _step;
        _flagNew.time = DateTime.Now;
        Instance.Info.quanoRexFlag.Add(_flagNew);
    }

    public void AddbuhoEventIdx()
    {
        Info.lastquanoRexEventIdx++;
    }

    public int GetbuhoEventIdx
    {
        get { return Info.lastquanoRexEventIdx; }
    }

    /// <summary>
    /// Id 140000 takes level and skill levels from the hero fields of Info, and the hero is never
    /// dead or locked. Any other id is looked up by id in partnerInfo.
    /// </summary>
    public unitCharacter GetCharacter(int _id)
    {
        unitCharacter _character = new unitCharacter();

        if (_id != 140000)
        {
            PartnerInfo _partner = _info.partnerInfo.Find(x => x.id.Equals(_id));
            _character.NewUnit(_id);
            _character.Level = _partner.lv;
            _character.IsDead = _partner.isDead;
            _character.IsLock = _partner.isLock;
            _character.SkillLv = _partner.skillLv;
        }
        else
        {
            _character.NewUnit(_id);
            _character.Level = _info.lv;
            _character.IsDead = false;
            _character.IsLock = false;
            _character.SkillLv = _info.skillLv;
        }
        return _character;
    }
    /// <summary>
    /// Matches by partner id, not by list index.
    /// </summary>
    public bool IsPartnerUnlocked(int _id)
    {
        return !Info.partnerInfo.Find(x => x.id.Equals(_id)).isLock;
    }

    public bool IsSummonUnlocked(int _id)
    {
        return !Info.summonInfo.Find(x => x.id.Equals(_id)).isLock;
    }

    public bool ContainsFlag(int _id)
    {
		return Info.flags.FindIndex (x => x.id.Equals (_id)) > -1;
    }

    public bool ContainsIllustration(int _id)
    {
        return Info.illustration.Contains(_id);
    }

    /// <summary>
    /// Slot 0 returns level + 1 (level 3 gives 4.0). Slots 1 to 3 return level × 0.1 (level 3 gives
    /// 0.3). Any other slot returns 1.0 without reading the list.
    /// </summary>
    public float PartnerEquipValue(int _idx, int _equipIdx)
    {
        switch (_equipIdx)
        {
            case 0:
                return Info.partnerInfo[_idx].equipLv[0] + 1;
            case 1:
            case 2:
            case 3:
                return Info.partnerInfo[_idx].equipLv[_equipIdx] * 0.1f;
            default:
                return 1.0f;
        }
    }

    /// <summary>
    /// Returns -1 when no flag has this id.
    /// </summary>
    public int GetbuhoFlagIdx(int _id)
    {
        return Info.quanoRexFlag.FindIndex(x => x.id.Equals(_id));
    }
    /// <summary>
    /// Returns false when the flag is absent, otherwise true once its step has reached _step.
    /// </summary>
    public bool CompletebuhoFlagStep(int _id, int _step)
    {
        int _idx = GetbuhoFlagIdx(_id);
        if (_idx <= -1)
            return false;
        return Instance.Info.quanoRexFlag[_idx].step >= _step;
    }

    public bool IsHeroSkinUnlocked(int _idx)
	{
		return Info.heroSkinUnlock[_idx];
	}
    public bool IsPartnerSkinUnlocked(int _partnerIdx, int _skinIdx)
	{
		return Info.partnerInfo[_partnerIdx].skinUnlock[_skinIdx];
	}

    /// <summary>
    /// Rounding to one decimal lets the whole-mile check below see exact values: 0.9 + 0.1 rounds
    /// to exactly 1.0. Each whole mile adds 1 to the Miles achievement and raises FarestMiles when
    /// the current total beats it. A step that jumps past a whole number, e.g. 0.9 to 1.2, is not
    /// counted.
    /// </summary>
    public float AddMiles(float _distance)
    {
        Info.miles += _distance;
        Info.miles = (float)Math.Round(Info.miles, 1);
        BattleManager.Instance.MapRollerController.UpdateMileText(BattleManager.Instance.CurType);
        if ((Info.miles % 1.0f).Equals(0.0f))
        {
            Instance.addAchieve(AchieveEnum.Miles, new SuperBigNum(1.0f, 0), false);
            SuperBigNum _new = new SuperBigNum(Info.miles, 0);
            _new.RefreshMetric(true);
            if (GetAchieveValue(AchieveEnum.FarestMiles) < _new) {
                addAchieve(AchieveEnum.FarestMiles, _new, true);
            }
        }
        // ReachMiles is reported only when the total is exactly 1.
        if(Info.miles == 1)
        {
            AchievementManager.instance.SendAchievement(E_GameCenterAchievement.ReachMiles, (int)Info.miles);
        }
        return Info.miles;
    }
    /// <summary>
    /// Crystals live in Info.Exp. Adding also counts toward the Crystal achievement and starts a
    /// delayed UI refresh unless one is already waiting.
    /// </summary>
    public SuperBigNum AddCrystal(SuperBigNum _amount)
    {
        Info.Exp += _amount;
        Instance.addAchieve(AchieveEnum.Crystal, _amount, false);
        if (!_isUpdatingUIVal)
            Timing.RunCoroutine(UpdateUIVal());
        return Info.Exp;
    }
    /// <summary>
    /// Subtracts whatever it is given and refreshes the crystal label. The balance test is the
    /// separate IsCrystalEnough.
    /// </summary>
    public SuperBigNum UseCrystal(SuperBigNum _amount)
    {
        Info.Exp -= _amount;
		BattleManager.Instance.ExpCrystalController.UpdateCrystalLabel (Info.Exp.ToString ());
        return Info.Exp;
    }
    public bool IsCrystalEnough(SuperBigNum _price)
    {
        return Info.Exp >= _price;
    }

    /// <summary>
    /// In battle this queues the delayed refresh and updates the money display. In the quanoRex
    /// scene it updates that scene's display. In other scenes only the value changes.
    /// </summary>
    public int AddGold(int _amount)
    {
        Info.gold += _amount;
        if (MainManager.Instance.Scene == E_Scene.Battle)
        {
            if (!_isUpdatingUIVal)
                Timing.RunCoroutine(UpdateUIVal());
            BattleManager.Instance.MoneyController.UpdateMoney();
        }
        else if (MainManager.Instance.Scene == E_Scene.quanoRex)
		{
			quanoRexManager.Instance.MoneyController.UpdateMoney();
        }
        return Info.gold;
    }
    /// <summary>
    /// Spending gold also triggers MainManager's cloud save with false.
    /// </summary>
    public int UseGold(int _amount)
    {
        Info.gold -= _amount;
		BattleManager.Instance.MoneyController.UpdateMoney();
		MainManager.Instance.Cloud_SaveGameData(false);
        return Info.gold;
    }
    public bool IsGoldEnough(int _price)
    {
        return Info.gold >= _price;
    }

    /// <summary>
    /// Also counts toward the TalentPoint achievement, queues the delayed refresh and updates the
    /// money display.
    /// </summary>
    public int AddTalentPoint(int _amount)
    {
        Info.talentPoint += _amount;
        Instance.addAchieve(AchieveEnum.TalentPoint, new SuperBigNum(_amount, 0), false);
        if (!_isUpdatingUIVal)
            Timing.RunCoroutine(UpdateUIVal());
        BattleManager.Instance.MoneyController.UpdateMoney();
        return Info.talentPoint;
    }
    public int UseTalentPoint(int _amount)
    {
        Info.talentPoint -= _amount;
        BattleManager.Instance.MoneyController.UpdateMoney();
        return Info.talentPoint;
    }
    public bool IsTalentPointEnough(int _price)
    {
        return Info.talentPoint >= _price;
    }

    /// <summary>
    /// Shared by AddCrystal, AddGold and AddTalentPoint so that a burst of changes leads to one UI
    /// refresh.
    /// </summary>
    float _readyTime;
    bool _isUpdatingUIVal;
    /// <summary>
    /// Waits about 0.8 s in 0.02 s steps, roughly 40 waits, then calls SetUpdataVal once. Callers
    /// skip starting another run while _isUpdatingUIVal is true, so additions during the wait share
    /// this refresh.
    /// </summary>
    IEnumerator<float> UpdateUIVal()
    {
        _readyTime = 0.0f;
        _isUpdatingUIVal = true;
        while (_readyTime < 0.8f)
        {
            yield return Timing.WaitForSeconds(0.02f);
            _readyTime += 0.02f;
        }
        UIManager.Instance.SetUpdataVal();
        _isUpdatingUIVal = false;
    }

    public void UnlockHeroSkin(int _idx)
    {
        Info.heroSkinUnlock[_idx] = true;
    }
    public void UnlockPartnerSkin(int _partnerIdx, int _skinIdx)
    {
        Info.partnerInfo[_partnerIdx].skinUnlock[_skinIdx] = true;
    }

    /// <summary>
    /// Adds _lv levels and counts them toward TotalHeroLv.
    /// </summary>
    public int HeroUpgrade(int _lv)
    {
        Info.lv += _lv;
        addAchieve(AchieveEnum.TotalHeroLv, new SuperBigNum(_lv, 0), false);
        return Info.lv;
    }

    /// <summary>
    /// Raises the stored level, then maps slot 0–3 to a skill type and buff key. It recomputes the
    /// bonus for the new level through FormulaUtility and hands it to the battle buff system under
    /// that key. Any other index still raises the level but passes E_SkillType.None and an empty
    /// key.
    /// </summary>
    public int HeroPassiveSkillUpgrade(int _idx, int _lv)
    {
        Info.skillLv[_idx] += _lv;
        E_SkillType _skillType = E_SkillType.None;
        string _key = string.Empty;
        float _val = 0.0f;
        switch (_idx)
        {
            case 0:
                _skillType = E_SkillType.ClickCriticalChance;
                _key = "PassiveSkill_ClickCriticalChance";
                break;
            case 1:
                _skillType = E_SkillType.StarFallChance;
                _key = "PassiveSkill_StarFallChance";
                break;
            case 2:
                _skillType = E_SkillType.DoubleGoblinChance;
                _key = "PassiveSkill_DoubleGoblinChance";
                break;
            case 3:
                _skillType = E_SkillType.SummonCDTimeReduceByClick;
                _key = "PassiveSkill_SummonCDTimeReduceByClick";
                break;
        }
        _val = FormulaUtility.PassiveSkillValue(_idx, Info.skillLv[_idx]);
        BattleManager.Instance.Buff.SetPlusValue(_skillType, _key, _val);
        return Info.skillLv[_idx];
    }

    /// <summary>
    /// Raises the talent level by one and applies the upgrade row's bonus under "TalentSkill_" plus
    /// the slot number, so index 0 uses "TalentSkill_1".
    /// </summary>
    public int HeroTalentUpgrade(int _idx, baseTalentUpgrade _upgradeData)
    {
        Info.talent[_idx].lv++;
        BattleManager.Instance.Buff.SetPlusValue((E_SkillType)_upgradeData.skillType, string.Format("TalentSkill_{0}", _idx + 1), _upgradeData.param);
        BattleManager.Instance.SkillUpgradeInform((E_SkillType)_upgradeData.skillType);
        return Info.talent[_idx].lv;
    }

    /// <summary>
    /// A locked, dead or departed partner is left unchanged and its level is returned. A partner at
    /// level 0 or below is told to attack before the level rises. The battle partner at the same
    /// index then decides through the out list which skill bonuses apply.
    /// </summary>
    public int PartnerUpgrade(int _idx, int _riseLv = 1)
    {
        bool _condition = Info.partnerInfo[_idx].isLock ||
                          Info.partnerInfo[_idx].isDead ||
                          Info.partnerInfo[_idx].isLeaveTeam;

        if (_condition)
            return Info.partnerInfo[_idx].lv;

        if (Info.partnerInfo[_idx].lv <= 0)
            BattleManager.Instance.PartnerList[_idx].DoAttack();
        
        Info.partnerInfo[_idx].lv += _riseLv;
        List<basePartnerUpgrade> _upgrades;
        if (BattleManager.Instance.PartnerList[_idx].SkillUpgrade(_riseLv, out _upgrades))
            ProcessPartnerSkillUpgrade(_idx, _upgrades);
        addAchieve(AchieveEnum.PartnerLv, new SuperBigNum(_riseLv, 0), false);
        return Info.partnerInfo[_idx].lv;
    }
    /// <summary>
    /// Applies each row's bonus under "PartnerSkill_" plus the partner number, then tells
    /// BattleManager which skill type changed.
    /// </summary>
    void ProcessPartnerSkillUpgrade(int _idx, List<basePartnerUpgrade> _upgradeData)
    {
        for (int a = 0; a < _upgradeData.Count; a++)
        {
            E_SkillType _skillType;
            _skillType = (E_SkillType)_upgradeData[a].skillType;
            BattleManager.Instance.Buff.SetPlusValue(_skillType, string.Format("PartnerSkill_{0}", _idx + 1), _upgradeData[a].param);
            BattleManager.Instance.SkillUpgradeInform(_skillType);
        }
    }

    /// <summary>
    /// A locked summon returns its level without counting the achievement. Otherwise the compound
    /// assignment returns the raised level, e.g. 3 plus 2 returns 5.
    /// </summary>
    public int SummonUpgrade(int _idx, int _lv)
    {
        if (Info.summonInfo[_idx].isLock)
        {
            return Info.summonInfo[_idx].skillLv[0];
        }
        Instance.addAchieve(AchieveEnum.SummonLv, new SuperBigNum(_lv, 0), false);
        return Info.summonInfo[_idx].skillLv[0] += _lv;
    }

    /// <summary>
    /// Equipment stops at level 5. Locked or departed partners are not changed, and the current
    /// level is returned in those cases.
    /// </summary>
    public int PartnerEquipUpgrade(int _idx, int _equipIdx)
    {
        if (Info.partnerInfo[_idx].isLock ||
            Info.partnerInfo[_idx].isLeaveTeam ||
            Info.partnerInfo[_idx].equipLv[_equipIdx] == 5)
            return Info.partnerInfo[_idx].equipLv[_equipIdx];

        Info.partnerInfo[_idx].equipLv[_equipIdx] += 1;
        BattleManager.Instance.EquipUpgradeInform(_idx, _equipIdx);

        return Info.partnerInfo[_idx].equipLv[_equipIdx];
    }
    /// <summary>
    /// Stores or overwrites the remaining time under the timer's ID.
    /// </summary>
    public void SignTimerSave(BaseTimer _timer)
    {
        TimeSpan _timeCache;
        bool _hasKey = Info.TimerSave.TryGetValue(_timer.ID, out _timeCache);
        if (!_hasKey)
        {
            Info.TimerSave.Add(_timer.ID, _timer.TimeLeft);
        }
        else
        {
            Info.TimerSave[_timer.ID] = _timer.TimeLeft;
        }
    }
    /// <summary>
    /// Replaces TimerSave with the dictionary that CollectTimers returns, but only when a timer
    /// manager exists.
    /// </summary>
    public void ProcessTimerSave()
    {
        if (EasyTimer.EasyTimerManager != null)
            Info.TimerSave = EasyTimer.CollectTimers(Info.TimerSave);
    }
    /// <summary>
    /// Integer division by 10,000,000 ticks per second gives whole seconds, so 2.7 s becomes 2. A
    /// missing key gives 0 and false.
    /// </summary>
    public bool GetSavedTimer(string _key, out float _timeLast)
    {
        TimeSpan _timeSpan;
        bool _success = Info.TimerSave.TryGetValue(_key, out _timeSpan);
        _timeLast = _success ? _timeSpan.Ticks / 10000000 : 0;
        return _success;
    }

    /// <summary>
    /// Stores the caller's array itself, without copying it.
    /// </summary>
    public void SetbuhoStatus(int[] _status)
    {
        Info.lastbuhoStatus = _status;
    }

    /// <summary>
    /// Ending 0 needs at least 19 events. Ending 1 is always available, and any other number never
    /// is.
    /// </summary>
    public bool GetEnding(int _endingNum)
    {
        switch (_endingNum)
        {
            case 0:
                return GetbuhoEventIdx >= 19;
            case 1:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Writes the three values into the caller's data and leaves the save state untouched.
    /// </summary>
    public void SetUserData(ref LoginUserData _data, string _userID, string _displayName, string _email)
    {
        _data.userID = _userID;
        _data.displayName = _displayName;
        _data.email = _email;
    }

    /// <summary>
    /// Discards all existing flags and adds one per baseJourney row, each stamped with the current
    /// time.
    /// </summary>
    public void TsSignAllFlags()
    {
        List<baseJourney> _flagList = DataManager_Super.Instance.GetGameData<baseJourney>();
        Instance.Info.flags = new List<Flag>();
        for (int i = 0; i < _flagList.Count; ++i)
        {
            Flag _flagNew = new Flag();
            _flagNew.id = _flagList[i].id;
            _flagNew.time = DateTime.Now;
            Instance.Info.flags.Add(_flagNew);
        }
    }
}
