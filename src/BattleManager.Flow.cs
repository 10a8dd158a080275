using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using valvatec.EasyTimer;

/// <summary>
/// The battle loop: waves of the main level and of the instances, the boss timer, shop skills,
/// goblins, stories and journeys, rebirth.
/// </summary>
public partial class BattleManager
{
    #region Waves
    /// <summary>Stage within the km: 0 is the boss at a whole km (but 0 km), 1-9 the waves after it.</summary>
    private int StageIdx { get { return Mathf.RoundToInt(PlayerSave.Instance.Info.miles % 1 * 10); } }

    private int EnemyLevel { get { return Mathf.CeilToInt(Mathf.Max(1f, PlayerSave.Instance.Info.miles)); } }

    /// <summary>Each 10 km has its scenery; a km's boss still belongs to the km before it.</summary>
    private int SceneryIdx
    {
        get
        {
            int _count = DataManager_Super.Instance.GetGameData<baseScene>().Count;
            return (EnemyLevel - 1) / 10 % _count;
        }
    }

    /// <summary>Called once per enemy death, after the rewards.</summary>
    public void NextWave(E_BattleType _type)
    {
        if (_type == E_BattleType.MainLevel)
        {
            NextMainWave();
            return;
        }

        CurInstanceIdx++;
        if (CurInstanceIdx >= CurInstanceZone.Count)
        {
            Timing.RunCoroutine(_LeaveInstance().CancelWith(gameObject));
            return;
        }
        SpawnInstanceEnemy();
        MoveOn();
        MapRollerController.Roll(_type);
        MapRollerController.UpdateMileText(_type);
    }

    private void NextMainWave()
    {
        PlayerInfo _info = PlayerSave.Instance.Info;

        // The plain enemy fought after an escape is down: the boss comes back.
        if (IsEscapeFromBoss)
        {
            IsEscapeFromBoss = _info.isEscape = false;
            MoveOn();
            SpawnEnemy(_info.bossCache, E_GrowthType.Boss, SuperBigNum.Zero);
            return;
        }

        float _lastMiles = _info.miles;
        bool _bossDown = Enemy.GrouthType == E_GrowthType.Boss;
        if (_bossDown)
        {
            StartEventStory(E_StoryTiming.AfterBattle, _lastMiles);
        }

        // After the round's last event the miles stay (its boss comes back) until the ending.
        if (!_milesLocked)
        {
            PlayerSave.Instance.AddMiles(0.1f);
        }
        // A new km starts with its boss; the gem planned for it becomes the current one.
        if (StageIdx == 0)
        {
            CurHasGem = NextHasGem;
            CurGemIdx = NextGemIdx;
            CurGemAvailable = true;
            NextGemIdx = UnityEngine.Random.Range(1, 10);
        }

        SpawnMainEnemy();
        MoveOn();
        ShowGoblins();

        if (_bossDown && _lastMiles > 0 && _lastMiles % 10 == 0 && _info.miles > _lastMiles)
        {
            Timing.RunCoroutine(_ChangeScenery().CancelWith(gameObject));
        }
        else
        {
            MapRollerController.Roll(E_BattleType.MainLevel);
        }

        if (!CheckForceRebirth())
        {
            StartEventStory(E_StoryTiming.BeforeBattle, _info.miles);
        }
    }

    private void SpawnMainEnemy()
    {
        baseScene _scene = DataManager_Super.Instance.GetGameData<baseScene>()[SceneryIdx];
        baseSceneMonster _monsters = DataManager_Super.Instance.GetGameDataByID<baseSceneMonster>(_scene.id);
        int _stage = StageIdx;

        if (_stage == 0 && PlayerSave.Instance.Info.miles > 0)
        {
            SpawnEnemy(_monsters.boss_id, E_GrowthType.Boss, SuperBigNum.Zero);
        }
        else if (CurHasGem && CurGemAvailable && _stage == CurGemIdx)
        {
            CurGemAvailable = false;
            SpawnEnemy(130000, E_GrowthType.Crystal, SuperBigNum.Zero);
        }
        else
        {
            SpawnEnemy(_monsters.npc_id[UnityEngine.Random.Range(0, _monsters.npc_id.Length)], E_GrowthType.Normal, SuperBigNum.Zero);
        }
    }

    /// <summary>The gem type is chosen before SetInfo, which reads it; a zero HP means full.</summary>
    private void SpawnEnemy(int _id, E_GrowthType _growth, SuperBigNum _hp)
    {
        if (_id == 130000)
        {
            CurGemType = (E_GemType)UnityEngine.Random.Range(0, 3);
        }
        IsCurEnemyBoss = _growth == E_GrowthType.Boss;
        Enemy.SetInfo(_id, _growth, EnemyLevel, _hp);
        // A gem is met by its size: the gallery keeps 130001-130003.
        PlayerSave.Instance.AddIllustration(_id == 130000 ? _id + (int)CurGemType + 1 : _id);

        bool _bossFight = IsCurEnemyBoss && CurType == E_BattleType.MainLevel;
        BossClock.gameObject.SetActive(_bossFight);
        if (_bossFight)
        {
            EasyTimer.StopTimer("BossFightTimer");
            BaseTimer _timer = null;
            _timer = EasyTimer.StartTimer("BossFightTimer", MainInfo.Instance.Parameter["boss_time_limit"])
                .OnTimerUpdate(() => BossClock.text = Mathf.CeilToInt((float)_timer.TimeLeft.TotalSeconds).ToString(), 0.2f)
                .OnTimerComplete(EscapeFromBoss);
        }
    }

    /// <summary>The boss time ran out: a plain enemy replaces the boss until it is beaten.</summary>
    private void EscapeFromBoss()
    {
        PlayerInfo _info = PlayerSave.Instance.Info;
        IsEscapeFromBoss = _info.isEscape = true;
        _info.bossCache = Enemy.NpcInfo.id;
        EasyTimer.StopTimer("BossKillTimer");

        baseSceneMonster _monsters = DataManager_Super.Instance.GetGameDataByID<baseSceneMonster>(DataManager_Super.Instance.GetGameData<baseScene>()[SceneryIdx].id);
        SpawnEnemy(_monsters.npc_id[UnityEngine.Random.Range(0, _monsters.npc_id.Length)], E_GrowthType.Normal, SuperBigNum.Zero);
    }

    private void MoveOn()
    {
        SceneController.MoveBG();
        Hero.SetAnim("Move");
    }

    private void RefreshSceneryState()
    {
        int _idx = SceneryIdx;
        baseScene _scene = DataManager_Super.Instance.GetGameData<baseScene>()[_idx];
        CurSceneryIdx = _idx + 1;
        CurSceneName = _scene.name_start;
        PlayerSave.Instance.Info.sceneryInfo.Set(_scene.bg_id, _scene.name_start, _idx % 8 + 1);
    }

    /// <summary>Every 10 km: the map shows the new scenery, whose background is then set.</summary>
    private IEnumerator<float> _ChangeScenery()
    {
        RefreshSceneryState();
        while (ChangeScenery.IsPlaying)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        ChangeScenery.SetActiveCutScene(true, E_BattleType.MainLevel);
        while (ChangeScenery.IsPlaying)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        SceneController.SetBg();
        yield return Timing.WaitForSeconds(1.5f);
        ChangeScenery.SetActiveCutScene(false, E_BattleType.MainLevel);
        while (ChangeScenery.IsPlaying)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        MapRollerController.Init(E_BattleType.MainLevel);
    }
    #endregion

    #region Instances
    /// <summary>The daily crystal level: the first Instance row (the one no partner enters).</summary>
    public void StartCrystalLevel()
    {
        Timing.RunCoroutine(_EnterInstance(E_BattleType.GemLevel, DataManager_Super.Instance.GetGameData<baseInstance>()[0].id).CancelWith(gameObject));
    }

    /// <summary>The recruitment stage of the partner whose stage form is open (the form's check button).</summary>
    public void StartPartnerLevel()
    {
        Timing.RunCoroutine(_EnterInstance(E_BattleType.PartnerLevel, GameObject.Find("Msg_PartnerLevelUI").GetComponent<Msg_PartnerLevelUI>().GetPartnerInstanceID).CancelWith(gameObject));
    }

    /// <summary>The main-level enemy stays in the save (FightEnemy keeps it) for the way back.</summary>
    private IEnumerator<float> _EnterInstance(E_BattleType _type, int _id)
    {
        while (ChangeScenery.IsPlaying)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        ChangeScenery.SetActiveCutScene(true, _type, _id);
        yield return Timing.WaitForSeconds(0.5f);

        _instanceId = _id;
        CurType = _type;
        CurInstanceZone = DataManager_Super.Instance.GetGameDataGroupByID<baseInstanceZone>(DataManager_Super.Instance.GetGameDataByID<baseInstance>(_id).zone_id);
        CurInstanceIdx = 0;
        SpawnInstanceEnemy();
        MapRollerController.Init(_type);
        MapRollerController.UpdateMileText(_type);

        while (ChangeScenery.IsPlaying)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        ChangeScenery.SetActiveCutScene(false, _type, _id);
    }

    /// <summary>The last wave of a zone is its boss, unless it is a gem.</summary>
    private void SpawnInstanceEnemy()
    {
        int _npc = CurInstanceZone[CurInstanceIdx].npc_id;
        E_GrowthType _growth = _npc == 130000 ? E_GrowthType.Crystal
            : CurInstanceIdx == CurInstanceZone.Count - 1 ? E_GrowthType.Boss : E_GrowthType.Normal;
        SpawnEnemy(_npc, _growth, SuperBigNum.Zero);
    }

    /// <summary>Back to the saved main-level enemy; a cleared partner stage completes its journey.</summary>
    private IEnumerator<float> _LeaveInstance()
    {
        E_BattleType _type = CurType;
        while (ChangeScenery.IsPlaying)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        ChangeScenery.SetActiveCutScene(true, _type, _instanceId);
        yield return Timing.WaitForSeconds(0.5f);

        PlayerInfo _info = PlayerSave.Instance.Info;
        CurType = E_BattleType.MainLevel;
        SpawnEnemy(_info.enemyId, _info.enemyGrouthType, _info.enemyHp);
        MapRollerController.Init(CurType);
        MapRollerController.UpdateMileText(CurType);

        while (ChangeScenery.IsPlaying)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        ChangeScenery.SetActiveCutScene(false, _type, _instanceId);

        if (_type == E_BattleType.PartnerLevel)
        {
            CompleteJourney(DataManager_Super.Instance.GetGameDataByKey<baseCharacter>("instance_id", _instanceId).journey_id);
        }
    }
    #endregion

    #region Timers and pauses
    /// <summary>Holds the boss time limit, e.g. while a summon launches.</summary>
    public void SetBossTimer(bool _pause)
    {
        if (_pause)
        {
            EasyTimer.PauseTimer("BossFightTimer");
        }
        else
        {
            EasyTimer.ContinueTimer("BossFightTimer");
        }
    }

    public void TimerPauseWhenStopAttack(BaseTimer _timer)
    {
        if (StopAttack)
        {
            _timer.Pause();
        }
        else
        {
            _timer.Continue();
        }
    }

    /// <summary>Around the map, partner and crystal-level cut-scenes.</summary>
    public void PauseChangeBattle()
    {
        _battlePaused = true;
    }

    public void ContinueChangeBattle()
    {
        _battlePaused = false;
        AllHerosIdle();
    }
    #endregion

    #region Shop skills
    /// <summary>The hero attacks by himself at auto_click_rate taps a second.</summary>
    public void StartAutoClick(float _seconds)
    {
        _autoClickLeft += _seconds;
        if (!IsAutoClicking)
        {
            Timing.RunCoroutine(_AutoClick().CancelWith(gameObject));
        }
    }

    private IEnumerator<float> _AutoClick()
    {
        IsAutoClicking = true;
        float _interval = 1f / MainInfo.Instance.Parameter["auto_click_rate"];
        while (_autoClickLeft > 0)
        {
            yield return Timing.WaitForSeconds(_interval);
            _autoClickLeft -= _interval;
            if (!StopAttack && !IsPauseFight)
            {
                Hero.DoAttack(false);
            }
        }
        _autoClickLeft = 0;
        IsAutoClicking = false;
    }

    /// <summary>
    /// _idx is the shop row: 5 (skill 560006) holds the monsters' attacks for the skill's value in
    /// seconds, 6 (skill 560007) ends the summon cooldowns (the controller's ClearAllCDStatus).
    /// </summary>
    public void StartShopBuff(int _idx)
    {
        baseSkill _skill = DataManager_Super.Instance.GetGameDataByID<baseSkill>(DataManager_Super.Instance.GetGameData<baseGoldShop>()[_idx].skill_id);
        switch (_idx)
        {
            case 5:
                IsShopSkillPerforming = true;
                EasyTimer.PauseTimer("BossKillTimer");
                Timing.RunCoroutine(_After(_skill.skill_value_id, () =>
                {
                    EasyTimer.ContinueTimer("BossKillTimer");
                    IsShopSkillPerforming = false;
                }).CancelWith(gameObject));
                break;
            case 6:
                SummonLaunchController.ClearAllCDStatus();
                break;
        }
    }

    /// <summary>The current enemy falls at once; the skill lasts until the next one is in place.</summary>
    public void StartDirectlyKill()
    {
        IsShopSkillPerforming = true;
        Enemy.ApplyDamage(Enemy.HP, false, false);
        Timing.RunCoroutine(_DirectlyKillEnd().CancelWith(gameObject));
    }

    private IEnumerator<float> _DirectlyKillEnd()
    {
        yield return Timing.WaitForOneFrame;
        while (IsMoving)
        {
            yield return Timing.WaitForOneFrame;
        }
        IsShopSkillPerforming = false;
    }

    private IEnumerator<float> _After(float _seconds, Action _do)
    {
        yield return Timing.WaitForSeconds(_seconds);
        _do();
    }
    #endregion

    #region Goblins
    /// <summary>A goblin may come with each main-level wave, a second one by the passive skill.</summary>
    private void ShowGoblins()
    {
        if (UnityEngine.Random.Range(0f, 1f) >= MainInfo.Instance.Parameter["goblin_appear_chance"])
        {
            return;
        }
        Goblins[0].SetActive(true);
        if (UnityEngine.Random.Range(0f, 1f) < Buff.GetPlusValue(E_SkillType.DoubleGoblinChance, false))
        {
            Goblins[1].SetActive(true);
        }
    }

    /// <summary>A goblin was tapped: it leaves and offers a random reward.</summary>
    public void ApplyGoblin(int _idx)
    {
        // The popup cannot open during a story or while another form opens.
        if (!Goblins[_idx].activeSelf || UIManager.Instance.IsShow || StoryController.IsTalking)
        {
            return;
        }
        Goblins[_idx].SetActive(false);
        PlayerSave.Instance.addAchieve(AchieveEnum.Gnome, new SuperBigNum(1, 0), false);
        GoblinReward _reward = (GoblinReward)UnityEngine.Random.Range(0, Enum.GetValues(typeof(GoblinReward)).Length);
        UIManager.Instance.AppearForm(FormType.Msg_GoblinFoundUI, AppearType.OnlyAppear, _reward);
    }

    /// <summary>Grants a goblin reward; the buffs last _seconds. Amounts are the popup's.</summary>
    public void RunGoblinBuff(GoblinReward _reward, float _seconds)
    {
        SuperBigNum _crystal = FormulaUtility.EnemyCrystalDrop(E_GrowthType.Crystal, 1f);
        switch (_reward)
        {
            case GoblinReward.AdGold:
                GoblinGold(5);
                break;
            case GoblinReward.DirectlyGold:
                GoblinGold(1);
                break;
            case GoblinReward.AdCrystal:
                ExpCrystalController.RunCrystalAnim(30, _crystal * 0.6f, 2);
                break;
            case GoblinReward.DirectlyCrystal:
                ExpCrystalController.RunCrystalAnim(30, _crystal * 0.2f, 3);
                break;
            case GoblinReward.AdBuff_ClickDmg:
                GoblinBuff(E_SkillType.ClickDamage_byGoblin, 0.5f, _seconds);
                break;
            case GoblinReward.AdBuff_CriticalChance:
                GoblinBuff(E_SkillType.ClickCriticalChance_byGoblin, 0.5f, _seconds);
                break;
            case GoblinReward.AdBuff_AtkSpeed:
                GoblinBuff(E_SkillType.AllPartnerAttackSpeed_byGoblin, 0.5f, _seconds);
                break;
            case GoblinReward.AdBuff_StarFallChance:
                _goblinStarFall = 2f;
                Timing.RunCoroutine(_After(_seconds, () => _goblinStarFall = 0f).CancelWith(gameObject));
                break;
            case GoblinReward.AdBuff_AutoClick:
                StartAutoClick(_seconds);
                break;
            case GoblinReward.AdBuff_ComboMax:
                Hero.SetMaxComboLockEvent(true);
                Timing.RunCoroutine(_After(_seconds, () => Hero.SetMaxComboLockEvent(false)).CancelWith(gameObject));
                break;
        }
    }

    private void GoblinGold(int _amount)
    {
        MoneyController.ShowGold();
        StartCurveAnim(MoneyController.GoldPicTrans.gameObject, 0.8f, _amount, ExpCrystalController.EnemyCreateRoot, MoneyController.GoldPicTrans, () =>
        {
            PlayerSave.Instance.AddGold(1);
        });
    }

    /// <summary>A timed buff ends by going back to 0; attack speed is recomputed both times.</summary>
    private void GoblinBuff(E_SkillType _type, float _value, float _seconds)
    {
        Buff.SetPlusValue(_type, "Goblin", _value);
        SetAllAttackSpeed();
        Timing.RunCoroutine(_After(_seconds, () =>
        {
            Buff.SetPlusValue(_type, "Goblin", 0);
            SetAllAttackSpeed();
        }).CancelWith(gameObject));
    }
    #endregion

    #region Journeys and stories
    /// <summary>
    /// Journey preconditions by kind: 8, the character value[0] is unlocked; 19, value[0] km are
    /// reached. No other kind can be read off the game, so it counts as not met.
    /// </summary>
    public bool CheckPrecondition(baseJourneyPrecondition _condition)
    {
        PlayerInfo _info = PlayerSave.Instance.Info;
        switch (_condition.kind)
        {
            case 8:
                PartnerInfo _partner = _info.partnerInfo.Find(x => x.id == _condition.value[0]);
                SummonInfo _summon = _info.summonInfo.Find(x => x.id == _condition.value[0]);
                return _partner != null ? !_partner.isLock : _summon == null || !_summon.isLock;
            case 19:
                return _info.miles >= _condition.value[0];
        }
        return false;
    }

    /// <summary>A finished journey is flagged; the partners, summons or Tutu it brings join.</summary>
    private void CompleteJourney(int _journeyId)
    {
        PlayerInfo _info = PlayerSave.Instance.Info;
        bool _hadTutu = Kf_TutuMnr.HasTutu;
        PlayerSave.Instance.AddFlag(_journeyId);
        if (!_hadTutu && Kf_TutuMnr.HasTutu)
        {
            Kf_TutuMnr.UnlockTutu();
        }

        for (int i = 0; i < _info.partnerInfo.Count; i++)
        {
            if (_info.partnerInfo[i].isLock && PartnerList[i].CharacterInfo.BaseInfo.journey_id == _journeyId)
            {
                _info.partnerInfo[i].isLock = _info.isPartnerLock[i] = false;
                PlayerSave.Instance.AddIllustration(PartnerList[i].NpcInfo.id);
                PartnerList[i].CharacterInfo.IsLock = false;
                SideManager.Instance.GetMenu(1).GetComponent<SidePartner>().DoUpdateInfo(i);
                UIGameManager.Instance.GetPartnerCutScene.PlayCutScene(_info.partnerInfo[i].id, PartnerList[i].NpcInfo.pic);
            }
        }
        for (int i = 0; i < _info.summonInfo.Count; i++)
        {
            if (_info.summonInfo[i].isLock && DataManager_Super.Instance.GetGameDataByID<baseCharacter>(_info.summonInfo[i].id).journey_id == _journeyId)
            {
                _info.summonInfo[i].isLock = _info.isSummonLock[i] = false;
                PlayerSave.Instance.AddIllustration(DataManager_Super.Instance.GetGameDataByID<baseCharacter>(_info.summonInfo[i].id).npc_id);
                SummonLaunchController.UnlockSummon(i);
            }
        }
    }

    /// <summary>Plays a story; its journey is the one whose story it is.</summary>
    public void StartStory(int _storyId)
    {
        baseJourney _journey = DataManager_Super.Instance.GetGameDataByKey<baseJourney>("story_id", _storyId);
        ShowStory(_storyId, _journey != null ? _journey.id : 0, false);
    }

    /// <summary>Replays a cleared journey's story; nothing is flagged or unlocked again.</summary>
    public void StartReviewStory(baseJourney _journey)
    {
        if (_journey.story_id != 0)
        {
            ShowStory(_journey.story_id, 0, true);
        }
    }

    /// <summary>The journey due at this whole km, in this story round, at this timing.</summary>
    private void StartEventStory(E_StoryTiming _timing, float _miles)
    {
        if (_miles % 1 != 0)
        {
            return;
        }
        int _km = (int)_miles;
        int _round = PlayerSave.Instance.Info.storyRound;
        // A round's opening (its 0 km story) plays as MainInfo decides; in round 4 only after the ending.
        if (_km == 0 && !MainInfo.Instance.CheckOpeningEvent(_round))
        {
            return;
        }
        baseEvent _event = DataManager_Super.Instance.GetGameData<baseEvent>().Find(x =>
            x.story_round == _round && x.km == _km && x.timing == (int)_timing
            && !PlayerSave.Instance.ContainsFlag(DataManager_Super.Instance.GetGameDataByID<baseJourney>(x.id).story_id));
        if (_event == null || !MainInfo.Instance.CheckSpecialEvent(_timing, _round, _km))
        {
            return;
        }
        int _storyId = DataManager_Super.Instance.GetGameDataByID<baseJourney>(_event.id).story_id;
        if (_storyId != 0)
        {
            ShowStory(_storyId, _event.id, false);
        }
    }

    /// <summary>
    /// The rows of the story table of the current language. At its end the journey completes, and
    /// a story that forces a rebirth runs the credits, which reload the battle; the ending story opens the
    /// end-of-story panel; a fake event's story leads into the studio. The round's last event locks
    /// the miles as it starts, the ending unlocks them; a partner may leave the team.
    /// </summary>
    private void ShowStory(int _storyId, int _eventId, bool _isReview)
    {
        if (StoryController.IsTalking)
        {
            return;
        }
        isReview = _isReview;
        isEnding = MainInfo.Instance.IsStoryEnding(_storyId);
        if (!_isReview && MainInfo.Instance.IsLockMiles(_storyId))
        {
            _milesLocked = true;
        }
        Action _onComplete = () =>
        {
            isReview = false;
            if (_isReview)
            {
                return;
            }
            if (MainInfo.Instance.IsUnlockMiles(_storyId))
            {
                _milesLocked = false;
            }
            int _leaving = MainInfo.Instance.IsPantnerLeave(_storyId);
            if (_leaving >= 0)
            {
                PlayerSave.Instance.Info.partnerInfo[_leaving].isLeaveTeam = true;
            }
            if (_eventId != 0)
            {
                CompleteJourney(_eventId);
            }
            if (MainInfo.Instance.IsForceRebirth(_storyId))
            {
                StartCredits();
            }
            if (isEnding)
            {
                UIManager.Instance.AppearForm(FormType.Msg_GameEnding, AppearType.OnlyAppear);
            }
            if (MainInfo.Instance.IsEnterQuanoRex(_storyId))
            {
                GotoquanoRex();
            }
        };

        switch (MainInfo.Lang)
        {
            case E_Lang.EN:
                StoryController.ShowStory(DataManager_Super.Instance.GetGameDataGroupByID<baseStoryEN>(_storyId).ToArray(), 0, true, false, _eventId, _onComplete);
                break;
            case E_Lang.JP:
                StoryController.ShowStory(DataManager_Super.Instance.GetGameDataGroupByID<baseStoryJP>(_storyId).ToArray(), 0, true, false, _eventId, _onComplete);
                break;
            default:
                StoryController.ShowStory(DataManager_Super.Instance.GetGameDataGroupByID<baseStoryTW>(_storyId).ToArray(), 0, true, false, _eventId, _onComplete);
                break;
        }
    }
    #endregion

    #region Rebirth, studio
    /// <summary>
    /// Talent points for a rebirth, as the form's rows name them: one per hero level, per partner
    /// level and per summon level of the team, plus one per earlier rebirth.
    /// </summary>
    public int CalRebirthReward(UILabel _hero, UILabel _partner, UILabel _summon, UILabel _total, UILabel _bonus)
    {
        PlayerInfo _info = PlayerSave.Instance.Info;
        int _partnerLv = 0, _summonLv = 0;
        for (int i = 0; i < _info.partnerInfo.Count; i++)
        {
            _partnerLv += _info.partnerInfo[i].isLock ? 0 : _info.partnerInfo[i].lv;
        }
        for (int i = 0; i < _info.summonInfo.Count; i++)
        {
            _summonLv += _info.summonInfo[i].isLock ? 0 : _info.summonInfo[i].skillLv[0];
        }

        int _heroPoint = _info.lv;
        int _partnerPoint = _partnerLv;
        int _summonPoint = _summonLv;
        int _bonusPoint = _info.round - 1;
        int _totalPoint = _heroPoint + _partnerPoint + _summonPoint + _bonusPoint;

        _hero.text = _heroPoint.ToString();
        _partner.text = _partnerPoint.ToString();
        _summon.text = _summonPoint.ToString();
        _bonus.text = _bonusPoint.ToString();
        _total.text = _totalPoint.ToString();
        return _totalPoint;
    }

    /// <summary>
    /// Like the credits' end: the round (and with _nextStoryRound the story round) goes up and the
    /// battle reloads; Init then resets the progress and pays the cached talent points.
    /// </summary>
    public void Rebirth(bool _nextStoryRound)
    {
        PlayerSave.Instance.addAchieve(AchieveEnum.Rebirth, new SuperBigNum(1f, 0));
        PlayerSave.Instance.Info.round += 1;
        if (_nextStoryRound)
        {
            PlayerSave.Instance.Info.storyRound += 1;
        }
        MainManager.Instance.IsRebirth = true;
        UIManager.Instance.SceneLoading.SetBorder(true, true);
        MainManager.Instance.ChangeScene(E_Scene.Battle);
    }

    /// <summary>
    /// Past the round's last km with its last journey done (e.g. a quit during the credits, or the
    /// ending seen), the credits run and start the next round.
    /// </summary>
    private bool CheckForceRebirth()
    {
        int _round = PlayerSave.Instance.Info.storyRound;
        if (_creditsRolling || MainInfo.Instance.CheckForceRebirth(_round)
            && DataManager_Super.Instance.GetGameData<baseEvent>().Exists(x => x.story_round == _round && MainInfo.Instance.IsForceRebirthWithJour(x.id)))
        {
            StartCredits();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The credits that end the round, once: a hit still under way may fell one more enemy meanwhile,
    /// and each run of the credits raises the round.
    /// </summary>
    private void StartCredits()
    {
        if (!_creditsRolling)
        {
            _creditsRolling = true;
            GameObject.Find("CGPlayer_Panel").GetComponent<CreditPlayer>().StartCredits(1);
        }
    }

    public void GotoquanoRex()
    {
        UIManager.Instance.SceneLoading.SetBorder(true, true);
        MainManager.Instance.ChangeScene(E_Scene.quanoRex);
    }
    #endregion
}
