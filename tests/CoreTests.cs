/*
 * Checks two startup services: values written to MainCache and saved with SaveJson survive
 * EngineHost.Quit and Reset, and a new instance's LoadJson reads them back. DataManager_Super,
 * once added to a GameObject and stepped one frame, reports IsInit with its tables filled.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests : World
{
    [Fact]
    public void MainCacheKeepsValuesInPlayerPrefsAcrossARestart()
    {
        var cache = new MainCache();
        cache.LoadJson();
        Assert.False(cache.HasKey("CurLang"));
        cache.SetInt("CurLang", 2);
        cache.SetString("OfflineTime", "x");
        cache.SaveJson();
        EngineHost.Quit();

        EngineHost.Reset();
        var again = new MainCache();
        again.LoadJson();
        Assert.Equal(2, again.GetInt("CurLang"));
        Assert.Equal("x", again.GetString("OfflineTime"));
        // A key that was never set reads back as 0.
        Assert.Equal(0, again.GetInt("Missing"));
    }

    [Fact]
    public void DataManagerLoadsEveryShippedTable()
    {
        var go = new GameObject("GameManager");
        var data = go.AddComponent<DataManager_Super>();
        EngineHost.Step();
        Assert.True(data.IsInit);
        Assert.Equal(140000, data.GetGameDataByID<baseCharacter>(140000).id);
        Assert.NotEmpty(data.GetGameData<baseParameter>());
        Assert.NotEmpty(data.GetGameData<basebuhoEvent>());
        Assert.NotEmpty(data.GetGameData<basebuhoStory>());
    }
}
