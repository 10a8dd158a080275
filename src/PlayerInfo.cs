/*
 * Holds the player's saved progress and the large-number type that much of it uses. PlayerInfo is
 * written by GetObjectData, which adds each field under a string key, and is rebuilt by the
 * serialization constructor, which reads the same keys back. A few keys are read inside try
 * blocks, so data that lacks them still loads with a default value. SuperBigNum stores a value as
 * ten base-1000 groups in Digits, placed at positions offset by MinUnit. Its operators keep each
 * group below 1000 by carrying and borrowing, and raise MinUnit when the top group overflows. Most
 * of the small types at the end are stored inside PlayerInfo's fields and lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json;


// 저장할 유저 정보
[Serializable]
public class PlayerInfo : ISerializable
{
    #region 저장항목
    /// <summary>
    /// Exp and enemyHp are SuperBigNum structs. In a PlayerInfo made by the parameterless
    /// constructor their Digits array is null until a value is assigned.
    /// </summary>
    public SuperBigNum Exp;
    public int gold;
    public int talentPoint;

    // 스테이지 관련
    public int lv;
    public float miles;
    public int round;
    public int storyRound;
    public SceneryInfo sceneryInfo;
    public int enemyId;
    public E_GrowthType enemyGrouthType;
    public SuperBigNum enemyHp;
    public bool isEscape;
    public int bossCache;

    public List<int> skillLv;
    public List<bool> isPartnerLock;
    public List<bool> isSummonLock;
    public List<float> partnerAlpha;
    public List<PartnerInfo> partnerInfo;
    public List<SummonInfo> summonInfo;

    public List<TalentInfo> talent;

    public List<AchieveInfo> achieve;
    public List<Flag> flags;
    public List<int> illustration;
   
    public DateTime rebirthTime;

    public int curHeroSkin;
    public List<bool> heroSkinUnlock;

    public DateTime GameStartTime;
    public DateTime GameDuration;

    public DateTime LastCloudSaveTime;

    public DateTime LastEnterLevelTime;
    public int LevelRemaining;

    public DateTime presentStartTime;
    public bool GetPresent;
    public bool AvoidAd;

    public Dictionary<E_SkillType, List<BattlePlusValue>> SkillValues;
    public Dictionary<string, TimeSpan> TimerSave;

    public List<Flag> quanoRexFlag;
    public List<AchieveInfo> valvatecGameReward;
    public int lastquanoRexEventIdx;
    public int[] lastbuhoStatus;

    public int lastSceneIdx;

    public TutorialInfo tutorialInfo;

    // 20210104, 작중 임시 저장
    public string Version;
    #endregion

    /// <summary>
    /// Leaves every field at its default: lists, dictionaries and strings are null, and DateTime
    /// fields are DateTime.MinValue.
    /// </summary>
    public PlayerInfo() { }

    #region Serialize
    /// <summary>
    /// Deserialization constructor used by the formatter. Every key it reads must match a name
    /// added in GetObjectData, and each cast must match the type that was stored under that key.
    /// </summary>
    public PlayerInfo(SerializationInfo info, StreamingContext context)
    {
        // SerializationInfo looks values up by name, so these reads do not have to follow the
        // order of the AddValue calls.
        Exp = (SuperBigNum)info.GetValue("Exp", typeof(SuperBigNum));
        gold = (int)info.GetValue("gold", typeof(int));
        talentPoint = (int)info.GetValue("talentPoint", typeof(int));
        lv = (int)info.GetValue("lv", typeof(int));
        miles = (float)info.GetValue("miles", typeof(float));
        round = (int)info.GetValue("round", typeof(int));
        storyRound = (int)info.GetValue("storyRound", typeof(int));
        sceneryInfo = (SceneryInfo)info.GetValue("sceneryInfo", typeof(SceneryInfo));
        enemyId = (int)info.GetValue("enemyId", typeof(int));
        enemyGrouthType = (E_GrowthType)info.GetValue("enemyGrouthType", typeof(E_GrowthType));
        enemyHp = (SuperBigNum)info.GetValue("enemyHp", typeof(SuperBigNum));
        isEscape = (bool)info.GetValue("isEscape", typeof(bool));
        bossCache = (int)info.GetValue("bossCache", typeof(int));

        skillLv = (List<int>)info.GetValue("skillLv", typeof(List<int>));
        isPartnerLock = (List<bool>)info.GetValue("isPartnerLock", typeof(List<bool>));
        isSummonLock = (List<bool>)info.GetValue("isSummonLock", typeof(List<bool>));
        partnerAlpha = (List<float>)info.GetValue("partnerAlpha", typeof(List<float>));
        partnerInfo = (List<PartnerInfo>)info.GetValue("partnerInfo", typeof(List<PartnerInfo>));
        summonInfo = (List<SummonInfo>)info.GetValue("summonInfo", typeof(List<SummonInfo>));

        talent = (List<TalentInfo>)info.GetValue("talent", typeof(List<TalentInfo>));

        achieve = (List<AchieveInfo>)info.GetValue("achieve", typeof(List<AchieveInfo>));
        flags = (List<Flag>)info.GetValue("flags", typeof(List<Flag>));
        illustration = (List<int>)info.GetValue("illustration", typeof(List<int>));
       
        rebirthTime = (DateTime)info.GetValue("rebirthTime", typeof(DateTime));

        curHeroSkin = (int)info.GetValue("curHeroSkin", typeof(int));
        heroSkinUnlock = (List<bool>)info.GetValue("heroSkinUnlock", typeof(List<bool>));

        GameStartTime = (DateTime)info.GetValue("GameStartTime", typeof(DateTime));
        GameDuration = (DateTime)info.GetValue("GameDuration", typeof(DateTime));

        LastCloudSaveTime = (DateTime)info.GetValue("LastCloudSaveTime", typeof(DateTime));

        // GetValue throws SerializationException when a key is absent. Catching it here lets data
        // without this entry load with an empty DateTime instead of failing the whole load.
        try
        {
            LastEnterLevelTime = (DateTime)info.GetValue("LastEnterLevelTime", typeof(DateTime));
        }
        catch (Exception e)
        {
            // Any other exception is only logged. The field then keeps its default value and
            // loading continues.
            if (e is SerializationException)
            {
                LastEnterLevelTime = new DateTime();
            }
            else
                Debug.LogError(e);
        }

        try
        {
            LevelRemaining = (int)info.GetValue("LevelRemaining", typeof(int));
        }
        catch (Exception e)
        {
            if (e is SerializationException)
            {
                LevelRemaining = 0;
            }
            else
                Debug.LogError(e);
        }

        try
        {
            presentStartTime = (DateTime)info.GetValue("presentStartTime", typeof(DateTime));
        }
        catch (Exception e)
        {
            if (e is SerializationException)
            {
                presentStartTime = DateTime.MinValue;
            }
            else
                Debug.LogError(e);
        }

        try
        {
            GetPresent = (bool)info.GetValue("GetPresent", typeof(bool));
        }
        catch (Exception e)
        {
            if (e is SerializationException)
            {
                GetPresent = false;
            }
            else
                Debug.LogError(e);
        }

        try
        {
            AvoidAd = (bool)info.GetValue("AvoidAd", typeof(bool));
        }
        catch (Exception e)
        {
            if (e is SerializationException)
            {
                AvoidAd = false;
            }
            else
                Debug.LogError(e);
        }

        // Unlike the guarded reads above, this read has no try block, so a missing "SkillValues"
        // entry throws out of the constructor.
        SkillValues = (Dictionary<E_SkillType, List<BattlePlusValue>>)info.GetValue("SkillValues", typeof(Dictionary<E_SkillType, List<BattlePlusValue>>));

        TimerSave = (Dictionary<string, TimeSpan>)info.GetValue("TimerSave", typeof(Dictionary<string, TimeSpan>));

        quanoRexFlag = (List<Flag>)info.GetValue("quanoRexFlag", typeof(List<Flag>));
        valvatecGameReward = (List<AchieveInfo>)info.GetValue("valvatecGameReward", typeof(List<AchieveInfo>));
        lastquanoRexEventIdx = (int)info.GetValue("lastquanoRexEventIdx", typeof(int));
        lastbuhoStatus = (int[])info.GetValue("lastbuhoStatus", typeof(int[]));

        try
        {
            lastSceneIdx = (int)info.GetValue("lastSceneIdx", typeof(int));
        }
        catch (Exception e)
        {
            if (e is SerializationException)
            {
                // A missing scene index falls back to 2 rather than to the int default of 0.
                lastSceneIdx = 2;
            }
            else
                Debug.LogError(e);
        }

        tutorialInfo = (TutorialInfo)info.GetValue("tutorialInfo", typeof(TutorialInfo));

        // 20210104, 작중 임시로 추가
        try
        {
            Version = (string)info.GetValue("Version", typeof(string));
        }
        catch (Exception e)
        {
            if (e is SerializationException)
            {
                // A null Version marks data that was saved without a version entry.
                Version = null;
            }
            else
                Debug.LogError(e);
        }
    }

    /// <summary>
    /// Writes every field, including the ones the constructor treats as optional. Renaming a key
    /// here requires the same change in the constructor, or the value will not be found on load.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // For the nested SuperBigNum, lists and dictionaries, the declared type is passed
        // explicitly, so the formatter records that type with the value.
        info.AddValue("Exp", Exp, typeof(SuperBigNum));
        info.AddValue("gold", gold);
        info.AddValue("talentPoint", talentPoint);
        info.AddValue("lv", lv);
        info.AddValue("miles", miles);
        info.AddValue("round", round);
        info.AddValue("storyRound", storyRound);
        info.AddValue("sceneryInfo", sceneryInfo);
        info.AddValue("enemyId", enemyId);
        info.AddValue("enemyGrouthType", enemyGrouthType);
        info.AddValue("enemyHp", enemyHp, typeof(SuperBigNum));
        info.AddValue("isEscape", isEscape);
        info.AddValue("bossCache", bossCache);

        info.AddValue("skillLv", skillLv, typeof(List<int>));
        info.AddValue("isPartnerLock", isPartnerLock, typeof(List<bool>));
        info.AddValue("isSummonLock", isSummonLock, typeof(List<bool>));
        info.AddValue("partnerAlpha", partnerAlpha, typeof(List<float>));
        info.AddValue("partnerInfo", partnerInfo, typeof(List<PartnerInfo>));
        info.AddValue("summonInfo", summonInfo, typeof(List<SummonInfo>));

        info.AddValue("talent", talent, typeof(List<TalentInfo>));

        info.AddValue("achieve", achieve, typeof(List<AchieveInfo>));
        info.AddValue("flags", flags, typeof(List<Flag>));
        info.AddValue("illustration", illustration, typeof(List<int>));

        info.AddValue("rebirthTime", rebirthTime);
              

        info.AddValue("curHeroSkin", curHeroSkin);
        info.AddValue("heroSkinUnlock", heroSkinUnlock, typeof(List<bool>));

        info.AddValue("GameStartTime", GameStartTime);
        info.AddValue("GameDuration", GameDuration);
        info.AddValue("LastCloudSaveTime", LastCloudSaveTime);
        info.AddValue("LastEnterLevelTime", LastEnterLevelTime);
        info.AddValue("LevelRemaining", LevelRemaining);
        info.AddValue("presentStartTime", presentStartTime);
        info.AddValue("GetPresent", GetPresent);
        info.AddValue("AvoidAd", AvoidAd);

        info.AddValue("SkillValues", SkillValues, typeof(Dictionary<E_SkillType, List<BattlePlusValue>>));

        info.AddValue("TimerSave", TimerSave, typeof(Dictionary<string, TimeSpan>));

        info.AddValue("quanoRexFlag", quanoRexFlag, typeof(List<Flag>));
        info.AddValue("valvatecGameReward", valvatecGameReward, typeof(List<AchieveInfo>));
        info.AddValue("lastquanoRexEventIdx", lastquanoRexEventIdx);
        info.AddValue("lastbuhoStatus", lastbuhoStatus, typeof(int[]));

        info.AddValue("lastSceneIdx", lastSceneIdx);

        info.AddValue("tutorialInfo", tutorialInfo, typeof(TutorialInfo));

        // 20210104, 작중 임시 저장
        info.AddValue("Version", Version, typeof(string));
    }
    #endregion

    
}

#region big number struct

/// <summary>
/// The value is the sum of Digits[i] * 1000^(i + MinUnit). For example, MinUnit 1 with Digits[0] =
/// 5 means 5,000.
/// </summary>
[Serializable]
public struct SuperBigNum
{
    /// <summary>
    /// Position of Digits[0]. Raising it by one moves the ten-group window up by a factor of 1000.
    /// </summary>
    public int MinUnit;
    /// <summary>
    /// Always allocated with length 10 by the constructors shown here; default(SuperBigNum) leaves
    /// it null.
    /// </summary>
    public float[] Digits;

    /// <summary>
    /// Parses a decimal digit string from the right in groups of three. For "1234567" this gives
    /// Digits[0] = 567, Digits[1] = 234 and Digits[2] = 1, with MinUnit 0.
    /// </summary>
    public SuperBigNum(string _str)
    {
        Digits = new float[10];

        List<float> nwList = new List<float>();

        string tTmp;
        string nxtString = _str;

        // Number of complete three-character groups. For a length of 7 this is 2, which leaves one
        // leading character for the check below.
        int wDiv = _str.Length / 3;

        float num = 0f;
        // 문자열 구간을 3자리씩 잘라서 계산
        for (int i = 1; i <= wDiv; i++)
        {
            tTmp = _str.Substring(_str.Length - i * 3, 3);
            num = float.Parse(tTmp);
            nwList.Add(num);
            // After pass i, nxtString holds the first Length - 3i characters. For "1234567" it
            // becomes "1234" and then "1".
            nxtString = _str.Substring(0, nxtString.Length - tTmp.Length);
        }

        // Picks up the 1 or 2 leading digits that did not fill a group. When the length is a
        // multiple of three the remainder is empty, so no extra group is added.
        if (!string.IsNullOrEmpty(nxtString))

        {
            num = float.Parse(nxtString);
            nwList.Add(num);
        }

        for (int i = 0; i < nwList.Count; i++)
        {
            Digits[i] = nwList[i];
        }

        // 단위가 Digits의 길이보다 긴 경우 최종 단위를 Digits의 길이에 맞게 설정해줌
        MinUnit = nwList.Count > Digits.Length ? newUnit(nwList.Count - Digits.Length) : 0;
    }

    /// <summary>
    /// Inverse of ToJson. It reads exactly ten numeric entries from "Digits" and the integer
    /// "MinUnit".
    /// </summary>
    public SuperBigNum(JSONObject _json)
    {
        Digits = new float[10];
        for (int i = 0; i < Digits.Length; i++)
        {
            Digits[i] = _json["Digits"][i].n;
        }

        MinUnit = _json["MinUnit"].intnum;
    }

    /// <summary>
    /// Builds _v * 1000^_st. The integer part goes into group _st and the fractional part, as
    /// thousandths, into the group below it.
    /// </summary>
    public SuperBigNum(float _v, int _st)
    {
        Digits = new float[10];

        if (_st == 0)
        {
            // Position 0 keeps _v as it is, fraction included. Later passes treat that fraction as
            // sub-unit precision.
            Digits[_st] = _v;
            MinUnit = 0;
        }
        else if (_st < 8)
        {
            MinUnit = 0;
            // Example: _v = 12.5 with _st = 2 gives Digits[2] = 12 and Digits[1] = 500, which is
            // 12,500,000.
            Digits[_st] = Mathf.Floor(_v);
            Digits[_st - 1] = (_v - Mathf.Floor(_v)) * 1000;
        }
        else
        {
            // Positions 8 and above do not fit in the window directly, so MinUnit is raised to
            // make the value land in Digits[8]. For _st = 11, MinUnit becomes 3.
            MinUnit = newUnit(_st - 8);
            Digits[8] = Mathf.Floor(_v);
            Digits[7] = (_v - Mathf.Floor(_v)) * 1000;
        }
    }

    /// <summary>
    /// Empty value at the given unit. Arithmetic operators use it as a result buffer.
    /// </summary>
    public SuperBigNum(int _u)
    {
        MinUnit = _u;
        Digits = new float[10];
    }

    // 자리별 값 계산 서식
    private float maxDigit(int _d)
    {
        // 가장 낮은 자리수일 때 소수점 3째 자리까지 표시
        return _d == 0 ? FloorPointNum(Digits[_d], 3) : Digits[_d] + (FloorPointNum(Digits[_d - 1], 0) / 1000f);
    }

    /// <summary>
    /// Each element gets its own ten-group array. A plain new SuperBigNum[_n] would leave every
    /// Digits array null.
    /// </summary>
    public static SuperBigNum[] NewArray(int _n)
    {
        SuperBigNum[] tNew = new SuperBigNum[_n];
        for (int i = 0; i < _n; i++)
        {
            tNew[i] = new SuperBigNum(0f, 0);
        }
        return tNew;
    }

    /// <summary>
    /// True when position _st falls in the window of ten groups that starts at MinUnit.
    /// </summary>
    private bool unitInRange(int _st)
    {
        return _st >= MinUnit && _st < MinUnit + 10 ? true : false;
    }

    /// <summary>
    /// Reads a group by absolute position. With MinUnit 3, position 5 is Digits[2], and position 1
    /// or 13 reads as 0.
    /// </summary>
    private float valueInRange(int _st)
    {
        // _st에서 MinUnit을 빼서 현재 숫자가 Digits의 몇 번째 인덱스에 존재하는지 확인
        return unitInRange(_st) ? Digits[_st - MinUnit] : 0f;
    }

    /// <summary>
    /// Normalisation pass. For groups 0 through 8, it carries every whole thousand upward and moves
    /// any fractional part of the next group down as thousandths. Group 9 is handled by shifting
    /// the unit instead.
    /// </summary>
    private void refreshMetric()
    {
        for (int i = 0; i < 10; i++)
        {
            //Digits.Length를 사용하지 않는 이유는 Digits의 길이(10)가 계산을 중복되게하는 결과를 가지고
            //오기 때문. MinUnit으로 올리는 과정에서 10(qu 10^30까지 표현가능한 단위)까지 가득차서 10^33으로
            //표현되는 오류가 있었다. 때문에, qu단위의 자리 값(Digits[9])을 무시하기 위해 9를 사용한다.
            if (i < 9)
            {
                // 수학연산 / 대입연산 계산이 적용된 상태임을 기억
                if (Digits[i] >= 1000f)
                {
                    // Carry. For example, Digits[0] = 2500 becomes 500, and Digits[1] gains 2.
                    Digits[i + 1] += Mathf.Floor(Digits[i] / 1000f);
                    Digits[i] -= Mathf.Floor(Digits[i] / 1000f) * 1000f;
                    if (Digits[i] < 0f)
                    {
                        Digits[i] = 0f;
                    }
                }
                // Fraction pull-down. Digits[1] = 2.5 with Digits[0] = 100 becomes Digits[1] = 2
                // and Digits[0] = 600. The group is then checked again, because the added
                // thousandths can push it past 999.
                if (Digits[i + 1] > 0 && Digits[i + 1] - Mathf.Floor(Digits[i + 1]) != 0f)
                {
                    Digits[i] += (Digits[i + 1] - Mathf.Floor(Digits[i + 1])) * 1000f;
                    Digits[i + 1] -= Digits[i + 1] - Mathf.Floor(Digits[i + 1]);
                    if (Digits[i] >= 1000f)
                    {
                        Digits[i + 1] += Mathf.Floor(Digits[i] / 1000f);
                        Digits[i] -= Mathf.Floor(Digits[i] / 1000f) * 1000f;
                        if (Digits[i] < 0f)
                        {
                            Digits[i] = 0f;
                        }
                    }

                }
            }
            else
            {
                // Group 9 has no higher slot, so an overflow there moves the whole window up one
                // unit.
                if (Digits[i] >= 1000f)
                {
                    upUnitMetric();
                }
            }
        }
    }

    /// <summary>
    /// With _numUp true, an overflow of Digits[9] is handled by shifting the unit, followed by a
    /// full carry pass. Otherwise a full carry and fraction pass is run.
    /// </summary>
    public void RefreshMetric(bool _numUp = true)
    {
        refreshMetric(_numUp);
    }

    /// <summary>
    /// Both branches end with a full refreshMetric() pass. When _big is set and the top group has
    /// overflowed, the unit is shifted first.
    /// </summary>
    private void refreshMetric(bool _big)
    {
        if (_big) {
            if (Digits[9] >= 1000f)
            {
                upUnitMetric();
                refreshMetric();
            }
            else
            {
                refreshMetric(false);
            }
           }
        else {
            refreshMetric();
        }

    }

    /// <summary>
    /// Shifts every group down one index and increments MinUnit, so the value stays the same while
    /// the window moves up. The old Digits[0] falls out of the window and its value is lost.
    /// </summary>
    private void upUnitMetric()
    {
        //단위 증가 - 단위가 증가하면 숫자가 축소됨
        MinUnit++;
        float[] tTmp = new float[Digits.Length];

        for (int i = 0; i < Digits.Length; i++)
        {
            tTmp[i] = Digits[i];
        }

        for (int i = 1; i < 10; i++)
        {
            // 단위가 증가하기 때문에 숫자는 감소하게됨
            if (i < 9)
            {
                // A copy of the array is taken first, so each group reads its upper neighbour's
                // old value rather than a value already shifted in this pass.
                Digits[i - 1] = tTmp[i];
            }
            else
            {
                Digits[i - 1] = tTmp[i];
                Digits[i] = 0;

                // The old top group now sits in Digits[8]. Any excess over 999 is carried into the
                // cleared Digits[9]. For example, 2500 becomes 500 in Digits[8] and 2 in
                // Digits[9].
                if (Digits[i - 1] >= 1000f)
                {
                    Digits[i] += Mathf.Floor(tTmp[i] / 1000f);
                    Digits[i - 1] -= Mathf.Floor(tTmp[i] / 1000f) * 1000f;
                    if(Digits[i] >= 1000f)
                    {
                        // When the carry itself reaches 1000, the window is shifted again,
                        // recursively.
                        upUnitMetric();
                    }
                }
            }
        }
    }

    private static int pickLargeNum(int _a, int _b)
    {
        return _a >= _b ? _a : _b;
    }

    private static int pickSmallNum(int _a, int _b)
    {
        return _a >= _b ? _b : _a;
    }

    /// <summary>
    /// Clamps a unit offset so that it is never below 0.
    /// </summary>
    private static int newUnit(int _a)
    {
        return _a >= 0 ? _a : 0;
    }

    /// <summary>
    /// MinUnit stays 0 and all ten groups are 0, with a fresh array on every read.
    /// </summary>
    public static SuperBigNum Zero
    {
        get
        {
            SuperBigNum tSbn = new SuperBigNum();
            tSbn.Digits = new float[10];
            for (int i = 0; i < tSbn.Digits.Length; i++)
            {
                tSbn.Digits[i] = 0f;
            }
            return tSbn;
        }
    }

    // 단위를 맞춰줄 필요가 있다.SuperBigNum 기반 연사자
    public static SuperBigNum operator +(SuperBigNum _a, SuperBigNum _b)
    {
        // The result uses the larger MinUnit. Groups of the other operand that lie below that unit
        // read as 0 through valueInRange and are left out of the sum.
        int num = pickLargeNum(_a.MinUnit, _b.MinUnit);

        SuperBigNum tSbn = new SuperBigNum(num);

        for (int i = 0; i < 10; i++)
        {
            // This uses +=, because a carry from the previous index may already be stored in this
            // slot.
            tSbn.Digits[i] += (_a.valueInRange(i + num) + _b.valueInRange(i + num));

            // 계산 문제로 qu는 넘어가지 않는 문제가 있기 때문에 아래의 계산을 조건에 맞게 추가함
            if (i != 9)
            {
                // Here the carry happens at 1000 or more.
                if (tSbn.Digits[i] >= 1000)
                {
                    // Example: 700 + 500 = 1200 leaves 200 here and carries 1 into the next group.
                    tSbn.Digits[i + 1] += Mathf.Floor(tSbn.Digits[i] / 1000f);
                    tSbn.Digits[i] -= Mathf.Floor(tSbn.Digits[i] / 1000f) * 1000f;
                }
            }
            else
            {
                if (tSbn.Digits[i] >= 1000f)
                {
                    // Overflow of the top group raises the unit instead of carrying. This happens
                    // on the last pass, so no later index is affected.
                    tSbn.upUnitMetric();
                }
            }
        }

        return tSbn;
    }

    public static SuperBigNum operator -(SuperBigNum _a, SuperBigNum _b)
    {
        // The result is Zero whenever _a is not strictly greater than _b, so subtraction never
        // goes below zero.
        if (_a > _b)
        {
            SuperBigNum tSbn = Zero;
            int num = _a.MinUnit;
            tSbn = new SuperBigNum(num);

            for (int i = 0; i < 10; i++)
            {
                // Positions are aligned to _a's MinUnit. Parts of _b below that unit are not
                // subtracted.
                tSbn.Digits[i] += (_a.valueInRange(i + num) - _b.valueInRange(i + num));

                if (i < 9)
                {
                    if (tSbn.Digits[i] < 0f)
                    {
                        // Borrow. The next slot is still 0 at this point, so setting it to -1
                        // takes one unit from the next pass. For 5000 - 1: group 0 becomes -1 +
                        // 1000 = 999, and group 1 becomes -1 + 5 = 4, giving 4999.
                        tSbn.Digits[i] += 1000f;
                        tSbn.Digits[i + 1] = -1f;
                    }
                }
                else
                {
                    if (tSbn.Digits[i] < 0f)
                    {
                        // A negative top group cannot be borrowed from, so the result falls back
                        // to Zero.
                        tSbn = Zero;
                    }
                }
            }

            // Trims float noise in the lowest group to three decimals before normalising.
            tSbn.Digits[0] = FloorPointNum(tSbn.Digits[0], 3);
            tSbn.RefreshMetric();
            return tSbn;
        }

        return Zero;
    }

    /// <summary>
    /// Each step multiplies by the leading group of _a (with its thousandths) and shifts the unit
    /// by that group's position. _b of 1 or less returns _a unchanged.
    /// </summary>
    public static SuperBigNum CCPower(SuperBigNum _a, int _b)
    {
        SuperBigNum tSbn = _a;
        // Runs _b - 1 times. For _a = 2000 (Digits[1] = 2, leading value 2, top position 1) and _b
        // = 3, the first pass gives 4 at position 2 (4,000,000). The second gives 8 at position 3
        // (8,000,000,000).
        for (int i = _b-1; i > 0; i--)
        {
            tSbn *= _a.t_metricFloat();
            tSbn.MinUnit += _a.t_metricMaxSt();
            tSbn.refreshMetric(true);
        }
        return tSbn;
    }

    public override string ToString()
    {
        return ToString(2);
    }

    /// <summary>
    /// Formats the highest non-zero group, with the group below it as a fraction, to _d decimals,
    /// followed by the suffix for that group's absolute position. Digits[2] = 12 and Digits[1] =
    /// 345 at MinUnit 0 give 12.345 shown with _d decimals, followed by "M".
    /// </summary>
    public string ToString(int _d)
    {
        for (int i = Digits.Length - 1; i >= 0; i--)
        {
            if (Digits[i] > 0f)
            {
                // The index passed to maxDigit is relative to the window, while the suffix uses
                // the absolute position, which includes MinUnit.
                return maxDigit(i).ToString(string.Format("F{0}",_d)) + Digits_StB(t_metricMaxSt());
            }
        }

        return "0";
    }

    /// <summary>
    /// Writes every group as three zero-padded whole digits, from the top group down, with
    /// fractions dropped. MinUnit adds no trailing zeros, so only the ten stored groups appear.
    /// </summary>
    public string ToStringForever()
    {
        var wRevert = string.Empty;
        var wTmp = string.Empty;

        for (int i = Digits.Length - 1; i >= 0 ; i--)
        {
            int v = Mathf.FloorToInt(Digits[i]);
            wTmp = v.ToString("D3");
            wRevert = string.Format("{0}{1}", wRevert, wTmp);
        }

        // Removes the padding of the empty upper groups. For example, Digits[1] = 12 and Digits[0]
        // = 5 give "12005".
        wRevert = wRevert.TrimStart('0');

        if (wRevert.Length.Equals(0))
            wRevert = "0";

        return wRevert;
    }

    /// <summary>
    /// Output is read back by the JSONObject constructor. Both sides use the keys "MinUnit" and
    /// "Digits", and the array has ten elements.
    /// </summary>
    public JSONObject ToJson()
    {
        JSONObject wJson = new JSONObject();
        wJson.AddField("MinUnit", this.MinUnit);
        wJson.AddField("Digits", new JSONObject(JSONObject.Type.ARRAY));
        for (int i = 0; i < Digits.Length; i++) {
            wJson["Digits"].Add(Digits[i]);
        }

        return wJson;
    }

    /// <summary>
    /// Maps a position (a power of 1000) to a suffix. Position 0 has no suffix, positions 1 to 8
    /// use single letters, and higher positions use "n" followed by the number.
    /// </summary>
    private string Digits_StB(int _dst)
    {
        switch (_dst)
        {
            case 0:
                return string.Empty;
            case 1:
                return "K";
            case 2:
                return "M";
            case 3:
                return "G";
            case 4:
                return "T";
            case 5:
                return "P";
            case 6:
                return "E";
            case 7:
                return "Z";
            case 8:
                return "Y";
            default:
                return "n" + _dst;
        }
    }

    //현재 숫자를 반환
    private float t_metricFloat()
    {
        // Leading value of the number: the top non-zero group plus the group below it in
        // thousandths, as computed by maxDigit.
        for (int i = Digits.Length - 1; i >= 0; i--)
        {
            if (Digits[i] > 0f)
            {
                return maxDigit(i);
            }
        }

        return 0f;
    }

    // MinUnit = 5, Digits[3] > 0에서 t_metricMaxSt()는 8을 반환한다.
    private int t_metricMaxSt()
    {
        if(Digits.Length > 0)
        {
            for(int i = Digits.Length - 1; i >= 0; i--)
            {
                if(Digits[i] > 0f)
                {
                    return i + MinUnit;
                }
            }
        }
        // An all-zero number reports position 0, the same as a number whose top group is group 0.
        return 0;
    }

    // 배열의 길이만큼 반복하며 값이 0일 경우 true 반환
    public bool IsZero
    {
        get
        {
            for(int i = 0; i < Digits.Length; i++)
            {
                if (Digits[i] != 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Approximate ratio, built only from each operand's leading value and top position.
    /// </summary>
    public static float operator / (SuperBigNum _a, SuperBigNum _b)
    {
        if (_b.IsZero)
        {
            return _a.t_metricFloat();
        }
        // Example: 6000 / 3 is (6 / 3) * 1000^(1 - 0), which is 2000.
        float num = _a.t_metricFloat() / _b.t_metricFloat() * Mathf.Pow(1000f, (float)(_a.t_metricMaxSt() - _b.t_metricMaxSt()));
        return float.Parse(num.ToString());
    }

    /// <summary>
    /// Compares top positions first. When they are equal, it walks positions downward from the top
    /// to the smaller MinUnit and decides at the first group that differs. Equal values return
    /// false.
    /// </summary>
    public static bool operator >(SuperBigNum _a, SuperBigNum _b)
    {
        if (_a.t_metricMaxSt() > _b.t_metricMaxSt())
        {
            return true;
        }

        if(_a.t_metricMaxSt() == _b.t_metricMaxSt())
        {
            // Both operands share the same top position here, so pickLargeNum only returns that
            // shared value.
            for (int i = pickLargeNum(_a.t_metricMaxSt(), _b.t_metricMaxSt()); i >= pickSmallNum(_a.MinUnit, _b.MinUnit); i--)
            {
                if (_a.valueInRange(i) > _b.valueInRange(i))
                {
                    return true;
                }
                else if (_a.valueInRange(i) < _b.valueInRange(i))
                {
                    return false;
                }
            }
        }

        return false;
    }

    public static bool operator >=(SuperBigNum _a, SuperBigNum _b)
    {
        return _a == _b || _a > _b ? true : false;
    }

    public static bool operator <=(SuperBigNum _a, SuperBigNum _b)
    {
        return _a == _b || _a < _b ? true : false;
    }

    /// <summary>
    /// True exactly when the values are neither equal nor _a &gt; _b.
    /// </summary>
    public static bool operator <(SuperBigNum _a, SuperBigNum _b)
    {
        return _a == _b || _a > _b ? false : true;
    }

    /// <summary>
    /// Compares by absolute position, so equal values stored under different units match. MinUnit 0
    /// with Digits[1] = 5 equals MinUnit 1 with Digits[0] = 5.
    /// </summary>
    public static bool operator ==(SuperBigNum _a, SuperBigNum _b)
    {
        // The range runs from the lower of the two MinUnits through the higher top position.
        // Groups outside an operand's window read as 0.
        for (int i = pickSmallNum(_a.MinUnit, _b.MinUnit); i < pickLargeNum(_a.t_metricMaxSt(), _b.t_metricMaxSt()) + 1; i++)
        {
            if (_a.valueInRange(i) != _b.valueInRange(i))
            {
                return false;
            }
        }
        return true;
    }

    public static bool operator !=(SuperBigNum _a, SuperBigNum _b)
    {
        return _a == _b ? false : true;
    }

    /// <summary>
    /// Value equality through the == operator, for boxed SuperBigNum instances.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj.GetType().Equals(typeof(SuperBigNum)) && this == (SuperBigNum)obj;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// A factor greater than 1 shifts the unit on overflow of Digits[9] and carries all groups.
    /// A factor between 0 and 1 does a full carry and
    /// fraction pass.
    /// </summary>
    public static SuperBigNum operator * (SuperBigNum _a, float _f)
    {
        // Keeps _a's unit and scales each group in place. The carry pass afterwards puts the
        // groups back in range.
        SuperBigNum tSbn = new SuperBigNum(_a.MinUnit);

        if (_f > 1)
        {
            for (int i = 0; i < 10; i++)
            {
                // Example: groups [500, 2] multiplied by 3 become [1500, 6], and carrying turns
                // them into [500, 7].
                tSbn.Digits[i] = _a.Digits[i] * _f;
            }
            tSbn.refreshMetric(true);
        }
        else if(_f == 1)
        {
            // A factor of 1 returns _a without building a new array.
            return _a;
        }
        else if(_f < 1 && _f > 0)
        {
            for (int i = 0; i < 10; i++)
            {
                // Fractions spread downward in the pass that follows. Groups [0, 5] multiplied by
                // 0.5 become [0, 2.5], then [500, 2].
                tSbn.Digits[i] = _a.Digits[i] * _f;
            }
            tSbn.refreshMetric(false);
        }
        else if(_f == 0)
        {
            return Zero;
        }
        else
        {
            for (int i = 0; i < 10; i++)
            {
                tSbn.Digits[i] = _a.Digits[i] * 2000000f;
            }
            tSbn.refreshMetric(true);
        }

        return tSbn;
    }

    /// <summary>
    /// Rounds down to _pointNum decimal places. (3.14159, 2) gives 3.14. With 0 places, -1.5 gives
    /// -2, because Floor rounds toward minus infinity.
    /// </summary>
    public static float FloorPointNum(float _value, int _pointNum)
    {
        return (Mathf.Floor(_value * Mathf.Pow(10, _pointNum))) / Mathf.Pow(10, _pointNum);
    }

    /// <summary>
    /// Fractional part of _f. For example, 2.75 gives 0.75.
    /// </summary>
    public static float GetDecimalPoint(float _f)
    {
        return _f - FloorPointNum(_f, 0);
    }

    /// <summary>
    /// Random leading value from 1 up to 1000, at a position between the two top positions
    /// inclusive. The integer Random.Range excludes its upper bound, hence the + 1. The instance's
    /// own value is not used.
    /// </summary>
    public SuperBigNum me_randRang(SuperBigNum _a, SuperBigNum _b)
    {
        return new SuperBigNum(UnityEngine.Random.Range(1f, 1000f), UnityEngine.Random.Range(_a.t_metricMaxSt(), _b.t_metricMaxSt() + 1));
    }

    /// <summary>
    /// Random leading value from 1 up to 20, at position _st.
    /// </summary>
    public SuperBigNum me_randRang(int _st)
    {
        return new SuperBigNum(UnityEngine.Random.Range(1f, 20f), _st);
    }
}

#endregion



#region 저장항목 세부 구성

/// <summary>
/// Set assigns all three fields at once. Since this is a struct, calling it on a copy does not
/// change the sceneryInfo stored in PlayerInfo.
/// </summary>
[Serializable]
public struct SceneryInfo
{
    public string BgID;
    public string Name;
    public int VFXIdx;
    public void Set(string _bgId, string _name, int _vfx) {
        BgID = _bgId;
        Name = _name;
        VFXIdx = _vfx;
    }
}

/// <summary>
/// Stored as a whole inside PlayerInfo.partnerInfo, so any field added here is saved along with
/// that list.
/// </summary>
[Serializable]
public class PartnerInfo
{
    public int id;
    public int lv;
    public bool isDead;
    public bool isLock;
    public List<int> skillLv;
    public List<int> equipLv;
    public int curSkinIdx;
    public List<bool> skinUnlock;

    // add
    public bool isLeaveTeam;
}

/// <summary>
/// Entry type of PlayerInfo.summonInfo.
/// </summary>
[Serializable]
public class SummonInfo
{
    public int id;
    public int lv;
    public bool isLock;
    public List<int> skillLv;
}

/// <summary>
/// Entry type of PlayerInfo.talent.
/// </summary>
[Serializable]
public class TalentInfo
{
    public int id;
    public int lv;
}

[Serializable]
public class StorySaveList
{
    public Dictionary<int, int> data;
}

[Serializable]
public class ExpEventInfo
{
    public int miles;
    public DateTime rewardDay;
}

/// <summary>
/// Used in both PlayerInfo.achieve and PlayerInfo.valvatecGameReward.
/// </summary>
[Serializable]
public class AchieveInfo
{
    public int id = 0;
    public int getRewardLv = 0;
    /// <summary>
    /// Starts as default SuperBigNum, so its Digits is null until a value is assigned.
    /// </summary>
    public SuperBigNum val;
}

/// <summary>
/// Entry type of PlayerInfo.flags and PlayerInfo.quanoRexFlag.
/// </summary>
[Serializable]
public class Flag
{
    public int id;
    public bool isChecked;
    public int step;
    public DateTime time;
}
#endregion
