/*
 * Builds the story review list: one entry per journey record, except those flagged as preset for
 * partner level, split into main, branch and instance sections, each opened by a separator. Every
 * entry has a new marker whose state is kept in PromptCache and saved to the cache under
 * StoryReviewPrompts, and SetInfo recounts these per section for the page tabs. When the last
 * marker is cleared, SettingUI.Instance hides its story review badge, while SettingUI.SignPrompt
 * reaches back in through FormVal and SetUpdataVal. The three page tabs follow the scroll bar, and
 * pressing a tab tweens the scroll bar to that section.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;

public class StoryReViewUI : BaseForm {
  [SerializeField] private GameObject EX_Story, Seperator;
  [SerializeField] private UIGrid Grid;
  [SerializeField] private UILabel[] LabelArray;
  [SerializeField] private Transform HighlightBar;
  [SerializeField] private GameObject MainCam;

  [SerializeField] private TweenAlpha[] PageMarkHighlight = new TweenAlpha[0];
  [SerializeField] private BoxCollider[] PageMarkInput = new BoxCollider[0];

  /// <summary>
  /// The Storys lists below run parallel to JourneyData: position i in each list belongs to the
  /// journey at position i.
  /// </summary>
  private List <baseJourney> JourneyData;
  private List <GameObject> Storys;
  private List <BoxCollider> Storys_BG;
  private List <UILabel> Storys_DocLabel;
  private List <GameObject> Storys_NewObj;
  private List <GameObject> Storys_TimeObj;
  private List <UILabel> Storys_TimeLabel;
  private List <UISprite> Storys_Icon;
  private JSONObject PromptCache;

  /// <summary>
  /// The start indexes mark the first entry of each section and decide which counter
  /// UpdateNewObjCount changes; the totals are fixed in Init, and the new counts are rebuilt by
  /// SetInfo.
  /// </summary>
  private int _mainStartIdx, _branchStartIdx, _instanceStartIdx;
  private int _mainTotalCount, _branchTotalCount, _instanceTotalCount;
  private int _mainNewCount, _branchNewCount, _instanceNewCount;
  private UILabel[] PageMarkLightLabel = new UILabel[0], PageMarkDarkLabel = new UILabel[0];
  private UILabel[] CountLabel = new UILabel[0];
  private UILabel[] SeperatorLabel = new UILabel[0];
  /// <summary>
  /// Indexes of entries whose marker is on; when it becomes empty, the settings badge for story
  /// review is cleared.
  /// </summary>
  private readonly List <int> PromptsOn = new List <int>();
  [HideInInspector]
  private int _curPageMark = 1;
  [HideInInspector]
  private UIScrollBar _scrollBar;
  [HideInInspector]
  private bool _tweeningPage = false;

  private void Start() {
    Timing.RunCoroutine(Init());
  }

  private IEnumerator <float> Init() {
    IsInit = false;
    while (UIManager.Instance == null) {
      yield return Timing.WaitForSeconds(0.2f);
    }

    while (!UIManager.Instance.IsInit) {
      yield return Timing.WaitForSeconds(0.2f);
    }
    var _tempData = DataManager_Super.Instance.GetGameData <baseJourney>();
    JourneyData = _tempData.FindAll(x => !MainInfo.Instance.IsPresetJourneyForPartnerLevel(x.id));
    Storys = new List <GameObject>();
    Storys_BG = new List <BoxCollider>();
    Storys_DocLabel = new List <UILabel>();
    Storys_NewObj = new List <GameObject>();
    Storys_TimeObj = new List <GameObject>();
    Storys_TimeLabel = new List <UILabel>();
    Storys_Icon = new List <UISprite>();
    SeperatorLabel = new UILabel[3];
    // PromptCache is built fresh with every Story_i key set to false and written to the cache,
    // replacing any stored StoryReviewPrompts object.
    PromptCache = InitPromptCache;
    MainManager.Instance.MainCacheData.SetObject("StoryReviewPrompts", PromptCache);
    GameObject Obj = null;
    var _tempVal = 0;
    bool _mBool = false, _bBool = false, _iBool = false;
    for (var a = 0; a < JourneyData.Count; a++) {
      // Sections are chosen from the id minus 300000: id 301250 gives 1250, which opens the branch
      // section if it is not open yet. The 9000 test is reached only once the branch separator
      // exists, and each separator is created at most once, just before the entry that triggered
      // it.
      _tempVal = JourneyData[a].id - 300000;
      GameObject _sep;
      if (_tempVal >= 1000 && !_bBool) {
        _sep = Instantiate(Seperator) as GameObject;
        _sep.SetActive(true);
        _sep.transform.parent = Grid.transform;
        _sep.transform.localScale = Vector3.one;
        _sep.transform.name = "Seperator_2";
        // Each separator's title label is kept in its section slot so SetLang can set its text.
        SeperatorLabel[1] = _sep.transform.Find("Title").GetComponent <UILabel>();
        _bBool = true;
        _branchStartIdx = a;
      } else if (_tempVal >= 9000 && !_iBool) {
        _sep = Instantiate(Seperator) as GameObject;
        _sep.SetActive(true);
        _sep.transform.parent = Grid.transform;
        _sep.transform.localScale = Vector3.one;
        _sep.transform.name = "Seperator_3";
        SeperatorLabel[2] = _sep.transform.Find("Title").GetComponent <UILabel>();
        _iBool = true;
        _instanceStartIdx = a;
      } else if (!_mBool) {
        _sep = Instantiate(Seperator) as GameObject;
        _sep.SetActive(true);
        _sep.transform.parent = Grid.transform;
        _sep.transform.localScale = Vector3.one;
        _sep.transform.name = "Seperator_1";
        SeperatorLabel[0] = _sep.transform.Find("Title").GetComponent <UILabel>();
        _mBool = true;
        _mainStartIdx = a;
      }
      Obj = Instantiate(EX_Story) as GameObject;
      Obj.SetActive(true);
      Obj.transform.parent = Grid.transform;
      Obj.transform.localScale = Vector3.one;
      // Entries are named Story plus a three-digit index, e.g. Story007, which StoryBtn parses
      // back to 7.
      Obj.transform.name = "Story" + a.ToString("D3");

      Storys.Add(Obj);
      Storys_BG.Add(Obj.transform.Find("BG").GetComponent <BoxCollider>());
      Storys_DocLabel.Add(Obj.transform.Find("Doc").GetComponent <UILabel>());
      Storys_NewObj.Add(Obj.transform.Find("New").gameObject);
      Storys_TimeObj.Add(Obj.transform.Find("Time").gameObject);
      // Index a is valid here because exactly one time object was added for this entry just above.
      Storys_TimeLabel.Add(Storys_TimeObj[a].GetComponentInChildren <UILabel>());
      Storys_Icon.Add(Obj.transform.Find("Icon").GetComponent <UISprite>());

      var _bool = PromptCache[$"Story_{a}"].b;
      // SetPrompt also updates PromptsOn and, while that list is empty, asks SettingUI to clear
      // its badge, so SettingUI.Instance must already be set.
      SetPrompt(a, _bool);

      // Totals follow the flags at this point: entries before the branch separator count as main,
      // those after it and before the instance separator as branch, and the rest as instance.
      if (!_bBool && !_iBool) {
        _mainTotalCount += 1;
      } else if (!_iBool) {
        _branchTotalCount += 1;
      } else {
        _instanceTotalCount += 1;
      }
    }
    PageMarkLightLabel = new UILabel[3];
    PageMarkDarkLabel = new UILabel[3];
    CountLabel = new UILabel[3];
    // Each of the first three page tabs supplies its lit label, the Title_Dark label beside it and
    // its Amount counter, so PageMarkHighlight needs at least three entries.
    for (var d = 0; d < PageMarkLightLabel.Length; d++) {
      PageMarkLightLabel[d] = PageMarkHighlight[d].GetComponent <UILabel>();
      PageMarkDarkLabel[d] = PageMarkHighlight[d].transform.parent.Find("Title_Dark").GetComponent <UILabel>();
      CountLabel[d] = PageMarkHighlight[d].transform.Find("Amount").GetComponent <UILabel>();
    }

    // The grid is laid out once, after all separators and entries are its children.
    Grid.Reposition();

    IsInit = true;
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Produces a new object on every read, with one false Story_i field per journey entry.
  /// </summary>
  private JSONObject InitPromptCache {
    get {
      var _tempObj = new JSONObject();
      for (var a = 0; a < JourneyData.Count; a++) {
        _tempObj.AddField($"Story_{a}", false);
      }
      return _tempObj;
    }
  }

  public override void Appear() {
    if (IsShow) { return; }
    Timing.RunCoroutine(CheckToAppear());
  }

  private IEnumerator <float> CheckToAppear() {
    IsShow = true;
    gameObject.SetActive(true);

    SetLang();

    GetComponent <TweenAlpha>().PlayForward();
    // Same fade and blur sequence as the settings panel: polls every 0.05 seconds and turns the
    // blur on once the alpha reaches 0.2.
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
    Timing.RunCoroutine(CheckToDisAppear());
  }

  private IEnumerator <float> CheckToDisAppear() {
    IsShow = true;
    UIManager.Instance.ScreenBlurEffect.SetActive(false);

    GetComponent <TweenAlpha>().PlayReverse();
    while (GetComponent <TweenAlpha>().isActiveAndEnabled) {
      yield return Timing.WaitForSeconds(0.2f);
    }
    gameObject.SetActive(false);
    IsShow = false;
  }

  public override void SetLang() {
    var a = 0;
    // Entry titles are language keys stored on each journey record.
    for (a = 0; a < JourneyData.Count; a++) {
      var push_btn = Storys_DocLabel[a];
      var _journey = JourneyData[a];
      push_btn.text = MainInfo.GetLang(_journey.title);
    }
    SeperatorLabel[0].text = MainInfo.GetLang("story_title_main");
    SeperatorLabel[1].text = MainInfo.GetLang("story_title_branch");
    SeperatorLabel[2].text = MainInfo.GetLang("story_title_instance");
    PageMarkLightLabel[0].text = PageMarkDarkLabel[0].text = MainInfo.GetLang("story_title_main");
    PageMarkLightLabel[1].text = PageMarkDarkLabel[1].text = MainInfo.GetLang("story_title_branch");
    PageMarkLightLabel[2].text = PageMarkDarkLabel[2].text = MainInfo.GetLang("story_title_instance");
    // SetInfo runs after the text is set, so every Appear also refreshes unlock state and new
    // counts.
    SetInfo();
  }

  public override void SetInfo() {
    // Counters are zeroed first because the loop below adds one for each marker that is on.
    InitCountStuff();
    var a = -1;
    for (var _idx = 0; _idx < JourneyData.Count; _idx++) {
      // An entry is unlocked when the player's saved flags contain its journey id; locked entries
      // get no click collider, gray text and no date.
      a = PlayerSave.Instance.Info.flags.FindIndex(X => X.id == JourneyData[_idx].id);
      if (a == -1) {
        Storys_BG[_idx].enabled = false;
        Storys_DocLabel[_idx].color = Color.gray;
        Storys_NewObj[_idx].SetActive(false);
        Storys_TimeObj[_idx].SetActive(false);
      } else {
        Storys_BG[_idx].enabled = true;
        Storys_DocLabel[_idx].color = Color.white;
        Storys_NewObj[_idx].SetActive(true);
        Storys_TimeObj[_idx].SetActive(true);
        // The flag's time is shown in year-month-day form.
        Storys_TimeLabel[_idx].text = PlayerSave.Instance.Info.flags[a].time.ToString("yyyy-MM-dd");
      }
      Storys_Icon[_idx].spriteName = JourneyData[_idx].icon_sprite;
      var _prompt = PromptCache[$"Story_{_idx}"].b;
      // The new marker ends up matching the cached prompt flag, overriding the visibility set just
      // above.
      SetPrompt(_idx, _prompt);
      if (!_prompt) { continue; }
      UpdateNewObjCount(_idx, true);
    }
  }

  private void InitCountStuff() {
    _mainNewCount = _branchNewCount = _instanceNewCount = 0;
  }

  private void UpdateNewObjCount(int _idx, bool _add) {
    // An index before _branchStartIdx counts as main, one from there up to _instanceStartIdx as
    // branch, and the rest as instance; with 3 new of 15 main entries, the first label reads
    // (3/15).
    if (_idx < _branchStartIdx) {
      _mainNewCount += !_add ? -1 : 1;
      CountLabel[0].text = string.Format("({0}/{1})", _mainNewCount, _mainTotalCount);
    } else if (_idx >= _branchStartIdx && _idx < _instanceStartIdx) {
      _branchNewCount += !_add ? -1 : 1;
      CountLabel[1].text = string.Format("({0}/{1})", _branchNewCount, _branchTotalCount);
    } else if (_idx >= _instanceStartIdx) {
      _instanceNewCount += !_add ? -1 : 1;
      CountLabel[2].text = string.Format("({0}/{1})", _instanceNewCount, _instanceTotalCount);
    }
  }

  public void StoryBtn(string btnName) {
    // Presses are ignored while a fade runs. The last three characters of the name give the entry
    // index, e.g. Story012 opens JourneyData[12].
    if (IsShow) { return; }
    var num = int.Parse(btnName.Substring(btnName.Length - 3));
    BattleManager.Instance.StartReviewStory(JourneyData[num]);
    // After the review starts, a visible marker is cleared and that section's count drops by one.
    if (Storys_NewObj[num].activeSelf) {
      SetPrompt(num, false);
      UpdateNewObjCount(num, false);
    }
  }

  public void UpdatePageMark() {
    if (_tweeningPage) { return; }
    // The scroll bar is looked up on the grid's parent the first time it is needed.
    if (_scrollBar == null) {
      _scrollBar = Grid.transform.parent.GetComponent <UIScrollBar>();
    }
    // Thresholds split the scroll value into tabs: below 0.426 is tab 1, from 0.426 up to 0.96 is
    // tab 2, and 0.96 or more is tab 3. On each change, the old tab fades down, the new one lights
    // up, and the bar slides to x -200, 0 or 200 over 0.28 seconds.
    if (_scrollBar.value < 0.426f && _curPageMark != 1) {
      // pgmk1
      PageMarkHighlight[_curPageMark - 1].PlayReverse();
      _curPageMark = 1;
      PageMarkHighlight[_curPageMark - 1].PlayForward();
      HighlightBar.DOLocalMoveX(-200f, 0.28f);
    } else if (_scrollBar.value >= 0.426f && _scrollBar.value < 0.96f && _curPageMark != 2) {
      // pgmk2
      PageMarkHighlight[_curPageMark - 1].PlayReverse();
      _curPageMark = 2;
      PageMarkHighlight[_curPageMark - 1].PlayForward();
      HighlightBar.DOLocalMoveX(0f, 0.28f);
    } else if (_scrollBar.value >= 0.96f && _curPageMark != 3) {
      // pgmk3
      PageMarkHighlight[_curPageMark - 1].PlayReverse();
      _curPageMark = 3;
      PageMarkHighlight[_curPageMark - 1].PlayForward();
      HighlightBar.DOLocalMoveX(200f, 0.28f);
    }
  }

  public void OnPageMarkInput(string _btnName) {
    // The tab number is the last character of the name, e.g. a name ending in 2 selects tab 2;
    // pressing the current tab does nothing.
    var num = int.Parse(_btnName.Substring(_btnName.Length - 1));
    if (_curPageMark.Equals(num)) { return; }
    if (_scrollBar == null) {
      _scrollBar = Grid.transform.parent.GetComponent <UIScrollBar>();
    }
    _tweeningPage = true;
    // All tab colliders stay off until the scroll tween completes, so a second press cannot start
    // a competing tween.
    for (var b = 0; b < PageMarkInput.Length; b++) {
      PageMarkInput[b].enabled = false;
    }
    PageMarkHighlight[_curPageMark - 1].PlayReverse();
    _curPageMark = num;
    PageMarkHighlight[_curPageMark - 1].PlayForward();
    // Tab 1 moves the bar to -200, tab 2 to 0 and any other tab to 200, the same positions
    // UpdatePageMark uses.
    HighlightBar.DOLocalMoveX(!_curPageMark.Equals(1) ? (!_curPageMark.Equals(2) ? 200 : 0) : -200, 0.28f);
    var _tweenVal = _scrollBar.value;
    // Targets land inside the ranges UpdatePageMark uses: 0.0078 is below 0.426, 0.428 lies
    // between 0.426 and 0.96, and 0.97 is above 0.96, so once _tweeningPage is cleared the next
    // UpdatePageMark keeps the chosen tab.
    float _val = !_curPageMark.Equals(1) ? (!_curPageMark.Equals(2) ? 0.97f : 0.428f) : 0.0078f;
    // The tween animates a local copy of the value over 0.35 seconds and writes it into the scroll
    // bar on every update.
    DOTween.To(
    () => { return _tweenVal; },
    x => { _tweenVal = x; },
    _val,
    0.35f).SetEase(Ease.OutCirc).OnUpdate(() => { _scrollBar.value = _tweenVal; }).OnComplete(() => {
      for (var c = 0; c < PageMarkInput.Length; c++) {
        PageMarkInput[c].enabled = true;
      }
      _tweeningPage = false;
    });
  }
  public override void SetUpdataVal() {
    // FormVal[0] must be a boxed int journey id; it is matched by id, not by list position.
    if (FormVal == null || FormVal.Length <= 0) { return; }
    var _idx = JourneyData.FindIndex(x => x.id.Equals((int)FormVal[0]));
    SetPrompt(_idx, true);
  }

  private void SetPrompt(int _idx, bool _active) {
    // Each change saves the whole PromptCache back to the cache, not just the changed field.
    Storys_NewObj[_idx].SetActive(_active);
    PromptCache.SetField($"Story_{_idx}", _active);
    MainManager.Instance.MainCacheData.SetObject("StoryReviewPrompts", PromptCache);
    if (_active) {
      if (!PromptsOn.Contains(_idx)) {
        PromptsOn.Add(_idx);
      }
    } else {
      // Removing an index that is not in the list changes nothing, and any false call made while
      // the list is empty clears the settings badge again.
      PromptsOn.Remove(_idx);
      if (PromptsOn.Count <= 0) {
        SettingUI.Instance.UnsignPrompt(2);
      }
    }
  }
}
