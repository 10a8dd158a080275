using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The studio scene (Mainbuho2): exploring, its mini-games, its extras and its ending (J38-J41).</summary>
public class StudioJobsTests : World
{
    static quanoRexManager Studio => quanoRexManager.Instance;
    static PlayerInfo Info => PlayerSave.Instance.Info;

    // A run at the studio's fake event of its round, saved and started again (World.StartFrom), its story played: in
    // the studio. With an event index, the studio story already stands there; from round 4 the credits' entrance leads in.
    static string ToStudio(int eventIdx = 0, int storyRound = 2, TimeSpan away = default)
    {
        StartFrom(storyRound, 776.9f, eventIdx, away: away);
        if (storyRound >= 4) return EnterFromTheCredits();
        TapUntil(() => StoryTalking);
        TapUntil(() => !StoryTalking);
        return WaitFor("Mainbuho2");
    }

    static string EnterFromTheCredits()
    {
        return Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "call SettingUI CheckBtn Obj5", "wait 2", "call Msg_Credit OnValvatecInput", "wait 1",
            "call Msg_Credit CheckEnterStudio \"PopUI Root/MsgUI/Msg_Credit/Msg_EnterStudio/CheckBtn\"", "wait 5");
    }

    // Taps through the running studio talk until it is over; returns what was printed meanwhile.
    static string PlayTalk()
    {
        string shown = "";
        for (int i = 0; i < 40 && Studio.IsTalking; i++)
            shown += Run(GamePlayer.Find("Talk_Panel/TalkInput") ? "click Talk_Panel/TalkInput" : "", "wait 1");
        Assert.False(Studio.IsTalking);
        return shown;
    }

    static void WaitUntil(Func<bool> done, int seconds)
    {
        for (int i = 0; i < seconds && !done(); i++) Run("wait 1");
        Assert.True(done());
    }

    // The workers the first event shows: those the events and the talks name.
    static readonly int[] Workers = { 1, 2, 3, 4, 7, 8, 9 };

    static bool Lit(int eventId) => Studio.TimeNodes[eventId].LightInputSprite.color.a == 1f;

    static int Flag(int id) => Info.quanoRexFlag.Find(f => f.id == id)?.step ?? -1;

    [Fact]
    public void J38_ExploreTheStudio_EventsDragTimelineDoorsAndTheSave()
    {
        Assert.Contains("scene: Mainbuho2", ToStudio());
        // The first visit plays worker 1's opening event.
        Assert.True(Studio.IsTalking);
        PlayTalk();
        Assert.Equal(1, Info.lastquanoRexEventIdx);
        Assert.Equal(Workers, Info.lastbuhoStatus);
        Assert.Equal(1, Flag(308001));
        Assert.True(Lit(308001) && !Lit(308002));
        // A drag pans the camera (the finger to the left, the view to the right) and the hero walks after it.
        Run("drag UI Root/TouchUI -40 0", "wait 1");
        Assert.True(Studio.CamTrans.position.x > 5f);
        Assert.True(Studio.HeroSK.transform.position.x > 1f);
        // Worker 1 holds the next event.
        Run("click valvatecWorkerInputs/valvatecWorker_01_Input", "wait 1");
        PlayTalk();
        Assert.Equal(2, Info.lastquanoRexEventIdx);
        Assert.True(Lit(308002));
        // The timeline replays a past event without moving the story on.
        Run("click MainUI_Panel/308001/Light&Input", "wait 1");
        Assert.True(Studio.IsTalking);
        PlayTalk();
        Assert.Equal(2, Info.lastquanoRexEventIdx);
        // The stairs door takes the hero down a floor.
        Run("click OtherInputs/Door_03_Input", "wait 8");
        Assert.Equal(2, Studio.CurFloor);

        // Quit in the studio: the next start comes back to it, its story where it was.
        Run("quit");
        Assert.Contains("scene: Mainbuho2", GamePlayer.Boot() + Run("wait 5", "click UI Root/TapStart/TapInput", "wait 5"));
        Assert.Equal(2, Info.lastquanoRexEventIdx);
        Assert.Equal(Workers, Info.lastbuhoStatus);
        Assert.Equal(1, Flag(308002));
        Assert.True(Lit(308002) && !Studio.IsTalking);
        // The front door goes back to the battle after a short talk.
        Run("click OtherInputs/Door_01_Input", "wait 1");
        Assert.True(Studio.IsTalking);
        Assert.Contains("scene: MainBattle", PlayTalk() + Run("wait 3"));
        Assert.Equal((int)E_Scene.Battle, Info.lastSceneIdx);
    }

    [Fact]
    public void TheBattleClocksStopInTheStudio_AndTheReturnPaysOnlyTheTimeAway()
    {
        // Closed for an hour: that hour is paid as the battle starts. The 777 km boss's clock runs as the story leads in.
        ToStudio(away: TimeSpan.FromHours(1));
        PlayTalk();
        string log = Logged("wait 35");
        Assert.DoesNotContain("Exception", log);
        Assert.False(Info.isEscape);
        Run("click OtherInputs/Door_01_Input", "wait 1");
        Assert.Contains("scene: MainBattle", PlayTalk() + Run("wait 3"));
        // The visit is paid at most for ten minutes; the boss is fought with a fresh clock.
        var pending = new SuperBigNum(MainManager.Instance.MainCacheData.GetString("OfflineCrystal"));
        Assert.True(pending < FormulaUtility.MaximumCrystalGetPerSecKMBase * 600 * MainInfo.Instance.Parameter["offline_crystal_get_proportion"]);
        Run("call UIGameManager GetOfflineResources", "wait 1");
        Assert.True(BattleManager.IsCurEnemyBoss);
        Assert.InRange(int.Parse(GameObject.Find("EnemyHPB_Widget").transform.Find("ClockWidget").GetComponent<UILabel>().text), 25, 30);
    }

    [Fact]
    public void J38_ASecondWorkerPlaysItsTalk()
    {
        ToStudio();
        PlayTalk();
        // Worker 2 holds no event: its own talk plays and is counted, the story stays.
        Run("click valvatecWorkerInputs/valvatecWorker_02_Input", "wait 1");
        Assert.Contains("Busy day at the studio.", GamePlayer.Screen());
        PlayTalk();
        Assert.Equal(1, Flag(309001));
        Assert.Equal(1, Info.lastquanoRexEventIdx);
    }

    // One round of MiniGame02 (the studio's 4th game button): a tap every 0.35 s, then the fall ends it; the score shown.
    static int PlayBird(int taps)
    {
        Run("click OtherInputs/MiniGame_04_Input", "wait 1");
        for (int i = 0; i < taps; i++) Run("call MiniGame02 OnTouch", "wait 0.35");
        Run("wait 6");
        return int.Parse(GamePlayer.Find("UI Root/MiniGame02/ScoreObj").GetComponent<UILabel>().text);
    }

    static string GoldInfo(string game) => GamePlayer.Find("UI Root/" + game + "/ResultObj/GoldInfo").GetComponent<UILabel>().text;

    [Fact]
    public void J39_AMiniGameRoundSetsARecordAndPaysItsTier()
    {
        ToStudio();
        PlayTalk();
        int gold = Info.gold;
        // The 5th button opens MiniGame01; after its countdown, five right answers by the monster the screen shows (hit
        // a Valvatec, spare a Slime), then a wrong one, marked No: six monsters came, the score is 6.
        Run("click OtherInputs/MiniGame_05_Input", "wait 4.5");
        for (int i = 0; i < 6; i++)
        {
            bool valvatec = Run("screen").Contains("MiniGame01/EX_Monster: sprite Valvatec");
            Assert.Equal(i == 5, Run("call MiniGame01 " + (valvatec != (i == 5) ? "HI" : "BYE"), "screen").Contains("MiniGame01/OX: sprite No"));
            Run("wait 2");
        }
        Run("wait 6");
        Assert.Contains("MiniGame01/ScoreObj: 6", Run("screen"));
        Assert.Equal("New Record!\nGet 10 Golds", GoldInfo("MiniGame01"));
        Run("call MiniGame01 OnResultLeave", "wait 4");
        Assert.Equal(gold + 10, Info.gold);
        Assert.Equal(1, Info.valvatecGameReward[4].getRewardLv);
        Assert.Equal(340500, Info.valvatecGameReward[4].id);
        Assert.False(MiniGame01.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void MiniGameRewards_OnlyNewTiersPay_ARecordNotBeatenPaysNothing()
    {
        ToStudio();
        PlayTalk();
        int gold = Info.gold;
        // Tiers of MiniGame02: 5, 10, 20, 40 points for 10, 20, 30, 50 gold. Two tiers at once pay both.
        int score = PlayBird(14);
        Assert.InRange(score, 10, 19);
        Assert.Equal("New Record!\nGet 30 Golds", GoldInfo("MiniGame02"));
        Run("call MiniGame02 OnResultLeave", "wait 4");
        Assert.Equal(gold + 30, Info.gold);
        Assert.Equal(2, Info.valvatecGameReward[3].getRewardLv);
        // A lower score beats no record: nothing paid, the record kept.
        Assert.InRange(PlayBird(8), 5, 9);
        Assert.Equal("Exit", GoldInfo("MiniGame02"));
        Run("call MiniGame02 OnResultLeave", "wait 4");
        Assert.Equal(gold + 30, Info.gold);
        Assert.Equal(2, Info.valvatecGameReward[3].getRewardLv);
        // Reaching the next tier pays that tier only, not the ones already paid.
        Assert.InRange(PlayBird(24), 20, 39);
        Assert.Equal("New Record!\nGet 30 Golds", GoldInfo("MiniGame02"));
        Run("call MiniGame02 OnResultLeave", "wait 4");
        Assert.Equal(gold + 60, Info.gold);
        Assert.Equal(3, Info.valvatecGameReward[3].getRewardLv);
    }

    [Fact]
    public void MiniGame03_EachLandingOnAStoneScores_AFallOntoDeadLimitEndsTheRound()
    {
        ToStudio();
        PlayTalk();
        int gold = Info.gold;
        // The 3rd button opens MiniGame03. Five hops, each landing (the contact physics would report) on the stone made
        // landable at the jump's peak.
        Run("click OtherInputs/MiniGame_03_Input", "wait 1");
        for (int i = 0; i < 5; i++)
            Run("call MiniGame03 OnTouch", "wait 0.4", "contact MiniGame03/Touch MiniGame03/Play/Stone/Item", "wait 0.5");
        // The stone stood on crumbles, but only the fall onto DeadLimit ends the round: 5 points, the first tier's 10 gold.
        Run("wait 3.5");
        Assert.Null(GamePlayer.Find("UI Root/MiniGame03/ResultObj"));
        // A last jump misses and falls onto DeadLimit, which is no landing.
        Run("call MiniGame03 OnTouch", "wait 0.4", "contact MiniGame03/Touch MiniGame03/DeadLimit", "wait 5");
        Assert.Equal("5", GamePlayer.Find("UI Root/MiniGame03/ScoreObj").GetComponent<UILabel>().text);
        Assert.Equal("New Record!\nGet 10 Golds", GoldInfo("MiniGame03"));
        Run("call MiniGame03 OnResultLeave", "wait 4");
        Assert.Equal(gold + 10, Info.gold);
        Assert.Equal(1, Info.valvatecGameReward[2].getRewardLv);
        Assert.Equal(340300, Info.valvatecGameReward[2].id);
    }

    [Fact]
    public void MiniGames04And05_ARoundEndsWhenTheRunnerMeetsTheObstacle()
    {
        ToStudio();
        PlayTalk();
        // Button 2 opens MiniGame04 (a vine to dodge), button 1 MiniGame05 (a stone to jump): the contact ends the round.
        foreach (var (n, game, obstacle) in new[] { (2, "MiniGame04", "EX_Vine"), (1, "MiniGame05", "EX_Stone") })
        {
            Run("click OtherInputs/MiniGame_0" + n + "_Input", "wait 1", "call " + game + " OnTouch", "wait 1");
            Assert.Null(GamePlayer.Find("UI Root/" + game + "/ResultObj"));
            Run("contact " + game + "/Touch " + game + "/" + obstacle, "wait 5");
            Assert.NotNull(GamePlayer.Find("UI Root/" + game + "/ResultObj"));
            Run("call " + game + " OnResultLeave", "wait 4");
        }
    }

    [Fact]
    public void EachGameButtonOpensItsGame_LeftOnlyBeforeTheFirstTap()
    {
        ToStudio();
        PlayTalk();
        // The buttons run in reverse: button N opens MiniGame0(6-N).
        for (int n = 1; n <= 5; n++)
        {
            string game = "MiniGame0" + (6 - n);
            Run("click OtherInputs/MiniGame_0" + n + "_Input", "wait 1");
            Assert.True(GamePlayer.Find("UI Root/" + game) && !Studio.MainUIPanel.gameObject.activeSelf);
            Run("call " + game + " OnExit", "wait 1");
            Assert.True(!GamePlayer.Find("UI Root/" + game) && Studio.MainUIPanel.gameObject.activeSelf);
        }
        // Once played, a round is not left; only its end closes it.
        Run("click OtherInputs/MiniGame_01_Input", "wait 1", "call MiniGame05 OnTouch", "wait 1", "call MiniGame05 OnExit", "wait 1");
        Assert.True(MiniGame05.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void J40_PartnerBoardsOpenTheirSitesAndTheWalkerCrosses()
    {
        ToStudio();
        PlayTalk();
        string log = Logged(Enumerable.Range(1, 7).Select(i => "click OtherInputs/AD_0" + i + "_Input").ToArray());
        for (int i = 1; i <= 7; i++) Assert.Contains("OpenURL: https://partner-0" + i + ".example/", log);

        // A walker crosses in 3 s; a second one joins while the first walks; later ones reuse them.
        Transform walkers = GameObject.Find("SimpleObjs").transform;
        Func<int> walking = () => Enumerable.Range(0, walkers.childCount).Count(i => walkers.GetChild(i).gameObject.activeSelf);
        Run("click OtherInputs/GBMGBGInput_Input", "wait 1", "click OtherInputs/GBMGBGInput_Input");
        Assert.Equal(2, walking());
        Run("wait 3.5");
        Assert.Equal(0, walking());
        Run("click OtherInputs/GBMGBGInput_Input");
        Assert.Equal(1, walking());
        Assert.Equal(3, walkers.childCount);
    }

    [Fact]
    public void J41_TheEndingRollsTheCreditsAsksForADonationAndStartsTheNextRound()
    {
        ToStudio(eventIdx: 19, storyRound: 3);
        WaitUntil(() => AudioManager.Instance.CurBGM == eBGM.StudioCredits, 150);
        WaitUntil(() => GamePlayer.Find("EndingPerformance/PartTwo/FakedDonation/Yes"), 120);
        int gold = Info.gold;
        // The answer only changes the text.
        Run("click EndingPerformance/PartTwo/FakedDonation/Yes", "wait 3");
        Assert.Equal("Ending line 3-2.", GamePlayer.Find("EndingPerformance/PartTwo/Content").GetComponent<UILabel>().text);
        Assert.Equal(gold, Info.gold);
        // The big talk is tapped through, the studio marches out, and the next round starts in the battle.
        WaitUntil(() => GamePlayer.Find("PartThree/TalkInput"), 20);
        string shown = "";
        for (int i = 0; i < 60 && !shown.Contains("scene: MainBattle"); i++)
            shown += Run(GamePlayer.Find("PartThree/TalkInput") ? "click PartThree/TalkInput" : "", "wait 1");
        Assert.Contains("scene: MainBattle", shown);
        Assert.Equal((4, 4), (Info.round, Info.storyRound));
        // Partner slot 2 is back, and the credits now lead into the studio (J35).
        Assert.False(Info.partnerInfo[2].isLeaveTeam);
        Assert.Contains("scene: Mainbuho2", Run("wait 3") + EnterFromTheCredits());
    }

    [Fact]
    public void AfterRoundFourTheEndingIsNotReplayedButReviewedFromTheComputer()
    {
        ToStudio(eventIdx: 19, storyRound: 4);
        Assert.True(Studio.CamDragEnabled && !Studio.IsTalking);
        // At the story's end the front door leaves without its talk.
        Assert.Contains("scene: MainBattle", Run("click OtherInputs/Door_01_Input", "wait 3"));
        Assert.Contains("scene: Mainbuho2", EnterFromTheCredits());
        Run("click OtherInputs/Computer_01_Input", "wait 2");
        Assert.Contains("Watch the ending again?", GamePlayer.Screen());
        PlayTalk();
        Run("wait 4");
        Assert.NotNull(GamePlayer.Find("EndingPerformance/PartOne"));
        Assert.False(Studio.CamDragEnabled);
        Assert.Equal(4, Info.storyRound);
    }

    [Fact]
    public void EventFlagAndWorkerPreconditions_AWrongTapTellsAStoryInstead()
    {
        ToStudio(eventIdx: 12);       // event 13 wants worker 1 and worker 1's own story heard before
        // The computer is not the worker: its story only.
        Run("click OtherInputs/Computer_01_Input", "wait 1");
        Assert.Contains("The computer is off.", GamePlayer.Screen());
        PlayTalk();
        Assert.Equal(12, Info.lastquanoRexEventIdx);
        // Worker 1 without its story heard: the story is told and counted, the event waits.
        Run("click valvatecWorkerInputs/valvatecWorker_01_Input", "wait 1");
        PlayTalk();
        Assert.Equal(12, Info.lastquanoRexEventIdx);
        Assert.Equal(1, Flag(309003));
        // Now both hold.
        Run("click valvatecWorkerInputs/valvatecWorker_01_Input", "wait 1");
        PlayTalk();
        Assert.Equal(13, Info.lastquanoRexEventIdx);
        Assert.True(Lit(308013));
    }

    [Fact]
    public void DoorAndComputerPreconditions_OnlyTheirObjectMovesTheStoryOn()
    {
        ToStudio(eventIdx: 4);        // event 5 wants the stairs door (Door_02)
        Run("click valvatecWorkerInputs/valvatecWorker_01_Input", "wait 1");
        PlayTalk();
        Run("click OtherInputs/Door_03_Input", "wait 10");
        Assert.Equal(2, Studio.CurFloor);
        Assert.Equal(4, Info.lastquanoRexEventIdx);
        Run("click OtherInputs/Door_02_Input", "wait 1");
        PlayTalk();
        Assert.Equal(5, Info.lastquanoRexEventIdx);

        // Events 6 to 9 are worker 1's; event 10 wants the computer: a door only changes floor.
        for (int i = 0; i < 4; i++)
        {
            Run("click valvatecWorkerInputs/valvatecWorker_01_Input", "wait 1");
            PlayTalk();
        }
        Assert.Equal(9, Info.lastquanoRexEventIdx);
        Run("click OtherInputs/Door_02_Input", "wait 10");
        Assert.Equal(9, Info.lastquanoRexEventIdx);
        Run("click OtherInputs/Computer_01_Input", "wait 1");
        PlayTalk();
        Assert.Equal(10, Info.lastquanoRexEventIdx);
    }
}
