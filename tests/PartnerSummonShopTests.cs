/*
 * Plays partner, summon and shop journeys through command scripts and checks PlayerInfo, on-screen
 * labels and battle buffs. Most tests build their save with ResumeWith, which edits the new
 * player's info, then quits and resumes so the game loads those values the way a later launch
 * would. Summon slots are 1-based in Launch, Effect and the theory data. summonInfo, QMr.SaveCount
 * and the STutorialCount_ keys are 0-based, so slot n maps to index n−1. Scripts are
 * semicolon-separated commands that Play splits; Tap expands a path into a timed press and
 * release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Partner equipment, skins, recruitment stage and revival; summon info, launch and mini-games; shop skills.</summary>
public class PartnerSummonShopTests : World
{
    /// <summary>
    /// Prefix of each summon button; callers append the 1-based slot.
    /// </summary>
    const string Summon = "UI Root/SummonLaunchController/ButtonWidget/SummonWidget_";
    /// <summary>
    /// Parent of every mini-game form; the game's name follows it.
    /// </summary>
    const string Qte = "PopUI Root/QTE/";
    /// <summary>
    /// The quoted path is left open after Skill0. Callers append the item digit and the closing
    /// quote, so Shop + "4\"" buys Skill04.
    /// </summary>
    const string Shop = "call SideShop SkillItemBuy \"UI Root/Side/Menu/Shop/Skill0";

    static PlayerInfo Info => PlayerSave.Instance.Info;
    /// <summary>
    /// Expression-bodied, so it picks up the new BattleManager after a restart.
    /// </summary>
    static BattleManager Battle => BattleManager.Instance;

    /// <summary>A later launch on a save that has come this far (what journeys and play would have given).</summary>
    static void ResumeWith(Action<PlayerInfo> reached)
    {
        NewGameToBattle();
        // The edit runs after the first battle, and the quit and resume that follow make the next
        // launch start from the edited save.
        reached(Info);
        Run("quit");
        ResumeToBattle();
    }

    /// <summary>
    /// Clears both lock flags, the partner's own and the entry in PlayerInfo's list, in one chained
    /// assignment.
    /// </summary>
    static void Unlock(PlayerInfo info, int partner) => info.partnerInfo[partner].isLock = info.isPartnerLock[partner] = false;

    /// <summary>Every summon unlocked; with played, each one's tutorial mini-game counts as played.</summary>
    static void UnlockSummons(PlayerInfo info, bool played)
    {
        // Covers eight summon slots, indices 0 to 7. The tutorial count is kept in MainCacheData,
        // not in PlayerInfo.
        for (int i = 0; i < 8; i++)
        {
            info.summonInfo[i].isLock = info.isSummonLock[i] = false;
            if (played) MainManager.Instance.MainCacheData.SetInt("STutorialCount_" + i, 1);
        }
    }

    static string Label(string path) => GamePlayer.Find(path).GetComponent<UILabel>().text;

    /// <summary>The summon menu: its icon opens it, a press aims the pointer at a button, the release launches.</summary>
    static void Launch(int slot) => Run("call SummonLaunchController DoFormTrigger", "wait 0.5", "call SummonLaunchController DoPress",
        "press " + Summon + slot, "wait 0.1", "release " + Summon + slot, "wait 0.05", "call SummonLaunchController DoRelease", "wait 6");

    /// <summary>
    /// Returns a script, not a single command. For example, Tap("X") gives "press X;wait
    /// 0.05;release X;wait 0.1".
    /// </summary>
    static string Tap(string path) => "press " + path + ";wait 0.05;release " + path + ";wait 0.1";

    /// <summary>
    /// Splits on ';', so no single step may contain a semicolon.
    /// </summary>
    static void Play(string script) => Run(script.Split(';'));

    /// <summary>What summon slot's launch gives, summed over the buffs it writes.</summary>
    static float Effect(int slot) => Enum.GetValues(typeof(E_SkillType)).Cast<E_SkillType>()
        .Sum(t => Battle.Buff.GetPlusValue(t, false, new[] { "Cat", "Pig", "Dodo", "Dog", "Bird", "Bear", "Ape", "Cat2" }[slot - 1] + "EffectValue"));

    [Fact]
    public void PartnerEquipmentIsUpgradedForGold()
    {
        ResumeWith(info => Unlock(info, 0));
        // Upgrades one equipment slot of partner 0. 300 starting gold less 50 leaves 250, which
        // the page's money label also shows.
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner ParterInfoBtn Partner00", "wait 1.5", "call PartnerInfoUI EquipUpgrade");

        Assert.Equal(250, Info.gold);
        Assert.Equal(1, Info.partnerInfo[0].equipLv.Sum());
        Assert.Equal("250", Label("PopUI Root/MsgUI/PartnerInfoUI/MoneyHUD"));
    }

    [Fact]
    public void EquipmentUpgradeStopsAtTheMaximumAndWantsItsGold()
    {
        ResumeWith(info =>
        {
            Unlock(info, 0);
            Unlock(info, 1);
            // Three slots at 5 and one at 4, so a single upgrade brings every slot to the maximum
            // of 5; 99 − 50 leaves 49.
            info.partnerInfo[0].equipLv = new List<int> { 5, 5, 5, 4 };
            info.gold = 99;
        });
        const string Button = "PopUI Root/MsgUI/PartnerInfoUI/Equip/EquipLVUPBtn";
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner ParterInfoBtn Partner00", "wait 1.5", "call PartnerInfoUI EquipUpgrade");
        Assert.Equal(new[] { 5, 5, 5, 5 }, Info.partnerInfo[0].equipLv);
        Assert.Equal("Max", Label("PopUI Root/MsgUI/PartnerInfoUI/Equip/Equip04/Value"));
        // At the maximum, the upgrade button's collider is disabled, so it cannot be pressed.
        Assert.False(GamePlayer.Find(Button).GetComponent<BoxCollider>().enabled);
        Assert.Equal(49, Info.gold);

        // The next partner's upgrade costs 50: its button is off and the upgrade refused.
        Run("key escape", "wait 1.5", "call SidePartner ParterInfoBtn Partner01", "wait 1.5");
        Assert.False(GamePlayer.Find(Button).GetComponent<BoxCollider>().enabled);
        // A Run ending with a screen step returns the screen text, which is where the refusal
        // appears.
        Assert.Contains("Not enough gold", Run("call PartnerInfoUI EquipUpgrade", "screen"));
        Assert.Equal(0, Info.partnerInfo[1].equipLv.Sum());
        Assert.Equal(49, Info.gold);
    }

    [Fact]
    public void PartnerSkinIsBoughtOnceThenShownOwnedAndWorn()
    {
        ResumeWith(info => Unlock(info, 0));
        const string Skins = "PopUI Root/MsgUI/SkinMenuWidget/";
        // Opens skin type 2 and selects the second skin, which is still locked.
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner ParterInfoBtn Partner00", "wait 1.5",
            "call PartnerInfoUI OnSKTypeBtnClick Btn_SKType_2", "wait 0.5", "click " + Skins + "Skin2");
        Assert.True(Active(Skins + "BuySkinBtn") && Active(Skins + "LockIcon"));

        // Buying spends all 300 gold, sets skinUnlock[1] and adds a partner damage buff under the
        // source UntSknSkil_1_1.
        Run("click " + Skins + "BuySkinBtn", "wait 2");
        Assert.Equal(0, Info.gold);
        Assert.True(Info.partnerInfo[0].skinUnlock[1]);
        Assert.False(Active(Skins + "BuySkinBtn") || Active(Skins + "LockIcon"));
        Assert.True(Battle.Buff.GetPlusValue(E_SkillType.AllPartnerDamage_byHero, false, "UntSknSkil_1_1") > 0);

        // Closing the page wears the skin; the next visit shows it owned, with nothing more to pay.
        Run("key escape", "wait 2");
        // Skin2 shows as curSkinIdx 2, while its unlock flag sits at skinUnlock[1].
        Assert.Equal(2, Info.partnerInfo[0].curSkinIdx);
        Run("call SidePartner ParterInfoBtn Partner00", "wait 1.5", "call PartnerInfoUI OnSKTypeBtnClick Btn_SKType_2", "wait 0.5");
        Assert.Equal("Aj Summer", Label(Skins + "Label1"));
        Assert.False(Active(Skins + "BuySkinBtn") || Active(Skins + "LockIcon"));

        // The third look wants 300 gold the player no longer has.
        Assert.Contains("Not enough gold", Run("click " + Skins + "Skin3", "click " + Skins + "BuySkinBtn", "screen"));
        Assert.False(Info.partnerInfo[0].skinUnlock[2]);
    }

    [Fact]
    public void PartnerStageRecruitsThePartner()
    {
        NewGameToBattle();
        // At 0 km the partner stage is refused and no form opens.
        Assert.Contains("The conditions are not met yet.", Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner PartnerWarBtn Partner00", "screen"));
        Assert.False(Active("PopUI Root/MsgUI/Msg_PartnerLevelUI"));

        // Taps at most 300 times to reach 1 km, where the stage becomes available.
        for (int n = 0; n < 300 && Info.miles < 1; n++) Run("click UI Root/BattleInput", "wait 0.1");
        Run("call SidePartner PartnerWarBtn Partner00", "wait 1.5");
        Assert.Equal("Aj the Partner", Label("PopUI Root/MsgUI/Msg_PartnerLevelUI/Name"));
        Assert.Equal("3", Label("PopUI Root/MsgUI/Msg_PartnerLevelUI/Limit1Num"));

        // The form's check button closes it and starts the stage.
        Run("call Msg_PartnerLevelUI Btn", "call BattleManager StartPartnerLevel", "wait 4");
        Assert.Equal(E_BattleType.PartnerLevel, Battle.CurType);
        // While a partner stage runs, another partner's stage button is refused.
        Assert.Contains("A partner stage is already running.", Run("call SidePartner PartnerWarBtn Partner01", "screen"));

        // Taps until the stage ends, then waits for the return to the main level.
        for (int n = 0; n < 300 && Battle.CurType == E_BattleType.PartnerLevel; n++) Run("click UI Root/BattleInput", "wait 0.1");
        Run("wait 6");
        Assert.Equal(E_BattleType.MainLevel, Battle.CurType);
        Assert.False(Info.partnerInfo[0].isLock);
        // Winning the stage unlocks the partner and records flag 300051 in the save.
        Assert.True(PlayerSave.Instance.ContainsFlag(300051));

        // The cut scene's tweens end by showing the partner; after a moment a tap closes it and the fight goes on.
        Assert.True(Active("PopUI Root/CutScene_Panel/GetPartnerWidget/PartnerCH"));
        // The cut scene pauses the fight until DisAppear closes it.
        Assert.True(BattleManager.IsPauseFight);
        Run("call GetPartnerCutScene DisAppear", "wait 0.5");
        Assert.False(BattleManager.IsPauseFight);
        Assert.Equal("Lv.1", Label("UI Root/Side/Menu/Partner/Partner00/LVLabel"));
    }

    [Fact]
    public void DeadPartnerRevivesForGoldOrAfterAVideo()
    {
        ResumeWith(info => Unlock(info, 0));
        var partner = Battle.PartnerList[0];
        partner.ApplyKilled();      // the boss's kill
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner PartnerResurrectBtn Partner00", "wait 1.5");
        Assert.True(Info.partnerInfo[0].isDead);
        Assert.Equal("3", Label("PopUI Root/MsgUI/Msg_PartnerResurrectUI/NeedCost"));     // 30 s left, 10 s a gold

        // Paying revives the partner at once: 300 − 3 = 297 gold.
        Run("call Msg_PartnerResurrectUI PayCocoToResurrectU", "wait 1.5");
        Assert.False(Info.partnerInfo[0].isDead);
        Assert.Equal(297, Info.gold);

        partner.ApplyKilled();
        // The video route revives without charging gold and closes the form.
        Run("call SidePartner PartnerResurrectBtn Partner00", "wait 1.5", "call Msg_PartnerResurrectUI SeeADToResurrectU", "wait 1.5");
        Assert.False(Info.partnerInfo[0].isDead);
        Assert.Equal(297, Info.gold);
        Assert.False(Active("PopUI Root/MsgUI/Msg_PartnerResurrectUI"));
    }

    [Fact]
    public void DeadPartnerWaitsOutItsTimerAcrossARestartWhenGoldIsShort()
    {
        // Two gold is short of the 3 the revival costs, so paying is refused and the death timer
        // keeps running.
        ResumeWith(info => { Unlock(info, 0); info.gold = 2; });
        Battle.PartnerList[0].ApplyKilled();
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner PartnerResurrectBtn Partner00", "wait 1.5",
            "call Msg_PartnerResurrectUI PayCocoToResurrectU", "wait 10");
        // Ten seconds later the partner is still dead and no gold was taken.
        Assert.True(Info.partnerInfo[0].isDead);
        Assert.Equal(2, Info.gold);

        // The timer is saved and goes on after a restart, then revives the partner on its own.
        Run("quit");
        ResumeToBattle();
        Assert.True(Info.partnerInfo[0].isDead);
        // After the restart, the time left on the 30-second timer must be between 1 and 20
        // seconds.
        float left = (float)Battle.PartnerList[0].DeadCDTimer.TimeLeft.TotalSeconds;
        Assert.InRange(left, 1f, 20f);
        // Invariant culture keeps the decimal point a period in the wait command whatever the
        // machine's locale.
        Run("wait " + (left + 0.5f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.False(Info.partnerInfo[0].isDead);
    }

    [Fact]
    public void SummonSkillIsUpgradedForCrystalsAndTheTutuSwitchTurnsTipsOff()
    {
        ResumeWith(info =>
        {
            UnlockSummons(info, false);
            // 30 crystals: the first skill level costs 20 and the next costs 40.
            info.Exp = new SuperBigNum(30f, 0);
            PlayerSave.Instance.AddFlag(301040);
        });
        Run("click UI Root/Side/Btn/Summon", "wait 1", "call SideSummon SummonInfoBtn Summon00", "wait 1.5");
        Assert.Equal("20", Label("PopUI Root/MsgUI/SummonInfoUI/Skills_0/LevelUpBtn/ExpLabel"));
        Run("call SummonInfoUI LevelUpBtn Skill1");
        Assert.Equal(2, Info.summonInfo[0].skillLv[0]);
        // 30 − 20 leaves 10, printed with two decimals.
        Assert.Equal("10.00", Info.Exp.ToString());
        Assert.Equal("Lv.2", Label("PopUI Root/MsgUI/SummonInfoUI/Skills_0/LV"));

        // The next level costs 40: too much.
        Run("call SummonInfoUI LevelUpBtn Skill1");
        Assert.Equal(2, Info.summonInfo[0].skillLv[0]);
        Assert.Equal("10.00", Info.Exp.ToString());

        // Reopens the info page through the list entry, where the tips switch shows as on.
        Run("key escape", "wait 1.5", "click UI Root/Side/Menu/Summon/SummonPrefab(Clone)/SummonInfoBtn", "wait 1.5");
        Assert.True(Kf_TutuMnr.TutuSwitchOpen);
        // One click turns the tips off and swaps the switch's sprite.
        Run("click PopUI Root/MsgUI/SummonInfoUI/TutuSwitch");
        Assert.False(Kf_TutuMnr.TutuSwitchOpen);
        Assert.Equal("Btn_OnOff_02", GamePlayer.Find("PopUI Root/MsgUI/SummonInfoUI/TutuSwitch").GetComponent<UISprite>().spriteName);
    }

    [Fact]
    public void FirstLaunchPlaysTheTutorialMiniGameThenBuffsThenCoolsDownAndTheNextPlaysTheNormalOne()
    {
        ResumeWith(info => UnlockSummons(info, false));
        Launch(1);
        Assert.True(Active(Qte + "BaGaQ_Tutorial"));
        // q clicks the tutorial form and waits half a second. The script clicks through the
        // dialogs, hits the marker, then waits out the game.
        string q = "click " + Qte + "BaGaQ_Tutorial;wait 0.5;";
        Play(q + q + q + "wait 1.5;click " + Qte + "BaGaQ_Tutorial/Marker;wait 1.5;" + q + "wait 4.5;" + q + "wait 11");
        // The first play records a save count of one for index 0 and sets the tutorial count to 1.
        Assert.Equal(1, QMr.SaveCount[0]);
        Assert.Equal(1, MainManager.Instance.MainCacheData.GetInt("STutorialCount_0"));
        Assert.Contains(Label("TempQTERank/Rank"), new[] { "C", "B", "A", "S" });
        Assert.Equal(0.1f, Effect(1), 3);      // Kitty Power at level 1: critical chance +10%
        Assert.Equal(E_SummonType.Cat, Battle.Hero.SummonLaunching);

        // After 27 more seconds the buff is gone, no summon is launching, and the cooldown label
        // is filled.
        Run("wait 27");
        Assert.Equal(0f, Effect(1));
        Assert.Equal(E_SummonType.None, Battle.Hero.SummonLaunching);
        Assert.True(Battle.SummonLaunchController.IsAnySummonCD);
        Assert.NotEmpty(Label(Summon + "1/CDTime"));

        // Another 40 seconds ends the cooldown. The tutorial does not return because its count is
        // 1.
        Run("wait 40");
        Assert.False(Battle.SummonLaunchController.IsAnySummonCD);
        Launch(1);
        Assert.False(Active(Qte + "BaGaQ_Tutorial"));
        Assert.True(Active(Qte + "BaGaQ/Effect(Clone)"));       // the normal game has set itself up
    }

    // Each summon's normal mini-game, played as the scripts say, ends with a rank: a timed buff, then the cooldown.
    [Theory]
    [InlineData(1, "wait 12")]
    [InlineData(2, "right*20;wait 3")]
    [InlineData(3, "wait 8")]
    [InlineData(4, "wait 1;click PopUI Root/QTE/StrQt/Block6;wait 3;click PopUI Root/QTE/StrQt/Block6;wait 3;click PopUI Root/QTE/StrQt/Block6;wait 2")]
    [InlineData(5, "tap PopUI Root/QTE/RouQt/BG;wait 3")]
    [InlineData(6, "wait 1;tap PopUI Root/QTE/DrtQt;wait 1.1;tap PopUI Root/QTE/DrtQt;wait 1.1;tap PopUI Root/QTE/DrtQt;wait 1.5")]
    [InlineData(7, "wait 6")]
    [InlineData(8, "wait 30")]
    public void EachSummonsMiniGameEndsInATimedBuffThenItsCooldown(int slot, string script)
    {
        // played = true marks every tutorial as done, so the normal mini-game opens.
        ResumeWith(info => UnlockSummons(info, true));
        Launch(slot);
        var game = new[] { "BaGaQ", "EatQt", "MscQt", "StrQt", "RouQt", "DrtQt", "PwrQt", "MolQt" }[slot - 1];
        Assert.True(Active(Qte + game));
        // right*20 repeats up to 20 background taps with 0.4-second waits and stops as soon as the
        // game closes. A step starting with tap becomes a press and release; any other step runs
        // as written.
        foreach (string step in script.Split(';'))
            if (step == "right*20") for (int i = 0; i < 20 && Active(Qte + game); i++) Play(Tap(Qte + "EatQt/BG") + ";wait 0.4");
            else Play(step.StartsWith("tap ") ? Tap(step.Substring(4)) : step);

        Assert.False(Active(Qte + game));
        Assert.False(BattleManager.IsPauseSummon || BattleManager.IsPauseFight);
        // Slot 8 is checked by its effect label; every other slot by a buff total above zero.
        if (slot == 8) Assert.StartsWith("??? + 30", Label("TempQTERank/Effect"));      // the kitty digs 30% of the time
        else Assert.True(Effect(slot) > 0);
        // After 30 more seconds the buff has ended and the cooldown is running.
        Run("wait 30");
        Assert.Equal(0f, Effect(slot));
        Assert.True(Battle.SummonLaunchController.IsAnySummonCD);
    }

    // Each summon's tutorial mini-game, the first time, with its dialogs clicked through.
    [Theory]
    [InlineData(2, "click EatQt_Tutorial;wait 0.5;R;L;R;L;wait 1;click EatQt_Tutorial;wait 1;right*20;wait 3")]
    [InlineData(3, "click MscQt_Tutorial;wait 1;click MscQt_Tutorial;wait 1.5;click MscQt_Tutorial/Button(Clone);wait 1.5;click MscQt_Tutorial;wait 4;click MscQt_Tutorial;wait 8")]
    [InlineData(4, "click StrQt_Tutorial;wait 2;click StrQt_Tutorial/Block0;click StrQt_Tutorial/Block1;click StrQt_Tutorial/Block2;wait 2.5;click StrQt_Tutorial;wait 3;click StrQt_Tutorial/Block6;wait 3;click StrQt_Tutorial/Block6;wait 3;click StrQt_Tutorial/Block6;wait 2")]
    [InlineData(5, "click RouQt_Tutorial;wait 0.5;click RouQt_Tutorial;wait 0.5;tap RouQt_Tutorial/BG;wait 3")]
    [InlineData(6, "click DrtQt_Tutorial;wait 0.5;click DrtQt_Tutorial;wait 0.5;tap DrtQt_Tutorial/Effect;wait 1.5;click DrtQt_Tutorial;wait 1;tap DrtQt_Tutorial/Effect;wait 1.1;tap DrtQt_Tutorial/Effect;wait 1.1;tap DrtQt_Tutorial/Effect;wait 1.5")]
    [InlineData(7, "click PwrQt_Tutorial;wait 0.5;click PwrQt_Tutorial;wait 0.5;click PwrQt_Tutorial;wait 6")]
    [InlineData(8, "click MolQt_Tutorial;wait 1;click MolQt_Tutorial;wait 3;click MolQt_Tutorial;wait 8;click MolQt_Tutorial;wait 30")]
    public void EachSummonsTutorialMiniGameIsPlayedThroughOnce(int slot, string script)
    {
        ResumeWith(info => UnlockSummons(info, false));
        Launch(slot);
        var game = new[] { "BaGaQ", "EatQt", "MscQt", "StrQt", "RouQt", "DrtQt", "PwrQt", "MolQt" }[slot - 1] + "_Tutorial";
        Assert.True(Active(Qte + game));
        foreach (string step in script.Split(';'))
        {
            // Short forms: R taps EatQt_Tutorial/BG and L taps its BG(Clone), each followed by a
            // 0.5-second wait. tap and click steps are made relative to the QTE root, and each
            // click gets a 0.1-second wait.
            string s = step == "R" ? Tap(Qte + "EatQt_Tutorial/BG") + ";wait 0.5" : step == "L" ? Tap(Qte + "EatQt_Tutorial/BG/BG(Clone)") + ";wait 0.5"
                : step.StartsWith("tap ") ? Tap(Qte + step.Substring(4)) : step.StartsWith("click ") ? "click " + Qte + step.Substring(6) + ";wait 0.1" : step;
            // right*20 is handled here, not through s, with up to 20 taps that stop once the form
            // closes.
            if (step == "right*20") for (int i = 0; i < 20 && Active(Qte + game); i++) Play(Tap(Qte + "EatQt_Tutorial/BG") + ";wait 0.4");
            else Play(s);
        }
        Assert.False(Active(Qte + game));
        // Playing through counts once in SaveCount and once under the tutorial key, both at index
        // slot − 1.
        Assert.Equal(1, QMr.SaveCount[slot - 1]);
        Assert.Equal(1, MainManager.Instance.MainCacheData.GetInt("STutorialCount_" + (slot - 1)));
        Assert.False(BattleManager.IsPauseSummon);
    }

    [Fact]
    public void TheKittyDigsUpARewardEachTimeItsDigAnimationEnds()
    {
        // Slot 8's skill at level 5 raises the shown dig chance from 30 to 70.
        ResumeWith(info => { UnlockSummons(info, true); info.summonInfo[7].skillLv[0] = 5; });
        int gold = Info.gold, points = Info.talentPoint;
        var crystals = Info.Exp;
        Launch(8);
        Run("wait 30");
        Assert.StartsWith("??? + 70", Label("TempQTERank/Effect"));      // it digs 70% of the times it stops
        // Another 25 seconds gives the digs time to pay out; a rise in gold, talent points or
        // crystals passes.
        Run("wait 25");
        Assert.True(Info.gold > gold || Info.talentPoint > points || Info.Exp > crystals);
    }

    [Fact]
    public void RapidTapsRankTheApeSAndLengthenItsBuff()
    {
        ResumeWith(info => UnlockSummons(info, true));
        Launch(7);
        Assert.True(Active(Qte + "PwrQt"));
        // Taps as fast as frames allow, until the game's 5 s timer ends it.
        for (int i = 0; i < 200 && Active(Qte + "PwrQt"); i++) Run("press " + Qte + "PwrQt/BG", "wait 0.01", "release " + Qte + "PwrQt/BG", "wait 0.01");
        Assert.False(Active(Qte + "PwrQt"));
        Run("wait 2");
        Assert.Equal("S", Label("TempQTERank/Rank"));
        // Rank S gives an effect total of 1.5.
        Assert.Equal(1.5f, Effect(7), 3);
        // Base 20 s plus 6 s for an S.
        Assert.InRange(float.Parse(Label("UI Root/SummonLaunchController/SummonIcon/TimeLast"), System.Globalization.CultureInfo.InvariantCulture), 22f, 26f);
    }

    [Fact]
    public void SkippingTheMiniGameInTheSettingsGivesTheRankCBuffAtOnce()
    {
        ResumeWith(info => UnlockSummons(info, false));
        // The settings switch sets JmpQte and stores 1 under JmpQteKey in PlayerPrefs.
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 1.5", "click PopUI Root/MsgUI/SettingUI/SwitchMiniGame/Icon");
        Assert.True(SummonLaunchController.JmpQte);
        Assert.Equal(1, PlayerPrefs.GetInt("JmpQteKey"));
        Run("key escape", "wait 1.5");

        // With the switch on, no QTE form opens, rank C applies at once and slot 6's save count
        // (index 5) stays 0.
        Launch(6);
        Assert.False(Active("PopUI Root/QTE"));
        Assert.Equal("C", Label("TempQTERank/Rank"));
        Assert.True(Effect(6) > 0);
        Assert.Equal(0, QMr.SaveCount[5]);
    }

    [Fact]
    public void ShopSkillsAreBoughtWithGold()
    {
        ResumeWith(info => UnlockSummons(info, true));
        Run("click UI Root/Side/Btn/Shop", "wait 1", Shop + "2\"", "wait 3");      // crystal rain, 10 gold
        // The skill's description must name the same amount that Exp now holds.
        Assert.Equal(Label("UI Root/Side/Menu/Shop/Skill02/Doc"), "Get " + Info.Exp + " crystals.");     // as described

        var kills = PlayerSave.Instance.GetAchieveValue(AchieveEnum.WeakPointKill);
        Run(Shop + "4\"", "wait 0.1");                                       // weak spot, 15 gold
        // A weak-spot hit counts one WeakPointKill and moves the map to 0.1 km.
        Assert.True(PlayerSave.Instance.GetAchieveValue(AchieveEnum.WeakPointKill) == kills + new SuperBigNum(1f, 0));
        Assert.Equal("0.1 km", Label("UI Root/MapRoller/MilesText"));

        Run("wait 2", Shop + "5\"");                                         // freeze, 10 gold
        Assert.True(Battle.IsShopSkillPerforming);
        // The freeze lasts less than 5.5 seconds.
        Run("wait 5.5");
        Assert.False(Battle.IsShopSkillPerforming);

        Run(Shop + "7\"", "wait 0.1");                                       // combo max, 20 gold
        Assert.True(Battle.Buff.GetPlusValue(E_SkillType.ClickDamage_byComboBonus, false) > 0);

        Run("click UI Root/Side/Btn/Shop", "wait 1");
        Launch(7);
        // 40 seconds after the launch the summon is cooling down, and the time boost then clears
        // the cooldown.
        Run("wait 40", "click UI Root/Side/Btn/Shop", "wait 1");
        Assert.True(Battle.SummonLaunchController.IsAnySummonCD);
        Run(Shop + "6\"", "wait 0.1");                                       // time boost, 15 gold
        Assert.False(Battle.SummonLaunchController.IsAnySummonCD);

        Run(Shop + "0\"", "wait 5");                                         // auto click, 10 gold
        Assert.True(Battle.IsAutoClicking);
        Assert.True(Info.miles > 0.1f);
        // Six buys cost 80 in total, leaving 300 − 80 = 220 gold.
        Assert.Equal(300 - 10 - 15 - 10 - 20 - 15 - 10, Info.gold);
    }

    [Fact]
    public void ShopRefusesWhenGoldIsShortASkillRunsASummonIsOutOrTheBossIsSpecial()
    {
        ResumeWith(info => { UnlockSummons(info, true); info.gold = 14; });
        Run("click UI Root/Side/Btn/Shop", "wait 1");
        // 14 gold is one short of the weak spot's 15, and nothing is charged.
        Assert.Contains("Not enough gold", Run(Shop + "4\"", "screen"));
        Assert.Equal(14, Info.gold);

        Info.gold = 100;
        // The time boost is refused while no cooldown is running.
        Assert.Contains("No summon is cooling down.", Run(Shop + "6\"", "screen"));
        // Only the freeze is charged (100 − 10 = 90); the weak spot is refused while the freeze
        // runs.
        Run(Shop + "5\"", "wait 0.1", Shop + "4\"", "wait 0.1");              // a freeze, then a weak spot while it runs
        Assert.Equal(90, Info.gold);

        Run("wait 6", "click UI Root/Side/Btn/Shop", "wait 1");
        Launch(7);
        Run("click UI Root/Side/Btn/Shop", "wait 1");
        // The weak spot is refused while a summon is out.
        Assert.Contains("Not during a summon.", Run(Shop + "4\"", "screen"));
        Assert.Equal(90, Info.gold);

        Run("wait 30");
        // At 500 km, the boss there refuses the weak spot as well.
        Info.miles = 500f;       // as far as the 500 km boss
        Assert.Contains("This boss cannot be defeated that way.", Run(Shop + "4\"", "screen"));
        Assert.Equal(90, Info.gold);
    }
}
