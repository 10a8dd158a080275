/*
 * Defines one wrapper class per game data record type, each holding a single base record in a
 * private Info field that starts at its default. Only unitCharacter exposes its record: NewUnit
 * fetches a baseCharacter by ID from DataManager_Super, and its NpcInfo and Skills properties
 * follow IDs stored in that record to further lookups on every read. The character also carries
 * runtime state, namely a level, dead and locked flags and skill levels, which callers set
 * directly.
 */
using System.Collections.Generic;

/// <summary>
/// Like the other one-field wrappers below, the record is private and only initialised to its
/// default here.
/// </summary>
public class unitAchievement
{
    private baseAchievement Info = default(baseAchievement);
}

public class unitAchievementContent
{
    private baseAchievementContent Info = default(baseAchievementContent);
}

public class unitAnimTalk
{
    private baseAnimTalk Info = default(baseAnimTalk);
}

public class unitCharacter
{
    /// <summary>
    /// Stays at its default until NewUnit runs; BaseInfo, NpcInfo and Skills all read it, so
    /// NewUnit has to be called first.
    /// </summary>
    private baseCharacter Info = default(baseCharacter);

    public baseCharacter BaseInfo
    {
        get
        {
            return Info;
        }
    }

    public int Level { get; set; }
    public bool IsDead { get; set; }
    public bool IsLock { get; set; }
    /// <summary>
    /// Starts null, since nothing in this class creates the list.
    /// </summary>
    public List<int> SkillLv { get; set; }

    /// <summary>
    /// Replaces the record with the one DataManager_Super returns for _dataID; runtime state such
    /// as Level is left unchanged.
    /// </summary>
    public void NewUnit(int _dataID)
    {
        Info = DataManager_Super.Instance.GetGameDataByID<baseCharacter>(_dataID);
    }

    /// <summary>
    /// Looked up by the record's npc_id on every access; the result is not cached.
    /// </summary>
    public baseNpc NpcInfo
    {
        get
        {
            return DataManager_Super.Instance.GetGameDataByID<baseNpc>(Info.npc_id);
        }
    }

    /// <summary>
    /// Builds a new list on every read with one lookup per skill_id entry, in the same order; an
    /// empty skill_id gives an empty list, so read it once into a local before looping.
    /// </summary>
    public List<baseSkill> Skills
    {
        get
        {
            List<baseSkill> _skills = new List<baseSkill>();
            for (int i = 0; i < Info.skill_id.Length; i++)
            {
                _skills.Add(DataManager_Super.Instance.GetGameDataByID<baseSkill>(Info.skill_id[i]));
            }
            return _skills;
        }
    }
}

public class unitDailyMission
{
    private baseDailyMission Info = default(baseDailyMission);
}

public class unitDailySave
{
    private baseDailySave Info = default(baseDailySave);
}

public class unitEvent
{
    private baseEvent Info = default(baseEvent);
}

public class unitGnomeReward
{
    private baseGnomeReward Info = default(baseGnomeReward);
}

public class unitGoldShop
{
    private baseGoldShop Info = default(baseGoldShop);
}

public class unitHelloValvatec
{
    private baseHelloValvatec Info = default(baseHelloValvatec);
}

public class unitInstance
{
    private baseInstance Info = default(baseInstance);
}

public class unitInstancePrecondition
{
    private baseInstancePrecondition Info = default(baseInstancePrecondition);
}

public class unitInstanceZone
{
    private baseInstanceZone Info = default(baseInstanceZone);
}

public class unitJourney
{
    private baseJourney Info = default(baseJourney);
}

public class unitJourneyPrecondition
{
    private baseJourneyPrecondition Info = default(baseJourneyPrecondition);
}

public class unitMonsterLevel
{
    private baseMonsterLevel Info = default(baseMonsterLevel);
}

/// <summary>
/// unitNpc holds a baseNpc of its own, while unitCharacter reaches its NPC record through npc_id
/// instead.
/// </summary>
public class unitNpc
{
    private baseNpc Info = default(baseNpc);
}

public class unitParameter
{
    private baseParameter Info = default(baseParameter);
}

public class unitParameterGold
{
    private baseParameterGold Info = default(baseParameterGold);
}

public class unitPartnerUpgrade
{
    private basePartnerUpgrade Info = default(basePartnerUpgrade);
}

public class unitPrecondition
{
    private basePrecondition Info = default(basePrecondition);
}

public class unitRebirthEventReward
{
    private baseRebirthEventReward Info = default(baseRebirthEventReward);
}

public class unitScene
{
    private baseScene Info = default(baseScene);
}

public class unitSceneMonster
{
    private baseSceneMonster Info = default(baseSceneMonster);
}

/// <summary>
/// unitCharacter.Skills returns baseSkill records directly, not instances of this wrapper.
/// </summary>
public class unitSkill
{
    private baseSkill Info = default(baseSkill);
}

public class unitSkillKind
{
    private baseSkillKind Info = default(baseSkillKind);
}

public class unitSkillValue
{
    private baseSkillValue Info = default(baseSkillValue);
}

/// <summary>
/// The three story wrappers differ only in the record type they hold.
/// </summary>
public class unitStoryEN
{
    private baseStoryEN Info = default(baseStoryEN);
}

public class unitStoryJP
{
    private baseStoryJP Info = default(baseStoryJP);
}

public class unitStoryTW
{
    private baseStoryTW Info = default(baseStoryTW);
}

public class unitSummonUpgrade
{
    private baseSummonUpgrade Info = default(baseSummonUpgrade);
}

public class unitTalent
{
    private baseTalent Info = default(baseTalent);
}

public class unitTalentUpgrade
{
    private baseTalentUpgrade Info = default(baseTalentUpgrade);
}

public class unitTotalSave
{
    private baseTotalSave Info = default(baseTotalSave);
}

public class unitTutorialEvents
{
    private baseTutorialEvents Info = default(baseTutorialEvents);
}

public class unitWorldBoss
{
    private baseWorldBoss Info = default(baseWorldBoss);
}

public class unitWorldBossReward
{
    private baseWorldBossReward Info = default(baseWorldBossReward);
}

/// <summary>
/// The buho wrappers that follow keep the same single-field shape as the rest.
/// </summary>
public class unitbuhoGameReward
{
    private basebuhoGameReward Info = default(basebuhoGameReward);
}

public class unitbuhoPrecondition
{
    private basebuhoPrecondition Info = default(basebuhoPrecondition);
}

public class unitbuhoScript
{
    private basebuhoScript Info = default(basebuhoScript);
}

public class unitbuhoStory
{
    private basebuhoStory Info = default(basebuhoStory);
}

public class unitbuhoEvent
{
    private basebuhoEvent Info = default(basebuhoEvent);
}
