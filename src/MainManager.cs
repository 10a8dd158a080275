/*
 * Runs as a persistent singleton across scenes and ties together startup, audio toggles, offline
 * crystal accrual, play-time counting, scene switching, sign-in and cloud saves. Awake claims the
 * singleton and loads the local cache and language table. It also initialises Play Games and
 * Google sign-in, and Start fills the parameter table once the data manager is ready. CheckLogin
 * is a coroutine that reacts to flags set by asynchronous callbacks. It checks connectivity, signs
 * in to Google and then Firebase, and fetches the cloud save into the "PlayerSave_Local" cache
 * key. It then lets the player pick between cloud and local saves through KFPop dialogs. SaveGame
 * writes locally only once CheckLoginEnd is set, and Cloud_SaveGameData also uploads the
 * serialized save under the user's email path. The dialog flag Poping is shared with Update, which
 * turns the Escape key into a dialog button press or the quit prompt.
 */
using DG.Tweening;
using Firebase;
using Firebase.Auth;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Google;
using MEC;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System.Security.Cryptography;
using UnityEngine.Purchasing;
using System.IO;
using Newtonsoft.Json;
using Firebase.Database;

/// <summary>
/// Only one instance survives scene loads; other scripts reach it through the static Instance
/// field.
/// </summary>
public class MainManager : MonoBehaviour
{
    #region Attributes
    /// <summary>
    /// NonSerialized keeps Unity from replacing this initializer with a value stored in the scene
    /// or prefab.
    /// </summary>
    [NonSerialized]
    public string Version = "v 1.1.0b46";

    //======================================================================
    //Main
    public static MainManager Instance;
    public static bool IsReady;
    /// <summary>
    /// Set to false only by a successful Firebase sign-in in CheckLogin. While true, cloud save and
    /// load fall back to local-only behaviour or report an error.
    /// </summary>
    public static bool IsGuest;
    /// <summary>
    /// Gate for SaveGame and Cloud_SaveGameData: Awake clears it, and until it is set again both
    /// skip the cloud and SaveGame writes nothing.
    /// </summary>
    public static bool CheckLoginEnd;

    /// <summary>
    /// When either this flag or IsRebirth is true, CheckOfflineResources hides the offline panel
    /// and accrues nothing.
    /// </summary>
    public bool IsNewPlayer = false;
    public bool IsRebirth = false;

    public PlayerSave Save;
    public UIManager UIManagerScript;
    public bool IsCB = true;

    /// <summary>
    /// Used as a running counter rather than a calendar date. It is seeded from the save by
    /// CalculateGameTime, advanced one second per second by ProcessGameDuration, and copied back by
    /// CacheGameDuration.
    /// </summary>
    public DateTime GameDuration = new DateTime();
    bool GameDurationCounting;
    //======================================================================

    public bool ActualNewPlayer
    {
        get
        {
            // Returns false whenever miles is above zero. With IsNewPlayer clear it also returns
            // false when miles is exactly 0 but storyRound isn't 1. For example, miles 0 with
            // storyRound 1 gives true, and miles 0 with storyRound 3 gives false.
            if (!IsNewPlayer)
            {
                if (Save.Info.miles > 0)
                    return false;
                else if (Save.Info.miles == 0 && Save.Info.storyRound != 1)
                    return false;
            }
            else if (Save.Info.miles > 0)
                return false;
            return true;
        }
    }

    //======================================================================
    //Main Cache
    public MainCache MainCacheData = new MainCache();
    //======================================================================

    //======================================================================
    //Google Sign In
    public bool Rating;
    /// <summary>
    /// Filled in by ConfigureFirebaseLogin once the Google step succeeds, before the Firebase step
    /// runs.
    /// </summary>
    public GoogleSignInUser GoogleSignInUserCache = null;

    /// <summary>
    /// Set after the Firebase credential sign-in succeeds. IsFirebaseLoggedIn checks it, and
    /// KF_CheckSerialNumber reads its UserId and Email.
    /// </summary>
    public FirebaseUser FirebaseUserCache = null;
    public string iOSAppID = "YOUR_IOS_APP_ID";
    public string BundleID = string.Empty;
    //======================================================================

    //======================================================================
    //Firebase
    Firebase.Auth.FirebaseAuth D4FirebaseAuth = null;
    DatabaseReference FirebaseDBRef;
    /// <summary>
    /// Database path prefix. FrBChk and Cloud_SaveGameData append the signed-in email with '.'
    /// replaced by '_', because Firebase keys may not contain dots.
    /// </summary>
    string FrBRef = "Save041/";
    //======================================================================

    //======================================================================
    //Google Signin
    [SerializeField]
    string GoogleWebClientId = "YOUR_GOOGLE_WEB_CLIENT_ID";
    //======================================================================
    //Firebase
    [SerializeField]
    string FirebaseURL = "https://game-project.example/";
    //======================================================================
    //Login
    GoogleSignInConfiguration GoogleConfiguration;
    //======================================================================

    public bool IsFirebaseLoggedIn
    {
        get
        {
            // The null check on FirebaseUserCache comes first, so D4FirebaseAuth is only
            // dereferenced when a user is cached. A cleared flag stays false until the setter runs
            // again, even if both users come back.
            if (FirebaseUserCache == null || D4FirebaseAuth.CurrentUser == null)
                _isFirebaseLoggedIn = false;
            return _isFirebaseLoggedIn;
        }
        set { _isFirebaseLoggedIn = value; }
    }

    public bool IsGameServiceLoggedIn
    {
        get
        {
            // Same latch as IsFirebaseLoggedIn: losing authentication clears the flag, and only
            // the setter (as in LoginGameService) raises it again.
            if (!Social.localUser.authenticated)
                _isGameServiceLoggedIn = false;
            return _isGameServiceLoggedIn;
        }
        set { _isGameServiceLoggedIn = value; }
    }

    bool _isFirebaseLoggedIn = false;
    bool _isGameServiceLoggedIn = false;
    
    /// <summary>
    /// Current scene as an enum. Start sets it by matching scene names, and LateChangeScene sets it
    /// when a switch is released. KFPop, KfCompareSave and Update pick their UI root by it.
    /// </summary>
    E_Scene scene = new E_Scene();
    AsyncOperation _async;

    /// <summary>
    /// Raised while CheckLogin or Cloud_LoadGameData runs and lowered by ResetSettingStop, which
    /// also idles all heroes.
    /// </summary>
    public bool SettingStop = false;
    /// <summary>
    /// Guards SettingCheckLogin against starting a second CheckLogin while one is still running.
    /// </summary>
    public bool SettingCheckingLogin = false;

    /// <summary>
    /// True while the KFPop dialog is open. Update then sends Escape to that dialog's buttons
    /// instead of the quit prompt.
    /// </summary>
    bool Poping = false;
    /// <summary>
    /// True while the quit prompt is shown, so a second Escape quits the application.
    /// </summary>
    bool AskingQuit = false;

    /// <summary>
    /// PlayerPrefs key read by DontAskAgain: 1 means stop prompting for game-service sign-in, and
    /// -1 is written after a successful sign-in.
    /// </summary>
    const string DontAskGoogleLoginAgainKey = "DontAskGoogleLoginAgainKey";

    private void Awake()
    {
        // The first instance becomes the singleton. The statics below are reset because static
        // fields keep their values between scene loads.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
            SettingCheckingLogin = SettingStop = false;
            IsCB = CheckLoginEnd = false;
            IsReady = false;
            AskingQuit = Poping = false;

            Transform TRN = transform.Find("AskQuitGame");
            GameObject _askQuitGame = TRN.gameObject;
            // The assignment inside SetActive clears AskingQuit and hides the prompt in one step,
            // so the next Escape asks again instead of quitting.
            TRN.Find("Cancel").gameObject.AddComponent<KFBtn>().onClick = () => { _askQuitGame.SetActive(AskingQuit = false); };

            // The cache must be loaded before Start reads MusicToggle and before any save or
            // offline calculation touches it.
            MainCacheData.LoadJson();

            // Set Main Language
            TextAsset _l = Resources.Load<TextAsset>("Lang/Language");
            // Without the language table the rest of Awake is skipped, so Save, UIManagerScript
            // and both sign-in services are never set up.
            if (_l == null)
            {
                Debug.LogError("[Language]: The Language data is not exist!");
                return;
            }

            MainInfo.LanguageData = new JSONObject(_l.text);
            // The text has already been parsed into the JSONObject, so the asset can be released.
            Resources.UnloadAsset(_l);

            Save = GetComponent<PlayerSave>();
            UIManagerScript = GetComponent<UIManager>();

            //Firebase
            InitGameService();
            // Besides the Google configuration, this fetches the default FirebaseAuth that FrBChk,
            // the cloud save and IsFirebaseLoggedIn depend on.
            InitGoogleSignin();
            //======================================================================

            BundleID = Application.identifier;
            // Keeps the device screen from sleeping during idle play.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        else
        {
            if (Instance != this)
            {
                // A later copy, for example from a scene that also contains this object, is
                // removed so only the singleton remains.
                Destroy(this.gameObject);
            }
        }
    }

    private void Start()
    {
        // Runs as an MEC coroutine because LoadParameter must wait for DataManager_Super to exist
        // and finish initialising.
        Timing.RunCoroutine(LoadParameter());
        AudioManager.Instance.CheckSetting();

        // Music starts only when the cached toggle is exactly 1. A missing or 0 value leaves the
        // sign-in music off.
        if (MainCacheData.GetInt("MusicToggle").Equals(1))
        {
            AudioManager.Instance.BGMPlayer.SetLoop(true);
            AudioManager.Instance.PlayBGM(eBGM.SignIn);
        }

        // The matching index is cast to E_Scene, so the enum order must match the order of
        // SceneNames. With no match, scene keeps its default value.
        for (int i = 0; i < MainInfo.Instance.SceneNames.Length; i++)
        {
            string _scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (_scene == MainInfo.Instance.SceneNames[i])
            {
                scene = (E_Scene)i;
            }
        }
        IsGameServiceLoggedIn = false;
    }

    #region BGM
    public void PlayBGM()
    {
        MainCacheData.SetInt("MusicToggle", 1);
        // If a clip is already loaded it is only faded back in. Otherwise the current track is
        // requested again.
        if (AudioManager.Instance.BGMPlayer.SEPlayer.clip)
            AudioManager.Instance.BGMPlayer.FadeInWithoutChange();
        else
        {
            // Nothing has played yet: the current track is asked for anew, so that it is loaded.
            eBGM _bgm = AudioManager.Instance.CurBGM;
            AudioManager.Instance.CurBGM = eBGM.None;
            AudioManager.Instance.PlayBGM(_bgm);
        }
    }
    public void MuteBGM()
    {
        // The choice is cached before fading so the next Start respects it.
        MainCacheData.SetInt("MusicToggle", 0);
        AudioManager.Instance.BGMPlayer.FadeOut();
    }
    #endregion
    #region SE
    public void EnableSE()
    {
        // Sound-effect state is cached and also pushed into the player's settings under the
        // "sound" key.
        MainCacheData.SetInt("SoundToggle", 1);
        AudioManager.Instance.BGMPlayer.SettingUpdate("sound", true);
    }
    public void MuteSE()
    {
        MainCacheData.SetInt("SoundToggle", 0);
        AudioManager.Instance.BGMPlayer.SettingUpdate("sound", false);
    }
    #endregion
    IEnumerator<float> LoadParameter()
    {
        // Polls every 0.1 seconds, first for the data manager to exist and then for it to finish
        // initialising, before reading its raw tables.
        while (DataManager_Super.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        while (!DataManager_Super.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }

        // Cleared first so a rerun rebuilds the table from the current data rather than adding to
        // old entries.
        MainInfo.Instance.Parameter.Clear();

        // The raw table is looked up by the enum's name and cast to a list of parameter rows. Each
        // row becomes a name-to-value entry used elsewhere, such as
        // offline_crystal_get_proportion.
        List<baseParameter> _parameterData = (List<baseParameter>)DataManager_Super.Instance.RawGameData[E_DataName.Parameter.ToString()];
        for (int i = 0; i < _parameterData.Count; i++)
        {
            MainInfo.Instance.Parameter.Add(_parameterData[i].parameterName, _parameterData[i].parameter);
        }
    }
    //================================================================

    //================================================================
    public bool CheckOfflineResources()
    {
        // New and reborn players receive no offline crystals, and the offline panel is hidden.
        if (IsNewPlayer || IsRebirth)
        {
            UIGameManager.Instance.HideOfflineResources();
            return false;
        }

        // With no stored OfflineTime nothing accrues and false is returned.
        if (MainCacheData.HasKey("OfflineTime"))
        {
            string _loadDateData = MainCacheData.GetString("OfflineTime");
            // Parses the string written by CacheOfflineResources using the current culture's date
            // format.
            DateTime _offDate = Convert.ToDateTime(_loadDateData);
            DateTime _nowDate = DateTime.Now;
            TimeSpan _diffTime = _nowDate - _offDate;

            TimeSpan _maxCap = new TimeSpan(1, 0, 0, 0);
            // Clamps the gap to between zero and one day. A clock set backwards gives 0 seconds,
            // and 30 hours away counts as 86,400 seconds.
            _diffTime = _diffTime <= TimeSpan.Zero ? TimeSpan.Zero : _diffTime;
            _diffTime = _diffTime >= _maxCap ? _maxCap : _diffTime;

            int _offSec = (int)_diffTime.TotalSeconds;

            // Gain is the per-second base times the seconds away times the configured proportion.
            // Two hours gives 7,200 times the base times the proportion.
            SuperBigNum _obtainCrystal = FormulaUtility.MaximumCrystalGetPerSecKMBase * _offSec * MainInfo.Instance.Parameter["offline_crystal_get_proportion"];

            // The gain is added to any amount already pending under OfflineCrystal, so several
            // calls accumulate. The result is stored as a string because SuperBigNum is not a
            // plain number.
            SuperBigNum _crystalCount = MainCacheData.HasKey("OfflineCrystal") ? new SuperBigNum(MainCacheData.GetString("OfflineCrystal")) : SuperBigNum.Zero;
            _crystalCount += _obtainCrystal;
            MainCacheData.SetString("OfflineCrystal", _crystalCount.ToStringForever());
            return true;
        }
        return false;
    }
    //================================================================

    //================================================================
    public void CalculateGameTime()
    {
        // Play time resumes from the value stored in the player save.
        GameDuration = PlayerSave.Instance.Info.GameDuration;
        Timing.RunCoroutine(ProcessGameDuration());
    }

    IEnumerator<float> ProcessGameDuration()
    {
        // Each loop adds one second to GameDuration after each one-second MEC wait, and stops once
        // GameDurationCounting is cleared.
        GameDurationCounting = true;
        while (GameDurationCounting)
        {
            yield return Timing.WaitForSeconds(1.0f);
            GameDuration = GameDuration.AddSeconds(1.0f);
            if (!GameDurationCounting) break;
        }
    }

    public void CacheGameDuration()
    {
        // Copies the running counter into the save. SaveGame and Cloud_SaveGameData call this
        // before writing so play time is included.
        PlayerSave.Instance.Info.GameDuration = GameDuration;
    }
    //================================================================

    //================================================================
    private void OnApplicationQuit()
    {
        // The offline timestamp is stored first so the saves below include it. Cloud_SaveGameData
        // falls back to a local save for guests.
        CacheOfflineResources();
        SaveGame();
        Cloud_SaveGameData(false);
    }

    void OnApplicationPause(bool _isPause)
    {
        if (!_isPause)
        {

            // Rating is raised elsewhere. When the app regains focus the Rating achievement is
            // granted once and the flag is cleared.
            if (Rating)
            {
                PlayerSave.Instance.addAchieve(AchieveEnum.Rating, new SuperBigNum(1f, 0), false);
                Rating = false;
            }
            return;
        }
        else
        {
            // Pausing on the sign-in scene skips saving, since login has not finished there.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("MainSignIn")) return;
        }

        CacheOfflineResources();
        SaveGame();
        Cloud_SaveGameData(false);
    }


    public void CacheOfflineResources()
    {
        string _saveDate;
        // Written in the current culture's default format, which CheckOfflineResources parses back
        // with Convert.ToDateTime.
        _saveDate = DateTime.Now.ToLocalTime().ToString();
        MainCacheData.SetString("OfflineTime", _saveDate);
    }
    //================================================================

    //================================================================
    public E_Scene Scene
    {
        get
        {
            return scene;
        }
    }
    public void ChangeScene(E_Scene _scene)
    {
        // The switch is deferred through an MEC coroutine so the loading overlay can appear first.
        Timing.RunCoroutine(LateChangeScene(_scene));
    }
    IEnumerator<float> LateChangeScene(E_Scene _scene)
    {
        // Shows the overlay and waits half a second before starting the load in the background.
        GameObject.Find("SceneLoading").GetComponent<SceneLoading>().SetActive(true);
        yield return Timing.WaitForSeconds(0.5f);
        _async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(MainInfo.Instance.SceneNames[(int)_scene]);
        // The target index is recorded in the save before the scene activates, and the enum value
        // must be a valid index into SceneNames.
        PlayerSave.Instance.Info.lastSceneIdx = (int)_scene;
        // Activation is held for a further second, then released. scene is updated right after
        // release, which can be before the new scene has finished activating.
        _async.allowSceneActivation = false;

        yield return Timing.WaitForSeconds(1);
        _async.allowSceneActivation = true;
        scene = _scene;
    }
    //================================================================

    //================================================================

    //================================================================
    #region Initialization
    public void InitGoogleSignin()
    {
        // The ID token requested here is what ConfigureFirebaseLogin exchanges for a Firebase
        // credential.
        GoogleConfiguration = new GoogleSignInConfiguration();
        GoogleConfiguration.WebClientId = GoogleWebClientId;
        GoogleConfiguration.RequestEmail = true;
        GoogleConfiguration.RequestIdToken = true;

        D4FirebaseAuth = FirebaseAuth.DefaultInstance;
    }
    #endregion

    #region Login Function
    /// <summary>
    /// Reports through _sucess: 0 means Google sign-in was cancelled and 1 means it failed. 2 means
    /// Firebase sign-in succeeded, 3 that it failed, and 4 that it was cancelled. CheckLogin treats
    /// only 2 as success and only sets flags in its callback, acting on them in its coroutine loop.
    /// </summary>
    public void ConfigureFirebaseLogin(Action<int> _sucess)
    {
        GoogleSignIn.Configuration = GoogleConfiguration;
        Task<GoogleSignInUser> SignInTask = GoogleSignIn.DefaultInstance.SignIn();

        var _signInCompleted = new TaskCompletionSource<FirebaseUser>();
        SignInTask.ContinueWith(_task => {
            if (_task.IsCanceled)
            {
                _signInCompleted.SetCanceled();
                _sucess(0);
            }
            else if (_task.IsFaulted)
            {
                _signInCompleted.SetException(_task.Exception);
                _sucess(1);
            }
            else
            {
                GoogleSignInUserCache = _task.Result;
                // The Google ID token becomes a Firebase credential. No access token is passed.
                Credential googleCredential = GoogleAuthProvider.GetCredential(_task.Result.IdToken, null);
                D4FirebaseAuth.SignInWithCredentialAsync(googleCredential).ContinueWith(_authTask => {
                    // Success requires the task to be completed and neither faulted nor cancelled.
                    // Only then are the user cached and the login flag raised.
                    if (_authTask.IsCompleted && !_authTask.IsFaulted && !_authTask.IsCanceled)
                    {
                        _signInCompleted.SetResult(_authTask.Result);
                        FirebaseUserCache = _authTask.Result;
                        IsFirebaseLoggedIn = true;
                        _sucess(2);
                    }
                    else if (_authTask.IsFaulted)
                    {
                        _signInCompleted.SetException(_authTask.Exception);
                        _sucess(3);
                    }
                    else
                    {
                        _signInCompleted.SetCanceled();
                        _sucess(4);
                    }
                });
            }
        });
    }
    #endregion

    #region Network Function
    private int NetworkStatus
    {
        get
        {
            NetworkReachability _status = Application.internetReachability;
            // Maps reachability to 0 for none, 1 for local network, 2 for carrier data, and -1 for
            // any other value. PingCheck treats values above 0 as connected.
            return _status != NetworkReachability.NotReachable ? (_status != NetworkReachability.ReachableViaLocalAreaNetwork ? (_status != NetworkReachability.ReachableViaCarrierDataNetwork ? -1 : 2) : 1) : 0;
        }
    }

    public void CheckIntenetConnection(Action _success, Action fail = null)
    {
        StartCoroutine(PingCheck(_success, fail));
    }

    /// <summary>
    /// Requests the URL and polls once a second up to 20 times. It succeeds only if the request
    /// finished within the limit; the response itself isn't checked. For example, finishing after 3
    /// polls calls _success after about 4 seconds. With no connection, fail runs after one second.
    /// </summary>
    IEnumerator PingCheck(Action _success, Action fail = null)
    {
        WaitForSeconds _wt = new WaitForSeconds(1);
        string _url = "www.google.com";

        if (NetworkStatus > 0)
        {
            WWW ping = new WWW(_url);
            int nTime = 0;
            while (!ping.isDone && nTime < 20)
            {
                yield return _wt;
                nTime++;
            }
            ping.Dispose();
            // One more second passes after disposal before either callback runs.
            yield return _wt;

            if (nTime < 20)
            {
                _success();
            }
            else
            {
                if (fail != null)
                    fail();
            }
        }
        else
        {
            yield return _wt;
            if (fail != null)
                fail();
        }
    }
    #endregion

    #region KF Function

    public void KF_CheckSerialNumber(string _number, Action<string> Ev)
    {
        // All of the code below runs only after PingCheck confirms a connection. Otherwise
        // msg_000052 is reported.
        StartCoroutine(PingCheck(() =>
        {
            string _listname = null;
            int _type = -1;

            // The first character picks the reward list: G is gold (type 0), C is crystal (type
            // 1), F is fundraising (type 2). Any other letter gets msg_000050 without touching the
            // database.
            switch (_number[0])
            {
                case 'G':
                    _listname = "Gold";
                    _type = 0;
                    break;
                case 'C':
                    _listname = "Crystal";
                    _type = 1;
                    break;
                case 'F':
                    _listname = "Fundraising";
                    _type = 2;
                    break;
            }
            if (_type < 0)
            {
                Ev(MainInfo.GetLang("msg_000050"));
                return;
            }

            Firebase.Database.FirebaseDatabase DB = Firebase.Database.FirebaseDatabase.DefaultInstance;
            Dictionary<string, System.Object> _Dic = new Dictionary<string, System.Object>();
            _Dic.Add(_number, FirebaseUserCache.UserId);

            // The code is first written under ListCheck with the player's user id. The reward
            // value is only read after that write completes without fault.
            DB.GetReference("SerialNumber/" + _listname + "/ListCheck").UpdateChildrenAsync(_Dic).ContinueWith(_check => {
                if (_check.IsFaulted)
                {
                    Ev(MainInfo.GetLang("msg_000051"));
                }
                else if (_check.IsCompleted)
                {
                    // Sent before the lookup, so Ev can be called more than once for the same
                    // code.
                    Ev("IsCheckCompleted");

                    DB.GetReference("SerialNumber/" + _listname + "/List/" + _number).GetValueAsync().ContinueWith(_get =>
                    {
                        if (_get.IsFaulted)
                        {
                            Ev(MainInfo.GetLang("msg_000051"));
                        }
                        else if (_get.IsCompleted)
                        {
                            DataSnapshot _t = _get.Result;
                            // A missing value maps to -1 and falls to the default message.
                            // Otherwise the type from the first letter picks the branch.
                            switch (_t.Value == null ? -1 : _type)
                            {
                                case 0:
                                    long _goldValue = (long)_get.Result.Value;
                                    // The stored value arrives as a long and is capped at
                                    // int.MaxValue. For example, 5,000,000,000 becomes
                                    // 2,147,483,647 gold.
                                    int _gold = _goldValue <= int.MaxValue ? (int)_goldValue : int.MaxValue;
                                    PlayerSave.Instance.AddGold(_gold);
                                    Ev(string.Format(MainInfo.GetLang("msg_000049"), _gold.ToString()));
                                    Cloud_SaveGameData(false);
                                    break;
                                case 1:
                                    // The crystal amount is parsed from the node's raw JSON. The
                                    // animation is started with 5 and a fifth of that amount.
                                    SuperBigNum _crystal = JsonUtility.FromJson<Kf_FirbseMnr.SimpNum>(_get.Result.GetRawJsonValue()).bigNum;
                                    BattleManager.Instance.ExpCrystalController.RunCrystalAnim(5, _crystal * 0.2f);
                                    Ev(string.Format(MainInfo.GetLang("msg_000049"), _crystal.ToString(2)));
                                    Cloud_SaveGameData(false);
                                    break;
                                case 2:
                                    // If hero skin 1 is already unlocked, 300 gold is granted
                                    // instead.
                                    if (PlayerSave.Instance.Info.heroSkinUnlock[1])
                                    {
                                        int _exchangeGold = 300;
                                        PlayerSave.Instance.AddGold(_exchangeGold);
                                        Ev(string.Format(MainInfo.GetLang("msg_000049"), _exchangeGold.ToString()));
                                    }
                                    else
                                    {
                                        // Unlocks skin 1 in the save and in the skin data loaded
                                        // from resources. The hero's visible skin changes to 2
                                        // only when SummonLaunching is 0, but curHeroSkin is set
                                        // to 2 either way.
                                        PlayerSave.Instance.UnlockHeroSkin(1);
                                        Ev(string.Format(MainInfo.GetLang("msg_000049"), MainInfo.GetLang("skin_000004")));

                                        TextAsset _skin = Resources.Load<TextAsset>("KF/HroSknDta");
                                        JsonUtility.FromJson<Kf_SkinMnr.UntSknDta>(_skin.text).Unlock(0, 1);
                                        Resources.UnloadAsset(_skin);

                                        if (BattleManager.Instance.Hero.SummonLaunching == 0)
                                        {
                                            BattleManager.Instance.Hero.ChangeSkin(2);
                                        }
                                        PlayerSave.Instance.Info.curHeroSkin = 2;
                                    }
                                    Cloud_SaveGameData(false);
                                    break;
                                default:
                                    Ev("Error, Can Not Set Your Gift.");
                                    break;
                            }
                            // Runs after every branch of the switch, including the no-value
                            // default, and records the code under ListGet with the player's email.
                            // The write is not awaited.
                            _Dic.Clear();
                            _Dic.Add(_number, FirebaseUserCache.Email);
                            DB.GetReference("SerialNumber").Child(_listname).Child("ListGet").UpdateChildrenAsync(_Dic);
                        }
                        // Cancellation is checked separately from the branches above and reports
                        // msg_000052.
                        if (_get.IsCanceled)
                        {
                            Ev(MainInfo.GetLang("msg_000052"));
                        }
                    });
                }
                if (_check.IsCanceled)
                {
                    Ev(MainInfo.GetLang("msg_000052"));
                }
            });
        }, () => { Ev(MainInfo.GetLang("msg_000052")); }));
    }

    public void SettingCheckLogin(Action _end)
    {
        // CheckLogin sets SettingCheckingLogin before its first yield, so the flag is already
        // raised when StartCoroutine returns.
        if (!SettingCheckingLogin)
        {
            StartCoroutine(CheckLogin(_end));
        }
    }

    IEnumerator CheckLogin(Action _end)
    {
        WaitForEndOfFrame _wEF = new WaitForEndOfFrame();
        WaitForSeconds _wUpdateDispatcherFrame = new WaitForSeconds(.05f);

        PlayerInfo _cloudSave = null;
        PlayerInfo _localSave = null;
        bool compareResult = false;

        // 設定屏蔽畫面輸入
        bool _return = false;
        // Every exit through _end also clears the running flag and lowers SettingStop, so callers
        // don't need to.
        _end += () =>
        {
            SettingCheckingLogin = false;
            ResetSettingStop();
        };

        SettingCheckingLogin = true;

        while (BattleManager.Instance.StopAttack) yield return _wEF;

        SettingStop = true;

        if (!IsGameServiceLoggedIn)
        {
            // The game-service sign-in is only started, not awaited. The half-second wait gives it
            // a head start.
            LoginGameService();
            yield return new WaitForSeconds(.5f);
        }

        // 偵測網路連線
        bool _checkConnectionLoop = true;
        bool _checkConnection = true;
        bool _cinfigFirebase = false;
        bool _askReconfig = false;
        // Each pass handles at most one pending step per flag. Callbacks and dialog buttons set
        // the flags later, and the loop yields 0.05 seconds between passes until sign-in succeeds
        // or the player cancels.
        while (_checkConnectionLoop)
        {
            // 因為網路連線與否是async method， 要用bool去控制，確認有拿到連線狀態前等待
            if (_checkConnection)
            {
                _checkConnection = false;
                yield return _wUpdateDispatcherFrame;
                CheckIntenetConnection(
                    () => { _cinfigFirebase = true; }, 
                    () =>
                    {
                        // On a failed connection check, the left button retries the check. The
                        // right button cancels the whole login, and the cancel is reported as
                        // _return.
                        KFPop(MainInfo.GetLang("msg_000036"),
                            () => { _checkConnection = true; },
                            () => { _return = true; _cinfigFirebase = _checkConnectionLoop = false; },
                            MainInfo.GetLang("msg_000058"), MainInfo.GetLang("msg_000057"));
                    });
            }

            // due to GoogleSignin is async, can't put in CheckIntenetConnection
            if (_cinfigFirebase)
            {
                _cinfigFirebase = false;
                yield return _wUpdateDispatcherFrame;
                ConfigureFirebaseLogin((_id) =>
                {
                    switch (_id)
                    {
                        // Code 2 means Firebase sign-in succeeded: the player is marked as signed
                        // in, the guest flag is cleared and the loop ends. Any other code leads to
                        // the retry dialog below.
                        case 2:
                            MainCacheData.SetInt("SignInPlayer", 1);
                            IsGuest = _checkConnectionLoop = false;
                            break;
                        default:
                            _askReconfig = true;
                            break;
                    }
                });
            }

            if (_askReconfig)
            {
                _askReconfig = false;
                yield return _wUpdateDispatcherFrame;
                KFPop(MainInfo.GetLang("msg_000060"),
                    () => { _checkConnection = true; },
                    () => { _return = true; _checkConnectionLoop = false; },
                    MainInfo.GetLang("msg_000058"), MainInfo.GetLang("msg_000057"));
            }

            yield return _wUpdateDispatcherFrame;
        }
        yield return _wUpdateDispatcherFrame;

        // A cancelled sign-in ends here without touching saves or changing scene.
        if (_return)
        {
            _end();
            yield break;
        }
        else
        {
            // 只是要確保_return是false ------
            _return = false;
        }
        // ------------------------------------------------

        if (!IsGuest)
        {
            bool _checkCloudLoop = true;
            bool _getCloudSave = true;
            bool _askToLoadAndUseCloudSave = false;

            bool _askRemoveLocal = false;
            bool _askRemovecCloud = false;

            // Save it first
            SaveGame();

            while (_checkCloudLoop)
            {
                if (_getCloudSave)
                {
                    _getCloudSave = false;

                    yield return _wUpdateDispatcherFrame;
                    // FrBChk reports three outcomes. 0 means no cloud save exists, so the local
                    // one is uploaded and the loop ends. 1 means the cloud copy is now cached
                    // under PlayerSave_Local and is compared below. 2 means the read failed, and a
                    // dialog offers a retry or a cancel.
                    FrBChk(_id =>
                    {
                        switch (_id)
                        {
                            // No Save Data
                            case 0:
                                _askToLoadAndUseCloudSave = _checkCloudLoop = _askRemovecCloud = _askRemoveLocal = false;
                                Cloud_SaveGameData(false);
                                break;
                            // Account Exist
                            case 1:
                                _askToLoadAndUseCloudSave = true;
                                break;
                            case 2:
                                KFPop(MainInfo.GetLang("msg_000061"),
                                        () => { _getCloudSave = true; },
                                        () => { _askToLoadAndUseCloudSave = _checkCloudLoop = _askRemovecCloud = _askRemoveLocal = false; _return = true; },
                                        MainInfo.GetLang("msg_000058"), MainInfo.GetLang("msg_000057"));
                                break;
                        }
                    });
                }

                // while Data Compare
                if (_askToLoadAndUseCloudSave)
                {
                    _askToLoadAndUseCloudSave = false;
                    yield return _wUpdateDispatcherFrame;

                    // Waits up to 50 polls of 0.05 seconds, about 2.5 seconds, for the cached
                    // cloud copy. On timeout a fresh fetch is requested.
                    int _loop = 0;
                    while (!MainCacheData.HasKey("PlayerSave_Local"))
                    {
                        _loop++;
                        if (_loop > 50)
                        {
                            _getCloudSave = true;
                            break;
                        }
                        yield return _wUpdateDispatcherFrame;
                    }
                    _cloudSave = null;
                    _localSave = null;

                    try
                    {
                        // A cloud copy that can't be deserialized, or comes out null, triggers a
                        // new fetch instead of a comparison.
                        _cloudSave = (PlayerInfo)valvatecCryptography.BinaryToObject(MainCacheData.GetString("PlayerSave_Local"));
                    }
                    catch (Exception e)
                    {
                        _getCloudSave = true;
                    }
                    if (_cloudSave == null)
                    {
                        _getCloudSave = true;
                        continue;
                    }
                    _localSave = (PlayerInfo)valvatecCryptography.BinaryToObject(MainCacheData.GetString("PlayerSave"));
                    bool _waitSaveCompare = true;
                    bool _chooseCloudSave = false;

                    // With _check false the comparison dialog always opens in the sign-in or
                    // battle scene. In other scenes it returns false, the wait is skipped, and the
                    // local save is kept by default.
                    compareResult = KfCompareSave(_chooseCloud =>
                     {
                         _chooseCloudSave = _chooseCloud;
                         _waitSaveCompare = false;
                     }, _cloudSave, _localSave, false);

                    if (!compareResult)
                    {
                        _waitSaveCompare = false;
                    }

                    while (_waitSaveCompare) yield return _wUpdateDispatcherFrame;

                    // Either choice leads to a confirmation dialog, whose cancel button reopens
                    // the comparison.
                    if (_chooseCloudSave)
                        _askRemoveLocal = true;
                    else
                        _askRemovecCloud = true;
                }
                if (_askRemovecCloud)
                {
                    _askRemovecCloud = false;
                    yield return _wEF;
                    KFPop(MainInfo.GetLang("msg_000068"),
                        () =>
                        {
                            _checkCloudLoop = false;
                            // Keeping the local save ends the loop and uploads it over the cloud
                            // copy.
                            Cloud_SaveGameData(false);
                        }, () => { _askToLoadAndUseCloudSave = true; });
                }
                if (_askRemoveLocal)
                {
                    _askRemoveLocal = false;
                    yield return _wEF;
                    KFPop(MainInfo.GetLang("msg_000062"),
                        () =>
                        {
                            _checkCloudLoop = false;

                            // Keeping the cloud save copies its serialized string over the local
                            // entry, flushes the cache and reloads player data from it.
                            MainCacheData.SetString("PlayerSave", MainCacheData.GetString("PlayerSave_Local"));
                            MainCacheData.SaveJson();
                            PlayerSave.Instance.LoadPlayerData(false);
                        }, () => { _askToLoadAndUseCloudSave = true; });
                }
                yield return _wUpdateDispatcherFrame;
            }

            // The temporary cloud copy is removed however the loop ended, including after a
            // cancel.
            if (MainCacheData.HasKey("PlayerSave_Local"))
            {
                MainCacheData.DeleteKey("PlayerSave_Local");
                MainCacheData.SaveJson();
            }
        }

        yield return _wUpdateDispatcherFrame;
        // _end runs before the scene change. The switch to Battle is skipped only if the player
        // cancelled during the cloud step.
        _end();
        yield return _wUpdateDispatcherFrame;
        if (!_return)
        {
            ChangeScene(E_Scene.Battle);
        }
    }
    #endregion
    void Update()
    {
        // Only an Escape press on this frame is handled.
        if (!Input.GetKeyDown(KeyCode.Escape)) return;

        if (Poping)
        {
            Transform _chkInternet;
            // The dialog is found under the same roots KFPop uses: UI Root on sign-in and Border
            // Root otherwise.
            switch (scene)
            {
                case E_Scene.SignIn:
                    _chkInternet = GameObject.Find("UI Root").transform.Find("Msg_ChkInternet").transform;
                    break;
                case E_Scene.Battle:
                    _chkInternet = GameObject.Find("Border Root").transform.Find("Msg_ChkInternet").transform;
                    break;
                default:
                    _chkInternet = GameObject.Find("Border Root").transform.Find("Msg_ChkInternet").transform;
                    break;
            }

            // Each button is either its relabeled version, if active, or the plain one, matching
            // what KFPop showed.
            var _check = _chkInternet.Find(_chkInternet.Find("LftTxtBg").gameObject.activeSelf ? "LftTxtBg" : "Check").gameObject;
            var _cancel = _chkInternet.Find(_chkInternet.Find("RgtTxtBg").gameObject.activeSelf ? "RgtTxtBg" : "Cancel").gameObject;

            // When a cancel button is visible, Escape acts as cancel. In one-button dialogs it
            // presses the confirm button.
            if (_cancel.activeSelf)
            {
                _cancel.GetComponent<KFBtn>().onClick();
            }
            else
            {
                _check.GetComponent<KFBtn>().onClick();
            }

        }
        else
        {
            if (scene.Equals(E_Scene.Battle))
            {
                // In battle the quit prompt opens only when CanCloseForm returns false. Other
                // scenes always ask.
                if (UIManager.Instance.CanCloseForm() == false)
                {
                    AskQuitGame();
                }
            }
            else
            {
                AskQuitGame();
            }
        }
    }

    void AskQuitGame()
    {
        // The first Escape shows the prompt, and a second one while it is open quits.
        if (AskingQuit) Application.Quit();
        else
        {
            Transform TRN = transform.Find("AskQuitGame");
            TRN.Find("Str").GetComponent<UILabel>().text =
                MainInfo.GetLangMayBeforceChooseLang("msg_000075");
            TRN.gameObject.SetActive(AskingQuit = true);
        }
    }
    /// <summary>
    /// Reuses one dialog object under the current scene's root. In any scene other than sign-in or
    /// battle it returns without showing anything, so neither action is ever invoked.
    /// </summary>
    public void KFPop(string _txt, Action _okevent, Action _cancelevent = null, string _lft = null, string _rgt = null) {
        Transform _chkInternet;
        switch (scene)
        {
            case E_Scene.SignIn:
                _chkInternet = GameObject.Find("UI Root").transform.Find("Msg_ChkInternet").transform;
                break;
            case E_Scene.Battle:
                _chkInternet = GameObject.Find("Border Root").transform.Find("Msg_ChkInternet").transform;
                break;
            default:
                return;
        }

        // Appended after each action, so the action runs before the dialog hides and Poping is
        // cleared.
        Action CloseMsg = () => { _chkInternet.gameObject.SetActive(false); Poping = false; };
        _chkInternet.Find("Str").GetComponent<UILabel>().text = _txt;
        Transform _check = _chkInternet.Find("Check");
        Transform _cancel = _chkInternet.Find("Cancel");

        if (string.IsNullOrEmpty(_lft))
        {
            _chkInternet.Find("LftTxtBg").gameObject.SetActive(false);
        }
        else
        {
            // When a left label is given, the plain Check button is hidden and the labeled
            // LftTxtBg button is used in its place.
            _check.gameObject.SetActive(false);
            _check = _chkInternet.Find("LftTxtBg");
            _check.GetChild(0).GetComponent<UILabel>().text = _lft;
        }

        var _leftC = _check.gameObject;
        _leftC.SetActive(true);
        KFBtn _button = _leftC.GetComponent<KFBtn>();
        if (_button == null)
            _button = _leftC.AddComponent<KFBtn>();

        // Assigned rather than added, so handlers left on the same button by an earlier popup are
        // replaced.
        _button.onClick = _okevent;
        _button.onClick += CloseMsg;
        if (_cancelevent != null)
        {
            if (string.IsNullOrEmpty(_rgt))
            {
                _chkInternet.Find("RgtTxtBg").gameObject.SetActive(false);
            }
            else
            {
                _cancel.gameObject.SetActive(false);
                _cancel = _chkInternet.Find("RgtTxtBg");
                _cancel.GetChild(0).GetComponent<UILabel>().text = _rgt;
            }
            // Two-button dialogs place the buttons at x = 100 and x = -100; a single button is
            // centered at x = 0, all at y = -347.
            _cancel.localPosition = new Vector3(100, -347, 0);
            _check.localPosition = new Vector3(-100, -347, 0);

            var _rightC = _cancel.gameObject;
            _button = _rightC.GetComponent<KFBtn>();
            if (_button == null)
                _button = _rightC.AddComponent<KFBtn>();

            _button.onClick = _cancelevent;
            _button.onClick += CloseMsg;
            _rightC.SetActive(true);
        }
        else
        {
            // Both cancel variants are hidden when there is no cancel action.
            _cancel.gameObject.SetActive(false);
            _chkInternet.transform.Find("RgtTxtBg").gameObject.SetActive(false);
            _check.localPosition = new Vector3(0, -347, 0);
        }
        Poping = true;
        _chkInternet.gameObject.SetActive(true);
    }

    public bool KfCompareSave(Action<bool> _ChooseCloudSave, PlayerInfo _cloudSave, PlayerInfo _localSave, bool _check = true)
    {
        if (_check)
        {
            // With _check true, no dialog opens unless the cloud save is ahead. Its round and
            // miles must be at least the local ones and its gold strictly greater, so equal gold
            // returns false.
            if (_cloudSave.round < _localSave.round || _cloudSave.miles < _localSave.miles || _cloudSave.gold <= _localSave.gold)
            {
                return false;
            }
        }

        Transform _compareTrn;
        switch (scene)
        {
            case E_Scene.SignIn:
                _compareTrn = GameObject.Find("UI Root").transform.Find("Kf_CompareSave");
                break;
            case E_Scene.Battle:
                _compareTrn = GameObject.Find("Border Root").transform.Find("Kf_CompareSave");
                break;
            default:
                return false;
        }

        // The title text depends on whether the comparison was a checked one.
        _compareTrn.Find("Title").GetComponent<UILabel>().text = (!_check ? MainInfo.GetLang("msg_000074") : MainInfo.GetLang("msg_000072"));

        // Each panel's button reports which save was chosen and then hides the panel. A true
        // return only means the dialog is open and the callback is still pending.
        KFCompareSaveButton(_cloudSave, _compareTrn.Find("CloudSave")).onClick = () =>
        {
            _ChooseCloudSave(true);
            _compareTrn.gameObject.SetActive(false);
        };
        KFCompareSaveButton(_localSave, _compareTrn.Find("LocalSave")).onClick = () =>
        {
            _ChooseCloudSave(false);
            _compareTrn.gameObject.SetActive(false);
        };
        _compareTrn.gameObject.SetActive(true);
        return true;
    }

    /// <summary>
    /// Fills a panel with the save's gold, rebirth round, and distance shown as miles over the
    /// Distance achievement value. It adds a button component if one is missing and returns it for
    /// the caller to wire.
    /// </summary>
    private KFBtn KFCompareSaveButton(PlayerInfo _loadedData, Transform _UIParent)
    {
        Transform _childTRN = _UIParent.Find("Gold");
        _childTRN.GetComponent<UILabel>().text = string.Format("{0}{1}", MainInfo.GetLang("common_001002"), MainInfo.GetLang("common_001005"));
        _childTRN.GetChild(0).GetComponent<UILabel>().text = _loadedData.gold.ToString();
        _childTRN = _UIParent.Find("Rebirth");
        _childTRN.GetComponent<UILabel>().text =
            MainInfo.GetLang("ui_004017");
        _childTRN.GetChild(0).GetComponent<UILabel>().text = _loadedData.round.ToString();
        _childTRN = _UIParent.Find("Distance");
        _childTRN.GetComponent<UILabel>().text =
            MainInfo.GetLang("ui_005004");
        _childTRN.GetChild(0).GetComponent<UILabel>().text = string.Format("{0} / {1} km", _loadedData.miles, _loadedData.achieve[(int)AchieveEnum.Distance].val.ToStringForever());

        GameObject _CheckBtn = _UIParent.Find("CheckBtn").gameObject;

        KFBtn _Btn = _CheckBtn.GetComponent<KFBtn>();
        if (_Btn == null)
            _Btn = _CheckBtn.AddComponent<KFBtn>();
        return _Btn;
    }

    #region GAME_SERVICE
    public void InitGameService()
    {
        // Saved-game support is enabled before activation. Activating makes Play Games the
        // platform behind Social.localUser.
        PlayGamesClientConfiguration GoogleConfig = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
        PlayGamesPlatform.InitializeInstance(GoogleConfig);
        PlayGamesPlatform.DebugLogEnabled = true;

        PlayGamesPlatform.Activate();
    }

    private bool DontAskAgain
    {
        // True only when the key exists with value 1. A missing key or -1 keeps prompting.
        get { return PlayerPrefs.HasKey(DontAskGoogleLoginAgainKey) ? PlayerPrefs.GetInt(DontAskGoogleLoginAgainKey) == 1 : false; }
    }

    public void LoginGameService()
    {
        // Skipped when already authenticated or when the player has been marked as not to be asked
        // again.
        if (Social.localUser.authenticated || DontAskAgain) return;

        Social.localUser.Authenticate((bool success) => {

            IsGameServiceLoggedIn = success;

            if (success)
            {
                AchievementManager.instance.InitAchievements();

                // After a success the key holds -1, so later failures never set it to 1 because
                // the key already exists.
                PlayerPrefs.SetInt(DontAskGoogleLoginAgainKey, -1);
            }
            else
            {
                // The first failure with no key stored sets 1, which stops future prompts.
                if (!PlayerPrefs.HasKey(DontAskGoogleLoginAgainKey)) PlayerPrefs.SetInt(DontAskGoogleLoginAgainKey, 1);
            }
        });
    } 
    #endregion

    #region Firebase save function
    public void FrBChk(Action<int> _sucess)
    {
        // Requires a signed-in Firebase user. The stored node is cast to a string, so the cloud
        // save is expected to be a single serialized string value.
        FirebaseDatabase.DefaultInstance.GetReference(FrBRef + D4FirebaseAuth.CurrentUser.Email.Replace('.', '_')).GetValueAsync().ContinueWith(_get =>
        {
            if (_get.IsCompleted && !_get.IsFaulted && !_get.IsCanceled)
            {
                if (_get.Result.Value == null)
                {
                    _sucess(0);
                }
                else
                {
                    MainCacheData.SetString("PlayerSave_Local", (string)_get.Result.Value);
                    _sucess(1);
                }
            }
            else
            {
                _sucess(2);
            }
        });
    }
    #endregion

    #region Save Game
    public void SaveGame()
    {
        // Nothing is written until login has finished and CheckLoginEnd is set.
        if (!CheckLoginEnd)
            return;

        //Save Data
        PlayerSave.Instance.ProcessTimerSave();
        CacheGameDuration();

        // Skill values exist only in battle, so they are copied from the battle buff only when the
        // active scene is MainBattle.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("MainBattle"))
        {
            PlayerSave.Instance.Info.SkillValues =
                BattleManager.Instance.Buff.SkillValues;
        }

        // PlayerSave writes its data first, then the cache file is flushed so both stay in step.
        PlayerSave.Instance.SavePlayerData();
        MainCacheData.SaveJson();
    }

    public void Cloud_SaveGameData(bool _isManual)
    {
        // 連線失敗即離開連線
        if (IsGuest || !CheckLoginEnd)
        {
            // Guests, or a login that hasn't finished, only get the local save.
            SaveGame();
            return;
        }

        PlayerSave.Instance.ProcessTimerSave();
        CacheGameDuration();
        // The same preparation as SaveGame plus a cloud timestamp. The returned serialized string
        // is what gets uploaded.
        PlayerSave.Instance.Info.LastCloudSaveTime = DateTime.Now;
        if (scene == E_Scene.Battle)
        {
            PlayerSave.Instance.Info.SkillValues =
                BattleManager.Instance.Buff.SkillValues;
        }
        string _dataToSave = PlayerSave.Instance.SavePlayerData();
        MainCacheData.SaveJson();

        StartCoroutine(LateConnectCallback(() => {
            // The upload starts after the one-second callback delay and only in the battle scene.
            // Elsewhere only the local write above happens.
            switch (scene)
            {
                case E_Scene.Battle:
                    StartCoroutine(PingCheck(() =>
                    {
                        // After a successful ping the data is written only while the Firebase
                        // login still holds. The result is reported as a battle system tip.
                        if (IsFirebaseLoggedIn)
                        {
                            FirebaseDatabase.DefaultInstance.GetReference(FrBRef +
                                D4FirebaseAuth.CurrentUser.Email.Replace('.', '_')).SetValueAsync(_dataToSave)
                                .ContinueWith((_set) =>
                                {
                                    if (_set.IsCompleted && !_set.IsFaulted && !_set.IsCanceled)
                                    {
                                        BattleManager.Instance.ShowSystemTip("      Game Saved To Cloud!", false);
                                    }
                                    else
                                    {
                                        BattleManager.Instance.ShowSystemTip("      Game Saved To Cloud Failllllllllllllllll!", false);
                                    }
                                });
                        }
                    },
                    () => {
                        BattleManager.Instance.ShowSystemTip("      Game Saved To Cloud Faillllllllllllllllll!", false);
                    }));
                    break;
            }
        }));

    }

    public void Cloud_LoadGameData(Action<string,bool> _receive)
    {
        if (IsGuest || !CheckLoginEnd)
        {
            // Guests, or a login that hasn't finished, get an error string and false after a
            // one-second delay.
            Timing.RunCoroutine(LateConnectCallback(() =>
            {
                _receive("Error:#NCL00x0010", false);
            }));
        }
        else
        {
            if (IsFirebaseLoggedIn)
            {
                // SettingStop is raised for the whole fetch. Each outcome path lowers it before
                // calling _receive.
                SettingStop = true;

                StartCoroutine(PingCheck(() =>
                {
                    FrBChk(_id =>
                    {
                        switch (_id)
                        {
                            case 0:
                                Timing.RunCoroutine(LateConnectCallback(() =>
                                {
                                    ResetSettingStop();
                                    _receive("      No Save Data Can Load!", false);
                                }));
                                break;
                            case 1:
                                Timing.RunCoroutine(LateConnectCallback(() =>
                                {
                                    ResetSettingStop();
                                    // On success the receiver gets the cached cloud string with
                                    // true, and the temporary key is deleted afterwards.
                                    _receive(MainCacheData.GetString("PlayerSave_Local"), true);
                                    MainCacheData.DeleteKey("PlayerSave_Local");
                                    BattleManager.Instance.ShowSystemTip("      Game Loaded From Cloud!", false);
                                })); break;
                            case 2:
                                Timing.RunCoroutine(LateConnectCallback(() =>
                                {
                                    ResetSettingStop();
                                    _receive("      ::Warning:: Exception Loaded", false);
                                })); break;
                        }
                    });
                }, () => {
                    // A failed ping reports at once, without the one-second delay used by the
                    // other outcomes.
                    ResetSettingStop();
                    _receive("      Please Check Your Internet Connection!", false);
                }));
            }
            else
            {
                Timing.RunCoroutine(LateConnectCallback(() =>
                {
                    _receive("Error:#LFL00x0001", false);
                }));
            }
        }
    }

    void ResetSettingStop()
    {
        SettingStop = false;
        BattleManager.Instance.AllHerosIdle();
    }

    void LateDisableConnectBlocker() {
        UIManager.Instance.CloseAllForm();
    }

    IEnumerator<float> LateConnectCallback(Action _do) {
        // Runs _do after one second as measured by MEC's timer.
        yield return Timing.WaitForSeconds(1.0f);
        _do();
    }
    #endregion

    //================================================================

    //================================================================
    #region SCREENSHOT/ISN't IN USE
    public void PrintScreen(Rect _area, Action<Texture2D> _callback)
    {
        StartCoroutine(LatePrintScreen(_area, (_tex) =>
        {
            _callback(_tex);
        }));
    }

    IEnumerator LatePrintScreen(Rect _area, Action<Texture2D> _callback)
    {
        // Waits for the end of the frame so ReadPixels reads the fully rendered frame.
        yield return Yielders.EndOfFrame;

        Texture2D _result = null;
        // The area's width and height are truncated to whole pixels for an RGB texture without
        // mipmaps.
        _result = new Texture2D((int)_area.width, (int)_area.height, TextureFormat.RGB24, false);
        _result.ReadPixels(_area, 0, 0);
        _result.Apply();
        _callback(_result);
    }

    public void NativeSharePic(Texture2D _pic, string _fileName)
    {
        StartCoroutine(LateNativeSharePic(_pic, _fileName));
    }

    IEnumerator LateNativeSharePic(Texture2D _pic, string _fileName) {
        // The PNG replaces any file of the same name in persistent data. The share starts only
        // once the written file exists, polled every 0.05 seconds.
        byte[] _bytes = _pic.EncodeToPNG();
        string _path = Path.Combine(Application.persistentDataPath, string.Format("{0}.png", _fileName));
        if (File.Exists(_path)) {
            File.Delete(_path);
        }
        //Hidden defect
        //After deleting the file,it takes some time to return a result,
        //before returning,writing file to _path maybe end in failure.
        while (File.Exists(_path)) {
            yield return Yielders.GetTime(0.05f);
        }
        File.WriteAllBytes(_path, _bytes);
        while (!File.Exists(_path)) {
            yield return Yielders.GetTime(0.05f);
        }
        NativeShare.Instance.Share(new string[] { _path });
    }
    #endregion
    #endregion
}
