/*
 * Drives the game from a cold boot through its first screens and checks what a first launch sets
 * up and what a later launch restores. Each test calls GamePlayer.Boot and feeds Run a sequence of
 * text commands: waits in seconds, clicks on UI paths, keys, direct calls and quit. It then
 * asserts on the text Run returns, on GamePlayer.Screen's dump, or on singletons such as
 * MainManager, PlayerSave and MainInfo. A later launch is a quit followed by another boot. Saved
 * state comes back through the cache and the files under DataDir, which some tests write directly
 * to stage a cloud save or a broken save. Static fields such as MainInfo.Lang also survive a boot,
 * which is why some tests reset them.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using valvatec.EasyTimer;
using Xunit;

/// <summary>The start jobs (J1–J4, J44, J45) from the logo, on a first launch and on a later one that finds the save.</summary>
public class StartJobsTests : World
{
    /// <summary>
    /// Command strings shared by the tests: Guest opens the guest question, PopupOk confirms it,
    /// TapToStart is the start screen's tap area and MainInput is the battle's tap area.
    /// </summary>
    const string Guest = "click UI Root/TapStart/NewPlayerPanel/Btn_Guest", PopupOk = "click UI Root/Msg_ChkInternet/LftTxtBg",
        TapToStart = "click UI Root/TapStart/TapInput", MainInput = "click UI Root/BattleInput";

    /// <summary>
    /// The property reads through MainManager on each access, so it always gives the cache of the
    /// current boot rather than one captured earlier.
    /// </summary>
    static MainCache Cache => MainManager.Instance.MainCacheData;

    [Fact]
    public void J1_TheLogoLeadsToSignInWithTablesLanguageParametersAndMusic()
    {
        // Boot's own output is joined with Run's so the assertions can see both the logo scene and
        // the sign-in scene that follows it.
        string shown = GamePlayer.Boot() + Run("wait 3");
        Assert.Contains("scene: MainLogo", shown);
        Assert.Contains("scene: MainSignIn", shown);
        Assert.True(DataManager_Super.Instance.IsInit);
        Assert.NotEmpty(MainInfo.LanguageData.list);
        // 300 is the initial_gold value from the tables; later tests expect a fresh save to start
        // with it.
        Assert.Equal(300f, MainInfo.Instance.Parameter["initial_gold"]);
        // Music is on (1) on a first launch, so the sign-in theme should be playing.
        Assert.Equal(1, Cache.GetInt("MusicToggle"));
        Assert.Equal(eBGM.SignIn, AudioManager.Instance.CurBGM);
        Assert.True(AudioManager.Instance.BGMPlayer.SEPlayer.isPlaying);
    }

    [Fact]
    public void J2_TheSystemLanguageOrThePickerSetsCurLangForEveryTextAndLaterLaunches()
    {
        GamePlayer.Boot();
        Run("wait 3");
        Assert.Equal(E_Lang.EN, MainInfo.Lang);     // the system language (English by default), no picker
        // CurLang stores the language as an int; these tests pair 2 with EN and 3 with JP.
        Assert.Equal(2, Cache.GetInt("CurLang"));

        // An unrecognised system language makes the language picker appear instead of choosing on
        // its own.
        Environment.SetEnvironmentVariable("GAME_SYSTEM_LANGUAGE", "Unknown");
        GamePlayer.Boot();
        Run("wait 3", "click UI Root/Msg_SetLang/JP", "wait 1", "click UI Root/Msg_SetLang/OK", "wait 2");
        Assert.Equal(E_Lang.JP, MainInfo.Lang);
        Assert.Equal(3, Cache.GetInt("CurLang"));
        // The [JP] prefix shows the sign-in texts were re-read in the picked language.
        Assert.Contains("Btn_Guest: [JP] Play as guest", GamePlayer.Screen());
        Run(Guest, "wait 1", PopupOk, "wait 3", "quit");

        // English is set as the system language again so the next assertion can tell the saved
        // choice apart from it.
        Environment.SetEnvironmentVariable("GAME_SYSTEM_LANGUAGE", "English");
        MainInfo.Lang = E_Lang.Null;     // a new process starts with no language
        GamePlayer.Boot();
        Run("wait 5");
        Assert.Equal(E_Lang.JP, MainInfo.Lang);     // the saved choice, not the system language
        // GetLang returning the JP text shows the loaded language table follows the restored
        // choice.
        Assert.Equal("[JP] Quit the game?", MainInfo.GetLang("msg_000075"));
    }

    [Fact]
    public void J3_AGuestGetsResetPlayerInfosFreshSaveFromTheTables()
    {
        GamePlayer.Boot();
        Run("wait 4", Guest, "wait 1");
        // The guest path asks for confirmation first; no save exists until PopupOk.
        Assert.Contains("Msg_ChkInternet/Str: Start a new game as a guest?", GamePlayer.Screen());
        Run(PopupOk, "wait 3");
        var info = PlayerSave.Instance.Info;
        var data = DataManager_Super.Instance;
        Assert.True(MainManager.IsGuest);
        // A guest has no SignInPlayer key, while the signed-in path in the next test sets it to 1.
        Assert.False(Cache.HasKey("SignInPlayer"));
        // Parameter values are floats and the save holds them floored to ints, e.g. 300f gives
        // gold 300.
        Assert.Equal(Mathf.FloorToInt(MainInfo.Instance.Parameter["initial_gold"]), info.gold);
        Assert.Equal(Mathf.FloorToInt(MainInfo.Instance.Parameter["initial_talent_point"]), info.talentPoint);
        Assert.Equal(1, info.lv);
        Assert.Equal(0f, info.miles);
        // A fresh save has one partner entry per partner-kind row, one talent and one achievement
        // entry per table row, and the first scene's background.
        Assert.Equal(data.GetGameDataGroupByKey<baseCharacter>("kind", (int)CharacterKind.Partner).Count, info.partnerInfo.Count);
        Assert.Equal(data.GetGameData<baseTalent>().Count, info.talent.Count);
        Assert.Equal(data.GetGameData<baseTotalSave>().Count, info.achieve.Count);
        Assert.Equal(data.GetGameData<baseScene>()[0].bg_id, info.sceneryInfo.BgID);
        Assert.True(Cache.HasKey("PlayerSave"));
    }

    [Fact]
    public void J3_GoogleSignInStartsFreshThenTheNextLaunchOffersTheCloudSaveWhenItIsAhead()
    {
        GamePlayer.Boot();
        // Six seconds leaves time for the sign-in to finish and a fresh save to be made.
        Run("wait 4", "click UI Root/TapStart/NewPlayerPanel/Btn_Google", "wait 6");
        Assert.False(MainManager.IsGuest);
        Assert.Equal(1, Cache.GetInt("SignInPlayer"));
        Assert.Equal(300, PlayerSave.Instance.Info.gold);     // no cloud save yet: a fresh one
        Run("quit");

        // The cloud holds this player's save with more gold.
        var cloud = (PlayerInfo)valvatecCryptography.BinaryToObject(Cache.GetString("PlayerSave"));
        // The local save is decoded, given 1000 more gold and written as the cloud's copy, so
        // cloud gold 1300 against local 300 puts the cloud ahead.
        cloud.gold += 1000;
        File.WriteAllText(Path.Combine(DataDir, "FirebaseDatabase.json"),
            new JObject { ["Save041"] = new JObject { ["local-player@localhost"] = valvatecCryptography.ObjectToBinary(cloud) } }.ToString());

        // The next boot finds both copies and, with the cloud ahead, shows them side by side
        // instead of loading one.
        GamePlayer.Boot();
        Run("wait 6");
        string screen = GamePlayer.Screen();
        Assert.Contains("Kf_CompareSave/CloudSave/Gold/Value: 1300", screen);
        Assert.Contains("Kf_CompareSave/LocalSave/Gold/Value: 300", screen);
        // Picking the cloud save loads it, clears the PlayerSave_Local key and lets MainManager
        // become ready.
        Run("click UI Root/Kf_CompareSave/CloudSave/CheckBtn", "wait 3");
        Assert.Equal(1300, PlayerSave.Instance.Info.gold);
        Assert.False(Cache.HasKey("PlayerSave_Local"));
        Assert.True(MainManager.IsReady);
    }

    [Fact]
    public void J4_TapToStartStampsTheVersionAndLoadsTheBattle()
    {
        GamePlayer.Boot();
        Assert.Contains("collider off", Run("wait 4", TapToStart));     // not armed before the sign-in is done
        Run(Guest, "wait 1", PopupOk, "wait 3");
        // The version stamped into the save is MainManager's current one, and the start label
        // shows the same text.
        string version = MainManager.Instance.Version;
        Assert.Equal(version, PlayerSave.Instance.Info.Version);
        Assert.Contains("TapToStart/Label: " + version, GamePlayer.Screen());

        // The tap after sign-in loads the battle scene and records it as lastSceneIdx.
        Assert.Contains("scene: MainBattle", Run(TapToStart, "wait 5"));
        Assert.Equal(E_Scene.Battle, MainManager.Instance.Scene);
        Assert.Equal((int)E_Scene.Battle, PlayerSave.Instance.Info.lastSceneIdx);
    }

    [Fact]
    public void J44_TheBackKeyAnswersAPopupClosesTheTopFormThenAsksToQuit()
    {
        GamePlayer.Boot();
        Run("wait 4", Guest, "wait 1", "key escape", "wait 1");     // the guest question is cancelled
        Assert.Null(GamePlayer.Find("UI Root/Msg_ChkInternet"));
        // Cancelling with escape leaves no save behind.
        Assert.Null(PlayerSave.Instance.Info);
        // The long wait lets the battle settle before the back key is tried on a form.
        Run(Guest, "wait 1", PopupOk, "wait 3", TapToStart, "wait 35");

        Run("call UIManager AppearFormByClick AchieveUI OnlyAppear", "wait 2");
        Assert.NotNull(GamePlayer.Find("PopUI Root/MsgUI/AchieveUI"));
        // With a form open, escape closes it and does not bring up the quit question.
        Run("key escape", "wait 2");
        Assert.Null(GamePlayer.Find("PopUI Root/MsgUI/AchieveUI"));
        Assert.Null(GamePlayer.Find("GameManager/AskQuitGame"));

        // With no form open, the first escape only asks and the transcript has no quit yet; the
        // second escape quits.
        Assert.DoesNotContain("quit", Run("key escape", "wait 1"));
        Assert.Contains("AskQuitGame/Str: Quit the game?", GamePlayer.Screen());
        Assert.Contains("quit", Run("key escape"));
    }

    [Fact]
    public void J45_GoldCrystalsLevelMilesMusicAndTimersComeBackOnTheNextLaunch()
    {
        NewGameToBattle();
        var info = PlayerSave.Instance.Info;
        var kills = info.achieve[(int)AchieveEnum.MonsterKill];
        // Taps until the MonsterKill achievement reaches 10, with a 150-tap cap so a stalled
        // battle cannot loop forever.
        for (int i = 0; i < 150 && kills.val < new SuperBigNum(10f, 0); i++) Run(MainInput, "wait 0.1");     // kills pay crystals and miles
        // Turns the music off for the next launch, claims the 10-kill reward and levels the hero
        // up once.
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "call SettingUI CheckMusic", "wait 1",
            "call UIManager AppearFormByClick AchieveUI OnlyAppear", "wait 2", "call AchieveUI GetReward Achieve03",     // 10 kills: 20 gold
            "click UI Root/Side/Btn/Hero", "wait 1", "call SideHero BtnUpHeroLV");
        // 300 starting gold plus the 20-gold reward gives 320.
        Assert.Equal(320, info.gold);
        Assert.Equal(2, info.lv);
        Assert.True(info.miles > 0f);
        Assert.True(info.Exp > SuperBigNum.Zero);

        // A game timer completes after its time; one still running keeps its remainder in the save.
        bool done = false;
        var shortTimer = EasyTimer.StartTimer("ShortTimer", 2f).OnTimerComplete(() => done = true);
        var longTimer = EasyTimer.StartTimer("LongTimer", 10f);
        // Both timers are signed into the save so their remaining time can be stored at quit.
        PlayerSave.Instance.SignTimerSave(shortTimer);
        PlayerSave.Instance.SignTimerSave(longTimer);
        // At 1.5 s the 2 s timer has not fired; by 2.5 s it has.
        Run("wait 1.5");
        Assert.False(done);
        Run("wait 1");
        Assert.True(done);
        // Crystals are compared through SuperBigNum's text form.
        string crystals = info.Exp.ToString();
        float miles = info.miles;
        Run("quit");

        GamePlayer.Boot();
        Run("wait 5");
        // The music setting from before the quit is read back as 0.
        Assert.Equal(0, Cache.GetInt("MusicToggle"));
        Assert.False(AudioManager.Instance.BGMPlayer.SEPlayer.isPlaying);     // no sign-in music with the setting off
        Run(TapToStart, "wait 5");
        info = PlayerSave.Instance.Info;
        Assert.Equal(320, info.gold);
        Assert.Equal(2, info.lv);
        Assert.Equal(miles, info.miles);
        Assert.Equal(crystals, info.Exp.ToString());
        // The finished timer is not saved, and about 2.5 s of the 10 s timer had passed, so its
        // saved remainder falls between 7 and 8.
        Assert.False(PlayerSave.Instance.GetSavedTimer("ShortTimer", out _));
        Assert.True(PlayerSave.Instance.GetSavedTimer("LongTimer", out float left));
        Assert.InRange(left, 7f, 8f);
        var fade = GamePlayer.Find("Border Root/SceneLoading").GetComponent<TweenAlpha>();     // the loading screen faded out
        Assert.False(fade.enabled);
        Assert.Equal(0f, fade.value);
    }

    [Fact]
    public void NoSaveABrokenSaveAndAnUnknownLanguageKeyFallBack()
    {
        GamePlayer.Boot();
        Run("wait 4");
        // A known key gives its English text and an unknown key falls back to an empty string.
        Assert.Equal("Play as guest", MainInfo.GetLang("msg_000056"));
        Assert.Equal("", MainInfo.GetLang("no_such_key"));
        Run("quit");     // quitting at the chooser writes no save
        GamePlayer.Boot();
        Run("wait 4");
        // The second boot therefore still finds no save and no PlayerSave key.
        Assert.Null(PlayerSave.Instance.Info);
        Assert.False(Cache.HasKey("PlayerSave"));

        // A save that fails to load: the new-player path, in the system language, and a fresh save.
        File.WriteAllText(Path.Combine(DataDir, "PlayerPrefs.json"),
            new JObject { ["MainCache"] = new JObject { ["PlayerSave"] = "not a save", ["CurLang"] = 3 }.ToString() }.ToString());
        // The cache now holds an unreadable save and CurLang 3 (JP); Lang is reset so this boot
        // must choose the language itself.
        MainInfo.Lang = E_Lang.Null;
        GamePlayer.Boot();
        Run("wait 4");
        Assert.Null(PlayerSave.Instance.Info);
        // The failed load falls back to the system language, EN, not to the cached CurLang 3.
        Assert.Equal(E_Lang.EN, MainInfo.Lang);
        Run(Guest, "wait 1", PopupOk, "wait 3");
        Assert.Equal(300, PlayerSave.Instance.Info.gold);
        // The guest path then writes a fresh 300-gold save that loads again.
        Assert.True(PlayerSave.Instance.LoadPlayerData(true));
    }
}
