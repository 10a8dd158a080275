using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The story rounds: each round's last km, its story and the credits into the next round with its opening, the
/// rebirth from round 2, and the ending of round 3 (J33, J36). The studio's way in and out: StudioJobsTests.
/// </summary>
public class StoryRoundsTests : World
{
    static PlayerInfo Info => PlayerSave.Instance.Info;

    [Fact]
    public void RoundOnesLastBossItsStoryAndTheCreditsStartRoundTwoWithItsOpeningWithoutPartnerTwo()
    {
        StartFrom(1, 499.9f);
        TapUntil(() => StoryTalking && Info.miles >= 500.1f);
        Assert.Contains("This is where the road ends", GamePlayer.Screen());
        TapUntil(() => !StoryTalking);
        Assert.True(PlayerSave.Instance.ContainsFlag(330002));
        Assert.True(Info.partnerInfo[2].isLeaveTeam);
        WaitFor("MainBattle");
        Assert.Equal(2, Info.storyRound);
        Assert.Equal(0f, Info.miles);
        Run("wait 3");
        Assert.True(StoryTalking);
        Assert.Contains("Here we go again!", GamePlayer.Screen());
        TapUntil(() => !StoryTalking);
        Assert.True(PlayerSave.Instance.ContainsFlag(310101));
        Assert.True(Info.partnerInfo[2].isLeaveTeam);
        Run("click UI Root/Side/Btn/Partner", "wait 1");
        Assert.True(Active("Partner01") && !Active("Partner02"));
    }

    [Fact]
    public void AQuitDuringTheCreditsRollsThemAgainAtTheNextStart()
    {
        StartFrom(1, 500.1f);       // round 1's last journey done, its credits not over
        Run("wait 10");
        Assert.Equal((2, 0f), (Info.storyRound, Info.miles));
    }

    // J33
    [Fact]
    public void InRoundTwoAtLevel300TheRebirthFormRebirthsAndPartnerTwoStaysAway()
    {
        StartFrom(2, 120f, lv: 300);
        int gold = Info.gold;
        Run("call UIManager AppearFormByClick Msg_RebirthInfoUI OnlyAppear", "wait 2");
        string shown = GamePlayer.Screen();
        Assert.Contains("Msg_RebirthInfoUI/HeroGet_N: 300", shown);
        Assert.Contains("Msg_RebirthInfoUI/TotalGet_N: 301", shown);      // one more for the rebirth before
        Assert.Contains("scene: MainBattle", Run("call Msg_RebirthInfoUI CheckBtn", "wait 8"));
        Assert.Equal(301, Info.talentPoint);
        Assert.Equal((1, 0f, 3, 2), (Info.lv, Info.miles, Info.round, Info.storyRound));
        Assert.Equal(gold, Info.gold);
        Assert.True(Info.partnerInfo[2].isLeaveTeam);
        Assert.False(StoryTalking);
    }

    [Fact]
    public void RoundTwosLastBossLeadsToRoundThree()
    {
        StartFrom(2, 799.9f);
        TapUntil(() => PlayerSave.Instance.ContainsFlag(310117));
        WaitFor("MainBattle");
        Assert.Equal(3, Info.storyRound);
        Run("wait 3");
        Assert.Contains("One more time!", GamePlayer.Screen());
    }

    // J36
    [Fact]
    public void RoundThreesLastEventStopsTheMilesUntilTheEndingWhichOpensTheEndOfStoryPanel()
    {
        StartFrom(3, 999.9f);
        TapUntil(() => StoryTalking && Info.miles == 1000f);
        Assert.Contains("The last road lies ahead.", GamePlayer.Screen());
        TapUntil(() => PlayerSave.Instance.ContainsFlag(310215));
        // The boss comes back at the same km, and its fall brings the ending.
        TapUntil(() => BattleManager.Instance.isEnding && StoryTalking);
        Assert.Equal(1000f, Info.miles);
        Assert.Contains("Msg_GameEnding/Description: Thank you for playing!", Run("wait 10", "screen"));
        Assert.True(Active("Msg_GameEnding/ExitBtn"));
        Assert.Contains("OpenURL: https://www.facebook.com/", Logged("call Msg_GameEnding OpenUrl", "wait 2"));
        // Past the last km the credits start round 4.
        TapUntil(() => Info.miles > 1000f);
        WaitFor("MainBattle");
        Assert.Equal(4, Info.storyRound);
    }
}
