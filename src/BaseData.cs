/// <summary>
/// Table names. Each name is both the file under Resources/Data and the key DataManager_Super
/// stores the rows under; a row class is the name with "base" in front.
/// </summary>
public enum E_DataName
{
    Npc,
    buhoEvent,
    buhoScript,
    buhoPrecondition,
    buhoGameReward,
    buhoStory,
    Talent,
    TalentUpgrade,
    WorldBoss,
    WorldBossReward,
    SummonUpgrade,
    GnomeReward,
    Achievement,
    AchievementContent,
    Skill,
    SkillValue,
    SkillKind,
    DailyMission,
    DailySave,
    Character,
    StoryTW,
    StoryJP,
    StoryEN,
    Event,
    Journey,
    Instance,
    InstanceZone,
    AnimTalk,
    Parameter,
    TutorialEvents,
    JourneyPrecondition,
    TotalSave,
    Scene,
    SceneMonster,
    GoldShop,
    PartnerUpgrade,
    ParameterGold,
    RebirthEventReward
}

/// <summary>
/// kind: 1 hero, 2 partner, 3 summon, 4 monster or other. name holds language keys, pic the
/// CHPic folder, file and skin, skeleton the Spine folder, file and skins.
/// </summary>
public class baseNpc
{
    public int id;
    public int kind;
    public string[] name;
    public string info;
    public string[] pic;
    public string[] skeleton;
    public string icon_sprite;
    public int death_per;
}

/// <summary>
/// kind: 1 hero, 2 partner, 3 summon.
/// </summary>
public class baseCharacter
{
    public int id;
    public int kind;
    public int npc_id;
    public int instance_id;
    public int journey_id;
    public string[] name;
    public int[] skill_id;
    public string ui_pic;
    public string logo_pic;
    public string bg_color;
    public float site_x;
    public float site_y;
    public float spine_x;
    public float spine_y;
    public float talk_spine_x;
    public float talk_spine_y;
    public int talk_spine_flip;
    public int upgrade_table;
}

public class baseSkill
{
    public int id;
    public string title;
    public string content;
    public string icon_sprite;
    public int skill_value_id;
    public int skill_value_amount;
}

public class baseSkillValue
{
    public int id;
}

public class baseSkillKind
{
    public int id;
}

public class baseTalent
{
    public int id;
}

public class baseTalentUpgrade
{
    public int id;
    public int skillType;
    public float param;
}

public class basePartnerUpgrade
{
    public int hero;
    public int level;
    public int level_req;
    public int skillType;
    public float param;
}

/// <summary>
/// id is the summon's upgrade_table; one row per skill level.
/// </summary>
public class baseSummonUpgrade
{
    public int id;
    public int level;
    public int skillType;
    public float param;
    public int duration_s;
    public int duration_a;
    public int duration_b;
    public int duration_c;
    public int cost_base_km;
}

public class baseAchievement
{
    public int id;
    public int AchievementContent_id;
    public string title;
    public string content;
    public string icon_sprite;
}

/// <summary>
/// One reward tier: count × 1000^unit to reach, reward_count gold paid.
/// </summary>
public class baseAchievementContent
{
    public int id;
    public float count;
    public int unit;
    public int reward_count;
}

/// <summary>
/// One row per AchieveEnum member, in its order.
/// </summary>
public class baseTotalSave
{
    public int achievement_id;
}

/// <summary>
/// story_id is the story the journey plays (0: none).
/// </summary>
public class baseJourney
{
    public int id;
    public int[] precondition;
    public string title;
    public string icon_sprite;
    public int story_id;
}

public class baseJourneyPrecondition
{
    public int id;
    public int kind;
    public int[] value;
    public string content;
}

/// <summary>
/// The journey id plays at km in story round story_round; timing 0 before the battle there
/// (E_StoryTiming.BeforeBattle), 1 after it.
/// </summary>
public class baseEvent
{
    public int id;
    public int story_round;
    public int km;
    public int timing;
}

/// <summary>
/// Rows sharing an id form one story; type 0 small talk, 1 big talk, 2 CG, 3 animated talk.
/// </summary>
public class baseStoryTW
{
    public int id;
    public int type;
    public int BGM;
    public int side_1;
    public int npc_id_1;
    public int npc_id_2;
    public int appear_all;
    public int expression;
    public int anim_talk_id;
    public int anim_talk_index;
    public string content;
}

public class baseStoryJP
{
    public int id;
    public int type;
    public int BGM;
    public int side_1;
    public int npc_id_1;
    public int npc_id_2;
    public int appear_all;
    public int expression;
    public int anim_talk_id;
    public int anim_talk_index;
    public string content;
}

public class baseStoryEN
{
    public int id;
    public int type;
    public int BGM;
    public int side_1;
    public int npc_id_1;
    public int npc_id_2;
    public int appear_all;
    public int expression;
    public int anim_talk_id;
    public int anim_talk_index;
    public string content;
}

public class baseAnimTalk
{
    public int id;
    public int index;
    public int npc_id;
    public int status;
    public int initial_face;
    public int is_move;
    public int start_point;
    public int target_point;
    public float move_delay;
    public float move_duration;
    public string move_anim;
    public int move_anim_loop;
    public int move_face;
    public float main_anim_delay;
    public float main_anim_duration;
    public string main_anim;
    public int main_anim_loop;
    public int main_anim_face;
    public int move_roll_bg;
}

public class baseScene
{
    public int id;
    public string bg_id;
    public string name_start;
}

/// <summary>
/// The monsters met in scene id, and its boss.
/// </summary>
public class baseSceneMonster
{
    public int id;
    public int[] npc_id;
    public int boss_id;
}

public class baseInstance
{
    public int id;
    public int zone_id;
}

/// <summary>
/// One wave of an instance zone; the last row of a zone is its boss.
/// </summary>
public class baseInstanceZone
{
    public int id;
    public int npc_id;
}

public class baseGoldShop
{
    public int skill_id;
    public int price;
    public string title;
    public string content;
}

public class baseParameter
{
    public string parameterName;
    public float parameter;
}

public class baseParameterGold
{
    public string parameterName;
    public int parameter;
}

public class baseTutorialEvents
{
    public int id;
    public int step;
    public string eventName;
    public string content;
    public string targetPath;
    public string UnlockFunction;
    public int isStaying;
    public int layer;
    public int[] nextInput;
    public int indicateType;
    public int needFingerAnim;
    public int needDialogAnim;
    public int needSpAnim;
    public int textWidth;
    public float fingerPos_x;
    public float fingerPos_y;
    public float fingerRot_z;
    public float dialogPos_x;
    public float dialogPos_y;
}

public class baseWorldBoss
{
    public int id;
}

public class baseWorldBossReward
{
    public int id;
}

public class baseGnomeReward
{
    public int id;
}

public class baseDailyMission
{
    public int id;
}

public class baseDailySave
{
    public int id;
}

public class baseRebirthEventReward
{
    public int id;
}

public class baseHelloValvatec
{
    public int id;
}

public class baseInstancePrecondition
{
    public int id;
}

public class baseMonsterLevel
{
    public int id;
}

public class basePrecondition
{
    public int id;
}

/// <summary>
/// Studio events: ids below 309000 are the main story, 309001-319999 repeatable talks.
/// </summary>
public class basebuhoEvent
{
    public int id;
    public string title;
    public string time;
    public int story_id;
    public int[] precondition;
    public int[] status_flag;
}

public class basebuhoScript
{
    public int id;
    public int index;
    public int npc_id;
    public int status;
    public int initial_face;
    public int is_move;
    public int start_point;
    public int target_point;
    public float move_delay;
    public float move_duration;
    public string move_anim;
    public int move_anim_loop;
    public int move_face;
    public float main_anim_delay;
    public float main_anim_duration;
    public string main_anim;
    public int main_anim_loop;
    public int main_anim_face;
}

public class basebuhoStory
{
    public int id;
    public int script_id;
    public int talk_index;
    public int cam_focus_index;
    public string content;
    public string content_en;
    public string content_jp;
}

public class basebuhoPrecondition
{
    public int id;
    public int kind;
    public int value;
}

/// <summary>
/// One record tier of the studio mini-game id: reaching score pays goldReward.
/// </summary>
public class basebuhoGameReward
{
    public int id;
    public int score;
    public int goldReward;
}
