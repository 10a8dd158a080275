using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using valvatec.EasyTimer;
using Tutorial;

/// <summary>
/// The battle scene's singleton: owns the fighters and the battle widgets, runs the waves of the
/// main level and of the instances, and answers the other classes' questions about the battle.
/// Instance is null outside the MainBattle scene.
/// </summary>
public partial class BattleManager : MonoBehaviour
{
    #region Instance & flags
    public static BattleManager Instance;

    /// <summary>Global fight pause: partner hits deal no damage and taps do nothing.</summary>
    public static bool IsPauseFight;
    /// <summary>True while the background scrolls or a summon launches.</summary>
    public static bool IsMoving;
    public static bool IsPauseSummon;
    /// <summary>The boss time ran out: one plain enemy is fought before the boss comes back.</summary>
    public static bool IsEscapeFromBoss;
    public static bool IsCurEnemyBoss;
    #endregion

    #region Owned references
    public BuffManager Buff { get; private set; }
    public FightHero Hero { get; private set; }
    public FightEnemy Enemy { get; private set; }
    /// <summary>Index i is PlayerSave.Info.partnerInfo[i].</summary>
    public List<FightPartner> PartnerList { get; private set; }
    public MoneyWidgetController MoneyController { get; private set; }
    public CrystalController ExpCrystalController { get; private set; }
    public MapRollerController MapRollerController { get; private set; }
    public SummonLaunchController SummonLaunchController { get; private set; }
    public StoryController StoryController { get; private set; }
    public MsgBarController MsgBarController { get { return MsgBarController.Instance; } }
    public SceneryController SceneController { get; private set; }
    public DipScreenController DipScreenController { get; private set; }
    public SummonCat Kitty { get; private set; }
    public Camera MainCamera { get; private set; }
    public SKAnimController ValvatecSK { get; private set; }

    private ChangeSceneryCutScene ChangeScenery;
    private GameObject HitLabelTemplate;
    private UIWidget ComboBonusWidget;
    private UILabel ComboBonusCount;
    private UILabel ComboBonusAtk;
    private TweenScale ComboBonusAtkTween;
    private UILabel BossClock;
    private GameObject[] Goblins = new GameObject[2];
    #endregion

    #region Battle state
    public E_BattleType CurType { get; private set; }
    public List<baseInstanceZone> CurInstanceZone { get; private set; }
    public int CurInstanceIdx { get; private set; }
    public E_GemType CurGemType { get; private set; }
    public bool CurHasGem { get; private set; }
    public bool CurGemAvailable { get; private set; }
    public int CurGemIdx { get; private set; }
    public bool NextHasGem { get; private set; }
    public int NextGemIdx { get; private set; }
    public int CurSceneryIdx { get; private set; }
    public string CurSceneName { get; private set; }
    public int CurInputControllerIndex { get; set; }
    public bool OfflineResourcesWaiting { get; set; }
    /// <summary>Seconds the game was closed, taken off the saved revive and cooldown timers.</summary>
    public float offlineTime { get; private set; }
    public bool InitEnd { get; private set; }
    public bool isReview { get; private set; }
    public bool isEnding { get; private set; }
    public bool IsAutoClicking { get; private set; }
    public bool IsShopSkillPerforming { get; private set; }

    /// <summary>
    /// Combat frozen: a cut-scene pause, the offline popup, a story, or the settings' login check.
    /// The fight pause (IsPauseFight) is separate, since partners keep fighting it while escaping.
    /// </summary>
    public bool StopAttack
    {
        get
        {
            return _battlePaused || OfflineResourcesWaiting || StoryController.IsTalking || MainManager.Instance.SettingStop;
        }
    }

    /// <summary>The tap combo holds while the player cannot tap.</summary>
    public bool PauseResetCombo { get { return StopAttack || IsPauseFight; } }

    /// <summary>
    /// A boss's chance (percent) to kill a partner every interval (seconds). The data has one
    /// chance and one interval, so the 100 km, 10 km and other bosses share them.
    /// </summary>
    public int BossKillChance_100 { get { return BossKillChance_Normal; } }
    public int BossKillChance_10 { get { return BossKillChance_Normal; } }
    public int BossKillChance_Normal { get { return Mathf.RoundToInt(MainInfo.Instance.Parameter["partner_boss_kill_chance"] * 100f); } }
    public int BossKillInterval_100 { get { return BossKillInterval_Normal; } }
    public int BossKillInterval_10 { get { return BossKillInterval_Normal; } }
    public int BossKillInterval_Normal { get { return Mathf.RoundToInt(MainInfo.Instance.Parameter["partner_boss_kill_interval"]); } }

    private bool _battlePaused;
    private int _instanceId;
    private float _autoClickLeft;
    private float _goblinStarFall;
    /// <summary>The miles stop after the round's last event until the ending has played.</summary>
    private bool _milesLocked;
    private bool _creditsRolling;
    private string _pendingTip;
    private readonly object _tipLock = new object();
    #endregion

    #region Initial
    private void Awake()
    {
        Instance = this;
        IsPauseFight = IsMoving = IsPauseSummon = IsEscapeFromBoss = IsCurEnemyBoss = false;

        // UIManager reads the story controller as soon as its forms are ready.
        StoryController = GameObject.Find("StoryController").GetComponent<StoryController>();

        Transform _characters = GameObject.Find("Characters").transform;
        Hero = _characters.Find("Hero").GetComponent<FightHero>();
        Enemy = _characters.Find("Enemy").GetComponent<FightEnemy>();
        ValvatecSK = _characters.Find("Valvatec").GetComponent<SKAnimController>();
        MoneyController = GameObject.Find("MoneyWidget").GetComponent<MoneyWidgetController>();
        ExpCrystalController = GameObject.Find("ExpCrystalWidget").GetComponent<CrystalController>();
        MapRollerController = GameObject.Find("MapRoller").GetComponent<MapRollerController>();
        SummonLaunchController = GameObject.Find("SummonLaunchController").GetComponent<SummonLaunchController>();
        SceneController = GameObject.Find("Scenery").GetComponent<SceneryController>();
        DipScreenController = GameObject.Find("DipScreen").GetComponent<DipScreenController>();
        Kitty = GameObject.Find("SummonCat").GetComponent<SummonCat>();
        ChangeScenery = GameObject.Find("ChangeScenery").GetComponent<ChangeSceneryCutScene>();
        MainCamera = Camera.main;

        HitLabelTemplate = GameObject.Find("HitLabel");
        HitLabelTemplate.SetActive(false);
        ComboBonusWidget = GameObject.Find("ComboBonus").GetComponent<UIWidget>();
        ComboBonusCount = ComboBonusWidget.transform.Find("Combo").GetComponent<UILabel>();
        ComboBonusAtk = ComboBonusWidget.transform.Find("Atk").GetComponent<UILabel>();
        ComboBonusAtkTween = ComboBonusAtk.GetComponent<TweenScale>();
        ComboBonusWidget.alpha = 0f;
        BossClock = GameObject.Find("EnemyHPB_Widget").transform.Find("ClockWidget").GetComponent<UILabel>();
        Transform _goblinWidget = GameObject.Find("GoblinWidget").transform;
        for (int i = 0; i < Goblins.Length; i++)
        {
            Goblins[i] = _goblinWidget.Find(string.Format("Goblin_{0}", i)).gameObject;
            Goblins[i].SetActive(false);
        }
    }

    private void Start()
    {
        Timing.RunCoroutine(Init().CancelWith(gameObject));
    }

    /// <summary>Leaving the battle ends its clocks, and the time away from it starts.</summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            EasyTimer.StopAllTimers();
            MainManager.Instance.CacheOfflineResources();
        }
    }

    /// <summary>
    /// With the managers ready this runs through at once, in Start. Order matters: offline time
    /// before Buff (summon cooldowns read both), Buff before the hero
    /// (its combo reads a buff), the battle type and gem type before the enemy, the enemy before
    /// the map roller.
    /// </summary>
    private IEnumerator<float> Init()
    {
        while (MainManager.Instance == null || !MainManager.IsReady)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        while (DataManager_Super.Instance == null || !DataManager_Super.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }

        // A rebirth reloads this scene: progress restarts (at once, the data being loaded) and
        // the promised talent points are paid (into the save: the forms are not ready yet).
        PlayerInfo _info = PlayerSave.Instance.Info;
        if (MainManager.Instance.IsRebirth)
        {
            PlayerSave.Instance.ResetPlayerInfo(true);
            _info.talentPoint += MainManager.Instance.MainCacheData.GetInt("RebirthTalentPoint");
            MainManager.Instance.MainCacheData.SetInt("RebirthTalentPoint", 0);
        }

        // Offline time and the offline earnings popup.
        if (MainManager.Instance.MainCacheData.HasKey("OfflineTime"))
        {
            TimeSpan _away = DateTime.Now - Convert.ToDateTime(MainManager.Instance.MainCacheData.GetString("OfflineTime"));
            offlineTime = Mathf.Max(0f, (float)_away.TotalSeconds);
        }
        OfflineResourcesWaiting = MainManager.Instance.CheckOfflineResources()
            && new SuperBigNum(MainManager.Instance.MainCacheData.GetString("OfflineCrystal")) > SuperBigNum.Zero;
        if (OfflineResourcesWaiting)
        {
            UIGameManager.Instance.SetOfflineResources();
        }
        MainManager.Instance.IsRebirth = false;

        // The buff store is exposed only once it holds the saved values (its Init runs at once).
        BuffManager _buff = new BuffManager();
        Timing.RunCoroutine(_buff.Init());
        Buff = _buff;
        Kf_SkinMnr.InitSkil();

        CurType = E_BattleType.MainLevel;
        IsEscapeFromBoss = _info.isEscape;
        CurHasGem = NextHasGem = true;
        CurGemIdx = UnityEngine.Random.Range(1, 10);
        CurGemAvailable = CurGemIdx > StageIdx;
        NextGemIdx = UnityEngine.Random.Range(1, 10);
        RefreshSceneryState();

        Hero.SetInfo(140000);

        // Partner slot 2 leaves the team after round 1's last story and comes back at the studio's end.
        for (int i = 0; i < _info.partnerInfo.Count; i++)
        {
            if (MainInfo.Instance.CheckPartnerLeave(i))
            {
                _info.partnerInfo[i].isLeaveTeam = true;
            }
            else if (MainInfo.Instance.CheckPartnerReturn(i))
            {
                _info.partnerInfo[i].isLeaveTeam = false;
            }
        }

        PartnerList = new List<FightPartner>();
        Transform _partners = GameObject.Find("Characters").transform.Find("Partners");
        for (int i = 0; i < _info.partnerInfo.Count; i++)
        {
            FightPartner _partner = _partners.Find(string.Format("Partner_{0}", i + 1)).GetComponent<FightPartner>();
            _partner.SetInfo(_info.partnerInfo[i].id, i);
            PartnerList.Add(_partner);
        }
        SetAllAttackSpeed();

        if (_info.enemyId == 0)
        {
            SpawnMainEnemy();
        }
        else
        {
            SpawnEnemy(_info.enemyId, _info.enemyGrouthType, _info.enemyHp);
        }

        MapRollerController.Init(CurType);
        MapRollerController.UpdateMileText(CurType);
        SceneController.SetBg();
        MoneyController.UpdateMoney();
        ExpCrystalController.UpdateCrystalLabel(_info.Exp.ToString());

        TutorialManager.instance.Init();
        Kf_TutuMnr.UnlockTutu();
        AchievementManager.instance.StartAutoSend();
        AnalyticsManager.instance.StartAutoSend();

        InitEnd = true;
        AllHerosIdle();

        // The battle theme starts as at a story's end; with the music off it is the track that the setting resumes.
        if (AudioManager.Instance.CheckContinue(true))
        {
            AudioManager.Instance.PlayBGM(eBGM.MainTheme, false);
        }
        else
        {
            AudioManager.Instance.CurBGM = eBGM.MainTheme;
        }
        // The miles stay locked after the round's last event until the ending; a round run past
        // its last km with its last journey done (a quit during the credits) rolls the credits again.
        List<baseJourney> _journeys = DataManager_Super.Instance.GetGameData<baseJourney>();
        _milesLocked = _journeys.Exists(x => MainInfo.Instance.CheckLastEvent(x.story_id))
            && !_journeys.Exists(x => MainInfo.Instance.IsUnlockMiles(x.story_id) && PlayerSave.Instance.ContainsFlag(x.story_id));
        if (CheckForceRebirth())
        {
            yield break;
        }
        // A story cut short by a quit comes back: this round's first journey whose km has passed
        // and whose story isn't flagged. Else a story due at the current distance (the opening
        // one on a new round) starts now.
        for (int _km = 0; _km < _info.miles && !StoryController.IsTalking; _km++)
        {
            StartEventStory(E_StoryTiming.BeforeBattle, _km);
            StartEventStory(E_StoryTiming.AfterBattle, _km);
        }
        StartEventStory(E_StoryTiming.BeforeBattle, _info.miles);
    }

    private void Update()
    {
        string _tip = null;
        lock (_tipLock)
        {
            _tip = _pendingTip;
            _pendingTip = null;
        }
        if (_tip != null)
        {
            MsgBarController.ShowMsgBar(_tip);
        }

        if (!InitEnd)
        {
            return;
        }
        // The boss time limit runs only while the player can fight.
        BaseTimer _bossTimer = EasyTimer.GetExistTimer("BossFightTimer");
        if (_bossTimer != null)
        {
            if (PauseResetCombo)
            {
                _bossTimer.Pause();
            }
            else
            {
                _bossTimer.Continue();
            }
        }
        RestartPartners();
    }
    #endregion

    #region Tap, stats
    /// <summary>A tap on the battle field: the hero attacks, a star may fall.</summary>
    public void DoPress(int _inputIdx)
    {
        if (!InitEnd || StopAttack || IsPauseFight)
        {
            return;
        }

        CurInputControllerIndex = _inputIdx;
        Hero.DoAttack(true);
        PlayerSave.Instance.addAchieve(AchieveEnum.Click, new SuperBigNum(1, 0), false);
        // The passive skill trims the running summon cooldowns by its value on every tap.
        SummonLaunchController.ReduceCDTime(-Buff.GetPlusValue(E_SkillType.SummonCDTimeReduceByClick, false));

        if (UnityEngine.Random.Range(0f, 100f) < StarFallChance)
        {
            Enemy.ApplyDamage(StarFallDamage, true, false);
        }
    }

    public SuperBigNum HeroDPS { get { return Hero.DPS; } }
    public SuperBigNum HeroNextDPS { get { return Hero.NextDPS; } }
    public SuperBigNum HeroDamage { get { return Hero.ClickDamage; } }
    public float HeroCriticalChance { get { return Hero.CriticalChance; } }
    public SuperBigNum HeroCriticalDmg { get { return Hero.CriticalDamage; } }

    /// <summary>Percent chance per tap: the base chance plus the buffs, tripled by a goblin.</summary>
    public float StarFallChance
    {
        get
        {
            float _chance = MainInfo.Instance.Parameter["star_fall_chance"];
            _chance += Buff.GetPlusValue(E_SkillType.StarFallChance, false) + Buff.GetPlusValue(E_SkillType.StarFallChance_bySummon, false);
            return _chance * 100f * (1f + _goblinStarFall);
        }
    }

    public SuperBigNum StarFallDamage
    {
        get
        {
            return Hero.ClickDamage * MainInfo.Instance.Parameter["initial_valvatec_starfall_atk"] * Buff.GetPlusValue(E_SkillType.StarFallDamage_byHero, true);
        }
    }

    /// <summary>Only partners in the team count: a locked or departed one keeps a stale value.</summary>
    public SuperBigNum AllPartnerDPS
    {
        get
        {
            SuperBigNum _sum = SuperBigNum.Zero;
            for (int i = 0; i < PartnerList.Count; i++)
            {
                PartnerInfo _p = PlayerSave.Instance.Info.partnerInfo[i];
                if (!_p.isLock && !_p.isLeaveTeam && _p.lv > 0)
                {
                    _sum += PartnerList[i].DPS;
                }
            }
            return _sum;
        }
    }

    public SuperBigNum GetPartnerDPS(int _idx)
    {
        return PartnerList[_idx].DPS;
    }

    public SuperBigNum GetPartnerNextDPS(int _idx)
    {
        return PartnerList[_idx].NextDPS;
    }
    #endregion

    #region Costs
    /// <summary>Each cost is the sum of the one-level costs of the target levels.</summary>
    public SuperBigNum HeroUpgradeCost(int[] _levels)
    {
        SuperBigNum _sum = SuperBigNum.Zero;
        for (int i = 0; i < _levels.Length; i++)
        {
            _sum += FormulaUtility.HeroUpgradeCost(_levels[i]);
        }
        return _sum;
    }

    public SuperBigNum PartnerUpgradeCost(int _idx, params int[] _levels)
    {
        SuperBigNum _sum = SuperBigNum.Zero;
        for (int i = 0; i < _levels.Length; i++)
        {
            _sum += FormulaUtility.PartnerUpgradeCost(_idx, _levels[i]);
        }
        return _sum;
    }

    public SuperBigNum PassiveSkillUpgradeCost(int _idx, int[] _levels)
    {
        SuperBigNum _sum = SuperBigNum.Zero;
        for (int i = 0; i < _levels.Length; i++)
        {
            _sum += FormulaUtility.PassiveSkillUpgradeCost(_idx, _levels[i]);
        }
        return _sum;
    }

    public SuperBigNum SummonUpgradeCost(int _idx, int _level)
    {
        return FormulaUtility.SummonUpgradeCost(_idx, _level);
    }
    #endregion

    #region Characters
    /// <summary>Ends an interruption: the hero idles and the partners fight again.</summary>
    public void AllHerosIdle()
    {
        if (!InitEnd)
        {
            return;
        }
        Hero.SetAnim("Idle", true);
        RestartPartners();
    }

    /// <summary>
    /// A partner's loop ends itself on any pause; it is restarted here once nothing stops it (the
    /// complement of FightPartner's own stop test).
    /// </summary>
    private void RestartPartners()
    {
        if (StopAttack || (IsPauseFight && !IsEscapeFromBoss))
        {
            return;
        }
        for (int i = 0; i < PartnerList.Count; i++)
        {
            PartnerInfo _p = PlayerSave.Instance.Info.partnerInfo[i];
            if (!PartnerList[i].Attacking && !_p.isLock && !_p.isDead && !_p.isLeaveTeam && _p.lv > 0)
            {
                PartnerList[i].DoAttack();
            }
        }
    }

    private void SetAllAttackSpeed()
    {
        for (int i = 0; i < PartnerList.Count; i++)
        {
            SetAttackSpeed(i);
        }
    }

    private void SetAttackSpeed(int _idx)
    {
        PartnerList[_idx].SetAttackSpeed(MainInfo.Instance.Parameter[string.Format("damage_partner{0}_dps_attack_speed", _idx + 1)]);
    }

    /// <summary>Refreshes what depends on a buff that has just changed.</summary>
    public void SkillUpgradeInform(E_SkillType _type)
    {
        switch (_type)
        {
            case E_SkillType.HeroAttackCombo:
                Hero.RefreshMaxCombo();
                break;
            case E_SkillType.AllPartnerAttackSpeed:
                SetAllAttackSpeed();
                break;
            case E_SkillType.PartnerRecoverTimeReduce:
                for (int i = 0; i < PartnerList.Count; i++)
                {
                    PartnerList[i].RefreshDeadCD();
                }
                break;
            case E_SkillType.SummonCDTimeReduce:
                SummonLaunchController.RefreshSummonCD();
                break;
        }
    }

    /// <summary>Equipment slot 3 is attack speed; the other slots are read on each hit.</summary>
    public void EquipUpgradeInform(int _partnerIdx, int _equipIdx)
    {
        if (_equipIdx == 3)
        {
            SetAttackSpeed(_partnerIdx);
        }
    }
    #endregion

    #region UI helpers
    public void PlayHitLabel(string _text, bool _isCritical)
    {
        GameObject _obj = ObjectPoolManager.CreatePooled(HitLabelTemplate, HitLabelTemplate.transform.position, Quaternion.identity);
        _obj.transform.SetParent(HitLabelTemplate.transform.parent, false);
        _obj.transform.localScale = Vector3.one;
        _obj.GetComponent<hitLabel>().newHit(_text, _isCritical);
    }

    public void ShowComboBonus(string _combo, string _atk, bool _playRefreshAnim)
    {
        ComboBonusWidget.alpha = 1f;
        ComboBonusCount.text = _combo;
        ComboBonusAtk.text = _atk;
        if (_playRefreshAnim)
        {
            ComboBonusAtkTween.ResetToBeginning();
            ComboBonusAtkTween.PlayForward();
        }
    }

    public void HideComboBonus()
    {
        ComboBonusWidget.alpha = 0f;
    }

    public void StartCurveAnim(GameObject _icon, float _scale, int _count, Transform _from, Transform _to, Action _onEachArrive)
    {
        CurveAnimController.StartCurveAnim(_icon, _scale, _count, _from, _to, _onEachArrive);
    }

    /// <summary>
    /// A short message on the message bar. Service callbacks pass false: the message is then
    /// shown by the next frame on the game's thread.
    /// </summary>
    public void ShowSystemTip(string _msg, bool _isMainThread = true)
    {
        if (_isMainThread)
        {
            MsgBarController.ShowMsgBar(_msg);
            return;
        }
        lock (_tipLock)
        {
            _pendingTip = _msg;
        }
    }
    #endregion
}
