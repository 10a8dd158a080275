/*
 * Battle tests that drive a new game through text commands given to Run (taps on the battle input,
 * waits, calls to UI handlers), then check the save (PlayerSave.Instance.Info), the BattleManager
 * singleton and the printed screen. Each test starts with NewGameToBattle, and several set save
 * fields such as miles or lv directly before tapping to put the battle into the state they need.
 * Big numbers are compared through their three-place text (Same) or by relative error (Near),
 * kills are read from the achievement counters, and multi-level costs are built with Sum.
 */
using System;
using UnityEngine;
using valvatec.EasyTimer;
using Xunit;

public class BattleJobsTests : World
{
    /// <summary>
    /// The command every tap test sends: a click on the battle's input catcher.
    /// </summary>
    const string Tap = "click UI Root/BattleInput";

    /// <summary>
    /// Both properties read the singletons anew on each access, so after a quit and ResumeToBattle
    /// they see the restarted game's objects.
    /// </summary>
    static PlayerInfo Info => PlayerSave.Instance.Info;
    static BattleManager Battle => BattleManager.Instance;

    /// <summary>
    /// Equal when both print the same at three places, so rounding differences from float rates
    /// below that precision are ignored.
    /// </summary>
    static bool Same(SuperBigNum a, SuperBigNum b) => a.ToString(3) == b.ToString(3);

    /// <summary>
    /// Relative error under 0.1%: an expected 1000 passes for 1000.5 (ratio 1.0005) but fails for
    /// 1002 (ratio 1.002).
    /// </summary>
    static void Near(SuperBigNum expected, SuperBigNum actual) =>
        Assert.True(Math.Abs(actual / expected - 1f) < 1e-3f, actual + " instead of " + expected);

    /// <summary>
    /// Boss kills count as well as monster kills, so TapUntilKill also ends when a boss falls.
    /// </summary>
    static int Kills => int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.MonsterKill).ToStringForever())
        + int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.BossKill).ToStringForever());

    // Taps until the enemy falls and the next one is in place.
    static void TapUntilKill()
    {
        int kills = Kills;
        // Stops at the first rise of either counter, or after 200 taps.
        for (int i = 0; i < 200 && Kills == kills; i++) Run(Tap);
        Assert.True(Kills > kills, "the enemy still stands");
    }

    // A partner that has joined (its recruitment is another job).
    static void Unlock(int idx)
    {
        // The save's partner info, the save's lock array and the running battle's character are
        // all cleared, so the save and the live battle agree.
        Info.partnerInfo[idx].isLock = Info.isPartnerLock[idx] = false;
        Battle.PartnerList[idx].CharacterInfo.IsLock = false;
    }

    static SuperBigNum Sum(Func<int, SuperBigNum> cost, int from, int to)
    {
        SuperBigNum sum = SuperBigNum.Zero;
        // Both ends are included: Sum(cost, 3, 12) adds ten levels, the ten a x10 purchase from
        // level 2 buys.
        for (int lv = from; lv <= to; lv++) sum += cost(lv);
        return sum;
    }

    [Fact]
    public void J5_ATapDamagesTheEnemyByTheClickDamage()
    {
        NewGameToBattle();
        // Read before the tap, since the tap changes the enemy's HP.
        SuperBigNum before = Battle.Enemy.HP, click = FormulaUtility.HeroDamagePerClick, star = Battle.StarFallDamage;
        Run(Tap);
        SuperBigNum lost = before - Battle.Enemy.HP;
        // A star falls on 5% of the taps.
        Assert.True(Same(lost, click) || Same(lost, click + star), lost + " lost");
        // The hit label prints the click damage with one decimal place.
        Assert.Contains("HitLabel(Clone)/label: " + click.ToString(1), GamePlayer.Screen());
    }

    [Fact]
    public void AfterTheSummonButtonIsHeldAndReleasedTapsStillHitTheEnemy()
    {
        NewGameToBattle();
        // The summon menu opens and closes its own input catcher; the battle's tap input is another.
        Run("call SummonLaunchController DoFormOpen", "wait 1", "call SummonLaunchController DoFormClose", "wait 1");
        SuperBigNum before = Battle.Enemy.HP;
        // Run returns what was printed while it ran; no error may appear there.
        Assert.DoesNotContain("error", Run(Tap));
        Assert.False(Same(before, Battle.Enemy.HP));
    }

    [Fact]
    public void TheComboChainAndCriticalHitsRaiseTheTapDamage()
    {
        NewGameToBattle();
        SuperBigNum click = FormulaUtility.HeroDamagePerClick, star = Battle.StarFallDamage;
        // Hits 4 and 5 of the chain add 10% each; the top rate holds after the chain's end.
        float[] rates = { 1f, 1f, 1f, 1.1f, 1.2f, 1.2f };
        foreach (float rate in rates)
        {
            SuperBigNum before = Battle.Enemy.HP;
            Run(Tap);
            SuperBigNum lost = before - Battle.Enemy.HP;
            // Each loss is the click damage at that chain rate, plus the star damage if a star
            // fell.
            Assert.True(Same(lost, click * rate) || Same(lost, click * rate + star), lost + " lost at rate " + rate);
        }
        // A sure critical hit adds half of the critical damage (x1 without upgrades).
        Battle.Buff.SetPlusValue(E_SkillType.ClickCriticalChance, "Test", 1f);
        SuperBigNum hp = Battle.Enemy.HP;
        Run(Tap);
        SuperBigNum crit = hp - Battle.Enemy.HP;
        // The chain's held rate 1.2 times 1.5 for the added half of x1 critical damage gives 1.8.
        Assert.True(Same(crit, click * 1.8f) || Same(crit, click * 1.8f + star), crit + " lost");
    }

    [Fact]
    public void J5_AKillPaysItsCrystalsAndTheNextWaveComesATenthOfAKmOn()
    {
        NewGameToBattle();
        // Taken before the kill; the later equality with all crystals held means the new game
        // started with none.
        SuperBigNum drop = FormulaUtility.EnemyCrystalDrop(E_GrowthType.Normal);
        TapUntilKill();
        // Gives the kill's rewards and the next wave time to arrive.
        Run("wait 3");
        Assert.Equal(0.1f, Info.miles);
        Assert.True(Same(drop, Info.Exp), Info.Exp + " crystals, not " + drop);
        Assert.Equal("1", PlayerSave.Instance.GetAchieveValue(AchieveEnum.MonsterKill).ToStringForever());
        Assert.Contains("MilesText: 0.1 km", GamePlayer.Screen());
        // The new enemy is whole (the killing tap's star may have hit it), or is a gem.
        SuperBigNum full = FormulaUtility.MaximumEnemyHP(1);
        Assert.True(Same(Battle.Enemy.HP, full) || Same(Battle.Enemy.HP, full - Battle.StarFallDamage) || Battle.Enemy.NpcInfo.id == 130000);
        // The HP curve raises the km to a power: a value whose lowest group is zero squares too.
        Assert.Equal("1.000M", SuperBigNum.CCPower(new SuperBigNum("1000"), 2).ToString(3));
    }

    [Fact]
    public void J5_AWholeKmBringsABossWithItsTimerAndItsKillPaysATalentPoint()
    {
        NewGameToBattle();
        // One more kill adds 0.1 km and reaches the whole km, where the boss comes.
        Info.miles = 0.9f;
        TapUntilKill();
        Assert.Equal(1f, Info.miles);
        Assert.Equal(E_GrowthType.Boss, Battle.Enemy.GrouthType);
        Assert.True(BattleManager.IsCurEnemyBoss);
        Run("wait 1.5");
        // The boss clock is already counting down 1.5 s into the fight.
        Assert.Contains("ClockWidget: 29", GamePlayer.Screen());
        TapUntilKill();
        Run("wait 3");
        Assert.Equal(1, Info.talentPoint);
        Assert.Equal("1", PlayerSave.Instance.GetAchieveValue(AchieveEnum.BossKill).ToStringForever());
        // The boss kill moves the run on by 0.1 km, like a plain kill.
        Assert.Equal(1.1f, Info.miles);
        // Once the boss falls, its timer stops and its clock leaves the HUD.
        Assert.False(EasyTimer.GetExistTimer("BossFightTimer").IsStart);
        Assert.DoesNotContain("ClockWidget", GamePlayer.Screen());
    }

    [Fact]
    public void ABossNotBeatenInTimeEscapesUntilAPlainEnemyFalls()
    {
        NewGameToBattle();
        Info.miles = 0.9f;
        TapUntilKill();
        int boss = Battle.Enemy.NpcInfo.id;
        // Outlasts the boss clock; the boss's id is kept in bossCache so that it can come back.
        Run("wait 31");
        Assert.True(BattleManager.IsEscapeFromBoss && Info.isEscape);
        Assert.Equal(boss, Info.bossCache);
        Assert.Equal(E_GrowthType.Normal, Battle.Enemy.GrouthType);
        // A plain kill ends the escape and brings back the same boss at 1 km with its timer
        // running again.
        TapUntilKill();
        Assert.False(BattleManager.IsEscapeFromBoss || Info.isEscape);
        Assert.Equal(boss, Battle.Enemy.NpcInfo.id);
        Assert.Equal(1f, Info.miles);
        Assert.True(EasyTimer.GetExistTimer("BossFightTimer").IsStart);
    }

    [Fact]
    public void J6_PartnersThatHaveJoinedAttackOnTheirOwn()
    {
        NewGameToBattle();
        SuperBigNum hp = Battle.Enemy.HP;
        Run("wait 3");
        // In a new game partner 0 is still locked, so waiting alone must not lower the HP.
        Assert.True(Same(hp, Battle.Enemy.HP), "a locked partner hit the enemy");
        Unlock(0);
        Run("wait 4");
        // The loss divided by partner 0's level-1 hit damage must be a whole number of at least
        // one, so it all came from whole partner hits.
        float hits = (hp - Battle.Enemy.HP) / FormulaUtility.PartnerDamagePerHit(0, 1);
        Assert.True(hits >= 1 && Math.Abs(hits - Mathf.Round(hits)) < 0.01f, hits + " hits");
    }

    [Fact]
    public void J6_ABossKillsAPartnerWhoRevivesAfterItsTimer()
    {
        NewGameToBattle();
        Unlock(0);
        MainInfo.Instance.Parameter["partner_boss_kill_chance"] = 1f;   // every swing of the boss kills
        Info.miles = 4.9f;
        Info.lv = 14;       // a tap of 50 fells the 50 HP enemy; the tap's star (300) leaves the 348 HP boss standing
        TapUntilKill();
        Assert.True(BattleManager.IsCurEnemyBoss);
        // Long enough for the boss to swing and, at a sure chance, kill the partner.
        Run("wait 11");
        Assert.True(Info.partnerInfo[0].isDead);
        // The revival timer is saved under a key made from the partner's index.
        Assert.True(Info.TimerSave.ContainsKey("PartnerResurrectTimer_0"));
        SuperBigNum hp = Battle.Enemy.HP;
        // For 10 s the dead partner deals nothing; 22 s later it is alive and attacking again.
        Run("wait 10");
        Assert.True(Same(hp, Battle.Enemy.HP), "a dead partner hit the enemy");
        Run("wait 22");
        Assert.False(Info.partnerInfo[0].isDead);
        Assert.True(Battle.PartnerList[0].Attacking);
    }

    [Fact]
    public void ADeadPartnerStaysDeadAcrossARestartForWhatIsLeftOfItsTimer()
    {
        NewGameToBattle();
        Unlock(0);
        MainInfo.Instance.Parameter["partner_boss_kill_chance"] = 1f;
        Info.miles = 4.9f;
        Info.lv = 14;       // a tap of 50 fells the 50 HP enemy; the tap's star (300) leaves the 348 HP boss standing
        TapUntilKill();
        Run("wait 11");
        Assert.True(Info.partnerInfo[0].isDead);
        // Quits 5 s into the death; ResumeToBattle then starts again from the saved state.
        Run("wait 5", "quit");
        ResumeToBattle();
        Assert.True(Info.partnerInfo[0].isDead);
        Assert.False(Battle.PartnerList[0].Attacking);
        // About 24 s were left at the quit, of which 2 s went by in the battle's start; a fresh timer would still run.
        Run("wait 22.5");
        Assert.False(Info.partnerInfo[0].isDead);
    }

    [Fact]
    public void J7_TheHeroLevelsUpByOneTenAndAHundredForTheirCostsInCrystals()
    {
        NewGameToBattle();
        Info.Exp = new SuperBigNum(100, 2);
        Run("click UI Root/Side/Btn/Hero", "wait 1");
        SuperBigNum dps = Battle.HeroDPS, crystals = Info.Exp;
        // One level costs HeroUpgradeCost of the level reached: 1 to 2 costs HeroUpgradeCost(2).
        Run("call SideHero BtnUpHeroLV");
        Assert.Equal(2, Info.lv);
        Near(FormulaUtility.HeroUpgradeCost(2), crystals - Info.Exp);
        Assert.True(Battle.HeroDPS > dps);
        // Holding the button (1.2 s) shows the x10 and x100 buttons.
        Run("call SideHero BtnUpHeroLVDown", "wait 1.3", "call SideHero BtnUpHeroLVUp");
        crystals = Info.Exp;
        // From level 2 the x10 button pays levels 3 to 12, and x100 then pays 13 to 112.
        Run("call SideHero BtnUpHeroLV10");
        Assert.Equal(12, Info.lv);
        Near(Sum(FormulaUtility.HeroUpgradeCost, 3, 12), crystals - Info.Exp);
        crystals = Info.Exp;
        Run("call SideHero BtnUpHeroLV100");
        Assert.Equal(112, Info.lv);
        Near(Sum(FormulaUtility.HeroUpgradeCost, 13, 112), crystals - Info.Exp);
        Assert.Contains("Menu/Hero/HeroLv: Lv.112", GamePlayer.Screen());
    }

    [Fact]
    public void J8_EachPassiveSkillLevelCostsCrystalsAndRaisesItsBuff()
    {
        NewGameToBattle();
        // These crystals pay for level 1 of all four passive skills.
        Info.Exp = new SuperBigNum(100, 0);
        Run("click UI Root/Side/Btn/Hero", "wait 1");
        E_SkillType[] buffs = { E_SkillType.ClickCriticalChance, E_SkillType.StarFallChance, E_SkillType.DoubleGoblinChance, E_SkillType.SummonCDTimeReduceByClick };
        for (int i = 0; i < 4; i++)
        {
            SuperBigNum crystals = Info.Exp;
            // Skill button Skill0i raises skillLv[i] and the buff at buffs[i], so the array's
            // order must match the skills' order.
            Run("call SideHero BtnUpLevel Skill0" + i);
            Assert.Equal(1, Info.skillLv[i]);
            Near(FormulaUtility.PassiveSkillUpgradeCost(i, 1), crystals - Info.Exp);
            Assert.Equal(FormulaUtility.PassiveSkillValue(i, 1), Battle.Buff.GetPlusValue(buffs[i], false), 5);
        }
        Assert.Contains("Skill00/skinfoLabel: Critical chance 3%", GamePlayer.Screen());
    }

    [Fact]
    public void J9_APartnerLevelsUpForCrystalsAndGainsItsSkills()
    {
        NewGameToBattle();
        Unlock(0);
        Info.Exp = new SuperBigNum(100, 2);
        Run("click UI Root/Side/Btn/Partner", "wait 1");
        SuperBigNum dps = Battle.GetPartnerDPS(0), crystals = Info.Exp;
        // Partner costs are indexed by the level reached too: PartnerUpgradeCost(0, 2) buys level
        // 2.
        Run("call SidePartner BtnUpParterLV Partner00");
        Assert.Equal(2, Info.partnerInfo[0].lv);
        Near(FormulaUtility.PartnerUpgradeCost(0, 2), crystals - Info.Exp);
        crystals = Info.Exp;
        Run("call SidePartner BtnUpParterLV10 Partner00", "wait 0.1");
        Assert.Equal(12, Info.partnerInfo[0].lv);
        Near(Sum(lv => FormulaUtility.PartnerUpgradeCost(0, lv), 3, 12), crystals - Info.Exp);
        // Levels 5 and 10 bring the partner's two skills.
        Assert.Equal(1.5f, Battle.Buff.GetPlusValue(E_SkillType.SelfPartnerDamage, true, "PartnerSkill_1"), 5);
        // The partner's second skill shows in a buff that is read without a source name.
        Assert.Equal(1.2f, Battle.Buff.GetPlusValue(E_SkillType.AllPartnerDamage_byHero), 5);
        Assert.Contains("Content: All partners deal more damage.", GamePlayer.Screen());
        crystals = Info.Exp;
        Run("call SidePartner BtnUpParterLV100 Partner00");
        Assert.Equal(112, Info.partnerInfo[0].lv);
        Near(Sum(lv => FormulaUtility.PartnerUpgradeCost(0, lv), 13, 112), crystals - Info.Exp);
        Assert.True(Battle.GetPartnerDPS(0) > dps);
    }

    [Fact]
    public void UpgradesAreRefusedWhenTheCrystalsFallShort()
    {
        NewGameToBattle();
        Unlock(0);
        // Four crystals fall short of every first-level cost tried here, so each attempt must
        // leave levels and crystals unchanged.
        Info.Exp = new SuperBigNum(4, 0);
        Run("click UI Root/Side/Btn/Hero", "wait 1", "call SideHero BtnUpHeroLV", "call SideHero BtnUpLevel Skill00");
        // Short of crystals, the hero's one-level button is also shown disabled.
        Assert.False(GamePlayer.Find("Menu/Hero/LevelUpBtn/1Up").GetComponent<UIButton>().isEnabled);
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner BtnUpParterLV Partner00", "call SidePartner BtnUpParterLV10 Partner00");
        Assert.Equal(1, Info.lv);
        Assert.Equal(0, Info.skillLv[0]);
        Assert.Equal(1, Info.partnerInfo[0].lv);
        Assert.True(Same(new SuperBigNum(4, 0), Info.Exp));
    }

    [Fact]
    public void APartnerStageWaitsForTheKmItsJourneyNeeds()
    {
        NewGameToBattle();
        // At 0 km the stage button shows message msg_000027 and opens no stage panel; at 1 km it
        // opens.
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner PartnerWarBtn Partner00", "wait 0.1");
        Assert.Contains("MsgBarObj(Clone)/Content: " + MainInfo.GetLang("msg_000027"), GamePlayer.Screen());
        Assert.Null(GamePlayer.Find("MsgUI/Msg_PartnerLevelUI"));
        Info.miles = 1f;
        Run("call SidePartner PartnerWarBtn Partner00", "wait 1");
        Assert.NotNull(GamePlayer.Find("MsgUI/Msg_PartnerLevelUI"));
    }

    [Fact]
    public void J42_TheStageHudShowsTheComboTheHitsTheMapAndTheMessages()
    {
        NewGameToBattle();
        // Five taps in a row make a combo of 5 and leave hit labels on screen.
        for (int i = 0; i < 5; i++) Run(Tap);
        string screen = GamePlayer.Screen();
        Assert.Contains("ComboBonus/Combo: 5", screen);
        Assert.Contains("HitLabel(Clone)/label", screen);
        // After 2 s without taps the hit labels are gone and the combo display has faded to alpha
        // 0.
        Run("wait 2");
        Assert.DoesNotContain("HitLabel(Clone)", GamePlayer.Screen());
        Assert.Equal(0f, GamePlayer.Find("/ComboBonus").GetComponent<UIWidget>().alpha);
        TapUntilKill();
        Run("wait 1");
        // The roller turned back 18 degrees; Unity reports euler angles between 0 and 360, so -18
        // reads as 342.
        Assert.Equal(342f, GamePlayer.Find("MapRoller/Roller").transform.eulerAngles.z, 1);
        Assert.Contains("MilesText: 0.1 km", GamePlayer.Screen());
    }

    [Fact]
    public void J42_Every10KmTheSceneryChangesWithItsCutScene()
    {
        NewGameToBattle();
        Info.lv = 30;       // a tap's star (1356) leaves the 1500 HP enemy after the boss standing
        // The first kill reaches 10.0 km and its boss; killing the boss moves on to 10.1 km.
        Info.miles = 9.9f;
        TapUntilKill();
        TapUntilKill();
        Assert.Equal(10.1f, Info.miles);
        Run("wait 0.5");
        Assert.True(Battle.StopAttack);     // the battle waits while the map shows
        string screen = GamePlayer.Screen();
        Assert.Contains("MapName: Dark Forest", screen);
        Assert.Contains("MapMiles: 10.1 KM", screen);
        Run("wait 4");
        Assert.False(Battle.StopAttack);
        // The second scenery's background replaces the first once the cut-scene ends.
        Assert.Equal(2, Battle.CurSceneryIdx);
        Assert.Equal("BG_02", Battle.SceneController.BGID);
        Assert.DoesNotContain(Battle.Enemy.NpcInfo.id, new[] { 130801, 130802 });
    }
}
