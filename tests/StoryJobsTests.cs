/*
 * Plays the story, review, gallery, settings, tutorial and helper-character features inside a
 * running battle and checks what they show and what they save. Tests start with NewGameToBattle,
 * and some quit and use ResumeToBattle to check what a later launch restores. They drive the game
 * with Run's text commands and read its screen dumps or the PlayerSave, MainManager, BattleManager
 * and TutorialManager state. Stories are started by id through BattleManager.StartStory and
 * advanced with StoryInput, and their end is seen in PlayerSave flags. KillOne and Setting bundle
 * the two sequences the tests repeat most.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryJobsTests : World
{
    /// <summary>
    /// The tap area that moves a running story on to its next line.
    /// </summary>
    const string StoryInput = "click UI Root/StoryController/StoryInput";

    /// <summary>
    /// True once the save holds the given flag id; the tests use it to see that a story has ended.
    /// </summary>
    static bool Flagged(int id) => PlayerSave.Instance.ContainsFlag(id);

    static GameObject Obj(string path) => GamePlayer.Find(path);

    // Taps the enemy until the next wave comes (a kill moves 0.1 km on).
    static void KillOne()
    {
        // The loop stops as soon as miles change, or after 300 taps so a battle that never
        // advances cannot hang the test.
        float miles = PlayerSave.Instance.Info.miles;
        for (int i = 0; i < 300 && PlayerSave.Instance.Info.miles == miles; i++)
            Run("click UI Root/BattleInput", "wait 0.05");
    }

    // Opens the settings and taps one of their buttons (Obj1..Obj9), as the panel's buttons do.
    static string Setting(string button)
    {
        // The trailing screen command puts the dump into Run's result, so callers can assert on
        // the form the button opened.
        return Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "call SettingUI CheckBtn " + button, "wait 2", "screen");
    }

    // J26
    [Fact]
    public void StoriesOfEachKindPlayByTapsAndAreFlaggedAtTheirEnd()
    {
        NewGameToBattle();
        Assert.True(Flagged(300001) && Flagged(310000));       // the opening CG played out

        Assert.Contains("LeftBubble/TextContent: Hero: Time to get stronger!", Run("call BattleManager StartStory 310002", "wait 1.5", "screen"));
        // The flag is set only at the story's end, not when it starts.
        Assert.False(Flagged(310002));
        Assert.Contains("RightBubble/TextContent: Tap the hero menu to level up.", Run(StoryInput, "wait 0.5", "screen"));
        Run(StoryInput, "wait 1");
        // Each story end here sets two flags, a 30xxxx one and the 31xxxx story id, e.g. 300002
        // with 310002.
        Assert.True(Flagged(300002) && Flagged(310002) && !BattleManager.Instance.StoryController.IsTalking);
        Assert.Contains(110001, PlayerSave.Instance.Info.illustration);        // the summons the journey brings are met

        // A talk-box story shows a speaker name with each line and needs three more taps after the
        // first line before it is flagged.
        string big = Run("call BattleManager StartStory 310004", "wait 2.5", "screen");
        Assert.Contains("TalkBox/Name: Hero", big);
        Assert.Contains("TalkBox/TextContent: A summon answers your call!", big);
        Assert.Contains("TalkBox/Name: Aj", Run(StoryInput, "wait 2.5", "screen"));
        Run(StoryInput, "wait 2.5");
        Assert.False(Flagged(310004));
        Run(StoryInput, "wait 2");
        Assert.True(Flagged(300003) && Flagged(310004));

        // The animated bubbles alternate between two widgets, one per line.
        Assert.Contains("AnimTalkBubble_1/TextContent: The road is long.", Run("call BattleManager StartStory 310008", "wait 4", "screen"));
        Assert.Contains("AnimTalkBubble_2/TextContent: Partners make it shorter.", Run(StoryInput, "wait 1", "screen"));
        Run(StoryInput, "wait 3");
        Assert.True(Flagged(300004) && Flagged(310008) && !BattleManager.Instance.StoryController.IsTalking);
    }

    [Fact]
    public void AFlaggedStoryIsNotPlayedAgainAndAStoryHoldsOffOthersAndTheForms()
    {
        NewGameToBattle();
        Run("quit");
        ResumeToBattle();
        Assert.False(BattleManager.Instance.StoryController.IsTalking);      // the opening at 0 km is flagged
        // Single shows the opening's flag was not added a second time on resume.
        Assert.Single(PlayerSave.Instance.Info.flags, f => f.id == 310000);

        // 310004 and the settings form are requested while 310002 is still talking, and neither
        // takes over.
        Run("call BattleManager StartStory 310002", "wait 1.5", "call BattleManager StartStory 310004", "wait 1",
            "call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2");
        Assert.Equal(310002, BattleManager.Instance.StoryController.CurStoryID);
        Assert.Null(Obj("MsgUI/SettingUI"));
        var before = BattleManager.Instance.Enemy.HP;
        Run("click UI Root/BattleInput");
        Assert.Equal(before, BattleManager.Instance.Enemy.HP);                 // no fighting while talking
    }

    // J27
    [Fact]
    public void AClearedStoryReplaysFromTheReviewListWithoutFlagging()
    {
        NewGameToBattle();
        // Obj7 opens the story review list.
        string list = Setting("Obj7");
        Assert.Contains("Story000/Doc: The Journey Begins", list);
        // (1/6) counts the cleared stories still new out of six; a replay drops it to (0/6).
        Assert.Contains("PageMarkHighlight_0/Amount: (1/6)", list);
        // Only cleared stories have their collider on, and Run reports a click on an off collider.
        Assert.True(Obj("Story000/BG").GetComponent<BoxCollider>().enabled);
        Assert.False(Obj("Story001/BG").GetComponent<BoxCollider>().enabled);
        Assert.Contains("collider off", Run("click Story001/BG"));         // an uncleared story can't be chosen

        // The flag count is kept so the replay can be shown to add none.
        int flags = PlayerSave.Instance.Info.flags.Count;
        Run("call StoryReViewUI StoryBtn Story000", "wait 1");
        // isReview marks the replay and is cleared when the story ends within the 40 s wait.
        Assert.True(BattleManager.Instance.isReview);
        Assert.Equal(E_StoryType.CG, BattleManager.Instance.StoryController.CurType);
        Run("wait 40");
        Assert.False(BattleManager.Instance.StoryController.IsTalking || BattleManager.Instance.isReview);
        Assert.Equal(flags, PlayerSave.Instance.Info.flags.Count);
        Assert.Contains("(0/6)", Setting("Obj7"));                         // no longer new
    }

    // J28
    [Fact]
    public void TheGalleryUnlocksTheCharactersMet()
    {
        NewGameToBattle();
        // Obj6 opens the gallery.
        Setting("Obj6");
        // A met character shows its face and a clickable icon; an unmet one shows the placeholder
        // and has no collider.
        Assert.Equal("UI_Face_Slime", Obj("NPC017/Icon").GetComponent<UISprite>().spriteName);
        Assert.True(Obj("NPC017/Icon").GetComponent<BoxCollider>().enabled);
        Assert.Equal("UI_PTFace_No", Obj("NPC018/Icon").GetComponent<UISprite>().spriteName);    // no bat met yet
        Assert.False(Obj("NPC018/Icon").GetComponent<BoxCollider>().enabled);
        // Clicking a met character opens the view with its name and text.
        string view = Run("call IllustrationUI NPCBtn NPC017", "wait 2", "screen");
        Assert.Contains("IllustrationViewUI/Name: Slime", view);
        Assert.Contains("IllustrationViewUI/Doc: A monster: Slime.", view);
    }

    [Fact]
    public void AGemIsMetByItsSize()
    {
        NewGameToBattle();
        // After a kill, the EXP form's CheckBtn starts a gem battle.
        KillOne();
        Run("call UIManager AppearFormByClick EXPUI OnlyAppear", "wait 2", "click MsgUI/EXPUI/CheckBtn", "wait 3");
        Assert.Equal(E_BattleType.GemLevel, BattleManager.Instance.CurType);
        // Gem size is CurGemType plus one, 1 to 3, and its gallery id is 130000 plus the size, so
        // a size-2 gem adds 130002 and never the bare 130000.
        int size = (int)BattleManager.Instance.CurGemType + 1;
        Assert.Contains(130000 + size, PlayerSave.Instance.Info.illustration);
        Assert.DoesNotContain(130000, PlayerSave.Instance.Info.illustration);
        Run("wait 3");
        Setting("Obj6");
        // Size picks the sprite suffix from S, M, L and the slot NPC0 followed by 19 plus size;
        // size 2 gives UI_Face_Gem_M on NPC021.
        Assert.Equal("UI_Face_Gem_" + "SML"[size - 1], Obj("NPC0" + (19 + size) + "/Icon").GetComponent<UISprite>().spriteName);
    }

    // J29
    [Fact]
    public void SettingsTogglesAreSavedAppliedAndKeptAfterARestart()
    {
        NewGameToBattle();
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2");
        // The music source's volume is what the music switch turns to 0 and back.
        var music = AudioManager.Instance.BGMPlayer.SEPlayer;
        Assert.True(music.volume > 0f);
        Run("call SettingUI CheckMusic", "wait 3");
        Assert.Equal(0, MainManager.Instance.MainCacheData.GetInt("MusicToggle"));
        Assert.Equal(0f, music.volume);
        Run("call SettingUI CheckMusic", "wait 3");
        Assert.Equal(1, MainManager.Instance.MainCacheData.GetInt("MusicToggle"));
        Assert.True(music.volume > 0f);
        // Turns music off again and sound off, and flips the mini-game switch; sound off shows as
        // a zero AudioListener volume and the switch sets JmpQte.
        Run("call SettingUI CheckMusic", "call SettingUI CheckSound", "click MsgUI/SettingUI/SwitchMiniGame/Icon", "wait 3");
        Assert.Equal(0, MainManager.Instance.MainCacheData.GetInt("SoundToggle"));
        Assert.Equal(0f, AudioListener.volume);
        Assert.True(SummonLaunchController.JmpQte);
        // Logged captures the log text of a command, where the privacy icon's link request shows.
        Assert.Contains("OpenURL: https://www.iubenda.com/privacy-policy/", Logged("click MsgUI/SettingUI/Privacy/Icon"));

        Run("quit");
        // The listener volume is raised by hand so the resumed launch has to lower it again from
        // the saved setting.
        AudioListener.volume = 1f;
        ResumeToBattle();
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(AudioManager.Instance.BGMPlayer.SEPlayer.isPlaying);        // no music at the next start
        Assert.True(SummonLaunchController.JmpQte);
    }

    [Fact]
    public void TheSettingsOpenTipsStatisticsCreditsAndChangeEveryOpenText()
    {
        NewGameToBattle();
        Assert.Contains("Msg_TalkTomorrow/LabelArray_1: Tap monsters to attack.", Setting("Obj1"));
        Run("call UIManager CloseForm", "wait 2", "click UI Root/BattleInput");
        // A default DateTime is the start of year 1, so adding 40 days makes it read as 40 days
        // played.
        MainManager.Instance.GameDuration = new DateTime().AddDays(40);         // played for 40 days
        string counts = Setting("Obj2");
        Assert.Contains("Counts_1/EX_Num: 1", counts);                          // the taps made
        Assert.Contains("Counts_11/EX_Num: 40 Days, ", counts);
        Run("call UIManager CloseForm", "wait 2");
        Setting("Obj5");
        Assert.True(UIManager.Instance.FormShowing(FormType.Msg_Credit));
        // The hero side menu is opened so its label can be checked after the language change.
        Run("call UIManager CloseForm", "wait 2", "call SideManager BtnOnClick hero", "wait 1");

        // Obj4 opens the language picker; choosing JP stores CurLang 3 and re-texts the open enemy
        // bar and side menu.
        string jp = Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "call SettingUI CheckBtn Obj4", "wait 2",
            "click MsgUI/Msg_SetLang/JP", "wait 2", "screen");
        Assert.Equal(E_Lang.JP, MainInfo.Lang);
        Assert.Equal(3, MainManager.Instance.MainCacheData.GetInt("CurLang"));
        Assert.Contains("EnemyHPB_Widget/Name: [JP] Slime", jp);
        Assert.Contains("Side/Menu/Hero/LabelArray_0: [JP] Hero", jp);
    }

    [Fact]
    public void AGuestSignsInFromTheSettingsAndTheBattleReloads()
    {
        NewGameToBattle();
        Assert.True(MainManager.IsGuest);
        // Signing in from the settings reloads the battle scene, which shows in the transcript.
        string shown = Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "click MsgUI/SettingUI/Login/Icon", "wait 8");
        Assert.False(MainManager.IsGuest);
        Assert.Equal(1, MainManager.Instance.MainCacheData.GetInt("SignInPlayer"));
        Assert.Contains("scene: MainBattle", shown);
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2");
        Assert.Null(Obj("MsgUI/SettingUI/Login"));                          // a signed-in player has no login button
    }

    // J37
    [Fact]
    public void TheTutorialUnlocksTheHeroMenuStepByStepAndSavesIt()
    {
        NewGameToBattle();
        // Before the lesson, both the hero lock and the black block cover the hero menu.
        Assert.True(Obj("Limit/LimitHero").activeSelf && Obj("Side/BlackBlock/Hero").activeSelf);
        // Ending story 310002 queues the hero lesson, which begins after the next kill.
        Run("call BattleManager StartStory 310002", "wait 1.5", StoryInput, "wait 0.5", StoryInput, "wait 1");
        KillOne();
        Assert.Contains("Indicator/Dialog: Open the hero menu.", Run("wait 1", "screen"));
        // The lesson pauses the fight and removes the hero lock.
        Assert.True(BattleManager.IsPauseFight && Tutorial.TutorialManager.instance.isTeaching);
        Assert.False(GamePlayer.Find("Limit/LimitHero")?.activeSelf ?? false);
        Assert.Contains("Indicator/Dialog: Tap to level up the hero.", Run("click Event/HeroStep1", "wait 0.5", "screen"));
        Run("click Event/HeroStep2", "wait 0.5");
        Assert.False(BattleManager.IsPauseFight || Tutorial.TutorialManager.instance.isTeaching);
        // The finished lesson is saved under the story id prefixed with s.
        Assert.Equal(new[] { "s310002" }, PlayerSave.Instance.Info.tutorialInfo.finishedID);
    }

    [Fact]
    public void ALessonWaitsForTheWaveAndResumesAfterARestartButNeverRepeats()
    {
        NewGameToBattle();
        Run("call BattleManager StartStory 310002", "wait 1.5", StoryInput, "wait 0.5", StoryInput, "wait 3");
        Assert.False(Tutorial.TutorialManager.instance.isTeaching);                // held while at a whole km
        // The pending lesson is kept in eventID so a later launch can start it.
        Assert.Equal("s310002", PlayerSave.Instance.Info.tutorialInfo.eventID);
        Run("quit");

        ResumeToBattle();
        KillOne();
        // In the resumed launch the lesson starts after a kill, and its two steps finish it.
        Run("wait 1", "click Event/HeroStep1", "wait 0.5", "click Event/HeroStep2", "wait 0.5", "quit");
        Assert.Contains("s310002", PlayerSave.Instance.Info.tutorialInfo.finishedID);

        ResumeToBattle();
        // Replaying the story after the lesson is finished starts no new lesson and leaves the
        // hero lock off.
        Run("call BattleManager StartStory 310002", "wait 1.5", StoryInput, "wait 0.5", StoryInput, "wait 1");
        KillOne();
        Run("wait 1");
        Assert.False(Tutorial.TutorialManager.instance.isTeaching);
        Assert.False(GamePlayer.Find("Limit/LimitHero")?.activeSelf ?? false);
    }

    [Fact]
    public void ASummonLessonStartsOverWhenNoSummonWasChosen()
    {
        NewGameToBattle();
        KillOne();
        // Three taps after the first talk-box line end 310004 and let the summon lesson start.
        Run("call BattleManager StartStory 310004", "wait 2.5", StoryInput, "wait 2.5", StoryInput, "wait 2.5", StoryInput, "wait 3");
        Run("click Event/SummonStep1", "wait 0.5", "click Event/SummonStep2", "wait 0.5");
        Assert.Contains("Indicator/Dialog: Release to call it.", Run("screen"));
        // Tapping step 3 with no summon chosen sends the lesson back to its first hint and saves
        // nothing as finished.
        Assert.Contains("Indicator/Dialog: Hold the summon button.", Run("click Event/SummonStep3", "wait 0.5", "screen"));
        Assert.True(Tutorial.TutorialManager.instance.isTeaching);
        Assert.Empty(PlayerSave.Instance.Info.tutorialInfo.finishedID);
    }

    // J43
    [Fact]
    public void TutuGivesATipEvery30SecondsUntilItsSwitchIsOff()
    {
        NewGameToBattle();
        // FirstOrDefault gives null because no Kf_TutuMnr exists before the story that brings
        // Tutu.
        Assert.Null(UnityEngine.Object.FindObjectsOfType<Kf_TutuMnr>().FirstOrDefault());      // not met yet
        Run("call BattleManager StartStory 310016", "wait 1.5", StoryInput);
        Assert.True(Kf_TutuMnr.HasTutu);
        // A tip bubble shows 1.5 s after Tutu arrives, is gone 3 s later and shows again 30 s on.
        Assert.Contains("Talk_Panel(Clone)/BubbleWidget: Tutu tip", Run("wait 1.5", "screen"));
        Assert.DoesNotContain("BubbleWidget", Run("wait 3", "screen"));
        Assert.Contains("Talk_Panel(Clone)/BubbleWidget: Tutu tip", Run("wait 30", "screen"));

        // The switch sits in the summon info form, reached through the side menu's summon entry.
        Run("wait 3", "call SideManager BtnOnClick summon", "wait 1", "click SummonPrefab(Clone)/SummonInfoBtn", "wait 2",
            "click MsgUI/SummonInfoUI/TutuSwitch");
        Assert.False(Kf_TutuMnr.TutuSwitchOpen);
        // The off state is stored in PlayerPrefs as 2.
        Assert.Equal(2, PlayerPrefs.GetInt("TutuSwitchOpen"));
        Assert.DoesNotContain("BubbleWidget", Run("wait 27", "screen"));      // when the next tip was due
        Assert.Null(GamePlayer.Find("/Tutu"));                                 // the rabbit is hidden
    }
    // J26, J45
    [Fact]
    public void AStoryCutShortByQuittingPlaysAgainAtTheNextStart()
    {
        NewGameToBattle();
        // 150 taps at 0.2 s each, about 30 s, reach the 1 km story.
        for (int i = 0; i < 150; i++) Run("click UI Root/BattleInput", "wait 0.2");
        Assert.Contains("Hero: Time to get stronger!", Run("screen"));      // the 1 km story
        // Quitting mid-story leaves it unflagged.
        Run("quit");

        ResumeToBattle();
        // The resumed launch is past 1 km, yet the story plays again because it was never flagged.
        Assert.True(PlayerSave.Instance.Info.miles > 1f);
        Assert.Contains("Hero: Time to get stronger!", Run("screen"));
        Run(StoryInput, "wait 0.5", StoryInput, "wait 1");
        Assert.True(Flagged(300002) && Flagged(310002));
        Assert.All(PlayerSave.Instance.Info.summonInfo.Take(4), s => Assert.False(s.isLock));     // the summons its journey brings
    }

    // J1, J29
    [Fact]
    public void TheBattleStartsItsThemeAndWithMusicOffTheSettingResumesIt()
    {
        NewGameToBattle();
        Run("quit");
        ResumeToBattle();
        Assert.Equal(eBGM.MainTheme, AudioManager.Instance.CurBGM);        // not the sign-in theme
        Assert.Equal("BGM_MainTheme", AudioManager.Instance.BGMPlayer.SEPlayer.clip.name);

        // Music is switched off before the quit, so the resumed battle starts silent.
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "call SettingUI CheckMusic", "wait 1", "quit");
        ResumeToBattle();
        Assert.False(AudioManager.Instance.BGMPlayer.SEPlayer.isPlaying);
        // Switching it back on plays the main theme, not the sign-in one.
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "call SettingUI CheckMusic", "wait 1");
        Assert.True(AudioManager.Instance.BGMPlayer.SEPlayer.isPlaying);
        Assert.Equal("BGM_MainTheme", AudioManager.Instance.BGMPlayer.SEPlayer.clip.name);
    }
}
