/*
 * Runs the title screen's start-up sequence as one coroutine. It loads or creates the player save
 * and settles the UI language. For players who signed in before, it checks the connection, the
 * Firebase login and the cloud save. It then shows the tap-to-start prompt. Awake caches the child
 * tweens, buttons and tap collider; LoadResources starts the sequence, and EnableInputCollider and
 * StartGame later turn a tap into a scene change. Each asynchronous step is a MainManager callback
 * that only flips a local flag, while a polling loop yields a short wait per pass and acts on
 * whichever flags are set; the cache keys PlayerSave, PlayerSave_Local, CurLang and SignInPlayer
 * carry state between steps and across runs.
 */
using UnityEngine;
using System.Collections;

public class TapStartController : MonoBehaviour {

    /// <summary>
    /// Fades the tap-to-start prompt in once loading ends and out when the game starts; StartGame
    /// hangs the scene change on the end of its fade-out.
    /// </summary>
    TweenAlpha TapToStartTweenAlpha;

    /// <summary>
    /// Used only in StartGame, played in reverse to fade the sign-in panel out together with the
    /// prompt.
    /// </summary>
    TweenAlpha SignInPanelTweenAlpha;

    /// <summary>
    /// Tween of the first-run choice panel that holds the Google and guest buttons; played forward
    /// to show it and reversed after a press.
    /// </summary>
    TweenAlpha		NewPlayerPanel;
	/// <summary>
	/// Kept disabled from Awake until EnableInputCollider, and disabled again by StartGame, so a
	/// tap counts only while the prompt is armed.
	/// </summary>
	BoxCollider		TapInputBoxCollider;
	UIEventTrigger	TapInputUIEventTrigger;
	/// <summary>
	/// Plain button objects; a fresh KFBtn is added to each on every pass of the choice loop and
	/// destroyed after the press.
	/// </summary>
	GameObject		GoogleBtn;
	GameObject		GuestBtn;

    /// <summary>
    /// Loading indicator, played forward while work runs and reversed whenever the player must use
    /// the new-player panel or once the whole sequence finishes.
    /// </summary>
    [SerializeField]
    private TweenAlpha      _loadingResourcesObjTween;
    /// <summary>
    /// Deactivated by StartGame when the game begins.
    /// </summary>
    [SerializeField]
    private GameObject Logo_VFX2;

    // Use this for initialization
    void Awake () {

        // transform.Find returns null for a missing child, so if TapToStart, SignInPanel or
        // NewPlayerPanel is absent the GetComponent call on the result throws.
        TapToStartTweenAlpha = transform.Find("TapToStart").GetComponent<TweenAlpha>();
        SignInPanelTweenAlpha = transform.Find("SignInPanel").GetComponent<TweenAlpha>();

        TapInputBoxCollider = GeneralUtility.GetTypeInChildren<BoxCollider>(transform, "TapInput");
        // Off so taps do nothing before EnableInputCollider hooks up StartGame.
        TapInputBoxCollider.enabled = false;
        // Its onClick list is rebuilt in EnableInputCollider.
        TapInputUIEventTrigger = TapInputBoxCollider.GetComponent<UIEventTrigger>();

		Transform panelTf = transform.Find("NewPlayerPanel");
		NewPlayerPanel = panelTf.GetComponent<TweenAlpha>();
		GoogleBtn = panelTf.Find("Btn_Google").gameObject;
		GuestBtn = panelTf.Find("Btn_Guest").gameObject;
    }

    public void LoadResources()
    {
        // Each call starts a new copy of the sequence, and every copy keeps its own flags, so two
        // calls would run the whole flow twice side by side.
        StartCoroutine(ChkNewPlayer());
    }

    /// <summary>
    /// Stages in order: save load, language, then either the returning-player branch or the
    /// new-player branch, then cleanup, analytics and the tap-to-start prompt. Every stage waits by
    /// yielding, so no step blocks a frame.
    /// </summary>
    private IEnumerator ChkNewPlayer()
    {
        float _tempTime = 0.5f;

        // Despite the names, waitForSeconds_5_sec waits 0.5 s and waitForSeconds_2_sec waits 0.02
        // s; each is created once and reused for every yield below.
        WaitForSeconds waitForSeconds_5_sec = new WaitForSeconds(_tempTime);
        WaitForSeconds waitForSeconds_2_sec = new WaitForSeconds(0.02f);

        // Shows the loading indicator and gives it 0.5 s before the game-service login is started.
        _loadingResourcesObjTween.PlayForward();

        yield return waitForSeconds_5_sec;

        MainManager.Instance.LoginGameService();

        // Records whether a save was cached before loading; only the language check below uses it,
        // because _getInfo is overwritten by the load result.
        bool _localHasSave = MainManager.Instance.MainCacheData.HasKey("PlayerSave");
        bool _isReady = true;
        bool _getInfo = _localHasSave;

        // Both branches clear _isReady, so the body runs exactly once: _getInfo ends up as the
        // result of LoadPlayerData(true), and MainManager.IsReady is always left false. The final
        // wait near the end of the coroutine depends on IsReady becoming true again.
        while (_isReady)
        {
            if (PlayerSave.Instance.LoadPlayerData(true))
            {
                _getInfo = true;
                MainManager.IsReady = _isReady = false;
            }
            else
            {
                MainManager.IsReady = _isReady = _getInfo = false;
            }

            yield return waitForSeconds_2_sec;
        }

        // Check language
        bool _hasLang = !_localHasSave || _getInfo == _localHasSave ? MainManager.Instance.MainCacheData.HasKey("CurLang") : false;

        if (_hasLang)
        {
            // The stored id is cast straight to E_Lang; the switch below stores 1, 2 and 3 for TW,
            // EN and JP, so the ids and the enum values must stay paired.
            MainInfo.Lang = (E_Lang)MainManager.Instance.MainCacheData.GetInt("CurLang");
        }
        else
        {
            // Takes the language from the device setting and stores it. Any system language other
            // than the three Chinese variants, English or Japanese leaves _hasLang false and opens
            // the manual picker.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    MainManager.Instance.MainCacheData.SetInt("CurLang", 1);
                    MainInfo.Lang = E_Lang.TW;
                    _hasLang = true;
                    break;
                case SystemLanguage.English:
                    MainManager.Instance.MainCacheData.SetInt("CurLang", 2);
                    MainInfo.Lang = E_Lang.EN;
                    _hasLang = true;
                    break;
                case SystemLanguage.Japanese:
                    MainManager.Instance.MainCacheData.SetInt("CurLang", 3);
                    MainInfo.Lang = E_Lang.JP;
                    _hasLang = true;
                    break;
            }
        }

        // Manual picker on the sibling Msg_SetLang. Children 1 to 3 are the language buttons with
        // ids 1 to 3, and child 4 is the OK button. It fades in, waits for a first pick, shows OK,
        // highlights the pick until OK is pressed, then fades out.
        if (!_hasLang)
        {
            int _nowlid = -1;
            Transform _setLangTf = transform.parent.Find("Msg_SetLang");
            _setLangTf.gameObject.SetActive(true);
            WaitForSeconds _tempWaitForSeconds = new WaitForSeconds(0.2f);
            WaitForSeconds _tempWaitForSeconds2 = new WaitForSeconds(0.02f);
            bool _waitlang = false;
            UILabel[] _langtext = new UILabel[3];
            UISprite[] _langbg = new UISprite[3];

            for (int i = 1; i < 4; i++)
            {
                // Copies the loop variable so each handler keeps its own id; a for loop has one
                // shared variable, so capturing i would hand every button 4.
                int _lid = i;
                Transform _langbtn = _setLangTf.GetChild(i);
                // The arrays are zero-based, so button id i sits at index i - 1; for example id 2
                // goes to index 1.
                _langbg[i - 1] = _langbtn.GetComponent<UISprite>();
                _langtext[i - 1] = _langbtn.GetChild(0).GetComponent<UILabel>();

                // Each press records the id and writes CurLang at once, so the last pick made
                // before OK is the one kept.
                _langbtn.gameObject.AddComponent<KFBtn>().onClick = () =>
                {
                    _nowlid = _lid;
                    MainManager.Instance.MainCacheData.SetInt("CurLang", _lid);
                    _waitlang = true;
                };
            }

            UIWidget _setlangwid = _setLangTf.GetComponent<UIWidget>();

            // Fades in over four 0.02 s steps: 0.25, 0.5, 0.75 and 1. The clamp stops a step size
            // that does not divide 1 from going past it.
            float _alpha = 0f;
            while (_alpha < 1f)
            {
                _alpha += 0.25f;
                _setlangwid.alpha = _alpha > 1f ? 1f : _alpha;
                yield return _tempWaitForSeconds2;
            }

            // The OK handler is only added after this first pick, so _nowlid holds a real id by
            // the time OK can close the picker.
            while (!_waitlang)
            {
                yield return _tempWaitForSeconds;
            }

            bool _iswaitcheck = false;
            GameObject _langOK = _setLangTf.GetChild(4).gameObject;
            _langOK.AddComponent<KFBtn>().onClick = () =>
            {
                _iswaitcheck = true;
            };
            _langOK.SetActive(true);
            _langOK.GetComponent<TweenAlpha>().PlayForward();

            Color _disColor = new Color(1f, 1f, 1f, 0.5f);
            Color _enaColor = Color.white;
            // Starts at -1 so the first pass always paints the highlight; after that, colours are
            // repainted only when the pick changes. The picked button and its label get full white
            // and the others half alpha.
            int _temp_nowlid = -1;

            while (!_iswaitcheck)
            {
                if (_temp_nowlid != _nowlid)
                {
                    _temp_nowlid = _nowlid;
                    for (int i = 0; i < 3; i++)
                    {
                        UISprite _sprite = _langbg[i];
                        Color _getColor = i + 1 == _temp_nowlid ? _enaColor : _disColor;
                        _langtext[i].color = _getColor;
                        _sprite.color = _getColor;
                    }
                }

                yield return _tempWaitForSeconds;
            }

            // Fades out in the same four steps, down to 0.
            _alpha = 1f;
            while (_alpha > 0f)
            {
                _alpha -= 0.25f;
                _setlangwid.alpha = _alpha < 0f ? 0f : _alpha;
                yield return _tempWaitForSeconds2;
            }

            // Applies the last pick; CurLang was already written by the button handler.
            MainInfo.Lang = (E_Lang)_nowlid;

            yield return waitForSeconds_2_sec;
        }

        //Has Save

        if (_getInfo)
        {
            //CheckInternet
            bool _hasCloudSignIn = MainManager.Instance.MainCacheData.HasKey("SignInPlayer");

            // The new-player branch sets SignInPlayer after a successful Firebase login, so its
            // presence sends this returning player through the connection, login and cloud-save
            // checks; without it the player continues as a guest.
            if (_hasCloudSignIn)
            {
                // Flag-driven loop: each flag marks a pending step, is set by a callback and is
                // cleared when its step starts. _checkInternet starts true so the first pass
                // checks the connection.
                bool _checkInternetLoop = true;
                MainManager.IsGuest = false;
                bool _checkInternet = true;
                bool _askOffline = false;
                bool _checkCloudData = false;

                while (_checkInternetLoop)
                {
                    if (_checkInternet)
                    {
                        _checkInternet = false;
                        yield return waitForSeconds_2_sec;

                        // The first callback moves on to the login and cloud-save step and the
                        // second queues the offline prompt; both only set flags that a later pass
                        // reads.
                        MainManager.Instance.CheckIntenetConnection(() => 
                        {
                            _checkCloudData = true;
                        },
                        () => 
                        {
                            _askOffline = true;
                        });
                    }

                    if (_askOffline)
                    {
                        _askOffline = false;
                        yield return waitForSeconds_2_sec;

                        // The first action gives up, continues as guest and ends the loop; the
                        // second retries the connection check.
                        MainManager.Instance.KFPop(MainInfo.GetLang("msg_000064"), 
                        () => 
                        {
                            MainManager.IsGuest = true;
                            _checkInternetLoop = false;
                        }, 
                        () => 
                        {
                            _checkInternet = true;
                        });
                    }

                    //Login
                    if (_checkCloudData)
                    {
                        // Inner loop for the Firebase login and the cloud save, starting with the
                        // login setup. Setting _askOffline and ending this loop hands control back
                        // to the outer loop, which then shows the offline prompt.
                        bool _checkLoginLoop = true;
                        //FIREBASE CONFIG
                        bool _configureFirebase = true;
                        bool _getCloudSave = false;
                        bool _compareSaveData = false;
                        bool _askGetCloudSaveAgain = false;

                        _checkCloudData = false;
                        yield return waitForSeconds_2_sec;

                        while (_checkLoginLoop)
                        {
                            if (_configureFirebase)
                            {
                                _configureFirebase = false;
                                yield return waitForSeconds_2_sec;

                                MainManager.Instance.ConfigureFirebaseLogin((_id) =>
                                {
                                    // Result 2 moves on to fetching the cloud save. 0, 1, 3 and 4
                                    // ask whether to retry the login (first action) or go offline
                                    // (second). Any other value sets no flag.
                                    switch (_id)
                                    {
                                        case 0:
                                        case 1:
                                        case 3:
                                        case 4:
                                            MainManager.Instance.KFPop(MainInfo.GetLang("msg_000060"),
                                            () =>
                                            {
                                                _configureFirebase = true;
                                            },
                                            () =>
                                            {
                                                _askOffline = true;
                                                _checkLoginLoop = false;
                                            },
                                            MainInfo.GetLang("msg_000058"),
                                            MainInfo.GetLang("msg_000057")
                                            );
                                            break;
                                        case 2:
                                            _getCloudSave = true;
                                            break;
                                    }
                                });
                            }

                            if (_getCloudSave)
                            {
                                _getCloudSave = false;
                                yield return waitForSeconds_2_sec;

                                MainManager.Instance.FrBChk((_sucess) => 
                                {
                                    switch (_sucess)
                                    {
                                        // Result 0 ends both loops as a signed-in player with no
                                        // comparison, 1 compares the cached saves and 2 offers a
                                        // retry; any other value sets no flag.
                                        case 0:
                                            MainManager.IsGuest = _checkInternetLoop = _checkLoginLoop = false;
                                            break;
                                        case 1:
                                            _compareSaveData = true;
                                            break;
                                        case 2:
                                            _askGetCloudSaveAgain = true;
                                            break;
                                    }
                                });
                            }


                            if (_askGetCloudSaveAgain)
                            {
                                _askGetCloudSaveAgain = false;
                                yield return waitForSeconds_2_sec;

                                // The first action fetches again and the second drops back to the
                                // offline prompt.
                                MainManager.Instance.KFPop(MainInfo.GetLang("msg_000061"),
                                () =>
                                {
                                    _getCloudSave = true;
                                },
                                () =>
                                {
                                    _askOffline = true;
                                    _checkLoginLoop = false;
                                },
                                MainInfo.GetLang("msg_000058"),
                                MainInfo.GetLang("msg_000057")
                                );
                            }

                            if (_compareSaveData)
                            {
                                int _waitNum = 0;
                                bool _waitSaveCompare = true;
                                bool _chooseCloudSave = false;

                                _compareSaveData = false;
                                yield return waitForSeconds_2_sec;

                                // Waits up to about 50 × 0.02 s = 1 s for PlayerSave_Local to
                                // appear. On timeout it asks for a new login and skips the
                                // comparison below for this pass.
                                while (!MainManager.Instance.MainCacheData.HasKey("PlayerSave_Local"))
                                {
                                    _waitNum += 1;
                                    if (_waitNum > 50)
                                    {
                                        _configureFirebase = true;
                                        break;
                                    }
                                    yield return waitForSeconds_2_sec;
                                }

                                // Also true if a retry prompt set it in the meantime. The continue
                                // jumps back to the login loop's condition, so the comparison is
                                // skipped and the login is configured again.
                                if (_configureFirebase)
                                    continue;

                                PlayerInfo LocalSaveFormat = null;
                                PlayerInfo CloudSaveFormat = null;

                                try
                                {
                                    // A bad local blob leaves LocalSaveFormat null and queues
                                    // the retry prompt. The comparison is skipped in this pass.
                                    LocalSaveFormat = (PlayerInfo)valvatecCryptography.BinaryToObject(MainManager.Instance.MainCacheData.GetString("PlayerSave_Local"));
                                }
                                catch
                                {
                                    _askGetCloudSaveAgain = true;
                                    // Skips to the next pass, which shows the retry prompt queued
                                    // just above.
                                    continue;
                                }
                                CloudSaveFormat = (PlayerInfo)valvatecCryptography.BinaryToObject(MainManager.Instance.MainCacheData.GetString("PlayerSave"));

                                // KfCompareSave reports the choice through the callback. A false
                                // return means no choice will be asked for, so the wait below is
                                // skipped and _chooseCloudSave stays false.
                                bool _waitSaveChoose = MainManager.Instance.KfCompareSave((_chooseCloud) =>
                                {
                                    _chooseCloudSave = _chooseCloud;
                                    _waitSaveCompare = false;
                                },
                                LocalSaveFormat,
                                CloudSaveFormat,
                                true);

                                if (!_waitSaveChoose)
                                    _waitSaveCompare = false;

                                while (_waitSaveCompare)
                                {
                                    yield return waitForSeconds_2_sec;
                                }

                                // A true choice replaces PlayerSave with the PlayerSave_Local
                                // blob, and a false one keeps PlayerSave; either way
                                // PlayerSave_Local is removed and the cache written afterwards.
                                if (_chooseCloudSave)
                                {
                                    MainManager.Instance.MainCacheData.SetString("PlayerSave", MainManager.Instance.MainCacheData.GetString("PlayerSave_Local"));
                                    yield return waitForSeconds_2_sec;
                                }

                                MainManager.Instance.MainCacheData.DeleteKey("PlayerSave_Local");
                                MainManager.Instance.MainCacheData.SaveJson();

                                // Clears every pending flag and both loop conditions, which ends
                                // the cloud check.
                                _checkInternetLoop = _checkLoginLoop = _compareSaveData = _askGetCloudSaveAgain = _getCloudSave = _configureFirebase = false;
                            }
                            yield return waitForSeconds_2_sec;
                        }
                    }

                    yield return waitForSeconds_2_sec;
                }
            }
            else
            {
                // With no SignInPlayer key, the cached save is used locally as a guest.
                MainManager.IsGuest = true;
            }

            yield return waitForSeconds_2_sec;

            // Every returning-player path reaches this point, whether signed in, offline or guest.
            // LoadPlayerData(false) runs after any change the comparison made to PlayerSave.
            MainManager.Instance.IsNewPlayer = false;
            PlayerSave.Instance.LoadPlayerData(false);
        }
        else
        //NEW PLAYER
        {
            // Set by any step that gives up, which sends the player back to the Google or guest
            // choice; the outer loop repeats while it is true.
            bool _AskGuestOrLogInAgain = false;

            // Set Version
            NewPlayerPanel.transform.Find("Version").GetComponent<UILabel>().text = MainManager.Instance.Version;

            GuestBtn.GetComponent<UILabel>().text = MainInfo.GetLang("msg_000056");

            bool _chooseLoginLoop = true;

            while (_chooseLoginLoop)
            {
                // Reset at the start of each pass so an earlier give-up does not repeat the loop
                // by itself.
                _AskGuestOrLogInAgain = false;

                _loadingResourcesObjTween.PlayReverse();
                NewPlayerPanel.PlayForward();

                yield return waitForSeconds_5_sec;

                bool _waitPlayerPress = true;
                bool _agreeLogin = false;

                // Fresh handlers on every pass, destroyed right after the press so the KFBtn
                // components from earlier passes do not pile up on the same buttons.
                KFBtn _bttt = GoogleBtn.AddComponent<KFBtn>();
                _bttt.onClick = () =>
                {
                    _agreeLogin = true;
                    _waitPlayerPress = false;
                };

                KFBtn _bttt2 = GuestBtn.AddComponent<KFBtn>();
                _bttt2.onClick = () =>
                {
                    _waitPlayerPress = _agreeLogin = false;
                };

                while (_waitPlayerPress)
                {
                    yield return waitForSeconds_2_sec;
                }

                Destroy(_bttt);
                Destroy(_bttt2);

                NewPlayerPanel.PlayReverse();

                _loadingResourcesObjTween.PlayForward();

                yield return waitForSeconds_2_sec;

                //Login
                if (_agreeLogin)
                {
                    // Connection check for the Google choice. _changeChooseGuest starts true and
                    // is cleared only on success, so giving up returns the player to the choice
                    // panel.
                    bool _checkInternetLoop = true;
                    MainManager.IsGuest = false;
                    bool _checkInternetConnection = true;
                    bool _askConnectAgain = false;
                    bool _changeChooseGuest = true;

                    while (_checkInternetLoop)
                    {
                        if (_checkInternetConnection)
                        {
                            _checkInternetConnection = false;
                            yield return waitForSeconds_2_sec;

                            MainManager.Instance.CheckIntenetConnection(() => {
                                _changeChooseGuest = _checkInternetLoop = false;
                            },
                            () =>
                            {
                                _askConnectAgain = true;
                            });
                        }

                        if (_askConnectAgain)
                        {
                            _askConnectAgain = false;
                            yield return waitForSeconds_2_sec;

                            // The first action retries the connection and the second gives up and
                            // goes back to the choice panel.
                            MainManager.Instance.KFPop(MainInfo.GetLang("msg_000036"), () => {
                                _checkInternetConnection = true;
                            }, () => {
                                _changeChooseGuest = true;
                                _checkInternetLoop = false;
                            }, MainInfo.GetLang("msg_000058"), MainInfo.GetLang("msg_000057")
                            );
                        }

                        yield return waitForSeconds_2_sec;
                    }

                    yield return waitForSeconds_2_sec;

                    if (!_changeChooseGuest)
                    {
                        // Starts the game-service login again only if the earlier attempt is not
                        // logged in, then waits 0.5 s.
                        if (!MainManager.Instance.IsGameServiceLoggedIn)
                        {
                            MainManager.Instance.LoginGameService();
                            yield return waitForSeconds_5_sec;
                        }

                        bool _checkConfigFireBaseLogInLoop = true;
                        bool _config = true;
                        bool _askConfigAgain = false;

                        while (_checkConfigFireBaseLogInLoop)
                        {
                            if (_config)
                            {
                                _config = false;
                                yield return waitForSeconds_2_sec;

                                // Result 2 marks the player as signed in, which a later run reads
                                // to take the cloud-check path, and ends the loop; any other
                                // result offers a retry.
                                MainManager.Instance.ConfigureFirebaseLogin((_id) =>
                                {
                                    if (_id == 2)
                                    {
                                        MainManager.Instance.MainCacheData.SetInt("SignInPlayer", 1);
                                        MainManager.IsGuest = _checkConfigFireBaseLogInLoop = false;
                                    }
                                    else
                                    {
                                        _askConfigAgain = true;
                                    }
                                });
                            }

                            if (_askConfigAgain)
                            {
                                _askConfigAgain = false;
                                yield return waitForSeconds_2_sec;

                                // Giving up here leaves IsGuest false but sets
                                // _AskGuestOrLogInAgain, so the player goes back to the choice
                                // panel.
                                MainManager.Instance.KFPop(MainInfo.GetLang("msg_000060"), () => {
                                    _config = true;
                                }, () => {
                                    _AskGuestOrLogInAgain = true;
                                    _checkConfigFireBaseLogInLoop = false;
                                }, MainInfo.GetLang("msg_000058"), MainInfo.GetLang("msg_000057")
                                );
                            }

                            yield return waitForSeconds_2_sec;
                        }
                    }
                    else
                    {
                        _AskGuestOrLogInAgain = true;
                    }
                }
                else
                {
                    // The guest choice skips the connection and login steps entirely.
                    MainManager.IsGuest = true;
                }

                yield return waitForSeconds_2_sec;

                // Runs only when no step asked to return to the choice panel.
                if (!_AskGuestOrLogInAgain)
                {
                    if (MainManager.IsGuest)
                    {
                        bool _waitingGuestReceive = true;

                        // Guest confirmation: the first action starts a new player with reset
                        // info, and the second goes back to the choice panel.
                        MainManager.Instance.KFPop(MainInfo.GetLang("msg_000059"), () =>
                        {
                            MainManager.Instance.IsNewPlayer = true;
                            PlayerSave.Instance.ResetPlayerInfo(false);
                            _waitingGuestReceive = false;
                            _AskGuestOrLogInAgain = false;
                        }, () =>
                        {
                            _AskGuestOrLogInAgain = true;
                            _waitingGuestReceive = false;

                        }, MainInfo.GetLang("msg_000070"), MainInfo.GetLang("msg_000057"));

                        while (_waitingGuestReceive)
                        {
                            yield return waitForSeconds_2_sec;
                        }
                    }
                    else
                    {
                        // Cloud-save check for a fresh sign-in. FrBChk result 0 starts a new
                        // player, 1 offers the fetched save, and any other value offers a retry.
                        bool _checkCloudSaveLoop = true;
                        bool _getCloudSave = true;
                        bool _askToUseCloudSave = false;
                        bool _askRestartCheck = false;
                        bool _askGetCloudSaveAgain = false;

                        while (_checkCloudSaveLoop)
                        {
                            if (_getCloudSave)
                            {
                                _getCloudSave = false;
                                yield return waitForSeconds_2_sec;
                                MainManager.Instance.FrBChk((_id) =>
                                {
                                    switch (_id)
                                    {
                                        case 0:
                                            _checkCloudSaveLoop = false;
                                            MainManager.Instance.IsNewPlayer = true;
                                            PlayerSave.Instance.ResetPlayerInfo(false);
                                            break;
                                        case 1:
                                            _askToUseCloudSave = true;
                                            break;
                                        default:
                                            _askGetCloudSaveAgain = true;
                                            break;
                                    }
                                });
                            }

                            if (_askGetCloudSaveAgain)
                            {
                                _askGetCloudSaveAgain = false;
                                yield return waitForSeconds_2_sec;

                                // The first action retries the fetch and the second returns to the
                                // choice panel.
                                MainManager.Instance.KFPop(MainInfo.GetLang("msg_000061"), () =>
                                {
                                    _getCloudSave = true;
                                }, () =>
                                {
                                    _checkCloudSaveLoop = false;
                                    _AskGuestOrLogInAgain = true;
                                }, MainInfo.GetLang("msg_000058"), MainInfo.GetLang("msg_000057"));
                            }

                            if (_askToUseCloudSave)
                            {
                                _askToUseCloudSave = false;
                                yield return waitForSeconds_2_sec;

                                // Accepting copies PlayerSave_Local into PlayerSave, removes the
                                // copy, writes the cache and loads the data as an existing player;
                                // declining leads to a confirmation.
                                MainManager.Instance.KFPop(MainInfo.GetLang("msg_000062"), () =>
                                {
                                    MainManager.Instance.MainCacheData.SetString("PlayerSave", MainManager.Instance.MainCacheData.GetString("PlayerSave_Local"));
                                    MainManager.Instance.MainCacheData.DeleteKey("PlayerSave_Local");
                                    MainManager.Instance.MainCacheData.SaveJson();
                                    MainManager.Instance.IsNewPlayer = false;
                                    PlayerSave.Instance.LoadPlayerData(false);
                                    _checkCloudSaveLoop = false;
                                }, () =>
                                {
                                    _askRestartCheck = true;
                                });
                            }

                            if (_askRestartCheck)
                            {
                                _askRestartCheck = false;
                                yield return waitForSeconds_2_sec;

                                // Confirmation after a decline: the first action starts a new
                                // player, and the second shows the cloud-save offer again.
                                MainManager.Instance.KFPop(MainInfo.GetLang("msg_000063"), () =>
                                {
                                    _checkCloudSaveLoop = false;
                                    MainManager.Instance.IsNewPlayer = true;
                                    PlayerSave.Instance.ResetPlayerInfo(false);
                                }, () =>
                                {
                                    _askToUseCloudSave = true;
                                });
                            }

                            yield return waitForSeconds_2_sec;
                        }
                    }
                }

                // Repeats the choice panel while any step asked to go back.
                _chooseLoginLoop = _AskGuestOrLogInAgain;
                yield return waitForSeconds_2_sec;
            }
        }

        //wait
        yield return waitForSeconds_5_sec;

        // Removes any PlayerSave_Local left by the paths above, for example when a new player
        // declined the offered cloud save.
        if (MainManager.Instance.MainCacheData.HasKey("PlayerSave_Local"))
        {
            MainManager.Instance.MainCacheData.DeleteKey("PlayerSave_Local");
            MainManager.Instance.MainCacheData.SaveJson();
        }

        // Game time is calculated only if the player info exists at this moment; if it first
        // appears during the wait that follows, this call is not repeated.
        if (PlayerSave.Instance.Info != null)
            MainManager.Instance.CalculateGameTime();

        while (PlayerSave.Instance.Info == null) yield return waitForSeconds_2_sec;

        // From here on the player info is non-null, because the line above loops until it is.
        MainManager.CheckLoginEnd = true;
        MainManager.Instance.Cloud_SaveGameData(false);

        while (!MainManager.IsReady) yield return waitForSeconds_2_sec;

        // Sent only after MainManager.IsReady turns true again, since the load loop left it false.
        // The duration shows Day - 1 and then the time part; for example, Day 3 gives "2 Days, "
        // followed by the HHHH : mm : ss text.
        AnalyticsManager.instance.SendEvent(E_AnalyticsType.GameStart, new System.Collections.Generic.Dictionary<string, object>() {
            { "Duration", string.Format("{0} Days, {1}", (int)(MainManager.Instance.GameDuration.Day - 1), MainManager.Instance.GameDuration.ToString("HHHH : mm : ss")) }
        });
        AnalyticsManager.instance.SendPlayerData();

        AchievementManager.instance.SendLeaderboard();
        // The loading indicator and the tap-to-start prompt swap only once the BGM sources have
        // loaded, and the tap itself stays inert until EnableInputCollider runs.
        AudioManager.Instance.LoadBGMSources(() => {
            _loadingResourcesObjTween.PlayReverse();

            TapToStartTweenAlpha.PlayForward();
        });
    }

    /// <summary>
    /// Stamps the current version on both the prompt label and the player info, then arms the tap;
    /// PlayerSave.Instance.Info must be non-null.
    /// </summary>
    public void EnableInputCollider()
    {
        TapToStartTweenAlpha.GetComponentInChildren<UILabel>().text = PlayerSave.Instance.Info.Version = MainManager.Instance.Version;
        TapInputBoxCollider.enabled = true;
        // Clearing first means that calling this more than once still leaves a single StartGame
        // handler.
        TapInputUIEventTrigger.onClick.Clear();
        TapInputUIEventTrigger.onClick.Add(new EventDelegate(StartGame));
    }

    public void SignInGame()
    {

    }

    /// <summary>
    /// Starts the game on the first tap. The collider is switched off at once so a second tap
    /// cannot run this again, and the scene change waits for the prompt's fade-out.
    /// </summary>
    public void StartGame()
    {
        Logo_VFX2.SetActive(false);
		TapInputBoxCollider.enabled = false;
        TapToStartTweenAlpha.PlayReverse();
        SignInPanelTweenAlpha.PlayReverse();
        // Drops any finish handler on the sign-in panel so that only the prompt's finish triggers
        // the scene change.
        SignInPanelTweenAlpha.onFinished.Clear();
        TapToStartTweenAlpha.SetOnFinished(() =>
        {
            // Loads the scene whose index is stored in the player info as lastSceneIdx.
            MainManager.Instance.ChangeScene((E_Scene)PlayerSave.Instance.Info.lastSceneIdx);
        });
	}
}
