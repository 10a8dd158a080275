/*
 * Loads every game data table at startup and answers typed lookups against them. On Awake it reads
 * a list of table names from a JSON text resource, loads each named text resource into
 * GameDataString, and then runs a fixed series of read methods. Each read method deserializes one
 * table's text with Newtonsoft.Json into a List of its base class and stores it in GameData under
 * the table name. The query methods map a type such as baseSkill back to its table name by
 * removing "base", then use reflection on a field named id, or on a field the caller names, to
 * pick rows. All storage is static and shared, so Awake must finish before any query runs, and
 * IsInit marks that point.
 */
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System;
using UnityEngine;
using Newtonsoft.Json;

//控管存原始資料及轉成List資料方法的庫存區

public class DataManager_Super : MonoBehaviour
{
    private const string DataPath = "Data/";         //資料路徑
    private const string DataName = "DataList";      //請確保該檔名未改變過

    /// <summary>
    /// Raw JSON text of each table, keyed by the file name from the list resource. Awake fills it
    /// and only the read methods use it. They look entries up by E_DataName member names, so a
    /// table loads only when its listed file name and its enum member name are the same.
    /// </summary>
    private static Hashtable GameDataString = new Hashtable();

    /// <summary>
    /// Each read method replaces one of these static lists with the parsed rows of its table, and
    /// the same list object is also stored in GameData, which is what the query methods search.
    /// </summary>
    private static List<baseNpc> dNpc = new List<baseNpc>();
    private static List<basebuhoEvent> dbuhoEvent = new List<basebuhoEvent>();
    private static List<basebuhoScript> dbuhoScript = new List<basebuhoScript>();
    private static List<basebuhoPrecondition> dbuhoPrecondition = new List<basebuhoPrecondition>();
    private static List<basebuhoGameReward> dbuhoGameReward = new List<basebuhoGameReward>();
    private static List<basebuhoStory> dbuhoStory = new List<basebuhoStory>();
    private static List<baseTalent> dTalent = new List<baseTalent>();
    private static List<baseTalentUpgrade> dTalentUpgrade = new List<baseTalentUpgrade>();
    private static List<baseWorldBoss> dWorldBoss = new List<baseWorldBoss>();
    private static List<baseWorldBossReward> dWorldBossReward = new List<baseWorldBossReward>();
    private static List<baseSummonUpgrade> dSummonUpgrade = new List<baseSummonUpgrade>();
    private static List<baseGnomeReward> dGnomeReward = new List<baseGnomeReward>();
    private static List<baseAchievement> dAchievement = new List<baseAchievement>();
    private static List<baseAchievementContent> dAchievementContent = new List<baseAchievementContent>();
    private static List<baseSkill> dSkill = new List<baseSkill>();
    private static List<baseSkillValue> dSkillValue = new List<baseSkillValue>();
    private static List<baseSkillKind> dSkillKind = new List<baseSkillKind>();
    private static List<baseDailyMission> dDailyMission = new List<baseDailyMission>();
    private static List<baseDailySave> dDailySave = new List<baseDailySave>();
    private static List<baseCharacter> dCharacter = new List<baseCharacter>();
    private static List<baseStoryTW> dStoryTW = new List<baseStoryTW>();
    private static List<baseStoryJP> dStoryJP = new List<baseStoryJP>();
    private static List<baseStoryEN> dStoryEN = new List<baseStoryEN>();
    private static List<baseEvent> dEvent = new List<baseEvent>();
    private static List<baseJourney> dJourney = new List<baseJourney>();
    private static List<baseInstance> dInstance = new List<baseInstance>();
    private static List<baseInstanceZone> dInstanceZone = new List<baseInstanceZone>();
    private static List<baseAnimTalk> dAnimTalk = new List<baseAnimTalk>();
    private static List<baseParameter> dParameter = new List<baseParameter>();
    private static List<baseTutorialEvents> dTutorialEvents = new List<baseTutorialEvents>();
    private static List<baseJourneyPrecondition> dJourneyPrecondition = new List<baseJourneyPrecondition>();
    private static List<baseTotalSave> dTotalSave = new List<baseTotalSave>();
    private static List<baseScene> dScene = new List<baseScene>();
    private static List<baseSceneMonster> dSceneMonster = new List<baseSceneMonster>();
    private static List<baseGoldShop> dGoldShop = new List<baseGoldShop>();
    private static List<basePartnerUpgrade> dPartnerUpgrade = new List<basePartnerUpgrade>();
    private static List<baseParameterGold> dParameterGold = new List<baseParameterGold>();
    private static List<baseRebirthEventReward> dRebirthEventReward = new List<baseRebirthEventReward>();

    /// <summary>
    /// Maps a table name to its parsed List of rows, e.g. "Skill" to List&lt;baseSkill&gt;. A table
    /// whose read failed has no entry here.
    /// </summary>
    private static Hashtable GameData = new Hashtable();

    /// <summary>
    /// Awake sets this to the most recent instance. Because the tables are static, a second
    /// instance's Awake clears and reloads the data that all callers share.
    /// </summary>
    public static DataManager_Super Instance;
    /// <summary>
    /// Turns true only at the end of Awake, after every read method has run. Read failures are
    /// caught inside those methods, so true does not mean every table loaded.
    /// </summary>
    public bool IsInit = false;
    /// <summary>
    /// Exposes the same Hashtable the queries use, not a copy, so changes made through it affect
    /// every lookup.
    /// </summary>
    public Hashtable RawGameData { get { return GameData; } }

    void Awake()
    {
        Instance = this;

        // Both tables are cleared first because Hashtable.Add throws on a key that is already
        // present, which would happen if Awake ran again with the static tables still filled.
        GameDataString.Clear();
        GameData.Clear();

        // Loads Data/DataList from a Resources folder as text. If it is missing, the as cast
        // yields null and reading .text throws, so no table loads and IsInit stays false.
        TextAsset textDataList = Resources.Load(DataPath + DataName) as TextAsset;
        JSONObject data = new JSONObject(textDataList.text);                                       //建立資料表
        // Only the first element of the parsed JSON is used. Each of its entries gives, through
        // .str, the name of a text resource in the same Data folder.
        for (int i = 0; i < data[0].Count; i++)
        {
            TextAsset textList = Resources.Load(DataPath + data[0][i].str) as TextAsset;
            // Keyed by the file name exactly as listed. A name listed twice makes Hashtable.Add
            // throw, and a missing resource throws on .text; either one stops Awake before any
            // table is read.
            GameDataString.Add(data[0][i].str, textList.text);                                     //指定資料陣列名稱
        }

        // These reads run only after GameDataString is complete, since each one looks up its text
        // there. Every read catches its own errors, so one bad table does not stop the rest.
        readNpc();
        readbuhoEvent();
        readbuhoScript();
        readbuhoPrecondition();
        readbuhoGameReward();
        readbuhoStory();
        readTalent();
        readTalentUpgrade();
        readWorldBoss();
        readWorldBossReward();
        readSummonUpgrade();
        readGnomeReward();
        readAchievement();
        readAchievementContent();
        readSkill();
        readSkillValue();
        readSkillKind();
        readDailyMission();
        readDailySave();
        readCharacter();
        readStoryTW();
        readStoryJP();
        readStoryEN();
        readEvent();
        readJourney();
        readInstance();
        readInstanceZone();
        readAnimTalk();
        readParameter();
        readTutorialEvents();
        readJourneyPrecondition();
        readTotalSave();
        readScene();
        readSceneMonster();
        readGoldShop();
        readPartnerUpgrade();
        readParameterGold();
        readRebirthEventReward();

        IsInit = true;
    }

    #region—— Json專用產生List的方法 ——
    /// <summary>
    /// Every read method has this shape: take the E_DataName member name as the key, deserialize
    /// the matching text from GameDataString into a typed list, keep it in the static field and add
    /// it to GameData under the same name. Any exception raised on the way is logged and the table
    /// is left out of GameData, so later queries for that type find nothing.
    /// </summary>
    private void readNpc()
    {
        try
        {
            string name = E_DataName.Npc.ToString();
            // The static field is assigned only when deserialization returns. On an exception it
            // keeps whatever list it held before.
            dNpc = JsonConvert.DeserializeObject<List<baseNpc>>(GameDataString[name] as string);
            GameData.Add(name, dNpc);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Npc :" + ex);
        }
    }
    /// <summary>
    /// The buho reads work like readNpc, keyed by the buho members of E_DataName.
    /// </summary>
    private void readbuhoEvent()
    {
        try
        {
            string name = E_DataName.buhoEvent.ToString();
            dbuhoEvent = JsonConvert.DeserializeObject<List<basebuhoEvent>>(GameDataString[name] as string);
            GameData.Add(name, dbuhoEvent);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error valvatecEvent :" + ex);
        }
    }
    private void readbuhoScript()
    {
        try
        {
            string name = E_DataName.buhoScript.ToString();
            dbuhoScript = JsonConvert.DeserializeObject<List<basebuhoScript>>(GameDataString[name] as string);
            GameData.Add(name, dbuhoScript);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error valvatecScript :" + ex);
        }
    }
    private void readbuhoPrecondition()
    {
        try
        {
            string name = E_DataName.buhoPrecondition.ToString();
            dbuhoPrecondition = JsonConvert.DeserializeObject<List<basebuhoPrecondition>>(GameDataString[name] as string);
            GameData.Add(name, dbuhoPrecondition);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error valvatecPrecondition :" + ex);
        }
    }
    private void readbuhoGameReward()
    {
        try
        {
            string name = E_DataName.buhoGameReward.ToString();
            dbuhoGameReward = JsonConvert.DeserializeObject<List<basebuhoGameReward>>(GameDataString[name] as string);
            GameData.Add(name, dbuhoGameReward);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error valvatecGameReward :" + ex);
        }
    }
    private void readbuhoStory()
    {
        try
        {
            string name = E_DataName.buhoStory.ToString();
            dbuhoStory = JsonConvert.DeserializeObject<List<basebuhoStory>>(GameDataString[name] as string);
            GameData.Add(name, dbuhoStory);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error valvatecStory :" + ex);
        }
    }
    private void readTalent()
    {
        try
        {
            string name = E_DataName.Talent.ToString();
            dTalent = JsonConvert.DeserializeObject<List<baseTalent>>(GameDataString[name] as string);
            GameData.Add(name, dTalent);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Talent :" + ex);
        }
    }
    private void readTalentUpgrade()
    {
        try
        {
            string name = E_DataName.TalentUpgrade.ToString();
            dTalentUpgrade = JsonConvert.DeserializeObject<List<baseTalentUpgrade>>(GameDataString[name] as string);
            GameData.Add(name, dTalentUpgrade);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error TalentUpgrade :" + ex);
        }
    }
    private void readWorldBoss()
    {
        try
        {
            string name = E_DataName.WorldBoss.ToString();
            dWorldBoss = JsonConvert.DeserializeObject<List<baseWorldBoss>>(GameDataString[name] as string);
            GameData.Add(name, dWorldBoss);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error WorldBoss :" + ex);
        }
    }
    private void readWorldBossReward()
    {
        try
        {
            string name = E_DataName.WorldBossReward.ToString();
            dWorldBossReward = JsonConvert.DeserializeObject<List<baseWorldBossReward>>(GameDataString[name] as string);
            GameData.Add(name, dWorldBossReward);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error WorldBossReward :" + ex);
        }
    }
    private void readSummonUpgrade()
    {
        try
        {
            string name = E_DataName.SummonUpgrade.ToString();
            dSummonUpgrade = JsonConvert.DeserializeObject<List<baseSummonUpgrade>>(GameDataString[name] as string);
            GameData.Add(name, dSummonUpgrade);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error SummonUpgrade :" + ex);
        }
    }
    private void readGnomeReward()
    {
        try
        {
            string name = E_DataName.GnomeReward.ToString();
            dGnomeReward = JsonConvert.DeserializeObject<List<baseGnomeReward>>(GameDataString[name] as string);
            GameData.Add(name, dGnomeReward);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error GnomeReward :" + ex);
        }
    }
    private void readAchievement()
    {
        try
        {
            string name = E_DataName.Achievement.ToString();
            dAchievement = JsonConvert.DeserializeObject<List<baseAchievement>>(GameDataString[name] as string);
            GameData.Add(name, dAchievement);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Achievement :" + ex);
        }
    }
    private void readAchievementContent()
    {
        try
        {
            string name = E_DataName.AchievementContent.ToString();
            dAchievementContent = JsonConvert.DeserializeObject<List<baseAchievementContent>>(GameDataString[name] as string);
            GameData.Add(name, dAchievementContent);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error AchievementContent :" + ex);
        }
    }
    private void readSkill()
    {
        try
        {
            string name = E_DataName.Skill.ToString();
            dSkill = JsonConvert.DeserializeObject<List<baseSkill>>(GameDataString[name] as string);
            GameData.Add(name, dSkill);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Skill :" + ex);
        }
    }
    private void readSkillValue()
    {
        try
        {
            string name = E_DataName.SkillValue.ToString();
            dSkillValue = JsonConvert.DeserializeObject<List<baseSkillValue>>(GameDataString[name] as string);
            GameData.Add(name, dSkillValue);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error SkillValue :" + ex);
        }
    }
    private void readSkillKind()
    {
        try
        {
            string name = E_DataName.SkillKind.ToString();
            dSkillKind = JsonConvert.DeserializeObject<List<baseSkillKind>>(GameDataString[name] as string);
            GameData.Add(name, dSkillKind);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error SkillKind :" + ex);
        }
    }
    private void readDailyMission()
    {
        try
        {
            string name = E_DataName.DailyMission.ToString();
            dDailyMission = JsonConvert.DeserializeObject<List<baseDailyMission>>(GameDataString[name] as string);
            GameData.Add(name, dDailyMission);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error DailyMission :" + ex);
        }
    }
    private void readDailySave()
    {
        try
        {
            string name = E_DataName.DailySave.ToString();
            dDailySave = JsonConvert.DeserializeObject<List<baseDailySave>>(GameDataString[name] as string);
            GameData.Add(name, dDailySave);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error DailySave :" + ex);
        }
    }
    private void readCharacter()
    {
        try
        {
            string name = E_DataName.Character.ToString();
            dCharacter = JsonConvert.DeserializeObject<List<baseCharacter>>(GameDataString[name] as string);
            GameData.Add(name, dCharacter);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Character :" + ex);
        }
    }
    /// <summary>
    /// The three story reads each load a separate table, keyed StoryTW, StoryJP and StoryEN, into
    /// separate list types.
    /// </summary>
    private void readStoryTW()
    {
        try
        {
            string name = E_DataName.StoryTW.ToString();
            dStoryTW = JsonConvert.DeserializeObject<List<baseStoryTW>>(GameDataString[name] as string);
            GameData.Add(name, dStoryTW);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error StoryTW :" + ex);
        }
    }
    private void readStoryJP()
    {
        try
        {
            string name = E_DataName.StoryJP.ToString();
            dStoryJP = JsonConvert.DeserializeObject<List<baseStoryJP>>(GameDataString[name] as string);
            GameData.Add(name, dStoryJP);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error StoryJP :" + ex);
        }
    }
    private void readStoryEN()
    {
        try
        {
            string name = E_DataName.StoryEN.ToString();
            dStoryEN = JsonConvert.DeserializeObject<List<baseStoryEN>>(GameDataString[name] as string);
            GameData.Add(name, dStoryEN);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error StoryEN :" + ex);
        }
    }
    private void readEvent()
    {
        try
        {
            string name = E_DataName.Event.ToString();
            dEvent = JsonConvert.DeserializeObject<List<baseEvent>>(GameDataString[name] as string);
            GameData.Add(name, dEvent);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Event :" + ex);
        }
    }
    private void readJourney()
    {
        try
        {
            string name = E_DataName.Journey.ToString();
            dJourney = JsonConvert.DeserializeObject<List<baseJourney>>(GameDataString[name] as string);
            GameData.Add(name, dJourney);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Journey :" + ex);
        }
    }
    private void readInstance()
    {
        try
        {
            string name = E_DataName.Instance.ToString();
            dInstance = JsonConvert.DeserializeObject<List<baseInstance>>(GameDataString[name] as string);
            GameData.Add(name, dInstance);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Instance :" + ex);
        }
    }
    private void readInstanceZone()
    {
        try
        {
            string name = E_DataName.InstanceZone.ToString();
            dInstanceZone = JsonConvert.DeserializeObject<List<baseInstanceZone>>(GameDataString[name] as string);
            GameData.Add(name, dInstanceZone);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error InstanceZone :" + ex);
        }
    }
    private void readAnimTalk()
    {
        try
        {
            string name = E_DataName.AnimTalk.ToString();
            dAnimTalk = JsonConvert.DeserializeObject<List<baseAnimTalk>>(GameDataString[name] as string);
            GameData.Add(name, dAnimTalk);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error AnimTalk :" + ex);
        }
    }
    private void readParameter()
    {
        try
        {
            string name = E_DataName.Parameter.ToString();
            dParameter = JsonConvert.DeserializeObject<List<baseParameter>>(GameDataString[name] as string);
            GameData.Add(name, dParameter);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Parameter :" + ex);
        }
    }
    private void readTutorialEvents()
    {
        try
        {
            string name = E_DataName.TutorialEvents.ToString();
            dTutorialEvents = JsonConvert.DeserializeObject<List<baseTutorialEvents>>(GameDataString[name] as string);
            GameData.Add(name, dTutorialEvents);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error TutorialEvents :" + ex);
        }
    }
    private void readJourneyPrecondition()
    {
        try
        {
            string name = E_DataName.JourneyPrecondition.ToString();
            dJourneyPrecondition = JsonConvert.DeserializeObject<List<baseJourneyPrecondition>>(GameDataString[name] as string);
            GameData.Add(name, dJourneyPrecondition);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error JourneyPrecondition :" + ex);
        }
    }
    private void readTotalSave()
    {
        try
        {
            string name = E_DataName.TotalSave.ToString();
            dTotalSave = JsonConvert.DeserializeObject<List<baseTotalSave>>(GameDataString[name] as string);
            GameData.Add(name, dTotalSave);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error TotalSave :" + ex);
        }
    }
    private void readScene()
    {
        try
        {
            string name = E_DataName.Scene.ToString();
            dScene = JsonConvert.DeserializeObject<List<baseScene>>(GameDataString[name] as string);
            GameData.Add(name, dScene);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error Scene :" + ex);
        }
    }
    private void readSceneMonster()
    {
        try
        {
            string name = E_DataName.SceneMonster.ToString();
            dSceneMonster = JsonConvert.DeserializeObject<List<baseSceneMonster>>(GameDataString[name] as string);
            GameData.Add(name, dSceneMonster);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error SceneMonster :" + ex);
        }
    }
    private void readGoldShop()
    {
        try
        {
            string name = E_DataName.GoldShop.ToString();
            dGoldShop = JsonConvert.DeserializeObject<List<baseGoldShop>>(GameDataString[name] as string);
            GameData.Add(name, dGoldShop);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error GoldShop :" + ex);
        }
    }
    private void readPartnerUpgrade()
    {
        try
        {
            string name = E_DataName.PartnerUpgrade.ToString();
            dPartnerUpgrade = JsonConvert.DeserializeObject<List<basePartnerUpgrade>>(GameDataString[name] as string);
            GameData.Add(name, dPartnerUpgrade);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error PartnerUpgrade :" + ex);
        }
    }
    private void readParameterGold()
    {
        try
        {
            string name = E_DataName.ParameterGold.ToString();
            dParameterGold = JsonConvert.DeserializeObject<List<baseParameterGold>>(GameDataString[name] as string);
            GameData.Add(name, dParameterGold);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error ParameterGold :" + ex);
        }
    }
    /// <summary>
    /// Last read in Awake's sequence; IsInit is set right after it returns.
    /// </summary>
    private void readRebirthEventReward()
    {
        try
        {
            string name = E_DataName.RebirthEventReward.ToString();
            dRebirthEventReward = JsonConvert.DeserializeObject<List<baseRebirthEventReward>>(GameDataString[name] as string);
            GameData.Add(name, dRebirthEventReward);
        }
        catch (Exception ex)
        {
            Debug.LogError("LoadData Error RebirthEventReward :" + ex);
        }
    }

    #endregion


    #region《可使用的方法區》

    //使用泛型及反射寫一個可直接讀取資料的萬用方法(T 為資料的表頭名稱[固定要有 id 這個名稱的表頭])
    public List<T> GetGameData<T>()
    {
        //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        //為何要拿掉前方的base字眼，是因為當初建立迴圈在讀取資料時，我是使用表名並加上base來建立類別(這在讀取json時才有辦法指定類)
        Type typeClass = typeof(T);
        // Builds the table key from the type's full name with every "base" removed, e.g.
        // baseSkillValue gives "SkillValue". The full name includes any namespace, so a type is
        // found only when its whole name reduces to a stored key.
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        // The Hashtable indexer returns null for an unknown key, and as gives null for a list of
        // another element type, so a missing table comes back as null rather than an exception.
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料
        return data;
    }

    //透過 ID指定查詢取出內容   T:查詢型態   _id:查詢的ID
    public T GetGameDataByID<T>(int _id)
    {
        Type typeClass = typeof(T);   //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料

        // default(T) is what every miss returns, which for class rows is null. A null result
        // therefore means either no match or no id field.
        T _dataInformation = default(T);                                //產生指定一個初始化類別，用來放置讀出來的空白類別
        // data[0] is read without a check, so the table must be loaded and non-empty or this line
        // throws. GetField finds only a public field named id; without one, the method returns
        // default(T).
        FieldInfo fieldInfo = data[0].GetType().GetField("id");           //指定ID欄位(bang!!! 我曾試著用泛形繼承的方式，把id向前端指定讓他可以做判斷，但不成功)
        if (fieldInfo == null) return _dataInformation;                 //空的話就跳出此方法

        // The id value is unboxed to int, so the id field must be an int. FindIndex stops at the
        // first row in table order, so with duplicate ids the later rows are never returned: ids
        // 3, 7, 7 with _id 7 give index 1.
        int matchSerial = data.FindIndex(X => (int)X.GetType().GetField("id").GetValue(X) == _id);  //找出匹配ID的所在的索引直
        if (matchSerial != -1)                                          //如果匹配不為-1(-1的時候是沒匹配到的意思)，則將匹配到的類別資料輸出成方法傳回
            _dataInformation = data[matchSerial];

        return _dataInformation;                                        //回傳結果
    }

    //透過 ID指定查詢取出內容   T:查詢型態   _id:查詢的ID
    public List<T> GetGameDataGroupByID<T>(int _id)
    {
        List<T> arrayList = new List<T>();
        arrayList.Clear();
        Type typeClass = typeof(T);   //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料


        // Same preconditions as GetGameDataByID: the table is loaded and non-empty, and the rows
        // have a public int id field.
        FieldInfo fieldInfo = data[0].GetType().GetField("id");           //指定ID欄位(bang!!! 我曾試著用泛形繼承的方式，把id向前端指定讓他可以做判斷，但不成功)
        if (fieldInfo == null) return arrayList;                 //空的話就跳出此方法

        // FindAll returns a new list holding every row whose id equals _id, in table order, or an
        // empty list. With ids 3, 7, 7 and _id 7 it returns the last two rows.
        arrayList = data.FindAll(X => (int)X.GetType().GetField("id").GetValue(X) == _id);  //找出匹配ID的所在的多筆資料(這就不指定類別資料輸出成方法傳回，以便指定資料組做使用)

        return arrayList;
    }

    //透過指定的表頭名稱查詢取出內容   T:查詢型態   key:表頭名稱   _val:要找到的值
    public T GetGameDataByKey<T>(string _key, object _val)
    {
        Type typeClass = typeof(T);   //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料

        T _dataInformation = default(T);                                //產生指定一個初始化類別，用來放置讀出來的空白類別
        // The caller names the field, and the name is checked against the first row only. A name
        // that matches no public field gives default(T).
        FieldInfo fieldInfo = data[0].GetType().GetField(_key);           //指定傳入進來的欄位名稱
        if (fieldInfo == null) return _dataInformation;                 //空的話就跳出此方法

        // _val must not be null, because GetType is called before the try block and that exception
        // would reach the caller.
        Type valType = _val.GetType();                                  //宣告所比對的MATCH值型態
        int matchSerial = -1;                                           //指定初始化索引值

        try
        {
            // The runtime type of _val picks the comparison. A string compares ordinally and
            // case-sensitively with ==, and a boxed int compares by value. Any other type, such as
            // long or float, matches nothing and returns default(T).
            switch (valType.Name)
            {
                case "String":      //使用字串來做比對方式，如果是數字，則傳入時給予".ToString()"即可
                    // If the field holds the other type, the cast throws; that is caught and
                    // logged below and default(T) is returned. So "5" never matches an int field,
                    // and 5 never matches a string field.
                    matchSerial = data.FindIndex(X => (string)X.GetType().GetField(_key).GetValue(X) == (string)_val);  //找出匹配ID的所在的索引直
                    break;
                case "Int32":       //使用INT型態比對
                    matchSerial = data.FindIndex(X => (int)X.GetType().GetField(_key).GetValue(X) == (int)_val);  //找出匹配ID的所在的索引直
                    break;
            }

            if (matchSerial != -1)                                          //如果匹配不為-1(-1的時候是沒匹配到的意思)，則將匹配到的類別資料輸出成方法傳回
                _dataInformation = data[matchSerial];
        }
        catch (Exception Ex) { Debug.LogError("GetGameDataByKey Error " + Ex); }

        return _dataInformation;                                        //回傳結果
    }

    //透過指定的表頭名稱查詢取出內容   T:查詢型態   key:表頭名稱   _val:要找到的值
    public List<T> GetGameDataGroupByKey<T>(string _key, object _val)
    {
        List<T> arrayList = new List<T>();
        arrayList.Clear();
        Type typeClass = typeof(T);   //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料


        FieldInfo fieldInfo = data[0].GetType().GetField(_key);           //指定傳入進來的欄位名稱
        if (fieldInfo == null) return arrayList;                 //空的話就跳出此方法

        Type valType = _val.GetType();                                  //宣告所比對的MATCH值型態

        try
        {
            // Matching works as in GetGameDataByKey, but FindAll collects every matching row. An
            // unsupported _val type or a failed cast leaves the returned list empty, and a null
            // _val throws on the GetType call above, outside the try.
            switch (valType.Name)
            {
                case "String":      //使用字串來做比對方式，如果是數字，則傳入時給予".ToString()"即可
                    arrayList = data.FindAll(X => (string)X.GetType().GetField(_key).GetValue(X) == (string)_val);  //找出匹配ID的所在的索引直
                    break;
                case "Int32":       //使用INT型態比對
                    arrayList = data.FindAll(X => (int)X.GetType().GetField(_key).GetValue(X) == (int)_val);  //找出匹配ID的所在的索引直
                    break;
            }
        }
        catch (Exception Ex) { Debug.LogError("GetGameDataGroupByKey Error " + Ex); }

        return arrayList;
    }

    //透過 ID指定查詢取出內容   T:查詢型態   _id:查詢的ID
    public List<T> GetGameDataByIDRange<T>(int _beginID, int _endID)
    {
        List<T> arrayList = new List<T>();
        arrayList.Clear();
        Type typeClass = typeof(T);   //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料


        FieldInfo fieldInfo = data[0].GetType().GetField("id");           //指定ID欄位(bang!!! 我曾試著用泛形繼承的方式，把id向前端指定讓他可以做判斷，但不成功)
        if (fieldInfo == null) return arrayList;                 //空的話就跳出此方法

        // Keeps rows whose int id lies in the closed range from _beginID to _endID, in table order
        // however the ids are sorted. For example, 100 to 102 over ids 99, 100, 102, 103 gives the
        // rows with 100 and 102. A begin value above the end value gives an empty list.
        arrayList = data.FindAll(X => (int)X.GetType().GetField("id").GetValue(X) >= _beginID && (int)X.GetType().GetField("id").GetValue(X) <= _endID);  //找出匹配ID的所在的多筆資料(這就不指定類別資料輸出成方法傳回，以便指定資料組做使用)

        return arrayList;
    }

    //透過 ID指定查詢取出內容   T:查詢型態   _id:查詢的ID
    public List<T> GetGameDataByIDRange<T>(string _beingID, string _endID)
    {
        List<T> arrayList = new List<T>();
        arrayList.Clear();

        Type typeClass = typeof(T);   //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料


        FieldInfo fieldInfo = data[0].GetType().GetField("id");           //指定ID欄位(bang!!! 我曾試著用泛形繼承的方式，把id向前端指定讓他可以做判斷，但不成功)
        if (fieldInfo == null) return arrayList;                 //空的話就跳出此方法
        // This overload works by position, not by value. It finds the first row whose string id
        // equals each bound, so the id field must be a string or the cast throws to the caller.
        int searchSerial = data.FindIndex(X => (string)X.GetType().GetField("id").GetValue(X) == _beingID);  //找出匹配ID的所在的索引直

        int searchSerial2 = data.FindIndex(X => (string)X.GetType().GetField("id").GetValue(X) == _endID);  //找出匹配ID的所在的索引直

        // A bound that does not occur in the table gives an empty list.
        if (searchSerial < 0 || searchSerial2 < 0)
            return arrayList;

        // Copies every row from the start position through the end position inclusive, whatever
        // ids lie between. For example, ids "A", "C", "B" with bounds "A" and "B" return all three
        // rows. If the end row comes before the start row, the loop never runs and the list stays
        // empty.
        for (int i = searchSerial; i <= searchSerial2; i++)
            arrayList.Add(data[i]);

        return arrayList;
    }

    //找出有這個頭前頭ID的組合  T:查詢型態    _headID:查尋的ID頭(01,02,03ect)
    public List<T> GetGameDataByIDHead<T>(string _headNum, int _limitLength = 0)
    {
        List<T> arrayList = new List<T>();
        arrayList.Clear();

        Type typeClass = typeof(T);   //此方法可以抓到此泛型的型態類別，此處使用類別名稱作為資料查詢依據(型態內的名稱將拿掉前方的base字眼[類別尺寸須大於1])
        string dataName = typeClass.FullName.Replace("base", string.Empty);
        List<T> data = GameData[dataName] as List<T>;                   //如果指定表名的鑰匙格式是正確有效，則傳回資料


        FieldInfo fieldInfo = data[0].GetType().GetField("id");           //指定ID欄位(bang!!! 我曾試著用泛形繼承的方式，把id向前端指定讓他可以做判斷，但不成功)
        if (fieldInfo == null) return arrayList;                 //空的話就跳出此方法

        // The id is turned into text with ToString, so int and string ids both work. A row is kept
        // when its id text is at least as long as _headNum and its leading characters, parsed as
        // an int, equal _headNum parsed as an int. The length test comes first, so Substring never
        // runs past the end. For example, "12" keeps 1205 and 12 and drops 9 and 1305. An int id
        // loses leading zeros in ToString, so with int ids, 105 and head "01" compare 10 with 1.
        // Non-numeric text in _headNum or in a prefix makes int.Parse throw to the caller.
        arrayList = data.FindAll(X => X.GetType().GetField("id").GetValue(X).ToString().Length >= _headNum.Length && int.Parse(X.GetType().GetField("id").GetValue(X).ToString().Substring(0, _headNum.Length)) == int.Parse(_headNum));  //找出點都一致的頭ID(這就不指定類別資料輸出成方法傳回，以便指定資料組做使用)

        // A positive _limitLength then keeps only ids whose text has exactly that many characters.
        // For example, head "12" with limit 4 keeps 1205 and drops 12 and 12050. A limit of zero
        // or below skips this filter.
        if (_limitLength > 0)
            arrayList = arrayList.FindAll(X => X.GetType().GetField("id").GetValue(X).ToString().Length == _limitLength);

        return arrayList;
    }

    #endregion
}
