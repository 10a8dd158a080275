/// <summary>
/// Summon types. The eight summons are 1..8 in SummonLaunchController.TargetSummon's order, since
/// QMr and SummonLaunchController index their arrays with (int)type - 1.
/// </summary>
public enum E_SummonType
{
    None = 0,
    Cat = 1,
    Pig = 2,
    Dodo = 3,
    Dog = 4,
    Bird = 5,
    Bear = 6,
    Ape = 7,
    Cat2 = 8
}

/// <summary>
/// Indexes MainInfo.SceneNames; the value is also saved as PlayerInfo.lastSceneIdx.
/// </summary>
public enum E_Scene
{
    None = 0,
    SignIn = 1,
    Battle = 2,
    Logo = 3,
    quanoRex = 4
}

/// <summary>
/// Saved as the "CurLang" int; the lower-case name is the language column key.
/// </summary>
public enum E_Lang
{
    Null = 0,
    TW = 1,
    EN = 2,
    JP = 3
}

/// <summary>
/// Indexes MainInfo's BGM names. A story row's BGM value k plays (eBGM)(k - 1), so 0 there is None.
/// </summary>
public enum eBGM
{
    None = -1,
    SignIn = 0,
    OP = 1,
    MainTheme = 2,
    Belum = 3,
    Dead = 4,
    Partner_01 = 5,
    Partner_02 = 6,
    Partner_03 = 7,
    Partner_04 = 8,
    Partner_05 = 9,
    Partner_06 = 10,
    Partner_07 = 11,
    Partner_08 = 12,
    quanoRex = 13,
    NormalCredits = 14,
    StudioCredits = 15,
    Dead_Long = 16,
    Partner_01_2 = 17,
    ED_Part1 = 18
}

public enum eBGMLoadMode
{
    OneTimeLoading,
    BatchLoading
}

/// <summary>
/// Row index of the TotalSave table (PlayerInfo.achieve); the values up to StopWatch are also the rows
/// of the Achievement table shown in AchieveUI.
/// </summary>
public enum AchieveEnum
{
    TotalHeroLv = 0,
    Click = 1,
    FarestMiles = 2,
    MonsterKill = 3,
    BossKill = 4,
    Rebirth = 5,
    SummonCall = 6,
    Gnome = 7,
    Crystal = 8,
    TalentPoint = 9,
    PartnerLv = 10,
    SummonLv = 11,
    WeakPointKill = 12,
    StopWatch = 13,
    Rating = 14,
    Miles = 15,
    Distance = FarestMiles,
    BecomeDeveloper = 17
}

/// <summary>
/// A story row's type + 1.
/// </summary>
public enum E_StoryType
{
    None = 0,
    SmallTalk = 1,
    BigTalk = 2,
    CG = 3,
    AnimTalk = 4
}

/// <summary>
/// A story row's side_1 code.
/// </summary>
public enum E_TalkSide
{
    None = 0,
    Normal = 1,
    Left = 2,
    Right = 3
}

/// <summary>
/// The skillType codes of the TalentUpgrade, PartnerUpgrade and SummonUpgrade tables. The summon
/// codes are the ones SummonInfoUI displays: 11 "x", 29-32, 34 and 99 "+", 33 "-" (34 is Bird's,
/// which only borrows another summon's effect).
/// </summary>
public enum E_SkillType
{
    None = 0,
    AllDamage = 1,
    AllDamageUp_byShopSkill = 2,
    AllPartnerAttackSpeed = 3,
    AllPartnerAttackSpeed_byGoblin = 4,
    AllPartnerDamage_byHero = 5,
    ClickBossDamage = 6,
    ClickCriticalChance = 7,
    ClickCriticalChance_byGoblin = 8,
    ClickCriticalDamage_byHero = 9,
    ClickDamage_byComboBonus = 10,
    MultiplyHeroDamage = 11,
    ClickDamage_byGoblin = 12,
    ClickDamage_byHero = 13,
    DoubleCrystalChance = 14,
    DoubleGoblinChance = 15,
    GemCrystalFall_byHero = 16,
    GemCrystalFall_byPartner = 17,
    HeroAttackCombo = 18,
    MonsterCrystalFall_ByEacaping = 19,
    MonsterCrystalFall_byHero = 20,
    MonsterCrystalFall_byParnter = 21,
    OfflineCrystalFall = 22,
    PartnerRecoverTimeReduce = 23,
    SelfPartnerDamage = 24,
    StarFallChance = 25,
    StarFallDamage_byHero = 26,
    SummonCDTimeReduce = 27,
    SummonCDTimeReduceByClick = 28,
    ClickCriticalChance_bySummon = 29,
    ClickDamage_bySummon = 30,
    StarFallChance_bySummon = 31,
    AllPartnerDamage_bySummon = 32,
    PartnerInvincible = 33,
    SummonEffectDuration = 35,
    Cat2Cute = 99
}

/// <summary>
/// The story id of each CG story.
/// </summary>
public enum E_CGCut
{
    OP = 310000,
    LenaDeath = 310001
}

/// <summary>
/// The value is the "kind" key of Character rows.
/// </summary>
public enum CharacterKind
{
    Partner = 2,
    Summon = 3
}

public static class GameDataEnum
{
    public enum CHARACTER_KIND
    {
        PARTNER = 2
    }

    public enum NPC_KIND
    {
        PARTNER = 2
    }
}

public static class EnumBaseSkill
{
    /// <summary>
    /// Skill.skill_value_amount codes; other codes show no unit.
    /// </summary>
    public enum skill_value_amount
    {
        SHOW_PERCENT = 1,
        SHOW_SECOND = 2
    }
}

/// <summary>
/// Flag ids a new player starts with; Normal_Story_Start is the first journey's id.
/// </summary>
public enum FlagType
{
    Normal_Story_Start = 300001
}

/// <summary>
/// The name of each form object (its BaseForm subclass) under UIManager.
/// </summary>
public enum FormType
{
    AchieveUI,
    IllustrationUI,
    IllustrationViewUI,
    Msg_CloudLoad,
    Msg_CloudSave,
    Msg_Count,
    Msg_Credit,
    Msg_GameEnding,
    Msg_GetAchieve,
    Msg_GoblinFoundUI,
    Msg_LoadingUI,
    Msg_PartnerLevelUI,
    Msg_PartnerResurrectUI,
    Msg_Present,
    Msg_RateUs,
    Msg_ScreenshotPreview,
    Msg_SetLang,
    Msg_TalkTomorrow,
    PartnerInfoUI,
    StoryReViewUI,
    SummonInfoUI
}

public enum AppearType
{
    OnlyAppear,
    CloseNowUI,
    CloseAllUI
}

public enum E_BattleType
{
    MainLevel,
    GemLevel,
    PartnerLevel,
    Resume
}

public enum E_GemType
{
    Small,
    Medium,
    Large
}

/// <summary>
/// Saved in PlayerInfo.
/// </summary>
public enum E_GrowthType
{
    Normal,
    Boss,
    Crystal
}

public enum E_HeroSkin
{
    Hero,
    Hero_Cat,
    Hero_Pig,
    Hero_Dodo,
    Hero_Dog,
    Hero_Bird,
    Hero_Bear,
    Hero_Ape,
    Hero_Cat2
}

public enum E_GameCenterAchievement
{
    ReachMiles,
    StoryCompletion,
    StudioEvent
}

public enum E_StoryTiming
{
    BeforeBattle,
    AfterBattle
}

/// <summary>
/// The name is the analytics event name.
/// </summary>
public enum E_AnalyticsType
{
    GameStart,
    BuyGold,
    ACHIEVEMENT,
    Cumulation
}

public enum GoblinReward
{
    AdGold,
    DirectlyGold,
    AdCrystal,
    DirectlyCrystal,
    AdBuff_ClickDmg,
    AdBuff_CriticalChance,
    AdBuff_AtkSpeed,
    AdBuff_StarFallChance,
    AdBuff_AutoClick,
    AdBuff_ComboMax
}

/// <summary>
/// The kind codes of the studio's Precondition table.
/// </summary>
public enum E_valvatecEventPrecondition
{
    CharacterIdx = 1,
    EventFlag = 2,
    DoorIdx = 3,
    Computer = 4
}

namespace Tutorial
{
    /// <summary>
    /// Saved as an int in the tutorial progress.
    /// </summary>
    public enum NotifyType
    {
        None = 0,
        StoryTeaching = 1
    }

    /// <summary>
    /// Indexes TutorialManager's roots: UI Root, PopUI Root, Border Root.
    /// </summary>
    public enum UILayer
    {
        UI = 0,
        PopUI = 1,
        Border = 2
    }

    public enum IndicateType
    {
        None,
        Finger,
        Dialog,
        Both
    }

    public enum InputType
    {
        NONE,
        PRESS,
        RELEASE,
        CLICK,
        DRAGOVER,
        DRAGOUT
    }
}
