/*
 * Acts as a central lookup component. It holds positional name tables for scenes, scene effects
 * and music, and does text lookups over a shared static language table. It also maps summon types,
 * partner ids and indices, and gem types to animation names, skins, heights and icons. The event
 * section answers story questions by reading flags, story round, miles and partner state from
 * PlayerSave.Instance. LanguageData and Lang are static and must be filled before any text method
 * runs. Instance is set by the first Awake, and later copies leave it unchanged. Most mapping
 * methods return an empty string, 0, 25 or false for inputs their switch does not list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainInfo : MonoBehaviour
{
    /// <summary>
    /// Assigned only by the first instance to run Awake. Later instances never replace it, and
    /// nothing here clears it.
    /// </summary>
    public static MainInfo Instance;
    /// <summary>
    /// Picks the language column. The enum name is lowercased to form the field key, so E_Lang.EN
    /// reads the "en" field of a row.
    /// </summary>
    public static E_Lang Lang;
    [HideInInspector]
    public static JSONObject LanguageData;
    public Dictionary<string, float> Parameter = new Dictionary<string, float>();

    public MainInfo()
    {
    }

    #region Variables

    #region 씬 관련

    /// <summary>
    /// Indexed by the int value of E_Scene, so the order must match that enum. Entry 0 is an empty
    /// string, so scene value 0 has no scene name.
    /// </summary>
    private string[] _SceneNames = new string[]
    {
        string.Empty,
        "MainSignIn",
        "MainBattle",
        "MainLogo",
        "Mainbuho2"
    };
    public string[] SceneNames { get { return _SceneNames; } }
    public string GetSceneName(E_Scene _scene)
    {
        return _SceneNames[(int)_scene];
    }

    /// <summary>
    /// Eight effect names chosen by GetSceneVFXName from the saved scenery index.
    /// </summary>
    private string[] _SceneVFX = new string[]
    {
        "FX_01_sunLight",
        "FX_02_Rain",
        "FX_03_Lighting",
        "FX_04_Snow",
        "FX_05_Star",
        "FX_06_Smoke",
        "FX_07_Glow",
        "FX_08_Glow2"
    };

    /// <summary>
    /// The saved VFXIdx is treated as 1-based. A value of 1 gives index 0, "FX_01_sunLight", and a
    /// value of 3 gives "FX_03_Lighting". Zero or negative values are clamped to index 0, so they
    /// also give the first effect.
    /// </summary>
    public string GetSceneVFXName
    {
        get
        {
            var _idx = PlayerSave.Instance.Info.sceneryInfo.VFXIdx - 1;

            if (_idx < 0)
            {
                _idx = 0;
            }

            return _SceneVFX[_idx];
        }
    }
    #endregion

    #region 배경음 관련

    /// <summary>
    /// Read by position using the int value of eBGM, so inserting or reordering entries shifts
    /// which track every enum value plays.
    /// </summary>
    private string[] _BGMNames = new string[]
    {
        "BGM_01",
        "BGM_OP",
        "BGM_MainTheme",
        "BGM_Belum",
        "BGM_Dead",
        "BGM_PT01",
        "BGM_PT02",
        "BGM_PT03",
        "BGM_PT04",
        "BGM_PT05",
        "BGM_PT06",
        "BGM_PT07",
        "BGM_PT08",
        "Mr_TinyNew",
        "NormalCredits",
        "StudioCredits",
        "BGM_Dead_Long",
        "BGM_PT01_2",
        "BGM_ED_Part1"
    };
    public string GetBGMName(eBGM _bgm)
    {
        return _BGMNames[(int)_bgm];
    }
    #endregion

    #endregion

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Finds the row whose id matches and returns an empty string if none does. If Lang is set,
    /// that column is used. Otherwise the system language decides: any of the three Chinese values
    /// reads the TW column, Japanese reads JP, and every other language reads EN. The text then
    /// passes through ReplaceSymbols.
    /// </summary>
    public static string GetLangMayBeforceChooseLang(string _key)
    {
        var _lang = string.Empty;
        // FindIndex is a linear search, so when ids are duplicated the first matching row wins.
        var _index = LanguageData.list.FindIndex(x => x["id"].str.Equals(_key));

        if (_index < 0)
        {
            return _lang;
        }

        if (Lang != E_Lang.Null)
        {
            _lang = LanguageData[_index][Lang.ToString().ToLower()].str;
        }
        else
        {
            var _nowSysLang = Application.systemLanguage;

            if (_nowSysLang == SystemLanguage.Chinese || _nowSysLang == SystemLanguage.ChineseSimplified || _nowSysLang == SystemLanguage.ChineseTraditional)
            {
                _lang = LanguageData[_index][E_Lang.TW.ToString().ToLower()].str;
            }
            else
            {
                switch (_nowSysLang)
                {
                    case SystemLanguage.Japanese:
                        _lang = LanguageData[_index][E_Lang.JP.ToString().ToLower()].str;
                        break;
                    default:
                        _lang = LanguageData[_index][E_Lang.EN.ToString().ToLower()].str;
                        break;
                }
            }
        }
        ReplaceSymbols(ref _lang);
        return _lang;
    }

    /// <summary>
    /// Unlike GetLangMayBeforceChooseLang, this always uses the Lang column and has no
    /// system-language fallback. A missing id gives an empty string.
    /// </summary>
    public static string GetLang(string _key)
    {
        var _lang = string.Empty;
        var _index = LanguageData.list.FindIndex(x => x["id"].str.Equals(_key));

        if (_index < 0)
        {
            return _lang;
        }

        _lang = LanguageData[_index][Lang.ToString().ToLower()].str;

        ReplaceSymbols(ref _lang);
        return _lang;
    }

    /// <summary>
    /// Turns every "[n]" marker into a newline, so "A[n]B" becomes "A" and "B" on two lines.
    /// </summary>
    public static void ReplaceSymbols(ref string _str)
    {
        _str = _str.Replace("[n]", "\n");
    }

    /// <summary>
    /// Collects texts for every row from the begin id's position to the end id's position, both
    /// included, in list order. If begin sits at row 10 and end at row 12, three strings come back.
    /// If either id is missing, or end comes before begin, the list is empty.
    /// </summary>
    public static List<string> GetLangsByKey(string _beginKey, string _endKey)
    {
        var _langs = new List<string>();
        var _startIndex = LanguageData.list.FindIndex(x => x["id"].str.Equals(_beginKey));
        var _endIndex = LanguageData.list.FindIndex(x => x["id"].str.Equals(_endKey));

        if (_startIndex < 0 || _endIndex < 0)
        {
            return _langs;
        }

        var _langText = string.Empty;
        for (int i = _startIndex; i <= _endIndex; i++)
        {
            _langText = LanguageData[i][Lang.ToString().ToLower()].str;
            ReplaceSymbols(ref _langText);
            _langs.Add(_langText);
        }

        return _langs;
    }

    /// <summary>
    /// Walks the same inclusive row range as GetLangsByKey but returns the raw id of each row, with
    /// no language lookup and no symbol replacement.
    /// </summary>
    public static List<string> GetLangsIDByKey(string _beginKey, string _endKey)
    {
        var _langs = new List<string>();
        var _startIndex = LanguageData.list.FindIndex(x => x["id"].str.Equals(_beginKey));
        var _endIndex = LanguageData.list.FindIndex(x => x["id"].str.Equals(_endKey));

        if (_startIndex < 0 || _endIndex < 0)
        {
            return _langs;
        }

        var _langText = string.Empty;
        for (int i = _startIndex; i <= _endIndex; i++)
        {
            _langText = LanguageData[i]["id"].str;
            _langs.Add(_langText);
        }

        return _langs;
    }

    #region Summon 커스텀

    /// <summary>
    /// Cat2 shares the plain "Hero" skin with None, and any type not listed gives an empty string.
    /// </summary>
    public string GetSummonHeroSkin(E_SummonType _summon)
    {
        string _skin = string.Empty;

        switch (_summon)
        {
            case E_SummonType.None:
                _skin = "Hero";
                break;
            case E_SummonType.Ape:
                _skin = "Hero_Ape";
                break;
            case E_SummonType.Bear:
                _skin = "Hero_Bear";
                break;
            case E_SummonType.Bird:
                _skin = "Hero_Bird";
                break;
            case E_SummonType.Cat:
                _skin = "Hero_Cat";
                break;
            case E_SummonType.Cat2:
                _skin = "Hero";
                break;
            case E_SummonType.Dodo:
                _skin = "Hero_Dodo";
                break;
            case E_SummonType.Dog:
                _skin = "Hero_Dog";
                break;
            case E_SummonType.Pig:
                _skin = "Hero_Pig";
                break;
        }

        return _skin;
    }

    /// <summary>
    /// Unlike the skin, move and run lookups, Cat2 has its own idle name here.
    /// </summary>
    public string GetSummonHeroIdle(E_SummonType _summon)
    {
        string _skin = string.Empty;

        switch (_summon)
        {
            case E_SummonType.None:
                _skin = "Idle";
                break;
            case E_SummonType.Ape:
                _skin = "Idle_Ape";
                break;
            case E_SummonType.Bear:
                _skin = "Idle_Bear";
                break;
            case E_SummonType.Bird:
                _skin = "Idle_Bird";
                break;
            case E_SummonType.Cat:
                _skin = "Idle_Cat";
                break;
            case E_SummonType.Cat2:
                _skin = "Idle_Cat2";
                break;
            case E_SummonType.Dodo:
                _skin = "Idle_Dodo";
                break;
            case E_SummonType.Dog:
                _skin = "Idle_Dog";
                break;
            case E_SummonType.Pig:
                _skin = "Idle_Pig";
                break;
        }

        return _skin;
    }

    /// <summary>
    /// Cat2 falls back to the base "Move" name, the same as None.
    /// </summary>
    public string GetSummonHeroMove(E_SummonType _summon)
    {
        string _skin = string.Empty;

        switch (_summon)
        {
            case E_SummonType.None:
                _skin = "Move";
                break;
            case E_SummonType.Ape:
                _skin = "Move_Ape";
                break;
            case E_SummonType.Bear:
                _skin = "Move_Bear";
                break;
            case E_SummonType.Bird:
                _skin = "Move_Bird";
                break;
            case E_SummonType.Cat:
                _skin = "Move_Cat";
                break;
            case E_SummonType.Cat2:
                _skin = "Move";
                break;
            case E_SummonType.Dodo:
                _skin = "Move_Dodo";
                break;
            case E_SummonType.Dog:
                _skin = "Move_Dog";
                break;
            case E_SummonType.Pig:
                _skin = "Move_Pig";
                break;
        }

        return _skin;
    }

    /// <summary>
    /// Cat2 falls back to the base "Run" name, the same as None.
    /// </summary>
    public string GetSummonHeroRun(E_SummonType _summon)
    {
        string _skin = string.Empty;

        switch (_summon)
        {
            case E_SummonType.None:
                _skin = "Run";
                break;
            case E_SummonType.Ape:
                _skin = "Run_Ape";
                break;
            case E_SummonType.Bear:
                _skin = "Run_Bear";
                break;
            case E_SummonType.Bird:
                _skin = "Run_Bird";
                break;
            case E_SummonType.Cat:
                _skin = "Run_Cat";
                break;
            case E_SummonType.Cat2:
                _skin = "Run";
                break;
            case E_SummonType.Dodo:
                _skin = "Run_Dodo";
                break;
            case E_SummonType.Dog:
                _skin = "Run_Dog";
                break;
            case E_SummonType.Pig:
                _skin = "Run_Pig";
                break;
        }

        return _skin;
    }

    /// <summary>
    /// None has no case, so it returns an empty string.
    /// </summary>
    public string GetSummonHeroCharge(E_SummonType _summon)
    {
        string _animationName = string.Empty;

        switch (_summon)
        {
            case E_SummonType.Ape:
                _animationName = "Charge_Ape";
                break;
            case E_SummonType.Bear:
                _animationName = "Charge_Bear";
                break;
            case E_SummonType.Bird:
                _animationName = "Charge_Bird";
                break;
            case E_SummonType.Cat:
                _animationName = "Charge_Cat";
                break;
            case E_SummonType.Cat2:
                _animationName = "Charge_Cat2";
                break;
            case E_SummonType.Dodo:
                _animationName = "Charge_Dodo";
                break;
            case E_SummonType.Dog:
                _animationName = "Charge_Dog";
                break;
            case E_SummonType.Pig:
                _animationName = "Charge_Pig";
                break;
        }

        return _animationName;
    }

    /// <summary>
    /// None and Cat2 both give 0. Ape gives the largest value, 4.
    /// </summary>
    public int GetSummonHeroAtkAmount(E_SummonType _summon)
    {
        int _amount = 0;

        switch (_summon)
        {
            case E_SummonType.None:
                break;
            case E_SummonType.Ape:
                _amount = 4;
                break;
            case E_SummonType.Bear:
                _amount = 3;
                break;
            case E_SummonType.Bird:
                _amount = 3;
                break;
            case E_SummonType.Cat:
                _amount = 3;
                break;
            case E_SummonType.Cat2:
                break;
            case E_SummonType.Dodo:
                _amount = 1;
                break;
            case E_SummonType.Dog:
                _amount = 1;
                break;
            case E_SummonType.Pig:
                _amount = 3;
                break;
        }

        return _amount;
    }

    /// <summary>
    /// 메인의 SummonSkeleton에서 weapon attachment를 뽑을 때 미리 정해진 인덱스 중 하나로 사용
    /// </summary>
    /// <param name="_summon"></param>
    /// <returns></returns>
    public string[] GetSummonSKNames(E_SummonType _summon)
    {
        var _result = new string[] { };
        baseNpc _npc = default(baseNpc);
        var _heroPicId = 0;

        // Each summon type maps to a fixed npc id. None has no case, so id 0 is passed to the
        // lookup as is.
        switch (_summon)
        {
            case E_SummonType.Ape:
                _heroPicId = 110007;
                break;
            case E_SummonType.Bear:
                _heroPicId = 110006;
                break;
            case E_SummonType.Bird:
                _heroPicId = 110005;
                break;
            case E_SummonType.Cat:
                _heroPicId = 110001;
                break;
            case E_SummonType.Cat2:
                _heroPicId = 110008;
                break;
            case E_SummonType.Dodo:
                _heroPicId = 110003;
                break;
            case E_SummonType.Dog:
                _heroPicId = 110004;
                break;
            case E_SummonType.Pig:
                _heroPicId = 110002;
                break;
        }

        _npc = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_heroPicId);     // 데이터 시트와 여기서 읽는 파일 차이가 있는 것으로 보이나, IsPartner를 판단해야 해서 데이터 시트로 읽기로 바꿀 수 밖에 없었음!
        _result = _npc.pic;

        return _result;
    }

    #endregion

    #region Hero 커스텀

    // _idx는 PlayerSave.Instance.Info.stampPartnerIdx값 들어감.
    // _isHero면 true
    public string GetHeroCHExpression(int _idx, bool _isHero = true)
    {
        string _expression = string.Empty;

        // Indices 1, 2 and 4 give different names depending on _isHero, while the other cases are
        // shared. An index outside 0 to 11 gives an empty string.
        switch (_idx)
        {
            case 0:
                _expression = "00_Idle";
                break;
            case 1:
                if (_isHero)
                    _expression = "01_Normal";
                else
                    _expression = "01_Angry";
                break;
            case 2:
                if (_isHero)
                    _expression = "02_Joy";
                else
                    _expression = "02_Sad";
                break;
            case 3:
                _expression = "03_Happy";
                break;
            case 4:
                if (_isHero)
                    _expression = "04_Sneaky";
                else
                    _expression = "04_Surprised";
                break;
            case 5:
                _expression = "05_Serious";
                break;
            case 6:
                _expression = "06_Angry";
                break;
            case 7:
                _expression = "07_Nurvous";
                break;
            case 8:
                _expression = "08_Suprise";
                break;
            case 9:
                _expression = "09_Confuse";
                break;
            case 10:
                _expression = "10_Grief";
                break;
            case 11:
                _expression = "11_Cry";
                break;
        }

        return _expression;
    }

    /// <summary>
    /// Only 2 to 5 have their own skins. Every other value, including 0, 1, negatives and anything
    /// above 5, gives "Hero".
    /// </summary>
    public string GetHeroSkin(int _idx)
    {
        switch (_idx)
        {
            default:
                return "Hero";
            case 2:
                return "Hero_Skin2";
            case 3:
                return "Hero_Skin3";
            case 4:
                return "Hero_Skin4";
            case 5:
                return "Hero_Skin5";
        }
    }

    /// <summary>
    /// Index 5 reuses the Skin2 effect rather than a Skin5 one, and every unlisted value gives
    /// "Hero_FX".
    /// </summary>
    public string GetHeroVFXSkin(int _idx)
    {
        switch (_idx)
        {
            default:
                return "Hero_FX";
            case 2:
                return "Hero_FX_Skin2";
            case 3:
                return "Hero_FX_Skin3";
            case 4:
                return "Hero_FX_Skin4";
            case 5:
                return "Hero_FX_Skin2";
        }
    }

    #endregion

    #region Partner const 값

    /// <summary>
    /// Remaps a partner index: 3 becomes 5, 4 becomes 3, 5 becomes 4, and 6 and 7 swap. Every other
    /// value, including 1, 2 and 8, comes back unchanged.
    /// </summary>
    public int GetPartnerFixIndex(int _idx)
    {
        switch (_idx)
        {
            default:
                return _idx;
            case 1:
            case 2:
            case 8:
                return _idx;
            case 3:
                return 5;
            case 4:
                return 3;
            case 5:
                return 4;
            case 6:
                return 7;
            case 7:
                return 6;
        }
    }

    /// <summary>
    /// Covers ids 139901 to 139909 and 139917 to 139919. The last three return Stand names instead
    /// of Idle ones, and any other id gives an empty string.
    /// </summary>
    public string GetbuhorIdle(int _id)
    {
        switch (_id)
        {
            case 139901:
                return "Idle_AJ";
            case 139902:
                return "Idle_AM";
            case 139903:
                return "Idle_CH";
            case 139904:
                return "Idle_Cia";
            case 139905:
                return "Idle_Do";
            case 139906:
                return "Idle_KF";
            case 139907:
                return "Idle_M";
            case 139908:
                return "Idle_SLW";
            case 139909:
                return "Idle_U";
            case 139917:
                return "Stand_Cia";
            case 139918:
                return "Stand_KF";
            case 139919:
                return "Stand_SLW";
        }
        return string.Empty;
    }

    /// <summary>
    /// Only four ids have a disappear animation, so callers get an empty string for the rest and
    /// must handle it.
    /// </summary>
    public string GetbuhorDisappear(int _id)
    {
        switch (_id)
        {
            case 139902:
                return "Disappear_AM";
            case 139903:
                return "Disappear_CH";
            case 139907:
                return "Disappear_M";
            case 139909:
                return "Disappear_U";

            default:
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Six ids have a show animation. 139908 uses the "Show_SLW2" name, and unlisted ids give an
    /// empty string.
    /// </summary>
    public string GetbuhorShow(int _id)
    {
        switch (_id)
        {
            case 139902:
                return "Show_AM";
            case 139903:
                return "Show_CH";
            case 139906:
                return "Show_KF";
            case 139907:
                return "Show_M";
            case 139908:
                return "Show_SLW2";
            case 139909:
                return "Show_U";

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Four ids are listed, and all others give an empty string.
    /// </summary>
    public string GetbuhorStand(int _id)
    {
        switch (_id)
        {
            case 139904:
                return "Stand_Cia";
            case 139905:
                return "Stand_Do";
            case 139906:
                return "Stand_KF";
            case 139908:
                return "Stand_SLW";

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Six ids are listed. 139908 uses the "Talk_SLW2" name, and unlisted ids give an empty string.
    /// </summary>
    public string GetbuhorTalk(int _id)
    {
        switch (_id)
        {
            case 139901:
                return "Talk_AJ";
            case 139902:
                return "Talk_AM";
            case 139904:
                return "Talk_Cia";
            case 139906:
                return "Talk_KF";
            case 139908:
                return "Talk_SLW2";
            case 139909:
                return "Talk_U";

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Only 139904 and 139908 have a walk animation.
    /// </summary>
    public string GetbuhorWalk(int _idx)
    {
        switch (_idx)
        {
            case 139904:
                return "Walk_Cia";
            case 139908:
                return "Walk_SLW";

            default:
                return string.Empty;
        }
    }

    // 버러드 개별(외형 제외) 이벤트 항목
    public basebuhoEvent GetbuhorLoopTalkEvent(int _idx)
    {
        var _eventId = 0;
        var _rand = 0;

        // This method is keyed by partner index, not by id. Unity's integer Random.Range excludes
        // its upper bound. Index 2 picks 309001 or 309002 only once CompletebuhoFlagStep(309001,
        // 2) is true, and before that always gives 309001. Index 3 picks 309005 to 309007, and
        // index 9 picks 309008 to 309010. Indices 5, 6 and all others return the type's default
        // value without any data lookup.
        switch (_idx)
        {
            case 1: // AJ상 :: LOOP_AJ_kizunaidle_k_JP_01
                _eventId = 309003;
                break;
            case 2: // AM :: LOOP_AM_100504-1; LOOP_AM_121002
                _rand = UnityEngine.Random.Range(1, 3);
                _eventId = PlayerSave.Instance.CompletebuhoFlagStep(309001, 2) == true ? (309000 + _rand) : (309001);
                break;
            case 3: // 체셔 :: 309005~309007; 현재, 이벤트 텍스트는 3개 동일
                _rand = UnityEngine.Random.Range(5, 8);

                _eventId = (309000 + _rand);
                break;
            case 4: // 도도 :: LOOP_Do_Short_Idle04_1
                _eventId = 309004;
                break;
            case 7: // 순록
                _eventId = 309012;
                break;
            case 8: // 우시
                _eventId = 309011;
                break;
            case 9: // 키브
                _rand = UnityEngine.Random.Range(8, 11);
                _eventId = (309000 + _rand);
                break;
            default:
                {
                    return default(basebuhoEvent);
                }
        }

        return DataManager_Super.Instance.GetGameDataByID<basebuhoEvent>(_eventId);
    }

    /// <summary>
    /// Keyed by id. Any id not listed, including 0, gives 25.
    /// </summary>
    public int GetbuhorHeight(int _id)
    {
        switch (_id)
        {
            case 139901:
                return 180;
            case 139902:
                return 180;
            case 139903:
                return 230;
            case 139904:
                return 210;
            case 139905:
                return 115;
            case 139906:
                return 190;
            case 139907:
                return 180;
            case 139908:
                return 190;
            case 139909:
                return 210;
            case 139917:
                return 180;
            case 139918:
                return 170;
            case 139919:
                return 170;
            case 100001:
                return 165;
            default:
                return 25;
        }
    }

    /// <summary>
    /// Keyed by index rather than id, with its own values. Indices 5, 6 and all others give 25.
    /// </summary>
    public int GetBuhorHeightWithIndex(int _index)
    {
        switch (_index)
        {
            case 1:
                return 190;
            case 2:
                return 190;
            case 3:
                return 210;
            case 4:
                return 210;
            case 7:
                return 180;
            case 8:
                return 180;
            case 9:
                return 115;
            default:
                return 25;
        }
    }

    /// <summary>
    /// Seven indices have a float height, and everything else gives 0.
    /// </summary>
    public float GetBuhorHintHeight(int _index)
    {
        switch (_index)
        {
            case 2:
                return 1.9f;
            case 3:
                return 2.05f;
            case 4:
                return 2.05f;
            case 6:
                return 1.52f;
            case 9:
                return 2.65f;
            case 12:
                return 3.3f;
            case 13:
                return 1.0f;

            default:
                return 0;
        }
    }

    /// <summary>
    /// ShowDialog시 PartnerObject 및 FakePartner Object의 NameLabel 위치 조정
    /// </summary>
    /// <param name="_index"></param>
    /// <returns></returns>
    public int NameLabelHeight(int _index)
    {
        // Covers indices 1 to 9 and 11 to 14. Index 10 and any other value give 0.
        switch (_index)
        {
            case 1:
                return 158;
            case 2:
                return 158;
            case 3:
                return 170;
            case 4:
                return 180;
            case 5:
                return 204;
            case 6:
                return 153;
            case 7:
                return 148;
            case 8:
                return 160;
            case 9:
                return 86;
            case 11:
                return 90;      // 되새
            case 12:
                return 90;      // 카에루
            case 13:
                return 112;       // 니아
            case 14:
                return 88;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Icon numbers follow the ids except for 140006 and 140007, which swap to _07 and _06.
    /// Unlisted ids give an empty string.
    /// </summary>
    public string GetPartnerTotemIconName(int _id)
    {
        switch (_id)
        {
            case 140001:
                return "UI_PTLOGO_01";
            case 140002:
                return "UI_PTLOGO_02";
            case 140003:
                return "UI_PTLOGO_03";
            case 140004:
                return "UI_PTLOGO_04";
            case 140005:
                return "UI_PTLOGO_05";
            case 140006:
                return "UI_PTLOGO_07";
            case 140007:
                return "UI_PTLOGO_06";
            case 140008:
                return "UI_PTLOGO_08";
        }
        return string.Empty;
    }

    /// <summary>
    /// Uses the same id-to-number pattern as the totem icons, including the 06/07 swap.
    /// </summary>
    public string GetPartnerHeadIconName(int _id)
    {
        switch (_id)
        {
            case 140001:
                return "UI_PTFace_01";
            case 140002:
                return "UI_PTFace_02";
            case 140003:
                return "UI_PTFace_03";
            case 140004:
                return "UI_PTFace_04";
            case 140005:
                return "UI_PTFace_05";
            case 140006:
                return "UI_PTFace_07";
            case 140007:
                return "UI_PTFace_06";
            case 140008:
                return "UI_PTFace_08";
        }
        return string.Empty;
    }

    #endregion

    #region 보석

    /// <summary>
    /// Small, Medium and Large give 2, 3 and 4. Any other enum value falls through to 4, the same
    /// as Large.
    /// </summary>
    public int GetGemTypeSkinIdx(E_GemType _type)
    {
        switch (_type)
        {
            case E_GemType.Small:
                return 2;
            case E_GemType.Medium:
                return 3;
            case E_GemType.Large:
                return 4;
            default:
                break;
        }
        return 4;
    }

    /// <summary>
    /// Any enum value other than Small and Medium gives 2, the same as Large.
    /// </summary>
    public int GetGemTypeNameIdx(E_GemType _type)
    {
        switch (_type)
        {
            case E_GemType.Small:
                return 0;
            case E_GemType.Medium:
                return 1;
            case E_GemType.Large:
                return 2;
            default:
                break;
        }
        return 2;
    }

    /// <summary>
    /// Gives 1, 1.2 and 1.5 for the three sizes. Any other value gets 1.5, the same as Large.
    /// </summary>
    public float GetGemTypeHPAddition(E_GemType _type)
    {
        switch (_type)
        {
            case E_GemType.Small:
                return 1f;
            case E_GemType.Medium:
                return 1.2f;
            case E_GemType.Large:
                return 1.5f;
        }

        return 1.5f;
    }

    #endregion

    public float GetShopSkillParameter()
    {
        return 0f;
    }

    #region Event

    /// <summary>
    /// Requires both conditions. Round 2 at level 300 gives true, while round 1 gives false at any
    /// level.
    /// </summary>
    public bool RebirthEnabled
    {
        get
        {
            return PlayerSave.Instance.Info.storyRound > 1 && PlayerSave.Instance.Info.lv >= 300 ? true : false;
        }
    }

    /// <summary>
    /// Indices 0 to 7 map to fixed story keys looked up through GetLang, so the text follows the
    /// current Lang. Other indices give an empty string.
    /// </summary>
    public string Content_GetSummon(int _idx)
    {
        switch(_idx)
        {
            case 0:
                return GetLang("story_300004");     // 보살피미
            case 1:
                return GetLang("story_300008");     // 원숭이
            case 2:
                return GetLang("story_300012");     // 곰돌
            case 3:
                return GetLang("story_300016");     // 새콩
            case 4:
                return GetLang("story_300020");     // 야옹
            case 5:
                return GetLang("story_300024");     // 냠냠
            case 6:
                return GetLang("story_300031");     // 꽥꽥
            case 7:
                return GetLang("story_300035");     // 왈왈

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// (회차 구분할 수 없는) 고정 여정 ID인지를 리턴합니다.
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public bool IsPresetJourneyForPartnerLevel(int _id)
    {
        // True only for the eight consecutive ids 300051 to 300058.
        switch (_id)
        {
            case 300051:
            case 300052:
            case 300053:
            case 300054:
            case 300055:
            case 300056:
            case 300057:
            case 300058:
                return true;
        }

        return false;
    }

    /// <summary>
    /// 동료LV만 따지는 특정 Event(여정)의 동료 잠금 여부를 리턴
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public bool CanPresetJourneyForPartnerLevelStart(int _id)
    {
        // Uses the same eight ids as IsPresetJourneyForPartnerLevel.
        switch (_id)
        {
            case 300051:
            case 300052:
            case 300053:
            case 300054:
            case 300055:
            case 300056:
            case 300057:
            case 300058:

                // 300051시작(0 index) 으로 계산
                int _index = _id - 300050 - 1;

                // 300051 maps to partnerInfo[0] and 300058 to partnerInfo[7], so partnerInfo needs
                // at least eight entries. The partner's isLock value is returned as is.
                return PlayerSave.Instance.Info.partnerInfo[_index].isLock;
        }

        return false;
    }

    /// <summary>
    /// Indices 0 to 7 have a starting level, with index 6 set to 1. Any other index gives 0.
    /// </summary>
    public int PartnerStartLv(int _index)
    {
        switch (_index)
        {
            case 0:     // AJ상 1000
                return 30;
            case 1:     // AM 2000
                return 100;
            case 2:     // 체셔 3000
                return 130;
            case 3:     // 도도 4000
                return 250;
            case 4:     // ???(구 M) 5000
                return 400;
            case 5:     // 순록 6000
                return 500;
            case 6:     // 7000
                return 1;
            case 7:     // 키브 8000
                return 150;
        }

        return 0;
    }

    /// <summary>
    /// Only these two ids return true.
    /// </summary>
    public bool IsForceRebirth(int _id)
    {
        switch (_id)
        {
            case 330002:
            case 310117:
                return true;
        }

        return false;
    }

    /// <summary>
    /// The comparisons are strict. In round 1, 500 miles gives false and 501 gives true. Rounds
    /// other than 1 to 3 always give false.
    /// </summary>
    public bool CheckForceRebirth(int _storyround)
    {
        switch (_storyround)
        {
            case 1:
                return PlayerSave.Instance.Info.miles > 500;
            case 2:
                return PlayerSave.Instance.Info.miles > 800;
            case 3:
                return PlayerSave.Instance.Info.miles > 1000;
            default:
                return false;
        }
    }

    /// <summary>
    /// Each journey id needs its own flag and an exact story round. For example, 300015 is true
    /// only when flag 330002 is set and storyRound is 1.
    /// </summary>
    public bool IsForceRebirthWithJour(int _id)
    {
        switch(_id)
        {
            case 300015:
                return PlayerSave.Instance.ContainsFlag(330002) && PlayerSave.Instance.Info.storyRound == 1;
            case 300028:
                return PlayerSave.Instance.ContainsFlag(310117) && PlayerSave.Instance.Info.storyRound == 2;
            case 300040:
                return PlayerSave.Instance.ContainsFlag(310215) && PlayerSave.Instance.Info.storyRound == 3;
            case 300041:
                return PlayerSave.Instance.ContainsFlag(310217) && PlayerSave.Instance.Info.storyRound == 3;
        }

        return false;
    }

    /// <summary>
    /// Every path ends in true except a few AfterBattle cases. In round 2, km 777 depends on the
    /// achievement value. In round 3, km 777 depends on that value, and km 778 and 880 depend on
    /// partnerInfo[2] still being in the team. BeforeBattle and other timings always give true.
    /// </summary>
    public bool CheckSpecialEvent(E_StoryTiming _timing, int _storyround, int _km)
    {
        switch (_timing)
        {
            case E_StoryTiming.BeforeBattle:
                break;
            case E_StoryTiming.AfterBattle:

                switch(_storyround)
                {
                    case 2:

                        // 2회차의 순록_여정 7KM 진행 중 달성 개발자로 전환 업적을 달성을 해야하며
                        if(_km == 777)
                        {
                            // The achievement value is turned into text and parsed with int.Parse,
                            // which throws if the text is not a plain integer. The check passes at
                            // 1121 or above.
                            var _val = PlayerSave.Instance.GetAchieveValue(AchieveEnum.BecomeDeveloper);

                            // (업적수치 1) 순록 여정을 통해 업적을 추가로 달성해야 함
                            return int.Parse(_val.ToStringForever()) >= 1121;
                        }
                        break;
                    case 3:

                        // 3회차의 도도_여정 7KM 진행 중 달성 개발자로 전환 업적을 달성을 해야하며
                        if (_km == 777)
                        {
                            // 1회차 업적으로 부족 하다면, 중간에 도도 여정을 진입해서, 이 업적을 달성해야 함
                            var _val = PlayerSave.Instance.GetAchieveValue(AchieveEnum.BecomeDeveloper);

                            return int.Parse(_val.ToStringForever()) >= 1121;
                        }
                        else if(_km == 778)
                        {
                            // 3회차 이 이벤트 전에 도도여정 중간(7.X KM이상) 진행 포함 후 이 선택지를 선택했다면, '놀랍게도 돌아왔다' 컷씬을 수행하고
                            return PlayerSave.Instance.Info.partnerInfo[2].isLeaveTeam == false;
                        }
                        else if (_km == 880)
                        {
                            // 3회차 이 이벤트 전에 도도여정 중간(7.X KM이상) 진행 포함 후 이 선택지를 선택했다면, 특정 대화문 XXX를 대화창에 출력
                            return PlayerSave.Instance.Info.partnerInfo[2].isLeaveTeam == false;
                        }
                        break;
                }

                break;
            default:
                break;
            
        }

        return true;
    }

    /// <summary>
    /// fake이벤트를 통해 진입 가능한가
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public bool IsEnterQuanoRex(int _id)
    {
        // Only these two ids return true.
        switch(_id)
        {
            case 311030:
            case 311043:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the partner index that leaves for the given event id. The only case is 330002, which
    /// gives 2; -1 means no partner leaves.
    /// </summary>
    public int IsPantnerLeave(int _id)
    {
        switch(_id)
        {
            case 330002:
                return 2;
        }

        return -1;
    }

    /// <summary>
    /// Only index 2 can leave, and never while already out of the team. It needs flag 330002 and an
    /// event index below 19. Index 19 is also where CheckPartnerReturn begins, so at 18 a leave is
    /// possible and at 19 a return is.
    /// </summary>
    public bool CheckPartnerLeave(int _idx)
    {
        switch (_idx)
        {
            case 2:
                if (PlayerSave.Instance.Info.partnerInfo[_idx].isLeaveTeam == true)
                {
                    return false;
                }

                return PlayerSave.Instance.ContainsFlag(330002)
                    && PlayerSave.Instance.GetbuhoEventIdx < 19;
        }

        return false;
    }

    /// <summary>
    /// Only index 2 is handled. The partner must currently be out of the team, and the event index
    /// must be at least 19.
    /// </summary>
    public bool CheckPartnerReturn(int _idx)
    {
        switch (_idx)
        {
            case 2:
                if (PlayerSave.Instance.Info.partnerInfo[_idx].isLeaveTeam == false)
                {
                    return false;
                }

                return PlayerSave.Instance.GetbuhoEventIdx >= 19;
        }

        return false;
    }

    /// <summary>
    /// 여정 이벤트 중 ~KM에서, 진행하느데
    /// 이벤트북에서 순서가 TURN19보다 느리지만 예외적으로 도도 외형을 룩업테이블처럼 골라 사용해야 할 때가 있음
    /// </summary>
    /// <returns></returns>
    public bool ChangePartnerAfterReturn(int _idx)
    {
        // Uses the same 19 threshold as CheckPartnerReturn but does not check isLeaveTeam.
        switch (_idx)
        {
            case 2:
                return PlayerSave.Instance.GetbuhoEventIdx >= 19;
        }

        return false;
    }

    /// <summary>
    /// The out values start as null and 1, so callers get defined values even when the result is
    /// false. Scripts 990047 and 990052 swap in "Door_Open" at full opacity for character 139008.
    /// Script 990053 swaps in "Hero_06_noMask" at 0.6 for character 100005. Every other pair is
    /// left unchanged.
    /// </summary>
    public bool ChangeCharacterInStory(int _scriptId, int _id, out string _skinName, out float _alpha)
    {
        var _result = false;
        _skinName = null;
        _alpha = 1f;

        switch (_scriptId)
        {
            // 도도 나가고 돌아오는 첫 대화 이벤트에서만 도도의 외형이 다름
            case 990047:
            case 990052:// 48번 이벤트는 중간에 저장이 끊김 이상한 시퀀스로 나온다면 이벤트를 디링 돌려보내야함
                if (_id == 139008)
                {
                    _result = true;
                    _skinName = "Door_Open";
                    _alpha = 1;
                }
                break;
            case 990053://53번 이벤트는 특별히 구별하기 위해 군중캐릭터 중 한명의 외형을 사용함.
                if (_id == 100005)     // 호랑이 조련사(메인의 verDialog --> 기획적으로 특정 대화 스크립트에서만 이 캐릭터가 등장하기에, 그냥 풀 대신하드코딩(여정 07KM))
                {
                    _result = true;
                    _skinName = "Hero_06_noMask";
                    _alpha = 0.6f;     // verDialog보다 반투명해야하니
                }
                else
                {
                    _result = false;
                }
                break;

            default:
                _result = false;
                break;
        }

        return _result;
    }

    public bool CheckOpeningEvent(int _storyround)
    {
        // Rounds 1 to 3 return true until that round's opening flag is set. Round 4 works the
        // other way and returns true once flag 310217 is set.
        switch(_storyround)
        {
            case 1:
                return !PlayerSave.Instance.ContainsFlag(310000);
            case 2:
                return !PlayerSave.Instance.ContainsFlag(310101);
            case 3:
                return !PlayerSave.Instance.ContainsFlag(310201);
            case 4:
                return PlayerSave.Instance.ContainsFlag(310217);
        }

        return false;
    }

    /// <summary>
    /// Only 310215 returns true. The same id is checked by CheckLastEvent.
    /// </summary>
    public bool IsLockMiles(int _id)
    {
        switch(_id)
        {
            case 310215:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only 310217 returns true. The same id appears in CheckOpeningEvent round 4 and
    /// IsStoryEnding.
    /// </summary>
    public bool IsUnlockMiles(int _id)
    {
        switch(_id)
        {
            case 310217:
                return true;
        }

        return false;
    }

    /// <summary>
    /// 동료 레벨LV만 따지는 특정 Event(여정)
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public bool IsPartnerLevelWithJourney(int _id)
    {
        // True only for the consecutive ids 309001 to 309008.
        switch (_id)
        {
            case 309001:
            case 309002:
            case 309003:
            case 309004:
            case 309005: //B27
            case 309006:
            case 309007:
            case 309008:
                return true;
        }

        return false;
    }

    public bool CheckReturnMainWithJourney(int _id)
    {
        // Includes the eight ids 300051 to 300058 plus four separate ids.
        switch (_id)
        {
            case 300051:
            case 300052:
            case 300053:
            case 300054:
            case 300055:
            case 300056:
            case 300057:
            case 300058:
            case 300040:
            case 300041:
            case 301030:
            case 301043:
                return true;
        }

        return false;
    }

    public bool CheckLastEvent(int _id)
    {
        // True only for 310215, and only after that flag has been recorded.
        switch(_id)
        {
            case 310215:
                return PlayerSave.Instance.ContainsFlag(_id);
        }

        return false;
    }

    // 클리어 이벤트
    public bool IsStoryEnding(int _id)
    {
        // Only 310217 counts as the ending.
        switch(_id)
        {
            case 310217:
                return true;
        }

        return false;
    }

    #endregion
}
