using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine world with its own save folder (the engine is one world, so tests run one at a time).</summary>
public abstract class World
{
    protected readonly string DataDir;

    protected World()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Environment.SetEnvironmentVariable("GAME_SYSTEM_LANGUAGE", null);
        FreshStatics();
        EngineHost.Reset();
    }

    static List<(FieldInfo field, object value)> statics;

    /// <summary>
    /// The game's static fields as a new process has them (the tests share one process): each value, string or
    /// reference that starts out null goes back to its first value; objects made by an initializer are kept.
    /// </summary>
    static void FreshStatics()
    {
        if (statics == null)
        {
            statics = new List<(FieldInfo, object)>();
            foreach (var type in typeof(MainManager).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition) continue;
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    object v = f.GetValue(null);
                    if (v == null || v is string || f.FieldType.IsValueType) statics.Add((f, v));
                }
            }
        }
        foreach (var (field, value) in statics) field.SetValue(null, value);
    }

    /// <summary>Carries out the player's commands in order; returns all they printed.</summary>
    protected static string Run(params string[] commands)
    {
        var sb = new StringBuilder();
        foreach (var c in commands) sb.Append(GamePlayer.Execute(c));
        return sb.ToString();
    }

    /// <summary>Carries out the commands; returns what the game logged meanwhile (the stand-ins report there).</summary>
    protected static string Logged(params string[] commands)
    {
        var old = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try { Run(commands); }
        finally { Console.SetError(old); }
        return log.ToString();
    }

    protected static bool Active(string path) => GamePlayer.Find(path) != null;

    /// <summary>A first launch from the logo: guest sign-in, tap to start, the opening story played out; in battle.</summary>
    protected static string NewGameToBattle()
    {
        return GamePlayer.Boot() + Run("wait 4", "click UI Root/TapStart/NewPlayerPanel/Btn_Guest", "wait 1",
            "click UI Root/Msg_ChkInternet/LftTxtBg", "wait 3", "click UI Root/TapStart/TapInput", "wait 35");
    }

    /// <summary>A later launch that finds the save: tap to start, in battle.</summary>
    protected static string ResumeToBattle()
    {
        return GamePlayer.Boot() + Run("wait 5", "click UI Root/TapStart/TapInput", "wait 5");
    }

    // A save as play leaves it at a round's last km: a first launch played into the battle, then the run at that km
    // (the journeys before it done, a hero strong enough for its boss, the studio story at its event), written by the
    // game's own save on quitting; then the next start from it.
    protected static void StartFrom(int storyRound, float miles, int studioIdx = 0, int lv = 3000, TimeSpan away = default)
    {
        NewGameToBattle();
        foreach (var e in DataManager_Super.Instance.GetGameData<baseEvent>().Where(e => e.story_round < storyRound || e.story_round == storyRound && e.km < miles))
        {
            PlayerSave.Instance.AddFlag(e.id);
            PlayerSave.Instance.AddFlag(DataManager_Super.Instance.GetGameDataByID<baseJourney>(e.id).story_id);
        }
        PlayerInfo info = PlayerSave.Instance.Info;
        info.storyRound = info.round = storyRound;
        info.miles = miles;
        info.lv = lv;
        info.enemyId = 0;
        info.lastquanoRexEventIdx = studioIdx;
        if (studioIdx > 0) info.lastbuhoStatus = DataManager_Super.Instance.GetGameData<basebuhoEvent>()[0].status_flag;
        Run("quit");
        if (away > TimeSpan.Zero) ClosedFor(away);
        ResumeToBattle();
        // The crystals earned while away, when a second passed, are collected first.
        if (BattleManager.Instance.OfflineResourcesWaiting) Run("call UIGameManager GetOfflineResources", "wait 5");
    }

    // The clock moves on while the game is closed: the time it was closed at, as the game stored it, lies back.
    protected static void ClosedFor(TimeSpan away)
    {
        string file = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "PlayerPrefs.json");
        var prefs = JObject.Parse(File.ReadAllText(file));
        var cache = JObject.Parse((string)prefs["MainCache"]);
        cache["OfflineTime"] = (DateTime.Now - away).ToString();
        prefs["MainCache"] = cache.ToString();
        File.WriteAllText(file, prefs.ToString());
    }

    // Taps the battle until the condition holds (a story's taps go to its own input).
    protected static void TapUntil(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
            Run(StoryTalking ? "click UI Root/StoryController/StoryInput" : "click UI Root/BattleInput", "wait 0.1");
        Assert.True(done());
    }

    protected static bool StoryTalking => BattleManager.Instance != null && BattleManager.Instance.StoryController.IsTalking;

    protected static string WaitFor(string scene, int seconds = 30)
    {
        string shown = "";
        for (int i = 0; i < seconds && !shown.Contains("scene: " + scene); i++) shown += Run("wait 1");
        Assert.Contains("scene: " + scene, shown);
        return shown;
    }
}
