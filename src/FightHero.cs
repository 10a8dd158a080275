/*
 * Drives the player hero in battle. Each DoAttack call picks and plays an attack animation and
 * VFX, rolls a critical hit, multiplies the base click damage by buff values and a combo factor,
 * and applies the result to the current enemy. Two counters run side by side. Combo steps through
 * the animation chain and is cleared by LateResetAnim after a pause. HighCombo counts clicks for a
 * tap-combo damage buff, and LateResetComboBonus clears it about a second after the last click
 * unless a wait, lock or pause flag holds it. While a summon is launched, the skin and attack
 * names come from the summon type. Init must run before attacks or skin changes, because it finds
 * the VFX controllers they use.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class FightHero : FightCharacter
{

    // [tag_hero_init]
    // -------------------------

    private int Combo = 0;
    /// <summary>
    /// Click count for the tap-combo bonus, capped at MaxTapCombo; it drives comboBuff and is
    /// cleared by SetComboBonus(true).
    /// </summary>
    private int HighCombo;
    /// <summary>
    /// Whole-number damage bonus from HighCombo, from 0 to 15, shown to the player as that value
    /// times 100 percent.
    /// </summary>
    private int comboBuff;
    /// <summary>
    /// Cap for HighCombo, derived from MaxCombo in RefreshMaxCombo.
    /// </summary>
    private int MaxTapCombo;
    private bool IsRunning = false;

    private SKAnimController mVFX;
    /// <summary>
    /// Position in the 1 to 6 cycle of AtkVFXAnim.
    /// </summary>
    private int CurVFXIdx;

    public E_SummonType SummonLaunching = E_SummonType.None;
    private SKAnimController SummonEndVFX;

    private CS_SEPlayer SEPlayer;

    public int AtkCount;
    
    /// <summary>
    /// Set once Combo reaches MaxCombo, so later hits keep the top combo multiplier until
    /// LateResetAnim clears it.
    /// </summary>
    private bool _holdBuff = false;
    private bool _isClickAtk = false;
    /// <summary>
    /// True from an attack until LateResetAnim ends; SetAnim uses it to hold off Idle and Move
    /// while attacking.
    /// </summary>
    private bool _attacking = false;
    /// <summary>
    /// True only on the first hit of an Ape or Bird summon chain; it enables the MultiplyHeroDamage
    /// factor in DoAttack.
    /// </summary>
    private bool _atkFirst = false;
    /// <summary>
    /// Set while LateResetAnim is running, so ResetAnim starts no second countdown.
    /// </summary>
    [HideInInspector]
    private bool _resetAnimCounting = false;
    [HideInInspector]
    private float _resetAnimCD = 0.0f;
    
    // [tag_hero_state] --------------------------
    
    private bool WaitPlayerAttack;
    /// <summary>
    /// While true, the combo-bonus countdown is held at full.
    /// </summary>
    private bool MaxComboTime;
    public int MaxCombo = 5;

    [HideInInspector]
    private string _resetComboBonusMethod;
    [HideInInspector]
    private bool _resetComboBonusCounting;
    [HideInInspector]
    private bool _resetAfterPause;
    [HideInInspector]
    private float _resetComboBonusCD = 0.0f;

    // [tag_skills] ------------------------------

    // hero_skill_1: 英雄攻擊功能（多個英雄 VFX 觸發）
    private SKAnimController[] HeroVFXs = new SKAnimController[0];
    [Range(0.0f, 1.0f)] public float SEVolume = 1.0f;
    /// <summary>
    /// Used only as min/max holders for the random local position of the attack VFX.
    /// </summary>
    private RangeAttribute vfxPosX = new RangeAttribute(12f, 13f);
    private RangeAttribute vfxPosY = new RangeAttribute(4f, 6f);
    [HideInInspector] private float _tempX = 0f;
    [HideInInspector] private float _tempY = 0f;
    private int MaxVFXIdx = 6;

    /// <summary>
    /// Next entry of HeroVFXs to play; it wraps to 0 after the last.
    /// </summary>
    [HideInInspector]
    private int _heroVFXCurIdx;
    
    // [tag_skin_state] ---------------------
    public E_HeroSkin CurSkin = E_HeroSkin.Hero;

    // [tag_stat] --------------------------------
    public SuperBigNum LastAtkDmg = SuperBigNum.Zero;
    /// <summary>
    /// Hold the result of the last DPS or damage statistic call.
    /// </summary>
    private SuperBigNum dps = SuperBigNum.Zero;
    private SuperBigNum dmg = SuperBigNum.Zero;

    // [tag_op_init]
    public override void Init()
    {
        // Looks up the children Hero_VFX_1 to Hero_VFX_4. Transform.Find returns null for a
        // missing child, so GetComponent would then throw.
        HeroVFXs = new SKAnimController[4];
        for (int i = 1; i <= HeroVFXs.Length; i++)
        {
            HeroVFXs[i - 1] = transform.Find("Hero_VFX_" + i).GetComponent<SKAnimController>();
        }

        mVFX = transform.GetTypeInChildren<SKAnimController>("AtkVFX");
        SummonEndVFX = transform.Find("Smoke_SummonEnd").GetComponent<SKAnimController>();

        SEPlayer = GetComponent<CS_SEPlayer>();

        base.Init();
        // PlayVFX needs mVFX, so it runs only after the lookups above.
        PlayVFX();
    }

    // [tag_op]
    public void SetInfo(int _id)
    {
        SetInfo(_id, false);
        // MaxCombo and MaxTapCombo are recomputed only here or in a direct RefreshMaxCombo call,
        // so a change to the HeroAttackCombo buff takes effect only then.
        RefreshMaxCombo();

        ChangeSkin(PlayerSave.Instance.Info.curHeroSkin);
    }

    // [tag_op]
    public void RefreshMaxCombo()
    {
        int combo = Mathf.FloorToInt(BattleManager.Instance.Buff.GetPlusValue(E_SkillType.HeroAttackCombo, false));
        // A zero buff value means the default chain of 5. Example: a buff of 7.8 floors to 7, so
        // MaxCombo is 7 and MaxTapCombo is 1500 + 150 × 2 = 1800.
        MaxCombo = combo == 0 ? 5 : combo;
        MaxTapCombo = 1500 + 150 * (MaxCombo - 5);
    }

    // [tag_op] player
    public void DoAttack(bool _isClick)
    {
        _attacking = true;
        _isClickAtk = _isClick;

        // If a reset countdown is already running, push it back to 0.8 seconds so the idle pose
        // and combo clear wait for further hits.
        if (_resetAnimCounting)
        {
            _resetAnimCD = 0.8f;
        }

        // 點擊攻擊 || 自動攻擊行為
        if ((BattleManager.Instance.IsAutoClicking && !_isClick) || (!BattleManager.Instance.IsAutoClicking && _isClick))
        {
            // change to skin action
            var atkAnim = CurSkin != E_HeroSkin.Hero && CurSkin != E_HeroSkin.Hero_Cat2
                ? SummonAtkAnim
                : AtkAnim;

            // The animation runs only when the hit's source matches the mode: automatic hits while
            // auto-clicking, clicks otherwise. Damage below applies in both cases. Reading AtkAnim
            // or SummonAtkAnim advances Combo, so the combo multiplier depends on this branch
            // having run. When the clip ends, a 0.3 second reset is queued.
            SetAnim(atkAnim, false, 1.0f, () => { ResetAnim(0.3f); });
            // The same name goes to the next hero VFX controller in turn.
            PlayHeroVFX(atkAnim, 1.0f);
            PlayVFX();
        }

        if (_isClick)
        {
            // A click raises HighCombo, clears the wait flag and refills the one-second
            // combo-bonus countdown.
            SetComboBonus();

            WaitPlayerAttack = false;
            ResetComboBonus(true);
        }

        float dmgRate = 1f;
        float dmg = 0f;
        float f = 0f;
        bool isCritical = false;

        // critical chance
        dmg += BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalChance, false) * 100f;
        // The local dmg here accumulates the critical chance in percent. Base, summon and goblin
        // chances add up, so 0.05 + 0.02 + 0 gives 7, a 7 percent roll against Random.Range(0,
        // 100).
        dmg += BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalChance_bySummon, false) * 100f;
        dmg += BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalChance_byGoblin, false) * 100f;

        // dmg rate
        isCritical = Random.Range(0f, 100f) < dmg;

        // A critical hit adds half of the critical damage value, so with a value of 2 the rate
        // goes from 1 to 2. The factors that follow multiply it.
        dmgRate += isCritical ? 0.5f * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalDamage_byHero, true) : 0f;
        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickDamage_byHero, true);
        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickDamage_byComboBonus, true);
        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickDamage_bySummon, true);
        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickDamage_byGoblin, true);
        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllDamage, true);

        // A zero shop-skill value is treated as 1, so it leaves the rate unchanged instead of
        // zeroing it.
        f = BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllDamageUp_byShopSkill, false);
        dmgRate *= !f.Equals(0f) ? f : 1f;

        // _atkFirst is set while choosing the summon animation above, so this factor applies only
        // to the opening hit of an Ape or Bird chain.
        if (_atkFirst)
        {
            dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.MultiplyHeroDamage, true);
        }

        // boss
        if (BattleManager.IsCurEnemyBoss)
        {
            dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickBossDamage, true);
        }

        // dmg
        SuperBigNum rate = FormulaUtility.HeroDamagePerClick * dmgRate;
        // Combo multiplier of 10 percent per step past the third: with Combo 4 it is 1.1. Once
        // Combo reaches MaxCombo, _holdBuff keeps 1 + (MaxCombo − 3) × 0.1 on every hit until
        // LateResetAnim; for a MaxCombo of 5 that is 1.2.
        float heroDamage2 = 1f;
        if (_holdBuff)
        {
            heroDamage2 = 1f + ((MaxCombo - 3) * 0.1f);
        }
        else
        {
            heroDamage2 = (Combo > 3) ? 1f + ((Combo - 3) * 0.1f) : 1f;
            if (Combo >= MaxCombo)
            {
                _holdBuff = true;
            }
        }

        rate *= heroDamage2;

        // [tag_op_damage]
        BattleManager.Instance.Enemy.ApplyDamage(rate, true, isCritical);

        // The integer Random.Range excludes its upper bound, so an index from 0 to 4 is picked.
        SEPlayer.SEPlayOneShot(Random.Range(0, 5), SEVolume);
        BattleManager.Instance.CurInputControllerIndex = 0;

        AtkCount++;

        // Keeps the final damage, including the critical and combo factors.
        LastAtkDmg = rate;
    }

    // [state] attack context
    private string AtkAnim
    {
        get
        {
            string anim = string.Empty;
            // Wraps before incrementing, so Combo runs from 1 to MaxCombo and starts again. Names
            // exist for 1 to 15; any other value returns an empty string.
            if (Combo >= MaxCombo) { Combo = 0; }
            Combo++;

            switch (Combo)
            {
                case 1: anim = "Atk_01"; break;
                case 2: anim = "Atk_02"; break;
                case 3: anim = "Atk_03"; break;
                case 4: anim = "Atk_04"; break;
                case 5: anim = "Atk_05"; break;
                case 6: anim = "Atk_06"; break;
                case 7: anim = "Atk_07"; break;
                case 8: anim = "Atk_08"; break;
                case 9: anim = "Atk_09"; break;
                case 10: anim = "Atk_10"; break;
                case 11: anim = "Atk_11"; break;
                case 12: anim = "Atk_12"; break;
                case 13: anim = "Atk_13"; break;
                case 14: anim = "Atk_14"; break;
                case 15: anim = "Atk_15"; break;
            }

            return anim;
        }
    }

    // [state] 召喚英雄技能 attack context
    private string SummonAtkAnim
    {
        get
        {
            string anim = string.Empty;
            // The chain length comes from the summon type instead of MaxCombo. With an amount of
            // 3, Combo goes 1, 2, 3, then wraps to 1.
            if (Combo >= MainInfo.Instance.GetSummonHeroAtkAmount(SummonLaunching)) { Combo = 0; }
            Combo++;

            switch (CurSkin)
            {
                case E_HeroSkin.Hero_Ape:
                    switch (Combo)
                    {
                        case 1: anim = "Atk_Ape_01"; break;
                        case 2: anim = "Atk_Ape_02"; break;
                        case 3: anim = "Atk_Ape_03"; break;
                        case 4: anim = "Atk_Ape_00"; break;
                    }
                    break;
                
                case E_HeroSkin.Hero_Bear:
                    switch (Combo)
                    {
                        case 1: anim = "Atk_Bear_01"; break;
                        case 2: anim = "Atk_Bear_02"; break;
                        case 3: anim = "Atk_Bear_03"; break;
                    }
                    break;

                case E_HeroSkin.Hero_Bird:
                    switch (Combo)
                    {
                        case 1: anim = "Atk_Bird_01"; break;
                        case 2: anim = "Atk_Bird_02"; break;
                        case 3: anim = "Atk_Bird_03"; break;
                    }
                       break;

                case E_HeroSkin.Hero_Cat:
                    switch (Combo)
                    {
                        case 1: anim = "Atk_Cat_01"; break;
                        case 2: anim = "Atk_Cat_02"; break;
                        case 3: anim = "Atk_Cat_03"; break;
                    }
                    break;

                // Cat2 yields an empty name; DoAttack sends Cat2 to AtkAnim instead of here.
                case E_HeroSkin.Hero_Cat2: break;

                case E_HeroSkin.Hero_Dodo:
                    // Dodo and Dog use a single clip for every Combo value.
                    anim = "Atk_Dodo_01";
                    break;

                case E_HeroSkin.Hero_Dog:
                    anim = "Atk_Dog_01";
                    break;

                case E_HeroSkin.Hero_Pig:
                    switch (Combo)
                    {
                        case 1: anim = "Atk_Pig_01"; break;
                        case 2: anim = "Atk_Pig_02"; break;
                        case 3: anim = "Atk_Pig_03"; break;
                    }
                    break;
            }

            // Recomputed on every read, so _atkFirst clears as soon as the next hit is chosen.
            if (CurSkin == E_HeroSkin.Hero_Ape || CurSkin == E_HeroSkin.Hero_Bird)
            {
                _atkFirst = (Combo == 1);
            }
            else
            {
                _atkFirst = false;
            }

            return anim;
        }
    }

    // [state] animation context
    private string AtkVFXAnim
    {
        get
        {
            string anim = string.Empty;
            // Cycles from 1 to MaxVFXIdx (6), one step per PlayVFX call.
            if (CurVFXIdx >= MaxVFXIdx) { CurVFXIdx = 0; }
            CurVFXIdx++;

            switch (CurVFXIdx)
            {
                case 1: anim = "Skill_01_1"; break;
                case 2: anim = "Skill_01_2"; break;
                case 3: anim = "Skill_01_3"; break;
                case 4: anim = "Skill_01_4"; break;
                case 5: anim = "Skill_01_5"; break;
                case 6: anim = "Skill_01_6"; break;
            }

            return anim;
        }
    }

    /// <summary>
    /// Starts the delayed return to idle. While a countdown runs, the call is ignored, so only
    /// DoAttack's 0.8 second refill can lengthen it.
    /// </summary>
    private void ResetAnim(float _delay = 0.2f)
    {
        // wait for hero damage count countdown
        if (_resetAnimCounting) return;
        _resetAnimCD = _delay;

        Timing.RunCoroutine(LateResetAnim());
    }

    // [tag_op_reset]
    private IEnumerator<float> LateResetAnim()
    {
        _resetAnimCounting = true;

        // Counts down in 0.1 second steps while DoAttack may refill _resetAnimCD; a 0.3 delay
        // gives about three steps.
        while (_resetAnimCD > 0)
        {
            yield return Timing.WaitForSeconds(0.1f);
            _resetAnimCD -= 0.1f;
        }

        // idle
        _attacking = false;
        // Idle is skipped while the battle has stopped attacks, but the combo state below is still
        // cleared.
        if (!BattleManager.Instance.StopAttack)
        {
            SetAnim("Idle", true);
        }

        _holdBuff = false;
        Combo = 0;
        // Starts the combo-bonus countdown without refilling it; if one is already running, it
        // continues.
        ResetComboBonus();
        _resetAnimCounting = false;
    }

    /// <summary>
    /// Opening the lock fills HighCombo to MaxTapCombo and applies its buff, and the countdown
    /// stays full while MaxComboTime is true. Opening also refills the countdown; closing only
    /// makes sure one is running, so the bonus fades about a second later.
    /// </summary>
    public void SetMaxComboLockEvent(bool _open)
    {
        MaxComboTime = _open;

        if (_open)
        {
            HighCombo = MaxTapCombo;
            RefreshTapComboBuff();
            BattleManager.Instance.ShowComboBonus(HighCombo.ToString(), string.Format("ATK +{0}%", comboBuff * 100), true);
        }

        ResetComboBonus(_open);
    }

    /// <summary>
    /// Fills the tap combo to its cap and holds it until the next click, which clears
    /// WaitPlayerAttack in DoAttack.
    /// </summary>
    public void SetWaitPressMaxCombo()
    {
        WaitPlayerAttack = true;
        HighCombo = MaxTapCombo;
        RefreshTapComboBuff();
        BattleManager.Instance.ShowComboBonus(HighCombo.ToString(), string.Format("ATK +{0}%", comboBuff * 100), true);
    }

    /// <summary>
    /// Maps HighCombo to a buff in bands: 100 clicks per point up to 500, 200 per point up to 1500,
    /// 300 per point up to 3000, then a flat 15. For example, 450 gives 4, 1500 gives 1000 / 200 +
    /// 5 = 10, and 1800 gives 300 / 300 + 10 = 11.
    /// </summary>
    private void RefreshTapComboBuff()
    {
        if (HighCombo <= 500)
        {
            comboBuff = Mathf.FloorToInt(HighCombo / 100.0f);
        }
        else if (HighCombo > 500 && HighCombo <= 1500)
        {
            comboBuff = Mathf.FloorToInt((HighCombo - 500) / 200.0f) + 5;
        }
        else if (HighCombo > 1500 && HighCombo <= 3000)
        {
            comboBuff = Mathf.FloorToInt((HighCombo - 1500) / 300.0f) + 10;
        }
        else
        {
            comboBuff = 15;
        }

        // Stored under the key ComboBonus, which DoAttack reads through ClickDamage_byComboBonus.
        BattleManager.Instance.Buff.SetPlusValue(E_SkillType.ClickDamage_byComboBonus, "ComboBonus", comboBuff);
    }

    /// <summary>
    /// With _reset, clears the count, hides the display and zeroes the buff. Otherwise it adds one
    /// click; once the count is at the cap, further clicks change nothing.
    /// </summary>
    public void SetComboBonus(bool _reset = false)
    {
        if (_reset)
        {
            HighCombo = 0;
            comboBuff = 0;
            BattleManager.Instance.HideComboBonus();
            BattleManager.Instance.Buff.SetPlusValue(E_SkillType.ClickDamage_byComboBonus, "ComboBonus", 0);
            BattleManager.Instance.CurInputControllerIndex = 0;
        }
        else
        {
            HighCombo++;
            if (HighCombo > MaxTapCombo)
            {
                HighCombo = MaxTapCombo;
            }
            else
            {
                // The buff is recomputed only on every hundredth click, so between those it keeps
                // the last band value.
                var refreshPerc = HighCombo % 100 == 0;
                if (refreshPerc)
                {
                    RefreshTapComboBuff();
                }

                // The display starts at five clicks. Above 3000, the shown count stays 3000 and
                // the percent animation is not triggered.
                if (HighCombo >= 5)
                {
                    string strComboBonus = HighCombo > 3000 ? "3000" : HighCombo.ToString();
                    var refreshPercAni = HighCombo > 3000 ? false : refreshPerc;
                    BattleManager.Instance.ShowComboBonus(strComboBonus, string.Format("ATK +{0}%", comboBuff * 100), refreshPercAni);
                }
            }
        }
    }

    /// <summary>
    /// _fill refills a running countdown to one second. A countdown starts only when none is
    /// running, under the tag held in _resetComboBonusMethod.
    /// </summary>
    public void ResetComboBonus(bool _fill = false)
    {
        if (_fill)
        {
            _resetComboBonusCD = 1.0f;
        }

        if (_resetComboBonusCounting) return;

        _resetComboBonusMethod = "ResetCombo";
        Timing.RunCoroutine(LateResetComboBonus(), _resetComboBonusMethod);
    }

    // [tag_op] reset combo
    private IEnumerator<float> LateResetComboBonus()
    {
        // Starts full whatever the caller passed, and the flag blocks a second coroutine.
        _resetComboBonusCD = 1.0f;
        _resetComboBonusCounting = true;

        while (_resetComboBonusCD > 0)
        {
            yield return Timing.WaitForSeconds(0.1f);

            // Any hold flag refills the countdown, so it runs down only when none is set; left
            // alone, it takes about ten steps.
            if (WaitPlayerAttack || MaxComboTime || BattleManager.Instance.PauseResetCombo)
            {
                _resetComboBonusCD = 1.0f;
            }
            else
            {
                _resetComboBonusCD -= 0.1f;
            }
        }


        // After the first run-down comes a short pause. The second loop runs only if a click
        // refilled _resetComboBonusCD during this wait, which extends the bonus again.
        yield return Timing.WaitForSeconds(0.25f);

        while (_resetComboBonusCD > 0)
        {
            yield return Timing.WaitForSeconds(0.1f);

            if (WaitPlayerAttack || MaxComboTime || BattleManager.Instance.PauseResetCombo)
            {
                _resetComboBonusCD = 1.0f;
            }
            else
            {
                _resetComboBonusCD -= 0.1f;
            }
        }

        _resetComboBonusCounting = false;
        // The flag is cleared first so a later ResetComboBonus can start a new countdown; then the
        // bonus is reset.
        SetComboBonus(true);
    }

    // [tag_op] animation logic
    public override void SetAnim(string _anim, bool _isLoop = false, float _speed = 1.0f, System.Action _onFinished = null)
    {
        // IsRunning stays true only while the last request was Run.
        if (IsRunning)
        {
            IsRunning = false;
        }

        if (_anim != null)
        {
            switch (_anim)
            {
                // Idle, Move and Run are replaced by the clip for the current summon type. Idle
                // during an attack returns without playing, so the attack clip keeps going.
                case "Idle":
                    _anim = MainInfo.Instance.GetSummonHeroIdle(SummonLaunching);
                    if (_attacking)
                    {
                        // wait button press
                        _onFinished = () => { if (!_attacking) return; ResetAnim(0.3f); };
                        return;
                    }
                    break;
                case "Move":
                    _anim = MainInfo.Instance.GetSummonHeroMove(SummonLaunching);
                    // Move during an attack still plays, with a callback that queues a 0.8 second
                    // reset if the hero is still attacking when it ends.
                    if (_attacking)
                    {
                        // wait button press
                        _onFinished = () => { if (!_attacking) return; ResetAnim(0.8f); };
                    }
                    break;
                case "Run":
                    _anim = MainInfo.Instance.GetSummonHeroRun(SummonLaunching);
                    IsRunning = true;
                    break;
                default: break;
            }

        }

        base.SetAnim(_anim, _isLoop, _speed, _onFinished);
    }

    // [tag_vfx_play]
    private void PlayVFX()
    {
        // Each effect gets a random position within X 12–13 and Y 4–6; the float Random.Range
        // includes both ends.
        _tempX = Random.Range(vfxPosX.min, vfxPosX.max);
        _tempY = Random.Range(vfxPosY.min, vfxPosY.max);
        mVFX.transform.localPosition = new Vector3(_tempX, _tempY);
        mVFX.SetAnim(AtkVFXAnim);
    }

    // [tag_vfx_play]
    public void PlayHeroVFX(string _atkAnim, float _speed = 1.0f)
    {
        // Round-robin over the controllers, so a new hit starts on a different one than the last.
        HeroVFXs[_heroVFXCurIdx].SetAnim(_atkAnim, false, _speed);
        _heroVFXCurIdx++;

        if (_heroVFXCurIdx >= HeroVFXs.Length)
        {
            _heroVFXCurIdx = 0;
        }
    }

    // [tag_op_skin]
    public void ChangeSkin(int _idx)
    {
        // Before Init, HeroVFXs is empty and only the body skin changes.
        mSKAnim.SetSkin(MainInfo.Instance.GetHeroSkin(_idx));

        for (int i = 0; i < HeroVFXs.Length; i++)
        {
            HeroVFXs[i].SetSkin(MainInfo.Instance.GetHeroVFXSkin(_idx));
        }
    }

    // [tag_skin_sc]
    public void SummonLaunch(E_SummonType _summon)
    {
        SummonLaunching = _summon;

        // Types not listed, such as None, leave CurSkin as it was.
        switch (SummonLaunching)
        {
            case E_SummonType.Ape: CurSkin = E_HeroSkin.Hero_Ape; break;
            case E_SummonType.Bear: CurSkin = E_HeroSkin.Hero_Bear; break;
            case E_SummonType.Bird: CurSkin = E_HeroSkin.Hero_Bird; break;
            case E_SummonType.Cat: CurSkin = E_HeroSkin.Hero_Cat; break;
            case E_SummonType.Cat2: CurSkin = E_HeroSkin.Hero_Cat2; break;
            case E_SummonType.Dodo: CurSkin = E_HeroSkin.Hero_Dodo; break;
            case E_SummonType.Dog: CurSkin = E_HeroSkin.Hero_Dog; break;
            case E_SummonType.Pig: CurSkin = E_HeroSkin.Hero_Pig; break;
        }

        // SummonLaunching is set before the skin and clip are looked up, since both depend on it.
        mSKAnim.SetSkin(MainInfo.Instance.GetSummonHeroSkin(SummonLaunching));
        SetAnim(MainInfo.Instance.GetSummonHeroCharge(_summon), true);
    }

    public void SummonEnd()
    {
        // Clearing SummonLaunching before SetAnim makes Idle resolve for no summon, and clearing
        // _atkFirst stops the MultiplyHeroDamage factor.
        SummonLaunching = E_SummonType.None;
        CurSkin = E_HeroSkin.Hero;
        _atkFirst = false;

        SummonEndVFX.SetAnim("Smoke_02");

        ChangeSkin(PlayerSave.Instance.Info.curHeroSkin);
        SetAnim("Idle", true);
    }

    /// <summary>
    /// DPS, NextDPS, ClickDamage and CriticalDamage recompute on each read and overwrite the shared
    /// dps or dmg field.
    /// </summary>
    public SuperBigNum DPS
    {
        get
        {
            DPSStatistics(false);
            return dps;
        }
    }

    public SuperBigNum NextDPS
    {
        get
        {
            DPSStatistics(true);
            return dps;
        }
    }

    public SuperBigNum ClickDamage
    {
        get
        {
            DamageStatistics(false);
            return dmg;
        }
    }

    /// <summary>
    /// Counts only the base critical chance; the summon and goblin chances that DoAttack adds are
    /// left out.
    /// </summary>
    public float CriticalChance
    {
        get
        {
            return BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalChance, false) * 100.0f;
        }
    }

    public SuperBigNum CriticalDamage
    {
        get
        {
            DamageStatistics(true);
            return dmg;
        }
    }

    // [state] create
    public void DPSStatistics(bool isNext)
    {
        float dmgRate = 1f;
        SuperBigNum value = SuperBigNum.Zero;

        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickDamage_byHero, true);
        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllDamage, true);
        // Expected-value factor: 1 + p × (0.5 × C − 1), plus the star-fall chance times a MainInfo
        // parameter times the star-fall damage value. With p = 0.1, C = 4 and no star fall, this
        // gives 1 + 0.1 × 1 = 1.1.
        dmgRate *= 1f + BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalChance, false) * (0.5f * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalDamage_byHero, true) - 1f)
            + BattleManager.Instance.Buff.GetPlusValue(E_SkillType.StarFallChance, false) * MainInfo.Instance.Parameter["initial_valvatec_starfall_atk"] * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.StarFallDamage_byHero, true);
        // isNext swaps the base for FormulaUtility.NextHeroDPSIncreased.
        value = !isNext ? FormulaUtility.HeroDPS * dmgRate : FormulaUtility.NextHeroDPSIncreased * dmgRate;
        dps = value;
    }

    // [state] create
    public void DamageStatistics(bool _isCritical)
    {
        float dmgRate = 1f;
        float combo = 1f;
        SuperBigNum value = SuperBigNum.Zero;

        dmgRate += !_isCritical ? 0f : 0.5f * BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickCriticalDamage_byHero, true);

        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.ClickDamage_byHero, true);
        dmgRate *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllDamage, true);

        // Uses the full-chain multiplier, such as 1.2 for a MaxCombo of 5, and none of the
        // combo-bonus, summon, goblin or boss factors that DoAttack applies.
        combo = 1 + ((MaxCombo - 3) * 0.1f);
        value = FormulaUtility.HeroDamagePerClick * dmgRate * combo;
        dmg = value;
    }
}
