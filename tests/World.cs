using System;
using System.IO;
using System.Text;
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
        EngineHost.Reset();
    }

    /// <summary>Carries out the player's commands in order; returns all they printed.</summary>
    protected static string Run(params string[] commands)
    {
        var sb = new StringBuilder();
        foreach (var c in commands) sb.Append(GamePlayer.Execute(c));
        return sb.ToString();
    }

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
}
