/*
 * Each test plays the game through the GamePlayer command strings of World (wait, click, call,
 * screen) and then checks three things: the text on screen, the player's save in PlayerSave, and
 * the FirebaseDatabase.json file in DataDir, which the game reads and writes as its cloud
 * database. A test that writes that file first decides what the game will find in it, such as a
 * cloud save or a list of gift codes. Signed-in tests start with SignedInToBattle and guest tests
 * with NewGameToBattle. The settings buttons then open cloud save (Obj8), cloud load (Obj9) or the
 * credits (Obj5).
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Cloud save and load, serial numbers, credits and the studio entrance, from the settings form.</summary>
public class CloudJobsTests : World
{
    /// <summary>
    /// This is the label under the gift-code field, and Redeem returns its text.
    /// </summary>
    const string Tip = "PopUI Root/MsgUI/SettingUI/SerialNumber/Tip";

    // A first launch signed in with Google (no cloud save yet), tap to start, the opening played out; in battle.
    static string SignedInToBattle()
    {
        // Signing in through the Google button gives the player the account key under which the
        // later tests expect their save and used codes in the database.
        return GamePlayer.Boot() + Run("wait 4", "click UI Root/TapStart/NewPlayerPanel/Btn_Google", "wait 10",
            "click UI Root/TapStart/TapInput", "wait 40");
    }

    // The settings form, then one of its buttons.
    static string Settings(string button)
    {
        // The form is opened first because CheckBtn acts on it, and the button name chooses the
        // action. The string returned is the combined output of the commands, which the callers
        // add to the output of "screen".
        return Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2", "call SettingUI CheckBtn " + button, "wait 2");
    }

    // A gift code typed into the settings' field and sent with its button; what the field's tip then says.
    static string Redeem(string code)
    {
        // The code is put straight into the UIInput's value instead of being typed, and the tip is
        // read only after the six-step wait that follows the button click.
        Run("call UIInput set_value " + code, "click PopUI Root/MsgUI/SettingUI/SerialNumber/Btn", "wait 6");
        return GamePlayer.Find(Tip).GetComponent<UILabel>().text;
    }

    void WriteDatabase(string json) => File.WriteAllText(Path.Combine(DataDir, "FirebaseDatabase.json"), json);

    string Database => File.ReadAllText(Path.Combine(DataDir, "FirebaseDatabase.json"));

    [Fact]
    public void CloudSaveFromTheSettingsUploadsTheSave()
    {
        SignedInToBattle();
        Assert.Contains("Save your game to the cloud?", Settings("Obj8") + Run("screen"));
        string shown = Run("call Msg_CloudSave Comfirm", "wait 3", "screen");
        Assert.Contains("Game Saved To Cloud!", shown);
        // The upload sits under Save041 and then the player's account key. Decoding it with
        // BinaryToObject must give the same gold as the local save and a LastCloudSaveTime set
        // within the last minute.
        string saved = (string)Newtonsoft.Json.Linq.JObject.Parse(Database)["Save041"]["local-player@localhost"];
        var info = (PlayerInfo)valvatecCryptography.BinaryToObject(saved);
        Assert.Equal(PlayerSave.Instance.Info.gold, info.gold);
        Assert.True(DateTime.Now - info.LastCloudSaveTime < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void CloudLoadPreviewsTheCloudSaveAndConfirmingReplacesTheLocalOne()
    {
        SignedInToBattle();
        // Passing the save through ObjectToBinary and then BinaryToObject gives a separate copy,
        // so changing cloud leaves the local save as it is.
        var cloud = (PlayerInfo)valvatecCryptography.BinaryToObject(valvatecCryptography.ObjectToBinary(PlayerSave.Instance.Info));
        cloud.gold = 4321;
        cloud.miles = 2.3f;
        // The preview's "2.3 / 3 km" line comes from miles (2.3) shown against this achievement
        // value (3).
        cloud.achieve[(int)AchieveEnum.FarestMiles].val = new SuperBigNum(3f, 0);      // as AddMiles feeds it
        WriteDatabase("{\"Save041\":{\"local-player@localhost\":\"" + valvatecCryptography.ObjectToBinary(cloud) + "\"}}");
        string shown = Settings("Obj9") + Run("wait 3", "screen");
        Assert.Contains("Msg_CloudLoad/SubDescription (2): 4321", shown);
        Assert.Contains("Msg_CloudLoad/SubDescription (4): 2.3 / 3 km", shown);
        Assert.Contains("Msg_CloudLoad/Description (3): Talent points:", shown);
        // The preview alone leaves the local gold at its starting 300. Only the confirmation below
        // replaces the save and reloads MainBattle.
        Assert.Equal(300, PlayerSave.Instance.Info.gold);
        shown = Run("call Msg_CloudLoad Comfirm", "wait 5", "screen");
        Assert.Contains("scene: MainBattle", shown);
        Assert.Equal(4321, PlayerSave.Instance.Info.gold);
    }

    [Fact]
    public void CloudLoadWithNoCloudSaveSaysSoAndKeepsTheLocalSave()
    {
        SignedInToBattle();
        // No database file has been written here, so there is no cloud save to find.
        string shown = Settings("Obj9") + Run("wait 1", "screen");
        Assert.Contains("No Save Data Can Load!", shown);
        Assert.Null(GamePlayer.Find("PopUI Root/MsgUI/Msg_CloudLoad"));
        Assert.Equal(300, PlayerSave.Instance.Info.gold);
    }

    [Fact]
    public void AGuestIsAskedToSignInForCloudSaveLoadAndGiftCodes()
    {
        NewGameToBattle();
        Assert.Contains("Msg_ChkInternet/Str: Sign in to save your game in the cloud.", Settings("Obj8") + Run("screen"));
        Assert.Null(GamePlayer.Find("PopUI Root/MsgUI/Msg_CloudSave"));
        Run("click Border Root/Msg_ChkInternet/Check", "call UIManager CloseAllForm", "wait 2");
        Assert.Contains("Msg_ChkInternet/Str: Sign in to save your game in the cloud.", Settings("Obj9") + Run("screen"));
        Run("click Border Root/Msg_ChkInternet/Check", "call UIManager CloseAllForm", "wait 2");
        // Neither of the guest's attempts wrote the database file.
        Assert.False(File.Exists(Path.Combine(DataDir, "FirebaseDatabase.json")));
        WriteDatabase("{\"SerialNumber\":{\"Gold\":{\"List\":{\"G00000000001\":500}}}}");
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2");
        Assert.Equal("Sign in to use gift codes.", Redeem("G00000000001"));
        Assert.Equal(300, PlayerSave.Instance.Info.gold);
        // The guest's code is neither paid nor recorded as used in ListCheck.
        Assert.DoesNotContain("ListCheck", Database);
    }

    [Fact]
    public void AGoldCodeFromTheDatabasePaysItsGold()
    {
        SignedInToBattle();
        WriteDatabase("{\"SerialNumber\":{\"Gold\":{\"List\":{\"G00000000001\":500}}}}");
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2");
        // A lower-case code still pays. The gold goes from 300 to 800, and the code is recorded in
        // upper case under the player's key. A cloud save follows a few steps later.
        Assert.Equal("You got 500!", Redeem("g00000000001"));
        Assert.Equal(800, PlayerSave.Instance.Info.gold);
        Assert.Contains("\"G00000000001\": \"local-player@localhost\"", Database);
        Run("wait 3");
        Assert.Contains("Save041", Database);
    }

    [Fact]
    public void CrystalAndFundraisingCodesPayCrystalsAndTheHeroSkinThenGoldOnceTheSkinIsOwned()
    {
        SignedInToBattle();
        WriteDatabase("{\"SerialNumber\":{\"Crystal\":{\"List\":{\"C00000000001\":{\"MinUnit\":0,\"Value\":250}}},"
            + "\"Fundraising\":{\"List\":{\"F00000000001\":1,\"F00000000002\":1}}}}");
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2");
        // A crystal code pays Exp, shown to two decimals (250.00).
        Assert.Equal("You got 250.00!", Redeem("C00000000001"));
        Run("wait 3");
        Assert.Equal("250.00", PlayerSave.Instance.Info.Exp.ToString(2));
        // The first fundraising code unlocks skin 1 and sets curHeroSkin to 2.
        Assert.Equal("You got Fundraiser Look!", Redeem("F00000000001"));
        Assert.True(PlayerSave.Instance.Info.heroSkinUnlock[1]);
        Assert.Equal(2, PlayerSave.Instance.Info.curHeroSkin);
        // Once the skin is owned, a second fundraising code pays 300 gold instead, which brings
        // the gold from 300 to 600.
        Assert.Equal("You got 300!", Redeem("F00000000002"));
        Assert.Equal(600, PlayerSave.Instance.Info.gold);
    }

    [Fact]
    public void UsedUnknownAndMalformedCodesGetTheGamesMessagesAndPayNothing()
    {
        SignedInToBattle();
        WriteDatabase("{\"SerialNumber\":{\"Gold\":{\"List\":{\"G00000000001\":500},\"ListCheck\":{\"G00000000001\":\"someone\"}},"
            + "\"Fundraising\":{\"List\":{}}}}");
        Run("call UIManager AppearFormByClick SettingUI OnlyAppear", "wait 2");
        // The code is already in ListCheck, so it is refused. The next two codes have a valid form
        // but are missing from their List, which gives the error message. The last two have an
        // unknown letter or too few characters, so they are not valid.
        Assert.Equal("This code was already used.", Redeem("G00000000001"));
        Assert.Equal("Error, Can Not Set Your Gift.", Redeem("G00000000009"));
        Assert.Equal("Error, Can Not Set Your Gift.", Redeem("F00000000009"));
        Assert.Equal("This code is not valid.", Redeem("X00000000001"));
        Assert.Equal("This code is not valid.", Redeem("G0001"));
        Assert.Equal(300, PlayerSave.Instance.Info.gold);
        Assert.False(PlayerSave.Instance.Info.heroSkinUnlock[1]);
        // The refused code's existing ListCheck entry is left unchanged.
        Assert.Contains("\"G00000000001\": \"someone\"", Database);
    }

    [Fact]
    public void CreditsOpenFromTheSettingsAndTheirLinkOpensTheStudioSite()
    {
        NewGameToBattle();
        Assert.Contains("Msg_Credit/CreditsLabel: Credits", Settings("Obj5") + Run("screen"));
        // A new game shows the credits without the studio entrance.
        Assert.Null(GamePlayer.Find("PopUI Root/MsgUI/Msg_Credit/EnterStudio"));
        // The link is read from the game's log, and opening it also closes the credits form.
        Assert.Contains("OpenURL: https://studio.example/", Logged("call Msg_Credit OpenUrl", "wait 2"));
        Assert.Null(GamePlayer.Find("PopUI Root/MsgUI/Msg_Credit"));
    }

    [Fact]
    public void FromStoryRoundFourTheCreditsLeadIntoTheStudio()
    {
        StartFrom(4, 10f);
        Settings("Obj5");
        // From story round four the credits include the studio entrance.
        Assert.NotNull(GamePlayer.Find("PopUI Root/MsgUI/Msg_Credit/EnterStudio"));
        // The input enables the entrance panel's collider, and a click on the panel itself
        // disables it again. A second input followed by a click on its CheckBtn loads the
        // Mainbuho2 scene.
        Run("call Msg_Credit OnValvatecInput", "wait 1");
        Assert.True(GamePlayer.Find("Msg_Credit/Msg_EnterStudio").GetComponent<BoxCollider>().enabled);
        Run("call Msg_Credit CheckEnterStudio \"PopUI Root/MsgUI/Msg_Credit/Msg_EnterStudio\"", "wait 1");
        Assert.False(GamePlayer.Find("Msg_Credit/Msg_EnterStudio").GetComponent<BoxCollider>().enabled);
        Run("call Msg_Credit OnValvatecInput", "wait 1");
        Assert.Contains("scene: Mainbuho2", Run("call Msg_Credit CheckEnterStudio \"PopUI Root/MsgUI/Msg_Credit/Msg_EnterStudio/CheckBtn\"", "wait 4"));
    }

}
