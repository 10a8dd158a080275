/*
 * Runs one enemy in battle. Init looks up the shared HP bar, speech bubble and boss-kill effect,
 * and SetInfo then sets health, name and scale for a new enemy; for a boss it also starts a
 * repeating timer that may kill a random active partner. ApplyDamage lowers HP and runs
 * UpdateStatus, which saves progress, shrinks the bar and sometimes shows a bubble. On death,
 * UpdateStatus pays out crystals, talent points, achievements and gem-level gold, then asks
 * BattleManager for the next wave. Init must run before either SetInfo overload, because both
 * write to the widgets it finds.
 */
using valvatec.EasyTimer;
using DG.Tweening;
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class FightEnemy : FightCharacter
{
    public E_GrowthType GrouthType { get; set; }
    public SuperBigNum HP { get; set; }            //怪物血量(只有這地方使用到)
    /// <summary>
    /// Set once per spawn; UpdateHPB divides the current HP by it to get the bar fraction.
    /// </summary>
    private SuperBigNum TotalHP { get; set; }      //怪物總血量
    public SuperBigNum Exp { get; set; }           //經驗值 

    #region HPB UI
    private UIWidget HPBWidget;
    private UISprite HPB;
    private UISprite HPBRed;
    private UILabel NameContent;
    private UILabel HPValue;

    private UIWidget RandomBubbleW;
    private TweenAlpha RandomBubbleTA;
    private TweenScale RandomBubbleTS;
    private UILabel RandomBubbleText;
    private bool RandomBubbleShowing = false;
    private List<string> bubbleContent;
    #endregion

    #region Variable
    private Vector3 NormalSize = Vector3.one;
    private Vector3 BossSize = new Vector3(1.2f, 1.2f, 1f);
    #endregion

    [HideInInspector]
    private int HPBLength = 216;

    SKAnimController BossKillSK;
    [HideInInspector]
    private FightPartner[] _partnerList = new FightPartner[0];

    [HideInInspector]
    private int _bossKillTargetIdx = -1;

    /// <summary>
    /// Gold-drop state kept across kills on gem levels: whether the last roll paid gold, and the
    /// base percentage that grows after each miss.
    /// </summary>
    bool getGold = false;
    float baseRate = 0;

    int curid;

    private void Start()
    {
        // Registers a callback for language changes that rebuilds the name from curid the same way
        // SetInfo does, so the label follows the new language.
        UIManager.Instance.AddLangEvent(() =>
        {
            NameContent.text = MainInfo.GetLang(NpcInfo.name[curid.Equals(130000) ? MainInfo.Instance.GetGemTypeNameIdx(BattleManager.Instance.CurGemType):0]);
        });
    }


    public override void Init()
    {
        //HPB
        HPBWidget = GameObject.Find("EnemyHPB_Widget").GetComponent<UIWidget>();
        HPB = HPBWidget.transform.GetTypeInChildren<UISprite>("HPB");
        HPBRed = HPBWidget.transform.GetTypeInChildren<UISprite>("HPBRed");
        NameContent = HPBWidget.transform.GetTypeInChildren<UILabel>("Name");
        HPValue = HPBWidget.transform.GetTypeInChildren<UILabel>("HPValue");
        
        Transform ClockWidget = HPBWidget.transform.Find("ClockWidget");

        Transform DurationWidget = HPBWidget.transform.Find("DurationWidget");

        RandomBubbleW = HPBWidget.transform.Find("RandomBubbleWidget").GetComponent<UIWidget>();
        RandomBubbleTA = RandomBubbleW.GetComponent<TweenAlpha>();
        RandomBubbleTS = RandomBubbleW.GetComponent<TweenScale>();
        RandomBubbleText = RandomBubbleW.transform.GetTypeInChildren<UILabel>("Content");

        BossKillSK = transform.parent.Find("BossKillVFX").GetComponent<SKAnimController>();
        // Hooks DoKill to the boss-kill animation controller, so the partner is killed through
        // DoKill once ProcessKill plays "Boss_Kill".
        BossKillSK.SignEvent(DoKill, true);

        base.Init();
    }
    
    public void SetInfo(int _id , E_GrowthType _growthType,int _level)
    {
        // Passing SuperBigNum.Zero makes the full overload compute the starting HP from the level
        // instead of reusing a given value.
        SetInfo(_id, _growthType, _level, SuperBigNum.Zero);
    }

    #region Set Info
    public void SetInfo(int _id, E_GrowthType _growthType, int _level , SuperBigNum _hp)
    {
        SetInfo(_id, true);
        curid = _id;
        GrouthType = _growthType;

        float bonusHp=1;
        bonusHp=  MainInfo.Instance.GetGemTypeHPAddition(BattleManager.Instance.CurGemType);
        // A nonzero _hp is used as is, for example HP restored from the save. Otherwise HP is
        // FormulaUtility.MaximumEnemyHP(_level), and Crystal enemies multiply it by the gem type's
        // HP addition.
        HP = _hp != SuperBigNum.Zero ? _hp : _growthType == E_GrowthType.Boss ? FormulaUtility.MaximumEnemyHP(_level) : _growthType == E_GrowthType.Crystal? FormulaUtility.MaximumEnemyHP(_level)*bonusHp : FormulaUtility.MaximumEnemyHP(_level);
        TotalHP = HP;

        HPB.width = HPBLength;
        HPBRed.width = HPBLength;
        HPValue.text = HP.ToString();
        // For the id 130000, the name index comes from the current gem type; every other id uses
        // entry 0 of its name array.
        NameContent.text = MainInfo.GetLang(NpcInfo.name[_id.Equals(130000) ? MainInfo.Instance.GetGemTypeNameIdx(BattleManager.Instance.CurGemType):0]);

        transform.localScale = _growthType != E_GrowthType.Boss ? NormalSize : BossSize;
        if (PartnerEnemy)
        {
            // The negative x scale mirrors a partner enemy horizontally, and it overrides the boss
            // or normal scale set just above.
            transform.localScale = new Vector3(-0.8f, 0.8f, 1f);
        }

        // true also stores the enemy id and growth type in the save, so a new enemy is recorded
        // before any damage.
        UpdateEnemyCache(true);

        if (_growthType == E_GrowthType.Boss)
        {
            StartBossKill();
        }
    }

    /// <summary>
    /// Sets up a display-only enemy: HP is zero and it neither starts the boss-kill timer nor
    /// touches the save cache.
    /// </summary>
    public void SetInfoForShowing(int _id, E_GrowthType _growthType)
    {
        SetInfo(_id, true);

        HP = SuperBigNum.Zero;
        TotalHP = HP;
        HPB.width = HPBLength;
        HPBRed.width = HPBLength;
        HPValue.text = HP.ToString();
        NameContent.text = MainInfo.GetLang(NpcInfo.name[_id.Equals(130000) ? MainInfo.Instance.GetGemTypeNameIdx( BattleManager.Instance.CurGemType):0]);
        curid = _id;
        transform.localScale = _growthType != E_GrowthType.Boss ? NormalSize : BossSize;
    }
    #endregion

    public void ApplyDamage(SuperBigNum _damage, bool _heroAtk = true , bool _isCritical = false)
    {
        // Once HP is zero or below, further hits are ignored, so death rewards and NextWave are
        // not run again for the same enemy.
        if (HP <= SuperBigNum.Zero)
        {
            return;
        }

        HP -= _damage;

        // Only hero attacks play the hit animation and the floating damage label; other damage
        // just lowers HP.
        if (_heroAtk)
        {
            //受傷動畫
            mSKAnim.SetAnim("Hit", false, 1f ,()=> 
            {
                mSKAnim.SetAnim("Idle", true);
            });
            BattleManager.Instance.PlayHitLabel(_damage.ToString(1), _isCritical);
        }

        Timing.RunCoroutine(UpdateStatus());
    }

    IEnumerator<float> UpdateStatus()
    {
        UpdateEnemyCache(false);
        UpdateHPB();

        UIManager.Instance.SetInfo(FormType.AchieveUI);

        // Bubbles appear only while the enemy is alive; reaching zero or below takes the death
        // branch instead.
        if (HP > SuperBigNum.Zero)
        {
            ProcessRandomBubble();
        }
        else
        {
            // HP is clamped to zero, so an overkill shows 0 rather than a negative value.
            HP = SuperBigNum.Zero;
            // The boss fight and boss-kill timers are stopped only when a boss dies in the main
            // level.
            if (GrouthType == E_GrowthType.Boss && BattleManager.Instance.CurType == E_BattleType.MainLevel)
            {
                valvatec.EasyTimer.EasyTimer.StopTimer("BossFightTimer");
                valvatec.EasyTimer.EasyTimer.StopTimer("BossKillTimer");
            }


            //  角色死亡
            float bonusCrystalDropRateEnemy = 1f, bonusCrystalDropRateGem = 1f; // 水晶掉落(怪物) / 水晶掉落(寶石)
            //  怪物掉落水晶
            bonusCrystalDropRateEnemy *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.MonsterCrystalFall_byParnter);
            bonusCrystalDropRateEnemy *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.MonsterCrystalFall_byHero);
            bonusCrystalDropRateEnemy *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.MonsterCrystalFall_ByEacaping);

            bonusCrystalDropRateGem *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.GemCrystalFall_byPartner);
            bonusCrystalDropRateGem *= BattleManager.Instance.Buff.GetPlusValue(E_SkillType.GemCrystalFall_byHero);

            float doubleChangeRate = 0;
            float multiBonus = 1;
            // The buff value is scaled to a percentage threshold; if it returns 0.15, the check
            // below passes when Random.Range(0f, 100f) is under 15.
            doubleChangeRate = BattleManager.Instance.Buff.GetPlusValue(E_SkillType.DoubleCrystalChance, false) * 100;
            multiBonus *= Random.Range(0f, 100f) < (doubleChangeRate) ? 2 : 1;
            // Gem and partner levels multiply the drop by 10 on top of any doubling, so a doubled
            // drop there becomes 20 times.
            if (BattleManager.Instance.CurType == E_BattleType.GemLevel||BattleManager.Instance.CurType == E_BattleType.PartnerLevel)
            {
                multiBonus *= 10;
            }
            #region Drop Crystal
            float sizeTemp = BattleManager.Instance.CurGemType == E_GemType.Small ? MainInfo.Instance.Parameter["small_gem_size"] :
                BattleManager.Instance.CurGemType == E_GemType.Medium ? MainInfo.Instance.Parameter["medium_gem_size"] :
                MainInfo.Instance.Parameter["large_gem_size"];
            int viewNumTemp = 0;

            // The crystal total is split into viewNumTemp visible pieces, and each piece carries
            // 1/viewNumTemp of the total. A normal enemy or boss drops 10 pieces of a tenth each;
            // a Crystal enemy drops 20, 40 or 60 pieces for small, medium or other gem types.
            SuperBigNum crystalDropNumber = FormulaUtility.EnemyCrystalDrop(GrouthType, sizeTemp) * multiBonus;
            switch (GrouthType)
            {
                case E_GrowthType.Normal:      //一般
                case E_GrowthType.Boss:        //王魔頭
                    crystalDropNumber *= bonusCrystalDropRateEnemy;
                    viewNumTemp = 10;
                    crystalDropNumber *= (1.0f / viewNumTemp);
                    break;
                case E_GrowthType.Crystal:     //水晶
                    crystalDropNumber *= bonusCrystalDropRateGem;
                    viewNumTemp = BattleManager.Instance.CurGemType == E_GemType.Small ? 20 :
                                  BattleManager.Instance.CurGemType == E_GemType.Medium ? 40 :
                                  60;
                    crystalDropNumber *= (1.0f / viewNumTemp);
                    break;
            }
            //  掉落水晶表演
            BattleManager.Instance.ExpCrystalController.RunCrystalAnim(viewNumTemp, crystalDropNumber,0);
            #endregion
            BattleManager.Instance.MapRollerController.SlashMapIcon();

            //  死掉一個加積分
            if (GrouthType == E_GrowthType.Boss)
            {
                // The talent point is granted only in the callback, when the flying icon arrives
                // at the talent counter.
                BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.TalentFlyObj, 1.2f, 1, BattleManager.Instance.ExpCrystalController.EnemyCreateRoot, BattleManager.Instance.MoneyController.TalentPointPicTrans, () =>
                {
                    PlayerSave.Instance.AddTalentPoint(1);
                    BattleManager.Instance.MoneyController.ShowTalentPoint();
                });
                PlayerSave.Instance.addAchieve(AchieveEnum.BossKill, new SuperBigNum(1, 0), false);
            }
            else
            {
                PlayerSave.Instance.addAchieve(AchieveEnum.MonsterKill, new SuperBigNum(1, 0), false);
            }

            //金色par
            if (BattleManager.Instance.CurType==E_BattleType.GemLevel)
            {
                // Rebirth count is the round minus one, capped at 10: round 1 gives 0, and round
                // 15 gives 10.
                int rebirthTime = PlayerSave.Instance.Info.round - 1 >= 10 ? 10 : PlayerSave.Instance.Info.round - 1;
                float redirthR = rebirthTime * MainInfo.Instance.Parameter["gold_dungeon_drop_rate_rebirth"];
                // The first instance uses the initial rate. After a gold drop, the base is reset
                // to the instance index times the base parameter, and each miss adds 4 points, so
                // misses make the next drop more likely.
                if (BattleManager.Instance.CurInstanceIdx == 1)
                {
                    baseRate = MainInfo.Instance.Parameter["gold_dungeon_drop_rate_initial"];
                }else if (getGold)
                {
                    baseRate = BattleManager.Instance.CurInstanceIdx * MainInfo.Instance.Parameter["gold_dungeon_drop_rate_base"];
                }
                else
                {
                    baseRate += 4f;
                }
                float totalPer = redirthR + baseRate;
                
                // Range(0, 100) returns an integer from 0 to 99, so a totalPer of 4.5 succeeds on
                // 0 to 4, which is 5 chances in 100.
                getGold = UnityEngine.Random.Range(0, 100) < totalPer;
                if (getGold)
                {
                    BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, 0.8f, 1, BattleManager.Instance.ExpCrystalController.EnemyCreateRoot, BattleManager.Instance.MoneyController.GoldPicTrans, () =>
                    {
                        PlayerSave.Instance.AddGold(1);
                    });
                }
            }
            
            //  換怪
            DOTween.Kill("SubHPTween");
            BattleManager.Instance.NextWave(BattleManager.Instance.CurType);
        }
        yield break;
    }

    #region Enemy Cache
    private void UpdateEnemyCache(bool _isNew)
    {
        // Partner and gem levels skip the save, so only other battle types record enemy progress.
        if (BattleManager.Instance.CurType == E_BattleType.PartnerLevel || BattleManager.Instance.CurType == E_BattleType.GemLevel)
        {
            return;
        }

        if (_isNew)
        {
            PlayerSave.Instance.Info.enemyId = this.NpcInfo.id;
            PlayerSave.Instance.Info.enemyGrouthType = this.GrouthType;
        }

        //不能用psave, 判斷如果傷害過高會覺得寶石屬性不同會存錯進度
        //怪物生命
        PlayerSave.Instance.Info.enemyHp = this.HP;
    }
    #endregion

    #region HPB
    void UpdateHPB()
    {
        //  一般怪物血條更新
        float percent = HP / TotalHP;
        HPB.width = Mathf.FloorToInt(HPBLength * percent);
        HPValue.text = HP.ToString();
        // The red bar eases down to the new width over 0.3 s; the id "SubHPTween" is what the
        // death branch uses to kill it.
        DOTween.To(() => HPBRed.width, x => HPBRed.width = x, HPB.width, 0.3f).SetEase(Ease.InOutCubic).SetId("SubHPTween");
    }

    Tween _HPBOnTween = null;
    Tween _HPBOffTween = null;
    /// <summary>
    /// Each fade tween is created once with auto-kill off, so later calls can restart it instead of
    /// building a new one. The opposite tween is completed first so the two fades never drive alpha
    /// at the same time.
    /// </summary>
    public void SetHPBActive(bool _active)
    {
       
        if (_active)
        {
            if (_HPBOffTween != null && _HPBOffTween.IsPlaying())
            {
                _HPBOffTween.Complete();
            }

            if (_HPBOnTween == null)
            {
                _HPBOnTween = DOTween.To(() => HPBWidget.alpha, x => HPBWidget.alpha = x, 1f, 0.5f)
                    .SetEase(Ease.InOutSine)
                    .SetAutoKill(false);
            }
            else
            {
                _HPBOnTween.Restart(true);
            }
        }
        else
        {
            if (_HPBOnTween != null && _HPBOnTween.IsPlaying())
            {
                _HPBOnTween.Complete();
            }

            if (_HPBOffTween == null)
            {
                _HPBOffTween = DOTween.To(() => HPBWidget.alpha, x => HPBWidget.alpha = x, 0f, 0.5f)
                    .SetEase(Ease.InOutSine)
                    .SetAutoKill(false);
            }
            else
            {
                _HPBOffTween.Restart(true);
            }
        }
    }

    void ProcessRandomBubble()
    {
        // Only one bubble runs at a time; the flag is cleared by the alpha tween's finish
        // callback.
        if (RandomBubbleShowing)
            return;

        // Range(1, 101) gives 1 to 100, so values 1 to 9 show a bubble: 9 chances in 100 per
        // surviving hit.
        bool showText = UnityEngine.Random.Range(1, 101) < 10;
        if (!showText)
            return;
        RandomBubbleShowing = true;
        
        int bIdx=0, eIdx=0, addArr = 27;
        // The key list is built once and then reused. It holds 5 fixed keys, then 27 generated
        // keys (suffixes 014 to 040 from i + 14 in three digits), then 6 more fixed keys, for 38
        // in all.
        if (bubbleContent == null)
        {
            bubbleContent = new List<string>();
            
            bubbleContent.Add("bubble_box_00001");
            bubbleContent.Add("bubble_box_00004");
            bubbleContent.Add("bubble_box_00006");
            bubbleContent.Add("bubble_box_00007");
            bubbleContent.Add("bubble_box_00008");
            
            for(int i=0; i < addArr; i++)
            {
                bubbleContent.Add("bubble_box_00" +(i + 14).ToString("D3"));
            }

            bubbleContent.Add("bubble_box_00005");
            bubbleContent.Add("bubble_box_00009");
            bubbleContent.Add("bubble_box_00003");
            bubbleContent.Add("bubble_box_00002");
            bubbleContent.Add("bubble_box_00011");
            bubbleContent.Add("bubble_box_00013");
        }

        if (PlayerSave.Instance.Info.storyRound == 1)
        {
            bIdx = 0;
            // With storyRound 1, the pick is limited to the first 32 keys (the five fixed plus the
            // 27 generated); otherwise any of the 38 can be chosen.
            eIdx = 5 + addArr;
        }else
        {
            bIdx = 0;
            eIdx = bubbleContent.Count;
        }

        RandomBubbleText.text = MainInfo.GetLang(bubbleContent[Random.Range(bIdx, eIdx)]);

        RandomBubbleW.alpha = 1f;

        // The finish callback is added only if none is registered yet, so repeated bubbles do not
        // stack duplicate handlers.
        if (RandomBubbleTA.onFinished.Count <= 0)
        {
            RandomBubbleTA.AddOnFinished(new EventDelegate(()=> 
            {
                RandomBubbleShowing = false;
            }));
        }

        RandomBubbleTS.ResetToBeginning();
        RandomBubbleTA.ResetToBeginning();

        RandomBubbleTS.PlayForward();
        RandomBubbleTA.PlayForward();
    }

    #endregion

    #region Boss Kill
    public void StartBossKill()
    {
        // The old timer is stopped first, so each call leaves at most one "BossKillTimer" running.
        EasyTimer.StopTimer("BossKillTimer");

        _partnerList = null;
        // The partner list is rebuilt on each call. With no eligible partner, no timer is started
        // and the kill loop ends until StartBossKill is called again.
        bool partnerIsExsit = IsPartnerExist(out _partnerList);
        if (partnerIsExsit == false)
        {
            return;
        }

        int killChance, killInterval;
        BossKillDetail(out killChance, out killInterval);
        EasyTimer.StartTimer ("BossKillTimer", killInterval)
                  .OnTimerComplete(() =>
                  {
                      //解鎖上限要為第 25 章 解鎖，戰鬥預覽會有紫泡泡色時，就會失控被秒
                      ProcessKill(!BattleManager.Instance.StopAttack? killChance :0);
                  });
    }

    bool IsPartnerExist(out FightPartner[] partnerList)
    {
        bool result = false;
        BetterList<FightPartner> _partnerList = new BetterList<FightPartner>();
        for (int i = 0; i < BattleManager.Instance.PartnerList.Count; i++)
        {
            // A partner is eligible when unlocked, alive and above level 0. partnerInfo is read at
            // the same index as PartnerList, so it needs at least as many entries.
            if (BattleManager.Instance.PartnerList[i].CharacterInfo.IsLock == false && 
                BattleManager.Instance.PartnerList[i].CharacterInfo.IsDead == false &&
                PlayerSave.Instance.Info.partnerInfo[i].lv > 0)
            {
                _partnerList.Add(BattleManager.Instance.PartnerList[i]);
                result = true;
            }
        }
        partnerList = _partnerList.ToArray();
        return result;
    }

    void BossKillDetail(out int killChance, out int killInterval)
    {
        // The multiple-of-100 check comes first because those miles are also multiples of 10. With
        // miles 200 the _100 values apply, 50 uses _10, and 37 uses Normal; NpcInfo.death_per is
        // added to each chance.
        if (PlayerSave.Instance.Info.miles % 100 == 0)
        {
            killChance = BattleManager.Instance.BossKillChance_100 + NpcInfo.death_per;
            killInterval = BattleManager.Instance.BossKillInterval_100;
        }
        else if (PlayerSave.Instance.Info.miles % 10 == 0)
        {
            killChance = BattleManager.Instance.BossKillChance_10 + NpcInfo.death_per;
            killInterval = BattleManager.Instance.BossKillInterval_10;
        }
        else
        {
            killChance = BattleManager.Instance.BossKillChance_Normal + NpcInfo.death_per;
            killInterval = BattleManager.Instance.BossKillInterval_Normal;
        }
    }

    void ProcessKill(int _chance)
    {
        // Guards the timer callback, so only bosses can kill partners.
        if (this.GrouthType != E_GrowthType.Boss)
        {
            return;
        }
        // Range(1, 101) is 1 to 100, so a chance of 30 hits on 30 of 100 rolls.
        bool hit = UnityEngine.Random.Range(1, 101) <= _chance;
        
        if (!hit)
        {
            StartBossKill();
            return;
        }
        _bossKillTargetIdx = UnityEngine.Random.Range(0, _partnerList.Length);
        // The kill effect is moved onto the chosen partner before its animation plays; DoKill then
        // applies the kill.
        BossKillSK.transform.localPosition = _partnerList[_bossKillTargetIdx].transform.localPosition;
        BossKillSK.SetAnim("Boss_Kill", false);
    }

    void DoKill()
    {
        if (_bossKillTargetIdx < 0)
            return;
        _partnerList[_bossKillTargetIdx].ApplyKilled();
        // After a kill the loop restarts. The partner list is rebuilt, so the partner that was
        // just killed is no longer eligible.
        StartBossKill();
    }
    #endregion
}
