/*
 * Drives the settings panel: it wires the login, privacy and mini-game buttons in code, restores
 * the music and sound toggle sprites from the cached settings, and routes numbered button presses
 * to other forms or to cloud save and load. Awake publishes the static Instance, and StoryReViewUI
 * calls back through it to clear the story review badge. Init must finish before the badges are
 * used, because it finds the badge objects that SetPrompt writes to. Appear and DisAppear run fade
 * coroutines and use IsShow as a busy flag, so a call made while a fade is running is ignored.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;

public class SettingUI : BaseForm {
  /// <summary>
  /// Set in Awake; StoryReViewUI reaches this panel through it to clear the story review badge.
  /// </summary>
  public static SettingUI Instance;
  [SerializeField] private GameObject Music;
  [SerializeField] private GameObject Sound;
  [SerializeField] private UILabel[] LabelArray;

  // Iubenda
  private UILabel LoginLabel;
  private UILabel PrivacyLabel;

  // Newer Stuff
  private UILabel MiniGameLabel;

  // Prompt
  [SerializeField] private GameObject MainCam;
  /// <summary>
  /// Cleared while a button action or login is in progress; CheckBtn ignores presses until it is
  /// set again.
  /// </summary>
  private bool _inputAvalible = true;
  private GameObject PromptObj, IllustrationPrompt, StoryReviewPrompt;

  // Temp for StoryReview
  private StoryReViewUI _StoryReviewUI;

  private void Awake() {
    Instance = this;

    // Iubenda
    var tempTrans = transform.Find("Login");
    LoginLabel = tempTrans.Find("Str").GetComponent <UILabel>();
    // The login row is kept only for guest players; for signed-in players it is hidden and gets no
    // handler.
    if (!MainManager.IsGuest) {
      tempTrans.gameObject.SetActive(false);
    } else {
      var tempObj = tempTrans.Find("Icon").gameObject;
      var tempBtn = tempObj.GetComponent <KFBtn>();
      // The button component is added at runtime when the object lacks one, so the icon works
      // either way.
      if (tempBtn == null) {
        tempBtn = tempTrans.Find("Icon").gameObject.AddComponent <KFBtn>();
      }
      
      tempBtn.onClick = () => {
        // Input stays locked until SettingCheckLogin invokes its callback, which unlocks it and
        // closes every open form.
        _inputAvalible = false;
        UIManager.Instance.AppearForm(FormType.Msg_LoadingUI, AppearType.OnlyAppear);
        if (MainManager.IsGuest) {
          MainManager.Instance.SettingCheckLogin(() => {
            _inputAvalible = true;
            UIManager.Instance.CloseAllForm();
          });
        } //if(MainManager.IsGuest)
      };
    }
    tempTrans = transform.Find("Privacy");
    var tempObj2 = tempTrans.Find("Icon").gameObject;
    PrivacyLabel = tempTrans.Find("Str").GetComponent <UILabel>();
    var tempBtn2 = tempObj2.GetComponent <KFBtn>();
    // Same fallback as the login button: a button component is added when the privacy icon has
    // none.
    if (tempBtn2 == null) {
      tempBtn2 = tempObj2.AddComponent <KFBtn>();
    }

    tempBtn2.onClick = () => {
      Application.OpenURL("https://www.iubenda.com/privacy-policy/00000000");
    };
  }

  private void Start() {
    var tempTrans = transform.Find("Music");
    var _tempTran = transform.Find("Sound");
    var _minigTran = transform.Find("SwitchMiniGame");
    // Lays the three toggles out in one row 170 units apart at the same height, overriding their
    // placed positions.
    tempTrans.localPosition = new Vector3(-170f, 387f, 0f);
    _tempTran.localPosition = new Vector3(000f, 387f, 0f);
    _minigTran.localPosition = new Vector3(170f, 387f, 0f);
    var tempObj = _minigTran.Find("Icon").gameObject;

    var _minigSprite = tempObj.GetComponent <UISprite>();
    // The static JmpQte flag drives the sprite: true shows Btn_OnOff_02, false shows Btn_OnOff_01.
    _minigSprite.spriteName = SummonLaunchController.JmpQte ? "Btn_OnOff_02" : "Btn_OnOff_01";
    MiniGameLabel = _minigTran.Find("Str").GetComponent <UILabel>();
    var tempBtn = tempObj.GetComponent <KFBtn>();
    if (tempBtn == null) {
      tempBtn = tempObj.AddComponent <KFBtn>();
    }

    tempBtn.onClick = () => {
      // Flips the static flag and repaints the sprite from the new value, using the same mapping
      // as the initial sprite choice.
      var _toggle = !SummonLaunchController.JmpQte;
      SummonLaunchController.JmpQte = _toggle;
      _minigSprite.spriteName = _toggle ? "Btn_OnOff_02" : "Btn_OnOff_01";
    };
    Timing.RunCoroutine(Init());
  }

  private IEnumerator <float> Init() {
    IsInit = false;
    // Polls every 0.2 seconds until the UI manager exists and has finished its own setup, before
    // any cached settings are read or badge objects looked up.
    while (UIManager.Instance == null) {
      yield return Timing.WaitForSeconds(0.2f);
    }
    while (!UIManager.Instance.IsInit) {
      yield return Timing.WaitForSeconds(0.2f);
    }
    var tempVal = -1;
    tempVal = MainManager.Instance.MainCacheData.GetInt("MusicToggle");
    // A cached value of 1 shows Btn_OnOff_01; any other value shows Btn_OnOff_02.
    if (tempVal == 1) {
      Music.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_01";
    } else {
      Music.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_02";
    }
    tempVal = MainManager.Instance.MainCacheData.GetInt("SoundToggle");
    if (tempVal == 1) {
      Sound.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_01";
    } else {
      Sound.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_02";
    }

    // The overall badge is found through a global lookup of the object named Setting, outside this
    // panel's hierarchy; the two per-button badges sit under Obj6 and Obj7.
    PromptObj = GameObject.Find("Setting").transform.Find("NewItemPrompt").gameObject;
    IllustrationPrompt = transform.Find("Obj6").Find("NewItemPrompt").gameObject;
    StoryReviewPrompt = transform.Find("Obj7").Find("NewItemPrompt").gameObject;
    _StoryReviewUI = GameObject.Find("StoryReViewUI").GetComponent <StoryReViewUI>();
    // Only the illustration badge is restored here; the story review badge is driven by
    // StoryReViewUI.
    if (MainManager.Instance.MainCacheData.GetBool("IllustrationPrompt")) {
      SignPrompt(1, 0);
    } else {
      UnsignPrompt(1);
    }

    IsInit = true;
    // The panel hides itself once set up and is shown later through Appear.
    gameObject.SetActive(false);
  }

  public override void Appear() {
    // IsShow is true only while a fade coroutine runs, so this guard drops calls made
    // mid-transition rather than queueing them.
    if (IsShow) { return; }
    Timing.RunCoroutine(CheckToAppear());
  }

  private IEnumerator <float> CheckToAppear() {
    IsShow = true;
    gameObject.SetActive(true);

    SetLang();

    GetComponent <TweenAlpha>().PlayForward();
    Kf_FirbseMnr.ClearTip();
    // Waits until the fade tween stops being active and enabled, checking every 0.05 seconds, and
    // switches the screen blur on once the alpha reaches 0.2.
    while (GetComponent <TweenAlpha>().isActiveAndEnabled) {
      yield return Timing.WaitForSeconds(0.05f);
      if (GetComponent <TweenAlpha>().value >= 0.2f) {
        UIManager.Instance.ScreenBlurEffect.SetActive(true);
      }
    }

    IsShow = false;
  }

  public override void DisAppear() {
    if (IsShow) { return; }
    // A panel that is already hidden is left alone, so no reverse fade is played on it.
    if (!gameObject.activeSelf) { return; }
    Timing.RunCoroutine(CheckToDisAppear());
  }

  private IEnumerator <float> CheckToDisAppear() {
    IsShow = true;
    // Blur goes off before the fade-out starts, unlike Appear, where it waits for the alpha to
    // pass 0.2.
    UIManager.Instance.ScreenBlurEffect.SetActive(false);

    GetComponent <TweenAlpha>().PlayReverse();
    while (GetComponent <TweenAlpha>().isActiveAndEnabled) {
      yield return Timing.WaitForSeconds(0.2f);
    }
    gameObject.SetActive(false);
    IsShow = false;
  }

  public override void SetLang() {
    for (var a = 0; a < LabelArray.Length; a++) {
      // Label keys come from the array position: index 0 reads ui_002001 and index 9 reads
      // ui_002010, since D2 pads the number to two digits.
      LabelArray[a].text = MainInfo.GetLang(string.Format("ui_0020{0:D2}", a + 1));
    }
    LoginLabel.text = MainInfo.GetLang("msg_000065");
    PrivacyLabel.text = MainInfo.GetLang("msg_000066");
    MiniGameLabel.text = MainInfo.GetLang("ui_002013");
  }

  // Tog1
  public void CheckMusic() {
    var tempVal = -1;
    tempVal = MainManager.Instance.MainCacheData.GetInt("MusicToggle");
    // A cached 1 means music is on, so the press mutes it and shows Btn_OnOff_02; otherwise it
    // plays music and shows Btn_OnOff_01.
    if (tempVal == 1) {
      Music.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_02";
      MainManager.Instance.MuteBGM();
    } else {
      Music.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_01";
      MainManager.Instance.PlayBGM();
    }
  }

  // Tog2
  public void CheckSound() {
    var tempVal = -1;
    tempVal = MainManager.Instance.MainCacheData.GetInt("SoundToggle");
    // Same rule as CheckMusic, applied to sound effects and the SoundToggle key.
    if (tempVal == 1) {
      Sound.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_02";
      MainManager.Instance.MuteSE();
    } else {
      Sound.GetComponentInChildren <UISprite>().spriteName = "Btn_OnOff_01";
      MainManager.Instance.EnableSE();
    }
  }

  public void CheckBtn(string btnName) {
    // Input is locked for the duration of the action and unlocked at the end; case 9 returns early
    // and unlocks in its cloud callback instead.
    if (!_inputAvalible) { return; }
    _inputAvalible = false;
    var num = 0;
    // The action number is the single character at position 3 of the button name, e.g. Btn7 gives
    // 7 and opens the story review form; numbers with no case only unlock input again.
    num = int.Parse(btnName.Substring(3, 1));
    switch (num) {
      case 1:
        UIManager.Instance.AppearForm(FormType.Msg_TalkTomorrow, AppearType.CloseNowUI);
        break;
      case 2: UIManager.Instance.AppearForm(FormType.Msg_Count, AppearType.CloseNowUI); break;
      case 3:
        AchievementManager.instance.ShowLeaderboard();
        break;
      case 4:
        UIManager.Instance.AppearForm(FormType.Msg_SetLang, AppearType.CloseNowUI);
        break;
      case 5:
        UIManager.Instance.AppearForm(FormType.Msg_Credit, AppearType.CloseNowUI);
        break;
        // Newer Ones
      case 6:
        UIManager.Instance.AppearForm(FormType.IllustrationUI, AppearType.CloseNowUI);
        // Opening the illustration screen clears its badge and stores that in the cache through
        // SetPrompt.
        UnsignPrompt(1);
        break;
      case 7:
        UIManager.Instance.AppearForm(FormType.StoryReViewUI, AppearType.CloseNowUI);
        break;
      case 8:
        // Cloud save and load need a signed-in player; guests get the login popup instead.
        if (!MainManager.IsGuest) {
          UIManager.Instance.AppearForm(FormType.Msg_CloudSave, AppearType.CloseNowUI);
        } else {
          LoginTip();
        }
        break;
      case 9:
        if (!MainManager.IsGuest) { // Load
          UIManager.Instance.AppearForm(FormType.Msg_LoadingUI, AppearType.OnlyAppear);
          _inputAvalible = false;
          MainManager.Instance.Cloud_LoadGameData((_save, _sucess) => {
            if (_sucess) {
              // Loading Success
              BattleManager.Instance.ShowSystemTip("      Game Loaded From Cloud!");
              // On success the callback's first value is turned back into a PlayerInfo and handed
              // to the cloud load form as its argument; on failure that same value is shown as the
              // tip text.
              var _playerInfo = (PlayerInfo)valvatecCryptography.BinaryToObject(_save);
              UIManager.Instance.AppearForm(FormType.Msg_CloudLoad, AppearType.CloseNowUI, new object[] {
                _playerInfo
              });
            } else {
              BattleManager.Instance.ShowSystemTip(_save);
              UIManager.Instance.CloseAllForm();
            }
            _inputAvalible = true;
          });
          return;
        } else {
          LoginTip();
        }
        break;
    } //Switch
    _inputAvalible = true;
  }

  private void LoginTip() {
    // The popup gets an empty callback, so dismissing it has no further effect.
    MainManager.Instance.KFPop(MainInfo.GetLang("msg_000069"), () => { });
  }

  // New Stuff
  public void SetPrompt(int _idx, bool _active) {
    // Index 1 is the illustration badge and 2 the story review badge, each stored in the cache
    // under its own key; any other index only refreshes the overall badge.
    switch (_idx) {
      case 1:
        // Before Init has found the badge objects, this returns without writing the cache or
        // touching the overall badge.
        if (!IllustrationPrompt) { return; }
        IllustrationPrompt.SetActive(_active);
        MainManager.Instance.MainCacheData.SetBool("IllustrationPrompt", _active);
        break;
      case 2:
        if (!StoryReviewPrompt) { return; }
        StoryReviewPrompt.SetActive(_active);
        MainManager.Instance.MainCacheData.SetBool("StoryReviewPrompt", _active);
        break;
    } //Switch
    // The overall badge on the Setting object is shown while either per-button badge is active.
    PromptObj.SetActive(IllustrationPrompt.activeSelf || StoryReviewPrompt.activeSelf);
  }

  public void SignPrompt(int _btnIdx, int _itemIdx) {
    SetPrompt(_btnIdx, true);
    // For the story review badge, the value is passed to StoryReViewUI as its form value, where
    // SetUpdataVal matches it against a journey id and marks that entry as new.
    if (_btnIdx.Equals(2)) {
      _StoryReviewUI.FormVal = new object[] {
        _itemIdx
      };
      _StoryReviewUI.SetUpdataVal();
    }
  }

  public void UnsignPrompt(int _btnIdx) { SetPrompt(_btnIdx, false); }
}
