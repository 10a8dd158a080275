/*
 * Drives a radial summon launcher in the UI: while the button is held, a pointer follows the
 * cursor, its angle picks one of eight summon slots, and letting go on a usable slot launches that
 * summon. Awake caches child widgets and builds the eight slot records, and the Init coroutine
 * waits for MainManager and the battle buff object before loading upgrade tables and restoring
 * saved cooldowns. A launch runs OnSummonLaunched, then the cut scene callback SummonLaunch, then
 * OnQTEEnd, which applies the effect and starts the effect timer. When that timer ends,
 * SummonEffectEnd removes the effect and starts the slot's cooldown. CurSelected, LastSelected,
 * LastSummon, IsTweening and CDSummon carry state between these steps.
 */
using UnityEngine;
using System.Collections.Generic;

using valvatec.EasyTimer;
using MEC;

using Random = UnityEngine.Random;

public class SummonLaunchController : MonoBehaviour
{
    /// <summary>
    /// Per-slot view state. Index is 1-based, matching the SummonWidget_N child and the
    /// SummonCDTimer_N save key. A full Blocker fill shows a slot as locked or freshly cooling.
    /// </summary>
    public class SummonIconObj
    {
        public int Index { get; set; }

        public Transform Obj { get; set; }

        public UISprite Blocker { get; set; }

        public UILabel CDTimeText { get; set; }

        public bool IsCoolingDown { get; set; }

        public BaseTimer CoolDownTimer { get; set; }

        public bool IsLocked { get; set; }

        /// <summary>
        /// Clears the blocker and the local lock flag. HasSummonReady reads this flag, while
        /// OnSelectedChange checks the saved isLock value instead.
        /// </summary>
        public void Unlock()
        {
            Blocker.fillAmount = 0.0f;
            IsLocked = false;
        }
    }

    /// <summary>
    /// Filled by Awake with exactly eight entries; element i is slot i + 1.
    /// </summary>
    private List<SummonIconObj> IconObjs = new List<SummonIconObj>();
    
    public bool IsPressed;

    public float EffectDuration = 30f;
    
    public bool IsTweening;
    /// <summary>
    /// Set from launch until SummonEndTween finishes; DoFormClose returns early while it is set, so
    /// the close tween cannot run over the launch animation.
    /// </summary>
    private bool SummonLaunching;

    /// <summary>
    /// Set by SetBtnActive; SummonEndTween reads it to decide whether to re-enable the icon
    /// collider.
    /// </summary>
    private bool IsLocked;

    private BoxCollider MainInputCollider;
    private BoxCollider ValvatecIconCollider;

    private Transform Pointer;
    private Transform BtnHighlightTrans;

    private UIWidget BtnHighlight;

    private TweenAlpha DownBlockerTween;
    private TweenAlpha ValvatecIconTweenA;
    private TweenPosition ValvatecIconTweenP;
    private TweenPosition ValvatecIconBackTweenP;
    private TweenPosition ButtonWidgetTweenP;
    private TweenScale ButtonWidgetTweenS;

    private UISprite SummonIcon;
    private UISprite SummonIconBlocker;
    private TweenAlpha SummonIconTween;
    private UILabel SummonLaunchTimeText;

    private UIWidget ButtonIcon_SummonReady;

    /// <summary>
    /// 0 means no slot. LastSelected is the previous frame's selection; SummonEffectEnd and
    /// PickEffectValues use it as the slot index.
    /// </summary>
    public int CurSelected, LastSelected;
    
    public SummonLaunchCutScene LaunchCutScene;

    /// <summary>
    /// Indexes of slots with a running cooldown. ProcessCoolDown adds one and timer completion or
    /// ClearAllCDStatus removes one; IsAnySummonCD reads the count.
    /// </summary>
    private List<int> CDSummon = new List<int>();

    #region RankTip
    private Transform RankTipObj;
    private UILabel RankTipRankText;
    private UILabel RankTipEffectText;
    private TweenScale RankTipTween;
    #endregion
    
    /// <summary>
    /// Rank letters indexed by QTE result 0 to 3, so 0 shows "C" and 3 shows "S".
    /// </summary>
    private string[] Rnk = new string[] { "C", "B", "A", "S" };
    private string[] Des = new string[]
    {
        "Cri.Chance + {0}%",
        "Click.Dmg + {0}%",
        "PartnerDeath.Chance - {0}%",
        "StarFall.Chance + {0}%",
        string.Empty,
        "AllPartner.Dmg + {0}%",
        "{0}%MultiplyHeroDamage",
        "??? + {0}%"
    };
    /// <summary>
    /// Parallel to Des and UID: entry (int)summon - 1 belongs to that summon's slot. Entry 4 is
    /// overwritten at run time by the Bird path of OnQTEEnd.
    /// </summary>
    private E_SkillType[] SkillType = new E_SkillType[]
    {
        E_SkillType.ClickCriticalChance_bySummon,
        E_SkillType.ClickDamage_bySummon,
        E_SkillType.PartnerInvincible,
        E_SkillType.StarFallChance_bySummon,
        E_SkillType.None,
        E_SkillType.AllPartnerDamage_bySummon,
        E_SkillType.MultiplyHeroDamage,
        E_SkillType.Cat2Cute
    };

    /// <summary>
    /// Buff keys passed to SetPlusValue so that RemoveSummonEffect can zero the same entry later.
    /// </summary>
    private string[] UID = new string[]
    {
        "CatEffectValue", "PigEffectValue", "DodoEffectValue", "DogEffectValue", "BirdEffectValue", "BearEffectValue", "ApeEffectValue", "Cat2EffectValue"
    };

    private E_SummonType LastSummon;

    public Dictionary<int, List<baseSummonUpgrade>> SummonUpgradeSkills;
    public List<baseCharacter> SummonDatas;


    /// <summary>
    /// Cooldown multiplier recorded per slot when its cooldown starts, so RefreshSummonCD can apply
    /// only the change in reduction.
    /// </summary>
    private float[] CDBuffs;

    private const string JmpQteKey = "JmpQteKey";

    [HideInInspector]
    private BaseTimer _launchTimer;
    
    void Awake()
    {
        MainInputCollider = transform.Find("MainInput").GetComponent<BoxCollider>();
        Pointer = transform.Find("Pointer");

        BtnHighlightTrans = transform.Find("BtnHighlight");
        BtnHighlight = BtnHighlightTrans.GetComponent<UIWidget>();
        BtnHighlight.alpha = 0.0f;

        var cValvatecIcon = transform.Find("ValvatecIcon");
        var cButtonWidget = transform.Find("ButtonWidget");

        DownBlockerTween = transform.Find("DownBlocker").GetComponent<TweenAlpha>();
        ValvatecIconCollider = cValvatecIcon.GetComponent<BoxCollider>();
        ValvatecIconTweenA = cValvatecIcon.GetComponent<TweenAlpha>();
        ValvatecIconTweenP = cValvatecIcon.GetComponent<TweenPosition>();
        ValvatecIconBackTweenP = transform.Find("ValvatecIconBack").GetComponent<TweenPosition>();

        ButtonWidgetTweenP = cButtonWidget.GetComponent<TweenPosition>();
        ButtonWidgetTweenS = cButtonWidget.GetComponent<TweenScale>();

        SummonIcon = transform.Find("SummonIcon").GetComponent<UISprite>();
        SummonIconBlocker = SummonIcon.transform.Find("Blocker").GetComponent<UISprite>();
        SummonIconTween = SummonIcon.GetComponent<TweenAlpha>();
        SummonLaunchTimeText = SummonIcon.transform.GetTypeInChildren<UILabel>("TimeLast");

        LaunchCutScene = GameObject.Find("SummonLaunchWidget").GetComponent<SummonLaunchCutScene>();

        ButtonIcon_SummonReady = transform.Find("ValvatecIcon_SummonReady").GetComponent<UIWidget>();

        // Builds slots 1 to 8, all locked with a full blocker, until RefreshLockStatus unlocks
        // them from save data.
        for (int i = 0; i < 8; ++i)
        {
            var _obj = new SummonIconObj();

            _obj.Index = i + 1;

            _obj.Obj = cButtonWidget.Find(string.Format("SummonWidget_{0}", i + 1));
            _obj.Blocker = _obj.Obj.Find("Blocker").GetComponent<UISprite>();
            _obj.Blocker.fillAmount = 1.0f;

            _obj.CDTimeText = _obj.Obj.Find("CDTime").GetComponent<UILabel>();
            _obj.IsCoolingDown = false;
            _obj.CoolDownTimer = null;
            _obj.IsLocked = true;

            IconObjs.Add(_obj);
        }

        #region RankTip
        RankTipObj = GameObject.Find("TempQTERank").transform;

        RankTipRankText = RankTipObj.Find("Rank").GetComponent<UILabel>();
        RankTipEffectText = RankTipObj.Find("Effect").GetComponent<UILabel>();

        RankTipTween = RankTipObj.GetComponent<TweenScale>();
        #endregion

        // Writes an explicit false when the key is missing, so later reads find a stored value.
        if(!PlayerPrefs.HasKey(JmpQteKey))
        {
            JmpQte = false;
        }
        
        CDBuffs = new float[8];
    }
    
    void Start()
    {
        Timing.RunCoroutine(Init());
    }

    /// <summary>
    /// Polls every 0.5 s rather than blocking, because the parameter table, game data and buff
    /// object only exist once their managers are ready.
    /// </summary>
    private IEnumerator<float> Init()
    {
        while(!MainManager.IsReady)
        {
            yield return Timing.WaitForSeconds(0.5f);
        }

        EffectDuration = MainInfo.Instance.Parameter["summon_effect_base_duration"];

        SummonUpgradeSkills = new Dictionary<int, List<baseSummonUpgrade>>();

        var _tempSUS = DataManager_Super.Instance.GetGameData<baseSummonUpgrade>();

        SummonDatas = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", 3);

        for(int i = 0; i < SummonDatas.Count; ++i)
        {
            // Keys the upgrade rows by each summon's upgrade_table id; Dictionary.Add throws if
            // two summons share an id.
            SummonUpgradeSkills.Add(SummonDatas[i].upgrade_table, _tempSUS.FindAll(x => x.id.Equals(SummonDatas[i].upgrade_table)));
        }

        // Runs before the buff wait because unlocking only needs save data.
        RefreshLockStatus();

        // ProcessCoolDown and the ready badge both need the buff object, so the cooldown restore
        // waits for it.
        while(BattleManager.Instance.Buff == null)
        {
            yield return Timing.WaitForSeconds(0.5f);
        }

        for(int i = 0; i < 8; ++i)
        {
            var _key = string.Format("SummonCDTimer_{0}", i + 1);
            float _timerMaxValue;

            // Offline time is subtracted from the saved remaining time. Example: 120 s saved with
            // 50 s offline resumes at 70 s, while 40 s saved with 50 s offline gives -10 and no
            // cooldown restarts.
            var _isFinished = PlayerSave.Instance.GetSavedTimer(_key, out _timerMaxValue);

            // 檢查離線時間
            _timerMaxValue -= BattleManager.Instance.offlineTime;
			
            if(_isFinished && _timerMaxValue > 0)
            {
                ProcessCoolDown(IconObjs[i], _timerMaxValue);
            }
        }

        // Shows the ready badge if any slot is unlocked and not cooling.
        ButtonIcon_SummonReady.alpha = HasSummonReady ? 1 : 0;

        #region 核彈頭教學模式次數計數
        // Loads per-slot counters from cached data into QMr.SaveCount, keyed STutorialCount_0 to
        // STutorialCount_7.
        for (int i = 0; i < 8; ++i)
        {
            QMr.SaveCount[i] = MainManager.Instance.MainCacheData.GetInt(string.Format("STutorialCount_{0}", i));
        }
        #endregion
    }

    /// <summary>
    /// Only unlocks; a slot already unlocked is never locked again here.
    /// </summary>
    public void RefreshLockStatus()
    {
        for(int i = 0; i < 8; ++i)
        {
            if(!PlayerSave.Instance.Info.summonInfo[i].isLock)
            {
                IconObjs[i].Unlock();
            }
        }
    }

    /// <summary>
    /// Runs after other updates, and only while the button is held, so the pointer tracks this
    /// frame's cursor.
    /// </summary>
    private void LateUpdate()
    {
        if(!IsPressed)
        {
            return;
        }

        UpdatePointer();
    }

    private void UpdatePointer()
    {
        if (Pointer == null)
        {
            return;
        }

        if (UICamera.currentCamera == null)
        {
            return;
        }

        var _pos = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);

        // Turns the pointer's up axis toward the cursor in the UI camera's world space, and feeds
        // the resulting z angle to slot selection.
        Pointer.rotation = Quaternion.LookRotation(Vector3.forward, _pos - Pointer.position);
        OnSelectedChange(Pointer.eulerAngles.z);
    }

    /// <summary>
    /// Maps the pointer angle to slot 1 to 8 in 25.7 degree bands, from about 120 down to -120
    /// degrees, with 0 outside them. Example: 60 lies in (51.4, 77.1], so it gives slot 2; -30 lies
    /// in (-51.4, -25.7], so it gives slot 6.
    /// </summary>
    private void OnSelectedChange(float _value)
    {
        LastSelected = CurSelected;
        
        // Normalizes the angle before band matching, since eulerAngles.z is reported from 0 to
        // 360.
        _value = GeneralUtility.ClampRotDegree(_value, 180);

        if(_value > 77.1f && _value < 120)
        {
            CurSelected = 1;
        }

        else if(_value <= 77.1f && _value > 51.4f)
        {
            CurSelected = 2;
        }

        else if(_value <= 51.4f && _value > 25.7f)
        {
            CurSelected = 3;
        }

        else if(_value <= 25.7f && _value > 0)
        {
            CurSelected = 4;
        }
        
        else if (_value <= 0 && _value > -25.7f)
        {
            CurSelected = 5;
        }

        else if(_value <= -25.7f && _value > -51.4f)
        {
            CurSelected = 6;
        }

        else if(_value <= -51.4f && _value > -77.1f)
        {
            CurSelected = 7;
        }

        else if(_value <= -77.1f && _value > -120)
        {
            CurSelected = 8;
        }

        else
        {
            CurSelected = 0;
        }

        // Lights the highlight for any in-range slot; the block below turns it off again if the
        // slot cannot be used.
        if (CurSelected > 0)
        {
            BtnHighlight.alpha = 1.0f;
        }

        // Only acts when the selection changes. A slot that is cooling down or still locked in the
        // save is refused by resetting to 0, so releasing there launches nothing.
        if(CurSelected != LastSelected)
        {
            // Unlock 判斷
            if (CurSelected > 0)
            {
                // 尚未解鎖或是CD中
                if (IconObjs[CurSelected - 1].IsCoolingDown || PlayerSave.Instance.Info.summonInfo[CurSelected - 1].isLock)
                {
                    CurSelected = 0;
                    BtnHighlight.alpha = 0.0f;
                }
            }

            // Rotates the highlight to the slot's arc, -(n - 1) * 25.7 degrees. Example: slot 3
            // gives -51.4.
            switch(CurSelected)
            {
                case 0:
                    BtnHighlight.alpha = 0.0f;
                    break;
                case 1:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, 0);
                    break;
                case 2:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, - 25.7f);
                    break;
                case 3:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, - (51.4f));
                    break;
                case 4:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, - (77.1f));
                    break;
                case 5:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, - (102.8f));
                    break;
                case 6:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, - (128.5f));
                    break;
                case 7:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, - (154.2f));
                    break;
                case 8:
                    BtnHighlightTrans.transform.eulerAngles = new Vector3(0, 0, - (180f));
                    break;
            }
        }
    }

    /// <summary>
    /// Starts a launch for CurSelected. It must run before ProcessUnselect clears CurSelected to 0.
    /// </summary>
    private void OnSummonLaunched()
    {
        // Disables the launcher button for the whole summon; SummonEndTween turns it back on.
        ValvatecIconCollider.enabled = false;

        // Chooses the sprite by slot number with two digits, so slot 3 uses Btn_Summon_03.
        SummonIcon.spriteName = string.Format("Btn_Summon_{0:D2}", CurSelected);

        SummonLaunching = true;

        Timing.RunCoroutine(SummonLaunchTween());

        SummonLaunchTimeText.text = string.Format("{0:F2}.00", EffectDuration * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonEffectDuration));

        // Captures the summon in a local so the cut scene callback does not depend on CurSelected,
        // which is reset right after this call.
        var _summon = TargetSummon;

        LastSummon = _summon;

        LaunchCutScene.PlayCutScene(_summon, () => { SummonLaunch(_summon); });

        // Pauses combat, movement and the boss timer for the cut scene. SummonLaunch or OnQTEEnd
        // undo all three when the effect timer starts.
        BattleManager.IsPauseFight = true;
        BattleManager.IsMoving = true;
        BattleManager.Instance.SetBossTimer(true);

        PlayerSave.Instance.addAchieve(AchieveEnum.SummonCall, new SuperBigNum(1f, 0));
    }

	/// <summary>
	/// Stored in PlayerPrefs as 1 or 0; any positive stored int reads as true.
	/// </summary>
	public static bool JmpQte
	{
		get { return PlayerPrefs.GetInt(JmpQteKey) > 0; }

        set { PlayerPrefs.SetInt(JmpQteKey, value ? 1 : 0); }
	}

    /// <summary>
    /// Cut scene callback with three paths. If JmpQte is set, it picks a result directly. If
    /// QMr.QCnTy allows it, QMr.QGo runs and calls OnQTEEnd. Otherwise it starts a base-length
    /// timer without applying an effect.
    /// </summary>
    private void SummonLaunch(E_SummonType _summon)
    {
        if(JmpQte)
        {
            if(_summon == E_SummonType.Bird)
            {
                // Int Random.Range excludes its upper bound, so this yields 1 to 6. Values 5 and 6
                // become 6 and 7, so the Bird's own slot 5 is never picked and the result maps to
                // another slot.
                var _rand = Random.Range(1, 7);
                OnQTEEnd(_rand <= 4 || _rand >= 7 ? _rand : _rand + 1);
            }

            else
            {
                OnQTEEnd(0);
            }
            return;
        }

        // OnQTEEnd receives the QTE result, which is a rank from 0 to 3, or a slot number for the
        // Bird.
        if(QMr.QCnTy(_summon))
        {
            QMr.QGo(_summon, OnQTEEnd);
            return;
        }

        // Fallback path: shows the F tip and runs a timer of EffectDuration scaled by the duration
        // buff; no buff is applied, but RemoveSummonEffect still zeroes it at the end.
        PlaySummonEffectTip("F", "功能開發中...");

        _launchTimer = EasyTimer.StartTimer("SummonLaunchTimer", EffectDuration * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonEffectDuration)).OnTimerUpdate(UpdateLaunchTimer, 0.02f).OnTimerComplete(SummonEffectEnd);
        BattleManager.Instance.SetBossTimer(false);
        BattleManager.IsPauseFight = false;
        BattleManager.IsMoving = false;
    }

    /// <summary>
    /// Applies the effect for LastSummon. For the Bird, _eid is a slot number; for the rest, it is
    /// a rank from 0 to 3.
    /// </summary>
    private void OnQTEEnd(int _eid)
    {
        var newRankTrans = GameObject.Find("TempQTERank").transform;

        float _value = 1.0f;

        int _durationValue = 0;

        switch(LastSummon)
        {
            case E_SummonType.Bird:
                PickEffectValues(LastSummon, _eid, out _value, out _durationValue);

                // The Bird borrows another slot's description and skill type, with no rank letter.
                // Storing the borrowed type in SkillType[4] lets RemoveSummonEffect clear it
                // later.
                PlaySummonEffectTip(string.Empty, string.Format(Des[_eid - 1], _value * 100));
                SkillType[4] = SkillType[_eid - 1];
                BattleManager.Instance.Buff.SetPlusValue(SkillType[_eid - 1], UID[4], _value);

                break;

            case E_SummonType.Cat2:
                // Cat2 starts the Kitty helper with the percent value instead of setting a buff;
                // RemoveSummonEffect sends it home.
                var _endTargetIndex = (int)LastSummon - 1;

                PickEffectValues(LastSummon, _eid, out _value, out _durationValue);

                PlaySummonEffectTip(Rnk[_eid], string.Format(Des[_endTargetIndex], _value * 100));

                BattleManager.Instance.Kitty.GoKittyGo(_value * 100);

                break;

            default:
                var _endIndex = (int)LastSummon - 1;

                PickEffectValues(LastSummon, _eid, out _value, out _durationValue);

                PlaySummonEffectTip(Rnk[_eid], string.Format(Des[_endIndex], _value * 100));
                // Sets the buff under this summon's UID key. Example: value 0.15 appears as 15 in
                // the tip and is stored as 0.15.
                BattleManager.Instance.Buff.SetPlusValue(SkillType[_endIndex], UID[_endIndex], _value);

                break;
        }
        
        // Effect length is base plus the rank's extra seconds, times the duration buff. Example:
        // (30 + 5) * 1.2 = 42 s. The timer updates the label every 0.02 s.
        _launchTimer = EasyTimer.StartTimer("SummonLaunchTimer", (EffectDuration + _durationValue) * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonEffectDuration)).OnTimerUpdate(UpdateLaunchTimer, 0.02f).OnTimerComplete(SummonEffectEnd);
        BattleManager.Instance.SetBossTimer(false);
        BattleManager.IsPauseFight = false;
        BattleManager.IsMoving = false;

        BattleManager.Instance.AllHerosIdle();
    }

    /// <summary>
    /// Shows remaining seconds with two decimals, and lets BattleManager hold the timer while
    /// attacks are stopped.
    /// </summary>
    private void UpdateLaunchTimer()
    {
        SummonLaunchTimeText.text = _launchTimer.TimeLeft.TotalSeconds.ToString("F2");

        BattleManager.Instance.TimerPauseWhenStopAttack(_launchTimer);
    }

    /// <summary>
    /// Order matters: the effect is removed before the cooldown starts, and the cooldown uses
    /// LastSelected as the slot.
    /// </summary>
    private void SummonEffectEnd()
    {
        BattleManager.Instance.Hero.SummonEnd();
        
        LaunchCutScene.CurSummon = E_SummonType.None;

        RemoveSummonEffect();

        Timing.RunCoroutine(SummonEndTween());

        ProcessCoolDown(IconObjs[LastSelected - 1]);
    }

    /// <summary>
    /// Mirrors OnQTEEnd by zeroing the same skill type and UID key.
    /// </summary>
    private void RemoveSummonEffect()
    {
        switch(LastSummon)
        {
            case E_SummonType.Bird:
                BattleManager.Instance.Buff.SetPlusValue(SkillType[4], UID[4], 0);
                break;

            case E_SummonType.Cat2:
                BattleManager.Instance.Kitty.KittyNeedToGoHome();
                break;

            default:
                var _endIndex = (int)LastSummon - 1;

                BattleManager.Instance.Buff.SetPlusValue(SkillType[_endIndex], UID[_endIndex], 0);
                break;
        }
    }

    /// <summary>
    /// _cdTime 0 means a fresh cooldown: the parameter length is scaled by the current reduction. A
    /// non-zero value is a restored remaining time and is used unscaled.
    /// </summary>
    private void ProcessCoolDown(SummonLaunchController.SummonIconObj _obj, float _cdTime = 0)
    {
        CDSummon.Add(_obj.Index);

        _obj.IsCoolingDown = true;
        _obj.Blocker.fillAmount = 1.0f;

        float cdTime = _cdTime != 0f ? _cdTime : MainInfo.Instance.Parameter["summon_cooldown_duration"];

        // Converts the reduction into a multiplier. Example: a 0.25 reduction gives 0.75, so 300 s
        // becomes 225 s. A reduction of 1 or more would give zero or less, so it falls back to 1
        // with no reduction.
        var tempBuff = 1 - BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonCDTimeReduce, false);
        tempBuff = tempBuff > 0f ? tempBuff : 1f;
        CDBuffs[_obj.Index - 1] = tempBuff;

        if (_cdTime == 0f) {
            cdTime *= tempBuff;
        }
        
        var _key = string.Format("SummonCDTimer_{0}", _obj.Index);

        // The timer uses the SummonCDTimer_N key, which is the same key Init reads back. On
        // completion it clears the blocker and label, marks the slot ready and removes one
        // CDSummon entry.
        _obj.CoolDownTimer = EasyTimer.StartTimer(_key, cdTime).OnTimerUpdate(() =>
        {
            UpdateCoolDownObj(_obj);
        }, 0.02f).OnTimerComplete(() =>
        {
            _obj.Blocker.fillAmount = 0.0f;
            _obj.CDTimeText.text = string.Empty;
            _obj.IsCoolingDown = false;

            CDSummon.Remove(_obj.Index);
        });

        // 儲存狀態
        PlayerSave.Instance.SignTimerSave(_obj.CoolDownTimer);
    }

    /// <summary>
    /// Shows remaining time as mm:ss and shrinks the blocker as the timer's Process grows.
    /// </summary>
    private void UpdateCoolDownObj(SummonIconObj _obj)
    {
        _obj.CDTimeText.text = string.Format("{0:D2}:{1:D2}", _obj.CoolDownTimer.TimeLeft.Minutes, _obj.CoolDownTimer.TimeLeft.Seconds);
        _obj.Blocker.fillAmount = 1.0f - _obj.CoolDownTimer.Process;
    }

    /// <summary>
    /// Adjusts running cooldowns after the reduction buff changes. Only the difference from the
    /// multiplier stored when the cooldown started is applied.
    /// </summary>
    public void RefreshSummonCD()
    {
        for(int i = 0; i < 8; ++i)
        {
            if (IconObjs[i].IsCoolingDown)
            {
                float cdTime = MainInfo.Instance.Parameter["summon_cooldown_duration"];

                // 還原CD加成
                {
                    // Example: base 300 s, stored 1.0, new reduction 0.2 gives a new factor of
                    // 0.8; the difference of 0.2 removes 60 s. The new factor is saved, so calling
                    // this again with no buff change removes 0.
                    var _value = CDBuffs[i] - (1 - BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonCDTimeReduce, false));

                    CDBuffs[i] = 1 - BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SummonCDTimeReduce, false);

                    cdTime *= _value;
                }

                // Rounds to whole seconds before subtracting.
                IconObjs[i].CoolDownTimer.SubtractTime(Mathf.Round(cdTime));
            }
        }
    }

    /// <summary>
    /// Button press. If the form was not opened by DoFormOpen and input is live, the press only
    /// disables input. Otherwise it enables input and, unless a tween is running, starts pointer
    /// tracking.
    /// </summary>
    public void DoPress()
    {
        if(!ValvatecBtnPressing && MainInputCollider.enabled)
        {
            MainInputCollider.enabled = false;
            return;
        }

        MainInputCollider.enabled = true;

        if(IsTweening)
        {
            return;
        }

        IsPressed = true;
    }

    public void DoRelease()
    {
        ProcessUnselect(true);
    }

    public void DoDragOut()
    {
        ProcessUnselect(false);
    }

    /// <summary>
    /// Stops tracking and launches only when no input is still held and a slot is selected.
    /// CurSelected is then always cleared.
    /// </summary>
    private void ProcessUnselect(bool _isRelease)
    {
        IsPressed = false;

        if(!IsInputHeldDown && CurSelected != 0)
        {
            OnSummonLaunched();
        }
        
        CurSelected = 0;
        BtnHighlight.alpha = 0.0f;
    }

    /// <summary>
    /// Toggles the form, using the collider state as the open flag; it is ignored while a tween
    /// runs.
    /// </summary>
    public void DoFormTrigger()
    {
        if(IsTweening)
        {
            return;
        }

        if(MainInputCollider.enabled)
        {
            MainInputCollider.enabled = false;

            Timing.RunCoroutine(FormCloseTween());
        }

        else
        {
            Timing.RunCoroutine(FormOpenTween());
        }
    }

    public void DoFormOpen()
    {
        ValvatecBtnPressing = true;

        Timing.RunCoroutine(FormOpenTween());
    }

    /// <summary>
    /// Closing can launch the selected slot, with the same rule as ProcessUnselect. The close tween
    /// is skipped while a launch animation is already running.
    /// </summary>
    public void DoFormClose()
    {
        ValvatecBtnPressing = false;

        MainInputCollider.enabled = false;

        if (SummonLaunching)
        {
            return;
        }

        if(!IsInputHeldDown && CurSelected != 0)
        {
            OnSummonLaunched();
        }
        
        Timing.RunCoroutine(FormCloseTween());
    }

    /// <summary>
    /// Input is enabled only after the 0.3 s tween, so presses during the animation do not
    /// register.
    /// </summary>
    private IEnumerator<float> FormOpenTween()
    {
        IsTweening = true;

        ButtonIcon_SummonReady.alpha = 0.0f;

        DownBlockerTween.PlayForward();
        ValvatecIconTweenP.PlayForward();
        ValvatecIconBackTweenP.PlayForward();
        ButtonWidgetTweenP.PlayForward();
        ButtonWidgetTweenS.PlayForward();

        yield return Timing.WaitForSeconds(0.3f);

        MainInputCollider.enabled = true;

        IsTweening = false;
    }

    private IEnumerator<float> FormCloseTween()
    {
        IsTweening = true;

        DownBlockerTween.PlayReverse();
        ValvatecIconTweenP.PlayReverse();
        ValvatecIconBackTweenP.PlayReverse();
        ButtonWidgetTweenP.PlayReverse();
        ButtonWidgetTweenS.PlayReverse();

        yield return Timing.WaitForSeconds(0.3f);

        IsTweening = false;

        ButtonIcon_SummonReady.alpha = HasSummonReady ? 1 : 0;
    }

    /// <summary>
    /// Collapses the form and fades in the summon icon. IsTweening blocks presses for 0.3 s.
    /// </summary>
    private IEnumerator<float> SummonLaunchTween()
    {
        IsTweening = true;

        DownBlockerTween.PlayReverse();
        ValvatecIconTweenA.PlayForward();
        ButtonWidgetTweenS.PlayReverse();
        SummonIconTween.PlayForward();

        yield return Timing.WaitForSeconds(0.3f);

        IsTweening = false;
    }

    /// <summary>
    /// Runs in two stages: the icon fades over 0.5 s, then the form slides back over 0.3 s. Only
    /// after that does it clear SummonLaunching and restore the button.
    /// </summary>
    private IEnumerator<float> SummonEndTween()
    {
        IsTweening = true;

        SummonIconTween.PlayReverse();
        ValvatecIconTweenA.PlayReverse();

        yield return Timing.WaitForSeconds(0.5f);

        ButtonWidgetTweenP.PlayReverse();
        ValvatecIconTweenP.PlayReverse();
        ValvatecIconBackTweenP.PlayReverse();

        yield return Timing.WaitForSeconds(0.3f);

        IsTweening = false;

        SummonLaunching = false;

        // Keeps the button disabled if SetBtnActive(false) was called during the summon.
        ValvatecIconCollider.enabled = IsLocked ? false : true;

        ButtonIcon_SummonReady.alpha = HasSummonReady ? 1 : 0;
    }

    /// <summary>
    /// Resets the tween before playing, so a new tip replays its scale animation even if the last
    /// one was still running.
    /// </summary>
    private void PlaySummonEffectTip(string _rank, string _effectDiscription)
    {
        RankTipRankText.text = _rank;
        RankTipEffectText.text = _effectDiscription;

        RankTipTween.ResetToBeginning();
        RankTipTween.PlayForward();
    }

    /// <summary>
    /// True while mouse button 0 is down or more than one touch is present; the launch paths wait
    /// for this to be false.
    /// </summary>
    public bool IsInputHeldDown
    {
        get
        {
            // Mouse Click
            if(Input.GetMouseButton(0))
            {
                return true;
            }

            // Touch Check
            if(Input.touchCount > 1)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Set only by DoFormOpen and DoFormClose; DoPress uses it to tell a button-held opening from a
    /// toggled one.
    /// </summary>
    public bool ValvatecBtnPressing { get; private set; }

    /// <summary>
    /// Sets both the collider and IsLocked, so SummonEndTween respects the state after a summon
    /// ends.
    /// </summary>
    public void SetBtnActive(bool _active)
    {
        ValvatecIconCollider.enabled = _active;
        IsLocked = !_active;
    }

    /// <summary>
    /// Slot number to summon type, 1 Cat through 8 Cat2; 0 or any other value gives None.
    /// </summary>
    private E_SummonType TargetSummon
    {
        get
        {
            switch(CurSelected)
            {
                case 1:
                    return E_SummonType.Cat;
                case 2:
                    return E_SummonType.Pig;
                case 3:
                    return E_SummonType.Dodo;
                case 4:
                    return E_SummonType.Dog;
                case 5:
                    return E_SummonType.Bird;
                case 6:
                    return E_SummonType.Bear;
                case 7:
                    return E_SummonType.Ape;
                case 8:
                    return E_SummonType.Cat2;
                default:
                    return E_SummonType.None;
            }
        }
    }

    /// <summary>
    /// True if any slot is unlocked and not cooling; it drives the ready badge.
    /// </summary>
    private bool HasSummonReady
    {
        get
        {
            for(int i = 0; i < IconObjs.Count; ++i)
            {
                if(!IconObjs[i].IsLocked && !IconObjs[i].IsCoolingDown)
                {
                    return true;
                }
            }

            return false;
        }
    }
    
    /// <summary>
    /// Passes the amount to AddTime on each running cooldown timer; 0 is a no-op.
    /// </summary>
    public void ReduceCDTime(float _reduceTime)
    {
        if(_reduceTime == 0f)
        {
            return;
        }

        for(int i = 0; i < IconObjs.Count; ++i)
        {
            if(IconObjs[i].IsCoolingDown)
            {
                IconObjs[i].CoolDownTimer.AddTime(_reduceTime);
            }
        }
    }

    /// <summary>
    /// Reads the summon's upgrade row at index skillLv[0] - 1, so level 1 uses the first row. param
    /// becomes the value, and the rank picks the bonus duration.
    /// </summary>
    private void PickEffectValues(E_SummonType _type, int _rank, out float _value, out int _effectDuration)
    {
        _value = 0f;
        _effectDuration = 0;

        // Table keys are 300 plus the summon type value.
        var skill = SummonUpgradeSkills[300 + (int)_type][
            PlayerSave.Instance.Info.summonInfo[LastSelected - 1].skillLv[0]
            - 1];

        _value = skill.param;

        // For the Bird, _rank is the borrowed slot. Its row is looked up by that slot's own level,
        // and the Bird's value acts as a multiplier. Example: Bird 0.5 and borrowed 0.2 give 0.2 *
        // 1.5 = 0.3.
        if (_type == E_SummonType.Bird)
        {
             skill = SummonUpgradeSkills[300 + _rank][
                PlayerSave.Instance.Info.summonInfo[_rank - 1].skillLv[0]
                - 1];

            _value = skill.param * (_value + 1);

            // The Bird always takes the C duration of the borrowed skill.
            _rank = 0;
        }

        // Ranks 3, 2, 1 and 0 map to S, A, B and C durations; any other value leaves the duration
        // at 0.
        switch (_rank)
        {
            case 3:
                _effectDuration = skill.duration_s;
                break;
            case 2:
                _effectDuration = skill.duration_a;
                break;
            case 1:
                _effectDuration = skill.duration_b;
                break;
            case 0:
                _effectDuration = skill.duration_c;
                break;
        }
    }

    /// <summary>
    /// _idx is 0-based, unlike SummonIconObj.Index.
    /// </summary>
    public void UnlockSummon(int _idx)
    {
        IconObjs[_idx].Unlock();
    }

    /// <summary>
    /// Stops every running cooldown and shows its slot as ready.
    /// </summary>
    public void ClearAllCDStatus()
    {
        for(int i = 0; i < 8; ++i)
        {
            if(IconObjs[i].IsCoolingDown)
            {
                IconObjs[i].Blocker.fillAmount = 0.0f;
                IconObjs[i].CDTimeText.text = string.Empty;
                IconObjs[i].IsCoolingDown = false;

                IconObjs[i].CoolDownTimer.Stop();

                CDSummon.Remove(IconObjs[i].Index);
            }
        }
    }

    /// <summary>
    /// True while any cooldown is recorded in CDSummon.
    /// </summary>
    public bool IsAnySummonCD 
    {
        get
        {
            return CDSummon.Count > 0;
        }
    }
}
