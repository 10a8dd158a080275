using Xunit;

public class PlayerTests : World
{
    [Fact]
    public void FromTheLogoToTheBattleWhereATapDamagesTheEnemy()
    {
        string shown = NewGameToBattle();
        Assert.Contains("scene: MainLogo", shown);
        Assert.Contains("scene: MainSignIn", shown);
        Assert.Contains("scene: MainBattle", shown);
        var before = BattleManager.Instance.Enemy.HP;
        Run("click UI Root/SummonLaunchController/MainInput");
        Assert.True(BattleManager.Instance.Enemy.HP < before);
        Assert.Contains("HitLabel", GamePlayer.Screen());
    }
}
