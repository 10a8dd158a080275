/*
 * Runs one partner fighter. It keeps an attack loop going, handles death with a saved resurrection
 * countdown, and works out DPS figures. The body's attack animation event shows a hit effect, and
 * that effect's own event deals the damage. DoAttack starts a tagged coroutine that waits
 * AttackDelayTime, plays "Atk_01" and passes DoAttack as the finish callback, so the loop repeats
 * until the SetAnim override kills it for any other animation. Death is kept in two flags, the
 * saved partnerInfo entry and CharacterInfo.IsDead, and SetInfo must run first because Index
 * selects the save entry every method reads.
 */
using valvatec.EasyTimer;
using MEC;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FightPartner : FightCharacter
{
    public bool Attacking;
    /// <summary>
    /// Tag of the pending LateDoAttack coroutine, or null. Every path that stops or restarts the
    /// attack loop kills by this tag first, so only one loop runs for this partner.
    /// </summary>
    private string _LateDoAttack = null;
    public BaseTimer DeadCDTimer;
    /// <summary>
    /// Recovery-time factor (1 minus the reduce buff) in force when the current death timer
    /// started. RefreshDeadCD compares against it to adjust the running timer.
    /// </summary>
    private float curDeadCDBuff = 0;

    /// <summary>僅用來考慮被動升級的技能</summary>
    public List<basePartnerUpgrade> UpgradeSkills;

    /// <summary>全部技能(包括英雄升級)</summary>
    private List<baseSkill> SkillDatas;


    private SKAnimController mVFX;

    //死後復活的動畫
    private SKAnimController RecoverVFX;
    

    //============
    //對Side
    //============
    [HideInInspector]
    private SidePartner _uiBtn;
    [HideInInspector]
    private UILabel _healTimerContent;
    //============================
    private int Index = -1;
    /// <summary>
    /// Seconds of Idle between the end of one attack animation and the start of the next.
    /// SetAttackSpeed overwrites it.
    /// </summary>
    public float AttackDelayTime = 1;
    public SuperBigNum LastAtkDmg = SuperBigNum.Zero;
    private SuperBigNum dps = SuperBigNum.Zero;

    public override void Init()
    {
        // The attack effect's animation event, registered below, is what calls ProcessHit.
        mVFX = GeneralUtility.GetTypeInChildren<SKAnimController>(transform, "AtkVFX");
        base.Init();
        mSKAnim.SignEvent(PlayVFX, false);
        mVFX.SignEvent(ProcessHit, true);
        RecoverVFX = transform.parent.parent.Find("RecoverVFX").GetComponent<SKAnimController>();
    }

    public void SetInfo(int _id, int _index)
    {
        base.SetInfo(_id, false);
        Index = _index;
        // The effect starts invisible, and PlayVFX raises its alpha to 1 on each attack.
        mVFX.SKAnim.skeleton.a = 0;
        SKAnim.SKAnim.skeleton.a = PlayerSave.Instance.Info.partnerAlpha[Index];
        // Upgrade rows are grouped by a 1-based hero number, hence _index + 1.
        UpgradeSkills = DataManager_Super.Instance.GetGameDataGroupByKey<basePartnerUpgrade>("hero", _index + 1);
        SkillDatas = CharacterInfo.Skills;
        ChangeSkin(PlayerSave.Instance.Info.partnerInfo[Index].curSkinIdx);

        // Runs as a coroutine because the timer label lives in UI that may not be ready yet.
        Timing.RunCoroutine(InitDeadTimer());
    }

    private IEnumerator<float> InitDeadTimer()
    {
        while (!UIManager.Instance.UIReady)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        //Initial CD widget
        _uiBtn = SideManager.Instance.GetMenu(1).GetComponent<SidePartner>();
        _healTimerContent = _uiBtn.PartnerBtnTrans(Index).transform.Find("PartnerLevelUpBtn").Find("lock").GetComponentInChildren<UILabel>();

        if (!PlayerSave.Instance.Info.partnerInfo[Index].isDead)
        {
            yield break;
        }

        string key = string.Format("PartnerResurrectTimer_{0}", Index);

        float _duration;
        bool _exist = PlayerSave.Instance.GetSavedTimer(key, out _duration);
        // Offline time counts toward the countdown. 120 s saved with 50 s offline leaves 70 s,
        // while 150 s offline gives -30 and resurrects at once, as does a missing entry.
        _duration -= BattleManager.Instance.offlineTime;
        if (!_exist || _duration <= 0)
        {
            Resurrect();
            yield break;
        }

        SetAnim("Die", true);

        if (_LateDoAttack != null)
        {
            Timing.KillCoroutines(_LateDoAttack);
            _LateDoAttack = null;
        }

        // Only recorded for RefreshDeadCD; the restored remaining time is used without rescaling.
        float _recoverTimeBuffValue = 1;
        _recoverTimeBuffValue *= 1 - BattleManager.Instance.Buff.GetPlusValue(E_SkillType.PartnerRecoverTimeReduce, false);
        curDeadCDBuff = _recoverTimeBuffValue;

        // This restored timer is passed to SignTimerSave, like the one started in
        // ApplyKilled.
        DeadCDTimer = EasyTimer.StartTimer(string.Format("PartnerResurrectTimer_{0}", Index), _duration).OnTimerUpdate(UpdateResurrectTimer).OnTimerComplete(Resurrect);
        PlayerSave.Instance.SignTimerSave(DeadCDTimer);

        if (_uiBtn == null)
        {
            _uiBtn = SideManager.Instance.GetMenu(1).GetComponent<SidePartner>();
        }
        _uiBtn.DoUpdateInfo(Index);
    }

    /// <summary>
    /// The delay is three quarters of 1 / _secondPerLaunch, then scaled by the summed speed
    /// bonuses. A value of 2 gives 0.5 * 0.75 = 0.375 s, and bonuses totalling 0.2 give 0.375 * 0.8
    /// = 0.3 s. Bonuses of 1 or more would make it zero or negative, hence the clamp.
    /// </summary>
    public void SetAttackSpeed(float _secondPerLaunch)
    {
        AttackDelayTime = (1.0f / _secondPerLaunch) / 4f * 3f;

        float _attackSpeedPlus = 1;
        _attackSpeedPlus -= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllPartnerAttackSpeed, false);
        _attackSpeedPlus -= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllPartnerAttackSpeed_byGoblin, false);
        _attackSpeedPlus -= PlayerSave.Instance.PartnerEquipValue(Index, 3);
        AttackDelayTime *= _attackSpeedPlus;

        if (AttackDelayTime < 0)
        {
            AttackDelayTime = 0;
        }
    }

    public void DoAttack()
    {
        Attacking = true;

        if (_LateDoAttack != null)
        {
            Timing.KillCoroutines(_LateDoAttack);
            _LateDoAttack = null;
        }

        // The tag includes Index, so killing it stops only this partner's loop.
        _LateDoAttack = "Partner_" + Index + "_LateDoAttack";
        Timing.RunCoroutine(LateDoAttack(), _LateDoAttack);
    }

    private IEnumerator<float> LateDoAttack()
    {
        if (StopAttack || BattleManager.Instance.StopAttack)
        {
            SetAnim("Idle", true);
            yield break;
        }

        // Calls the base directly because the SetAnim override would kill this very coroutine by
        // its tag, clear Attacking, and skip Idle while moving.
        PlayAnimAnyway("Idle", true);
        yield return Timing.WaitForSeconds(AttackDelayTime);

        // Checked again because a story, a pause or a SetAnim call can happen during the wait.
        if (StopAttack || BattleManager.Instance.StopAttack)
        {
            SetAnim("Idle", true);
            yield break;
        }
        // Passing DoAttack as the finish callback closes the loop. Atk_01 is the one animation the
        // override lets through without stopping it.
        SetAnim("Atk_01", false, 1, DoAttack);

    }

    private void ProcessHit()
    {
        if (BattleManager.IsMoving || BattleManager.IsPauseFight)
        {
            return;
        }

        // The factors multiply, e.g. 1.5, 2, 1, 1 and 1 give three times the base per-hit damage.
        // DpsStatistics repeats most of this chain, so a new factor may need adding there too.
        float _dmgBuff = 1;
        _dmgBuff *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SelfPartnerDamage, true, string.Format("PartnerSkill_{0}", Index + 1));
        _dmgBuff *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllPartnerDamage_byHero, true);
        _dmgBuff *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllPartnerDamage_bySummon, true);
        _dmgBuff *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllDamage, true);
        _dmgBuff *= PlayerSave.Instance.PartnerEquipValue(Index, 0);
        SuperBigNum _damage = FormulaUtility.PartnerDamagePerHit(Index, PlayerSave.Instance.Info.partnerInfo[Index].lv) * _dmgBuff;

        BattleManager.Instance.Enemy.ApplyDamage(_damage, false, false);
        LastAtkDmg = _damage;
    }

    private void PlayAnimAnyway(string _anim, bool _isLoop = false, float _speed = 1, System.Action _onFinished = null)
    {
        base.SetAnim(_anim, _isLoop, _speed, _onFinished);
    }

    private void PlayAnimAnywayCrossFade(string _anim, bool _isLoop = false, float _speed = 1, System.Action _onFinished = null)
    {
        base.SetAnimCrossFade(_anim, _isLoop, _speed, _onFinished);
    }

    public override void SetAnim(string _anim, bool _isLoop = false, float _speed = 1, System.Action _onFinished = null)
    {
        // While either flag is set, only a first switch into "Die" passes. Any other animation, or
        // "Die" when it already plays, is dropped, so Resurrect must clear both flags before
        // animating.
        if ((PlayerSave.Instance.Info.partnerInfo[Index].isDead || CharacterInfo.IsDead) && (!_anim.Equals("Die") || (_anim.Equals("Die") && mSKAnim.SKAnim.AnimationName.Equals("Die"))))
        {
            return;
        }

        // Any animation except the attack ends the loop: it drops the pending finish callback,
        // kills the delay coroutine and clears Attacking, so StopAttack becomes true.
        if (_anim != "Atk_01")
        {
            mSKAnim.ClearEndDelegate();
            if (_LateDoAttack != null)
            {
                Timing.KillCoroutines(_LateDoAttack);
                _LateDoAttack = null;
            }
            Attacking = false;
        }

        // This comes after the loop is stopped, so an Idle request while moving still halts
        // attacking but leaves the current animation playing.
        if (_anim.Equals("Idle") && BattleManager.IsMoving)
        {
            return;
        }

        base.SetAnim(_anim, _isLoop, _speed, _onFinished);
    }

    //================================================================================================
    //Animation end event
    //================================================================================================

   
    private void PlayVFX()
    {
        // Makes the effect visible and plays, once, the animation named by its initial skin. That
        // animation's event then calls ProcessHit.
        mVFX.SKAnim.skeleton.a = 1;
        mVFX.SetAnim(mVFX.SKAnim.initialSkinName, false);
    }

    private bool StopAttack
    {
        get
        {
            // Escaping from a boss sets the pause flag but still allows attacking.
            return BattleManager.Instance.StoryController.IsTalking || !Attacking || (BattleManager.IsPauseFight && !BattleManager.IsEscapeFromBoss);
        }
    }

    //================================================================================================
    //Public
    //================================================================================================

    //死後直接復活的機率
    public void ApplyKilled()
    {
        // Chance in percent to ignore the kill. A buff value of 0.1 plus an equip value of 5 gives
        // 15, so a roll below 15 out of 100 leaves the partner alive with nothing changed.
        float _isRebirthPlus = 0;
        _isRebirthPlus += BattleManager.Instance.Buff.GetPlusValue(E_SkillType.PartnerInvincible, false) * 100;
        _isRebirthPlus += PlayerSave.Instance.PartnerEquipValue(Index, 1);

        if (UnityEngine.Random.Range(0f, 100f) < _isRebirthPlus)
        {
            return;
        }


        // Besides showing death, "Die" stops the attack loop through the SetAnim override.
        SetAnim("Die", true);
        PlayerSave.Instance.Info.partnerInfo[Index].isDead = true;
        CharacterInfo.IsDead = true;


        if (_LateDoAttack != null)
        {
            Timing.KillCoroutines(_LateDoAttack);
            _LateDoAttack = null;
        }

        float _resurrectionTime = MainInfo.Instance.Parameter["partner_resurrection_time"];

        float _recoverTimeBuffValue = 1;
        _recoverTimeBuffValue *= 1 - BattleManager.Instance.Buff.GetPlusValue(E_SkillType.PartnerRecoverTimeReduce, false);
        curDeadCDBuff = _recoverTimeBuffValue;

        // E.g. a 60 s parameter with a 0.25 reduction gives 45 s. The int cast below truncates, so
        // 84.5 s becomes 84.
        _resurrectionTime *= _recoverTimeBuffValue;

        string key = string.Format("PartnerResurrectTimer_{0}", Index);

        // The key matches the one InitDeadTimer reads back with GetSavedTimer, and SignTimerSave
        // registers the timer so that read can find it.
        DeadCDTimer = EasyTimer.StartTimer(key, (int)_resurrectionTime).OnTimerUpdate(UpdateResurrectTimer).OnTimerComplete(Resurrect);
        PlayerSave.Instance.SignTimerSave(DeadCDTimer);

        if (_uiBtn == null)
        {
            _uiBtn = SideManager.Instance.GetMenu(1).GetComponent<SidePartner>();
        }
        _uiBtn.DoUpdateInfo(Index);
    }

    public void Resurrect()
    {
        // The flags clear first because the SetAnim override refuses animations while either is
        // set.
        PlayerSave.Instance.Info.partnerInfo[Index].isDead = false;
        CharacterInfo.IsDead = false;

        if (PlayerSave.Instance.Info.partnerInfo[Index].lv > 0)
        {
            DoAttack();
        }
        else
        {
            SetAnim("Idle", true);
        }

        if (DeadCDTimer != null)
        {
            DeadCDTimer.Stop();
        }

        if (_uiBtn == null)
        {
            _uiBtn = SideManager.Instance.GetMenu(1).GetComponent<SidePartner>();
        }
        _uiBtn.DoUpdateInfo(Index);

        // The recovery effect sits under the grandparent rather than this partner, so it is moved
        // onto the partner's local position before playing.
        RecoverVFX.transform.localPosition = transform.localPosition;
        RecoverVFX.SetAnim("Recover", false);

    }

    public void RefreshDeadCD()
    {
        if (!PlayerSave.Instance.Info.partnerInfo[Index].isDead || DeadCDTimer == null)
        {
            return;
        }

        float _resurrectionTimeValue = FormulaUtility.PartnerResurrectDuration(PlayerSave.Instance.Info.partnerInfo[Index].lv);
        float _recoverTimeBuffValue = 1 - BattleManager.Instance.Buff.GetPlusValue(E_SkillType.PartnerRecoverTimeReduce, false);
        // Shifts the countdown by the change in the reduce factor applied to the full base
        // duration. A base of 100 s with an old factor of 0.9 and a new one of 0.7 takes 20 s off.
        // If the reduction shrinks, the difference is negative and is passed as is.
        float _timeDif = _resurrectionTimeValue * (curDeadCDBuff - _recoverTimeBuffValue);

        curDeadCDBuff = _recoverTimeBuffValue;

        DeadCDTimer.SubtractTime(Mathf.Round(_timeDif));
    }

    private void UpdateResurrectTimer()
    {
        // Shows the Hours, Minutes and Seconds components, each padded to two digits, e.g.
        // 01:05:09.
        _healTimerContent.text = string.Format("{0:D2}:{1:D2}:{2:D2}", DeadCDTimer.TimeLeft.Hours, DeadCDTimer.TimeLeft.Minutes, DeadCDTimer.TimeLeft.Seconds);
    }

    public void ChangeSkin(int _idx)
    {
        // Skin index 1 uses the base name NpcInfo.skeleton[2], 4 uses that name plus "_noMask",
        // and any other n uses the name plus "_Skin" and n, e.g. 2 gives "_Skin2".
        mSKAnim.SetSkin(_idx.Equals(1) ? NpcInfo.skeleton[2] : (_idx == 4 ? NpcInfo.skeleton[2] + "_noMask" : NpcInfo.skeleton[2] + "_Skin" + _idx));
    }

    public bool SkillUpgrade(int _riseLV, out List<basePartnerUpgrade> _upgradeValue)
    {

        bool _isUpgradeSkill = false;

        int _curLV = PlayerSave.Instance.Info.partnerInfo[Index].lv;

        //_riseLV=1 -> -1 < 0 < 10
        //_riseLV=2 -> 0 < 10  < 10
        //_riseLV=3 -> 1  < 10 < 10
        _upgradeValue = UpgradeSkills.FindAll(x => (x.level_req <= _curLV) && (x.level_req > (_curLV - _riseLV)));

        if (_upgradeValue == null || _upgradeValue.Count == 0)
        {
            return _isUpgradeSkill;
        }

        _isUpgradeSkill = true;


        // Only the last matched row is announced; its level is a 1-based index into SkillDatas.
        BattleManager.Instance.MsgBarController.ShowMsgBar(MainInfo.GetLang(SkillDatas[_upgradeValue[_upgradeValue.Count - 1].level - 1].content));

        return _isUpgradeSkill;
    }

    public SuperBigNum DPS
    {
        get
        {
            // Locked or departed partners skip recomputation. Since DPS and NextDPS share the dps
            // field, both then return whichever value either one stored last.
            if (!PlayerSave.Instance.Info.partnerInfo[Index].isLock && !PlayerSave.Instance.Info.partnerInfo[Index].isLeaveTeam)
            {
                DpsStatistics(false);
            }
            return dps;
        }
    }

    public SuperBigNum NextDPS
    {
        get
        {
            if (!PlayerSave.Instance.Info.partnerInfo[Index].isLock && !PlayerSave.Instance.Info.partnerInfo[Index].isLeaveTeam)
            {
                DpsStatistics(true);
            }
            return dps;
        }
    }

    public void DpsStatistics(bool isNext)
    {
        float _dmgBuff = 1;
        _dmgBuff *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.SelfPartnerDamage, true, string.Format("PartnerSkill_{0}", Index + 1));
        _dmgBuff *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllPartnerDamage_byHero, true);
        _dmgBuff *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.AllDamage, true);
        _dmgBuff *= PlayerSave.Instance.PartnerEquipValue(Index, 0);
        // The next-level figure is the increase at lv + 1, not a full DPS.
        SuperBigNum dpsValue = (!isNext ? FormulaUtility.PartnerDPS(Index, PlayerSave.Instance.Info.partnerInfo[Index].lv) * _dmgBuff : FormulaUtility.NextPartnerDPSIncreased(Index, PlayerSave.Instance.Info.partnerInfo[Index].lv + 1) * _dmgBuff);


        dps = dpsValue;
    }
}
