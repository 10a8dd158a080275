/*
 * Drives the game through text commands from the World base (Run, Logged, clicks, calls and waits)
 * and checks the saved PlayerInfo, the screen text and the log after each journey. Most tests
 * start with NewGameToBattle or NewGameWithStore. A restart is a quit command followed by
 * ResumeToBattle, and ClosedFor is called between them to set how long the app stayed closed.
 * PlayerInfo fields are often set directly before a form opens or before a restart, so the game
 * reads the changed values. A purchase succeeds only after
 * StandardPurchasingModule.ApproveNextPurchaseForTest; without it the store declines.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Purchases, the present bundle, videos, goblins, the crystal level, offline earnings, achievements and
/// their sharing, platform reports, rebirth and the rating prompt (J17-J25, J33, J34).</summary>
public class MetaJobsTests : World
{
    /// <summary>
    /// The tap on the battle area that PlayTo and the stage loops repeat with short waits.
    /// </summary>
    const string Tap = "click UI Root/BattleInput";

    /// <summary>
    /// Expression-bodied, so every read goes through PlayerSave.Instance again and picks up a fresh
    /// save after a restart.
    /// </summary>
    static PlayerInfo Info => PlayerSave.Instance.Info;

    // Taps until the distance is reached (each kill is 0.1 km); returns what the game logged meanwhile.
    static string PlayTo(float miles)
    {
        string log = "";
        // The loop is capped at 400 taps, which is 40 km at 0.1 km a kill. The 0.01 margin absorbs
        // float rounding, since summing 0.1 repeatedly may not land exactly on the target.
        for (int i = 0; i < 400 && Info.miles < miles - 0.01f; i++) log += Logged(Tap, "wait 0.1");
        // Fails the test when the cap ran out before the distance was reached.
        Assert.True(Info.miles >= miles - 0.01f);
        return log;
    }

    // A new app process: the store connection the game keeps in statics starts again (tests share one process).
    static string NewGameWithStore()
    {
        // Clears both private static fields of IAPManager by reflection so the game's startup
        // builds a new store connection. This has to happen before NewGameToBattle runs.
        foreach (string f in new[] { "MStoreController", "MExtentionProvider" })
            typeof(IAPManager).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        return NewGameToBattle();
    }

    // ---- J17 gold packs ----

    [Fact]
    public void J17_APaidGoldPackGrantsItsGoldInChunksOfTen()
    {
        NewGameWithStore();
        Run("click UI Root/Side/Btn/Shop", "wait 1");
        int gold = Info.gold;
        // The approval covers only the next purchase; the following test shows that without it the
        // store declines.
        StandardPurchasingModule.ApproveNextPurchaseForTest();
        Run("call SideShop GoldItemBuy \"UI Root/Side/Menu/Shop/Gold1\"", "wait 6");
        Assert.Equal(gold + 940, Info.gold);     // the 945 pack pays 94 coins of 10
        // The money label prints the new total in N0 format, with thousands separators.
        Assert.Contains("Gold/Money: " + (gold + 940).ToString("N0"), GamePlayer.Screen());
    }

    [Fact]
    public void AnUnpaidPurchaseShowsTheStoresRefusalAndGrantsNothing()
    {
        NewGameWithStore();
        Run("click UI Root/Side/Btn/Shop", "wait 1");
        int gold = Info.gold;
        // No approval was queued, so this pack's purchase is declined, the refusal text reaches
        // the screen and gold is unchanged.
        Run("call SideShop GoldItemBuy \"UI Root/Side/Menu/Shop/Gold3\"", "wait 6");
        Assert.Equal(gold, Info.gold);
        Assert.Contains("'OnPurchased' failed!! Product: 'com.valvatec.clickchronicles.3600gold', Issue: PaymentDeclined", GamePlayer.Screen());
    }

    [Fact]
    public void TheStoresConfirmationsAreNoButtons_CallingThemIsRefused()
    {
        NewGameToBattle();
        // Opens the shop and the present message page so both forms exist when their confirmation
        // methods are called.
        Run("click UI Root/Side/Btn/Shop", "wait 1", "call PresentEvent GoToMsgPage", "wait 2");
        // Each call should answer with the no-public-method error. Splitting on that text and
        // subtracting one counts its occurrences, which must be two.
        string said = Run("call SideShop ConfirmPerchase 1", "call Msg_Present ConfirmPerchase", "wait 6");
        Assert.Equal(2, said.Split("error: no public method").Length - 1);
        // 300 is a new game's starting gold, so nothing was paid out.
        Assert.Equal(300, Info.gold);
        Assert.All(Info.partnerInfo, p => Assert.False(p.skinUnlock[1]));
    }

    // ---- J18 present bundle ----

    [Fact]
    public void J18_ThePresentOfferCountsDownFromTheFirstBattleAndItsPurchaseGivesSkinsGoldAndNoVideos()
    {
        NewGameWithStore();
        // The offer's start time is set when the first battle begins, so it lies within the last
        // few minutes.
        Assert.True((DateTime.Now - Info.presentStartTime).TotalMinutes < 5);
        // A fresh offer shows just under 24 hours left.
        Assert.Matches(@"Present/timeLbl: 23:59:\d\d", GamePlayer.Screen());
        Run("call PresentEvent GoToMsgPage", "wait 2");
        Assert.Contains("Msg_Present/priceLbl: $0.01", GamePlayer.Screen());
        int gold = Info.gold;
        StandardPurchasingModule.ApproveNextPurchaseForTest();
        // The bundle adds 4000 gold, unlocks every partner's second skin (skinUnlock[1]) and sets
        // GetPresent and AvoidAd. Afterwards both the offer icon and its page are hidden.
        Run("call Msg_Present BuyPresent", "wait 8");
        Assert.Equal(gold + 4000, Info.gold);
        Assert.All(Info.partnerInfo, p => Assert.True(p.skinUnlock[1]));
        Assert.True(Info.GetPresent && Info.AvoidAd);
        Assert.False(Active("UI Root/Event/Present"));
        Assert.False(Active("MsgUI/Msg_Present"));
    }

    [Fact]
    public void ThePresentOfferEndsADayAfterItStarted()
    {
        NewGameToBattle();
        // Backdating the start by 23 hours and restarting leaves less than one hour, so the label
        // reads 00:5x.
        Info.presentStartTime = DateTime.Now.AddHours(-23);
        Run("quit");
        ResumeToBattle();
        Assert.Matches(@"Present/timeLbl: 00:5\d:\d\d", GamePlayer.Screen());
        // At 25 hours the day has passed, and after the next restart the offer icon is gone.
        Info.presentStartTime = DateTime.Now.AddHours(-25);
        Run("quit");
        ResumeToBattle();
        Assert.False(Active("UI Root/Event/Present"));
    }

    [Fact]
    public void WithTheBundleAGoblinsVideoRewardComesWithoutTheVideo()
    {
        NewGameToBattle();
        // AvoidAd is the flag that the bundle purchase sets.
        Info.AvoidAd = true;
        // With a chance of 1, a goblin comes with every wave.
        MainInfo.Instance.Parameter["goblin_appear_chance"] = 1f;
        Msg_GoblinFoundUI found = null;
        // Makes up to six tries. A goblin whose reward is paid directly involves no video, so its
        // form is cancelled and the next wave's goblin is tapped, until a reward of another kind
        // turns up.
        for (int i = 0; i < 6 && (found == null || found.CurReward == GoblinReward.DirectlyGold || found.CurReward == GoblinReward.DirectlyCrystal); i++)
        {
            if (found != null) Run("call Msg_GoblinFoundUI BtnCancel", "wait 2");
            PlayTo(Info.miles + 0.1f);
            Run("wait 1", "click UI Root/GoblinInput_0", "wait 2");
            found = GamePlayer.Find("MsgUI/Msg_GoblinFoundUI").GetComponent<Msg_GoblinFoundUI>();
        }
        Assert.Contains("Msg_GoblinFoundUI/Description: The goblin gives you a gift.", GamePlayer.Screen());
        // Btn takes the reward. The log must not mention Mobile Ads, which shows that no video
        // ran.
        string log = Logged("call Msg_GoblinFoundUI Btn", "wait 3");
        Assert.DoesNotContain("Mobile Ads", log);
        Assert.False(Active("MsgUI/Msg_GoblinFoundUI"));
    }

    // ---- J19, J21 rewarded video, daily crystal level ----

    [Fact]
    public void J21_TheDailyCrystalLevelRunsFreeOncePaysTenfoldAndReturnsToTheMainLevel()
    {
        NewGameToBattle();
        // Puts the run between whole kilometres; a later test shows the crystal level being
        // refused at exactly 1 km.
        PlayTo(0.1f);
        Run("call UIManager AppearFormByClick EXPUI OnlyAppear", "wait 2");
        // One free run is left for today.
        Assert.Contains("EXPUI/Limit1Num: 1", GamePlayer.Screen());
        var exp = Info.Exp;
        Run("click MsgUI/EXPUI/CheckBtn", "wait 3");
        Assert.Equal(E_BattleType.GemLevel, BattleManager.Instance.CurType);
        // Entering spends the free run and stamps today's date, which the next-day check compares
        // against.
        Assert.Equal(0, Info.LevelRemaining);
        Assert.Equal(DateTime.Today, Info.LastEnterLevelTime.Date);
        // Five gems, each worth ten times its main-level drop (at least the small gem's).
        var least = FormulaUtility.EnemyCrystalDrop(E_GrowthType.Crystal, MainInfo.Instance.Parameter["small_gem_size"]) * 10f * 5f;
        // Taps at most 300 times, until the crystal level ends by itself.
        for (int i = 0; i < 300 && BattleManager.Instance.CurType == E_BattleType.GemLevel; i++) Run(Tap, "wait 0.1");
        Run("wait 3");
        Assert.Equal(E_BattleType.MainLevel, BattleManager.Instance.CurType);
        Assert.True(Info.Exp >= exp + least);
        // The main level's distance is still 0.1 km, so the run was kept while the crystal level
        // played.
        Assert.Equal(0.1f, Info.miles);
    }

    [Fact]
    public void J19_AfterTheFreeRunARewardedVideoGivesAnotherRun()
    {
        NewGameToBattle();
        PlayTo(0.1f);
        // Zero runs left and an entry dated today mean no free run, so the form offers a video
        // instead.
        Info.LevelRemaining = 0;
        Info.LastEnterLevelTime = DateTime.Now;
        Run("call UIManager AppearFormByClick EXPUI OnlyAppear", "wait 2");
        Assert.Contains("EXPUI/Limit1Num: 0", GamePlayer.Screen());
        Assert.Contains("EXPUI/WatchVideo: Take the reward?", GamePlayer.Screen());
        // The check button plays the rewarded video to the end, then enters the level without
        // adding to LevelRemaining.
        string log = Logged("click MsgUI/EXPUI/CheckBtn", "wait 3");
        Assert.Contains("Mobile Ads: rewarded video played to the end", log);
        Assert.Equal(E_BattleType.GemLevel, BattleManager.Instance.CurType);
        Assert.Equal(0, Info.LevelRemaining);
        Assert.False(Active("MsgUI/EXPUI"));
    }

    [Fact]
    public void TheFreeRunComesBackOnANewDayAndNotWhenTheClockWentBack()
    {
        NewGameToBattle();
        PlayTo(0.1f);
        Info.LevelRemaining = 0;
        // The last entry was yesterday, so opening the form refills LevelRemaining to 1.
        Info.LastEnterLevelTime = DateTime.Now.AddDays(-1);
        Run("call UIManager AppearFormByClick EXPUI OnlyAppear", "wait 2");
        Assert.Equal(1, Info.LevelRemaining);
        Assert.Contains("EXPUI/Limit1Num: 1", GamePlayer.Screen());
        Run("call UIManager CloseForm", "wait 2");
        Info.LevelRemaining = 0;
        // The last entry is dated tomorrow, as if the clock went back. Nothing refills and the
        // check button is hidden.
        Info.LastEnterLevelTime = DateTime.Now.AddDays(1);
        Run("call UIManager AppearFormByClick EXPUI OnlyAppear", "wait 2");
        Assert.Equal(0, Info.LevelRemaining);
        Assert.False(Active("MsgUI/EXPUI/CheckBtn"));
    }

    [Fact]
    public void TheCrystalLevelIsRefusedAtAWholeKilometreAndTheRunIsKept()
    {
        NewGameToBattle();
        PlayTo(1f);
        // At exactly 1 km the check button shows a refusal; the main level goes on and the free
        // run is still 1.
        Run("call UIManager AppearFormByClick EXPUI OnlyAppear", "wait 2", "click MsgUI/EXPUI/CheckBtn", "wait 1");
        Assert.Contains("Not now, finish this stage first.", GamePlayer.Screen());
        Assert.Equal(E_BattleType.MainLevel, BattleManager.Instance.CurType);
        Assert.Equal(1, Info.LevelRemaining);
    }

    // ---- J20 goblin ----

    [Fact]
    public void J20_AGoblinComesWithAWaveAndATapOpensItsReward()
    {
        NewGameToBattle();
        MainInfo.Instance.Parameter["goblin_appear_chance"] = 1f;
        PlayTo(0.1f);
        Run("wait 1");
        // The goblin is on screen a second after the first wave's kill.
        Assert.True(Active("GoblinWidget/Goblin_0"));
        Run("click UI Root/GoblinInput_0", "wait 2");
        Assert.False(Active("GoblinWidget/Goblin_0"));
        Assert.Contains("Msg_GoblinFoundUI/Title: A goblin!", GamePlayer.Screen());
        // Tapping the goblin counts one in the Gnome achievement.
        Assert.Equal("1", PlayerSave.Instance.GetAchieveValue(AchieveEnum.Gnome).ToStringForever());
        Run("call Msg_GoblinFoundUI Btn", "wait 3");
        Assert.False(Active("MsgUI/Msg_GoblinFoundUI"));
    }

    [Fact]
    public void EachGoblinRewardPaysOrRunsItsBuffForThirtySeconds()
    {
        NewGameToBattle();
        var bm = BattleManager.Instance;
        // This is the crystal drop at size 1. The two crystal rewards add 0.6 × 30 and 0.2 × 30
        // times this value.
        var crystal = FormulaUtility.EnemyCrystalDrop(E_GrowthType.Crystal, 1f);
        var exp = Info.Exp;
        int gold = Info.gold;
        // Runs all four pay-out kinds at once; between them, the two gold kinds add 6 gold.
        Run("call BattleManager RunGoblinBuff AdGold 30", "call BattleManager RunGoblinBuff DirectlyGold 30",
            "call BattleManager RunGoblinBuff AdCrystal 30", "call BattleManager RunGoblinBuff DirectlyCrystal 30", "wait 3");
        Assert.Equal(gold + 6, Info.gold);
        // Compares the printed forms of the values rather than the values themselves.
        Assert.Equal((exp + crystal * 0.6f * 30f + crystal * 0.2f * 30f).ToString(), Info.Exp.ToString());

        float starFall = bm.StarFallChance;
        // MaxComboTime is a private instance field of FightHero, read by reflection to tell
        // whether the combo buff is on.
        var combo = typeof(FightHero).GetField("MaxComboTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        foreach (string kind in new[] { "AdBuff_ClickDmg", "AdBuff_CriticalChance", "AdBuff_AtkSpeed", "AdBuff_StarFallChance", "AdBuff_AutoClick", "AdBuff_ComboMax" })
            Run("call BattleManager RunGoblinBuff " + kind + " 30");
        // At 29 seconds into the 30-second buffs, all six are still on: +0.5 click damage,
        // critical chance and attack speed, three times the star fall chance, auto click and the
        // combo flag.
        Run("wait 29");
        Assert.Equal(0.5f, bm.Buff.GetPlusValue(E_SkillType.ClickDamage_byGoblin, false));
        Assert.Equal(0.5f, bm.Buff.GetPlusValue(E_SkillType.ClickCriticalChance_byGoblin, false));
        Assert.Equal(0.5f, bm.Buff.GetPlusValue(E_SkillType.AllPartnerAttackSpeed_byGoblin, false));
        Assert.Equal(starFall * 3f, bm.StarFallChance, 3);
        Assert.True(bm.IsAutoClicking);
        Assert.True((bool)combo.GetValue(bm.Hero));
        // Two more seconds pass the 30-second mark, and every value is back to its earlier state.
        Run("wait 2");
        Assert.Equal(0f, bm.Buff.GetPlusValue(E_SkillType.ClickDamage_byGoblin, false));
        Assert.Equal(0f, bm.Buff.GetPlusValue(E_SkillType.ClickCriticalChance_byGoblin, false));
        Assert.Equal(0f, bm.Buff.GetPlusValue(E_SkillType.AllPartnerAttackSpeed_byGoblin, false));
        Assert.Equal(starFall, bm.StarFallChance, 3);
        Assert.False(bm.IsAutoClicking);
        Assert.False((bool)combo.GetValue(bm.Hero));
    }

    // ---- J22 offline earnings ----

    [Fact]
    public void J22_CrystalsForTheTimeAwayAreShownAtTheNextBattleAndCollected()
    {
        NewGameToBattle();
        Run("quit");
        // Two hours closed is 7200 seconds. The expected amount is the per-second base × 7200 ×
        // the offline_crystal_get_proportion parameter.
        ClosedFor(TimeSpan.FromHours(2));
        ResumeToBattle();
        var earned = FormulaUtility.MaximumCrystalGetPerSecKMBase * 7200 * MainInfo.Instance.Parameter["offline_crystal_get_proportion"];
        Assert.True(BattleManager.Instance.OfflineResourcesWaiting);
        // The amount is shown when the battle resumes but is added to Exp only when
        // GetOfflineResources is called.
        Assert.Contains("OfflineResources/CrystalAmount: " + earned, GamePlayer.Screen());
        var exp = Info.Exp;
        Run("call UIGameManager GetOfflineResources", "wait 5");
        Assert.Equal((exp + earned).ToString(), Info.Exp.ToString());
        Assert.False(BattleManager.Instance.OfflineResourcesWaiting);
        Assert.False(Active("UIGameManager/OfflineResources"));
    }

    [Fact]
    public void OfflineEarningsStopAtADay()
    {
        NewGameToBattle();
        Run("quit");
        // Three days away still pay only 86400 seconds, one day of earnings.
        ClosedFor(TimeSpan.FromDays(3));
        ResumeToBattle();
        var day = FormulaUtility.MaximumCrystalGetPerSecKMBase * 86400 * MainInfo.Instance.Parameter["offline_crystal_get_proportion"];
        Assert.Contains("OfflineResources/CrystalAmount: " + day, GamePlayer.Screen());
    }

    // ---- J23, J24 achievements and sharing ----

    [Fact]
    public void J23_KillsFeedTheHunterAchievementWhoseTierPaysGold()
    {
        NewGameToBattle();
        PlayTo(1f);
        // 1 km at 0.1 km a kill is ten kills.
        Assert.Equal("10", PlayerSave.Instance.GetAchieveValue(AchieveEnum.MonsterKill).ToStringForever());
        int gold = Info.gold;
        // Achieve03 is stored at achieve[3]. Claiming its first tier pays 20 gold and sets
        // getRewardLv to 1.
        Run("call UIManager AppearFormByClick AchieveUI OnlyAppear", "wait 2", "call AchieveUI GetReward Achieve03", "wait 2");
        Assert.Equal(gold + 20, Info.gold);
        Assert.Equal(1, Info.achieve[3].getRewardLv);
        Assert.Contains("Msg_GetAchieve/Get: Get 20", GamePlayer.Screen());
    }

    [Fact]
    public void ATierAlreadyTakenPaysNothingMore()
    {
        NewGameToBattle();
        PlayTo(1f);
        Run("call UIManager AppearFormByClick AchieveUI OnlyAppear", "wait 2", "call AchieveUI GetReward Achieve03", "wait 2",
            "call UIManager CloseForm", "wait 2");
        int gold = Info.gold;
        // Claiming the same tier again leaves both gold and getRewardLv unchanged.
        Run("call AchieveUI GetReward Achieve03", "wait 2");
        Assert.Equal(gold, Info.gold);
        Assert.Equal(1, Info.achieve[3].getRewardLv);
    }

    [Fact]
    public void J24_AnAchievementScreenshotIsWrittenAsAPngAndHandedToTheShare()
    {
        NewGameToBattle();
        PlayTo(1f);
        Run("call UIManager AppearFormByClick AchieveUI OnlyAppear", "wait 2", "call AchieveUI GetReward Achieve03", "wait 2",
            "call Msg_GetAchieve Btn", "wait 2");
        Assert.Contains("Msg_ScreenshotPreview/BasePic/Content: Defeat monsters LV. 1", GamePlayer.Screen());
        // The preview's Btn writes the card image and hands it to a share, which the log shows as
        // a java.io.File and startActivity.
        string log = Logged("call Msg_ScreenshotPreview Btn", "wait 2");
        // The file name carries achievement 03 and tier 1.
        string png = Path.Combine(DataDir, "CC_Achievement_03_1.png");
        byte[] bytes = File.ReadAllBytes(png);
        // These are the first four bytes of the PNG signature: 0x89 followed by the letters PNG.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, bytes[..4]);
        // Bytes 16 to 19 hold the big-endian width from the PNG header chunk.
        Assert.Equal(512, (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19]);     // the card's width
        Assert.Contains("new java.io.File(" + png + ")", log);
        Assert.Contains("startActivity", log);
        Assert.False(Active("MsgUI/Msg_ScreenshotPreview"));
    }

    // ---- J25 platform achievements and leaderboards ----

    [Fact]
    public void J25_ReachingAKilometreAndTheScoresAreReportedToThePlatform()
    {
        // Social.json in the data folder holds what the platform has recorded. It is written
        // before the game starts so that the achievement is already present at 0.
        string platform = Path.Combine(DataDir, "Social.json");
        File.WriteAllText(platform, "{ \"achievements\": { \"YOUR_ACHIEVEMENT_ID_1\": 0 } }");     // as the operator defines it in the console
        NewGameToBattle();
        // Reaching 1 km reports that achievement at 100 while the game plays.
        Assert.Contains("Social: achievement YOUR_ACHIEVEMENT_ID_1 progress 100", PlayTo(1f));
        Run("wait 1");
        Assert.Null(JObject.Parse(File.ReadAllText(platform))["scores"]);      // a new player's scores wait for the next start
        // The click count is read before the restart, when the scores are sent.
        long clicks = long.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.Click).ToStringForever());
        Run("quit");
        ResumeToBattle();
        var kept = JObject.Parse(File.ReadAllText(platform));
        // After the restart, the achievement is kept at 100. Leaderboard 1 holds 1, leaderboard 2
        // holds the click count, and leaderboard 3 holds some value above zero.
        Assert.Equal(100, (double)kept["achievements"]["YOUR_ACHIEVEMENT_ID_1"]);
        Assert.Equal(1, (long)kept["scores"]["YOUR_LEADERBOARD_ID_1"]);
        Assert.Equal(clicks, (long)kept["scores"]["YOUR_LEADERBOARD_ID_2"]);
        Assert.True((long)kept["scores"]["YOUR_LEADERBOARD_ID_3"] > 0);
    }

    // ---- J33 rebirth ----

    [Fact]
    public void RebirthIsOfferedOnlyFromTheSecondStoryRoundAtHeroLevel300()
    {
        NewGameToBattle();
        // Level 300 on the starting story round keeps the check button hidden.
        Info.lv = 300;
        Run("call UIManager AppearFormByClick Msg_RebirthInfoUI OnlyAppear", "wait 2");
        Assert.False(Active("Msg_RebirthInfoUI/CheckBtn"));
        Run("call UIManager CloseForm", "wait 2");
        Info.storyRound = 2;
        // Round 2 at level 299 still hides the button; round 2 at level 300 shows it.
        Info.lv = 299;
        Run("call UIManager AppearFormByClick Msg_RebirthInfoUI OnlyAppear", "wait 2");
        Assert.False(Active("Msg_RebirthInfoUI/CheckBtn"));
        Run("call UIManager CloseForm", "wait 2");
        Info.lv = 300;
        Run("call UIManager AppearFormByClick Msg_RebirthInfoUI OnlyAppear", "wait 2");
        Assert.True(Active("Msg_RebirthInfoUI/CheckBtn"));
    }

    // ---- J34 rate us ----

    [Fact]
    public void J34_AfterAPartnerJoinsTheRatePromptOpensTheStoreAndCountsOnReturn()
    {
        NewGameToBattle();
        PlayTo(1f);
        // Recruits a partner: press the partner war button, start the stage explicitly, then tap
        // until the main level returns.
        Run("click UI Root/Side/Btn/Partner", "wait 1", "call SidePartner PartnerWarBtn Partner00", "wait 2", "call BattleManager StartPartnerLevel", "wait 3");
        for (int i = 0; i < 300 && BattleManager.Instance.CurType != E_BattleType.MainLevel; i++) Run(Tap, "wait 0.1");
        Run("wait 6");
        // The rate prompt waits until the partner cut scene closes.
        Assert.True(UIGameManager.Instance.GetPartnerCutScene.IsPlaying);
        Run("call GetPartnerCutScene DisAppear", "wait 5");
        Assert.Contains("Msg_RateUs/", GamePlayer.Screen());
        // Comfirm opens the store page and the app pauses. The Rating count stays 0 until the app
        // resumes.
        string log = Logged("call Msg_RateUs Comfirm", "pause");
        Assert.Contains("OpenURL: market://details?id=", log);
        Assert.Equal("0", PlayerSave.Instance.GetAchieveValue(AchieveEnum.Rating).ToStringForever());
        Run("resume", "wait 1");
        Assert.Equal("1", PlayerSave.Instance.GetAchieveValue(AchieveEnum.Rating).ToStringForever());
    }
}
