using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using Spine.Unity;
using Tutorial;

public class StoryController : MonoBehaviour
{
	public int CurStep = -1;
	public E_StoryType CurType;
	public bool IsTalking;
	public bool IsContinueStory = false;
    public E_TalkSide CurTalkSide;
	
	private bool IsChangeType;
	public int TypeCache = -1;
	public int NextTypeValue = -1;
	public int bgmCache = -1;
	
	private bool FillingText;
	private UIEventTrigger InputTrigger;
	private EventDelegate InputMethod;
    private SZUIRenderQueue CharacterRenderQFix_L;
    private SZUIRenderQueue CharacterRenderQFix_R;
	
	private Transform BigTalkWidget;
	private Transform SmallTalkWidget;
	private Transform CGWidget;
	public CGPlayer CGPlayer;
	public AnimTalkPlayer AnimTalkPlayer;
	public SimpleBlockerController Blocker;
	
	public int CurStoryID;
	public int CurEventID;

    #region testarea
    [AdvancedInspector.Inspect("TsStoryIDVisible")]
	[SerializeField]
	private int TestStoryID = 310002;
	[SerializeField]
	private bool TestStory = false;
    #endregion

    #region BigTalkArea
    private System.Action OnComplete;
    private CS_TweenPlayer BigTalkMainTween;

    private UISprite TalkBox;
    private UISprite TalkBoxNoArrow;
    private TweenAlpha TalkBoxTween;
    private UILabel TalkBoxName;
    private UILabel TalkBoxContent;
    private GameObject TalkBoxArrow;

    private TweenPosition CharacterTween_L;
    private TweenPosition CharacterTween_R;
    private SKAnimController CharacterCH_L;
    private SKAnimController CharacterCH_R;

    [HideInInspector]
    private bool _isContinue = false;
    [HideInInspector]
    private int _nextSide;
    [HideInInspector]
    private int _lastSide;
    [HideInInspector]
    private int _nextNpcL;
    [HideInInspector]
    private int _nextNpcR;
    [HideInInspector]
    private int _lastNpcL;
    [HideInInspector]
    private int _lastNpcR;
    [HideInInspector]
    private int _tempNpc;
    [HideInInspector]
    private bool _waitForBigTalk;
    [HideInInspector]
    private string _tempContent = string.Empty;
    [HideInInspector]
    private baseNpc _tempbaseNpcL;
    [HideInInspector]
    private baseNpc _tempbaseNpcR;
    [HideInInspector]
    private baseCharacter _tempbaseCharacterL;
    [HideInInspector]
    private baseCharacter _tempbaseCharacterR;

    private enum E_AppearState {
        Normal,
        AppearAll,
        DisappearAllAndShow
    }
    [HideInInspector]
    private E_AppearState _appearStateL;
    [HideInInspector]
    private E_AppearState _appearStateR;
    #endregion

    #region SmallTalkArea
    private TweenScale LeftBubbleTween;
    private TweenScale RightBubbleTween;
    private UILabel LeftTextContent;
    private UILabel RightTextContent;
    [HideInInspector]
    private Color _tempCCL;
    [HideInInspector]
    private Color _tempCCR;
    [HideInInspector]
    private EventDelegate _resetBubbleFunc;
    private bool HAHAHAH;
    [SerializeField]
    private AnimationCurve ContinuousBubbleAC = new AnimationCurve();
    private AnimationCurve OriBubbleAC;
    [HideInInspector]
    private bool _waitForTweenL;
    [HideInInspector]
    private bool _waitForTweenR;
    [HideInInspector]
    private bool _isChangingL;
    [HideInInspector]
    private bool _isChangingR;
    #endregion

    private bool TsStoryIDVisible()
	{
		return TestStory;
	}
	
	private void Awake()
	{
		InputTrigger = GeneralUtility.GetTypeInChildren<UIEventTrigger>(transform, "StoryInput");
		InputTrigger.gameObject.SetActive(false);
        BigTalkWidget = GeneralUtility.GetTypeInChildren<Transform>(transform, "BigTalkWidget");
        SmallTalkWidget = GeneralUtility.GetTypeInChildren<Transform>(transform, "SmallTalkWidget");
		CGWidget = GameObject.Find( "CGPlayer_Panel" ).transform;
		CGPlayer = CGWidget.GetComponent<CGPlayer>();
		AnimTalkPlayer = GameObject.Find("AnimTalkWidget").GetComponent<AnimTalkPlayer>();
		CharacterRenderQFix_L = BigTalkWidget.Find("CharacterWidget_L").Find("CharacterCH").GetComponent<SZUIRenderQueue>();
		CharacterRenderQFix_R = BigTalkWidget.Find("CharacterWidget_R").Find("CharacterCH").GetComponent<SZUIRenderQueue>();
		CharacterRenderQFix_L.enabled = CharacterRenderQFix_R.enabled = false;
		Invoke("RenderQFix", 1);
		Blocker = GameObject.Find("SimpleBlocker_Panel").GetComponent<SimpleBlockerController>();

        #region BigTalkArea
        BigTalkMainTween = BigTalkWidget.GetComponent<CS_TweenPlayer>();
        TalkBox = GeneralUtility.GetTypeInChildren<UISprite>(BigTalkWidget, "TalkBox");
        TalkBoxNoArrow = TalkBox.transform.Find("TalkBox_NoArrow").GetComponent<UISprite>();
        TalkBoxTween = TalkBox.GetComponent<TweenAlpha>();
        TalkBoxName = GeneralUtility.GetTypeInChildren<UILabel>(TalkBox.transform, "Name");
        TalkBoxContent = GeneralUtility.GetTypeInChildren<UILabel>(TalkBox.transform, "TextContent");
        TalkBoxArrow = GeneralUtility.GetTypeInChildren<Transform>(TalkBox.transform, "Arrow").gameObject;
        TalkBoxArrow.SetActive(false);

        CharacterTween_L = GeneralUtility.GetTypeInChildren<TweenPosition>(BigTalkWidget, "CharacterWidget_L");
        CharacterTween_R = GeneralUtility.GetTypeInChildren<TweenPosition>(BigTalkWidget, "CharacterWidget_R");
        CharacterCH_L = GeneralUtility.GetTypeInChildren<SKAnimController>(CharacterTween_L.transform, "CharacterCH");
        CharacterCH_R = GeneralUtility.GetTypeInChildren<SKAnimController>(CharacterTween_R.transform, "CharacterCH");
        #endregion

        #region SmallTalkArea
        LeftBubbleTween = GeneralUtility.GetTypeInChildren<TweenScale>(SmallTalkWidget, "LeftBubble");
        RightBubbleTween = GeneralUtility.GetTypeInChildren<TweenScale>(SmallTalkWidget, "RightBubble");
        LeftTextContent = GeneralUtility.GetTypeInChildren<UILabel>(LeftBubbleTween.transform, "TextContent");
        RightTextContent = GeneralUtility.GetTypeInChildren<UILabel>(RightBubbleTween.transform, "TextContent");
        OriBubbleAC = LeftBubbleTween.animationCurve;
        HAHAHAH = true;
        #endregion
    }

    private void RenderQFix()
    {
        CharacterRenderQFix_L.enabled = CharacterRenderQFix_R.enabled = true;
    }

	private void Start()
	{
		if (TestStory)
		{
			Invoke("TestStart", 5);
		}
	}
	
	private void TestStart()
	{
		BattleManager.Instance.StartStory(TestStoryID);
	}

    // 兩個 Method 的 Type 一定要一樣
	public void ShowStory<T>(T[] _stories, int _initStep = 0, bool _cgLoadingOn = true, bool _isContinueStory = false, int _eventId = 0, System.Action _onComplete = null)
	{
		if (IsTalking && !IsChangeType) return;

		BattleManager.IsPauseFight = true;
		IsTalking = true;
		// 避免直接從側邊選單選擇進入劇情時還殘留著
		SideManager.Instance.CloseForm();
		UIManager.Instance.CloseAllForm();

		if (!IsChangeType) OnComplete = _onComplete;

		Invoke("LateTurnOnInputTrigger", 1);
        if (_initStep.Equals(0))
        {
            if (InputTrigger.onClick.Count > 0) InputTrigger.onClick.Clear();
            InputMethod = new EventDelegate(() => NextStep<T>(_stories));
            InputTrigger.onClick.Add(InputMethod);
            _isContinue = false;
        }
        else _isContinue = true;
		
		// 初始 Step 設定，不給塞開始值會被當0，但初始時是-1，所以直接 = 開始值-1
		CurStep = _initStep - 1;
        if (_initStep == 0)
            IsContinueStory = _isContinueStory;
		
		// Bgm 設定
		int tempBGM = (int)GeneralUtility.GetValueFromType(_stories[_initStep], "BGM") - 1;
		bgmCache = BattleManager.Instance.isReview || !MainInfo.Instance.IsPartnerLevelWithJourney(_eventId) ? _initStep != 0 ? tempBGM == -1 ? bgmCache : tempBGM : tempBGM : -1;
		
		// 初始類型設定，如果是回恢復劇情會在這邊做類型切換，舊根本不是首次開始劇情時，直接繼承上次的類型
		TypeCache = (int)GeneralUtility.GetValueFromType(_stories[_initStep], "type") + 1;
		CurType = (E_StoryType)TypeCache;
		
		// 初始類型切換
		switch (CurType)
		{
			case E_StoryType.SmallTalk:
				ShowSmallTalk<T>(_stories);
				break;
			case E_StoryType.BigTalk:
				Timing.RunCoroutine(ShowBigTalk<T>(_stories));
				break;
			case E_StoryType.CG:
				ShowCG<T>(_stories, _cgLoadingOn);
				break;
			case E_StoryType.AnimTalk:
				ShowAnimTalk<T>(_stories, bgmCache);
				break;
		}
		
		// 為了讓內容可以像單次劇情那樣讓持續類型劇情正常運作，所以會先重置類型
		IsChangeType = false;
		
		CurStoryID = (int)GeneralUtility.GetValueFromType(_stories[0], "id");
        if (_initStep == 0)
		    CurEventID = _eventId;

        if (TutorialManager.instance != null)
            TutorialManager.instance.Notify(NotifyType.StoryTeaching, CurStoryID.ToString());
    }

    public void SetInputTrigger(bool _active)
    {
		InputTrigger.gameObject.SetActive(_active);
    }
	
	private void LateTurnOnInputTrigger()
	{
		InputTrigger.gameObject.SetActive(true);
	}
	
	private void ShowSmallTalk<T>(T[] _stories)
	{
		NextStep(_stories);
	}

	// 初始化大對話
    private IEnumerator<float> ShowBigTalk<T>(T[] _stories)
    {
        while (BattleManager.Instance.OfflineResourcesWaiting)
            yield return Timing.WaitForSeconds(0.2f);

        if (bgmCache != -1)
            AudioManager.Instance.PlayBGM((eBGM)bgmCache, true);

        CharacterRenderQFix_L.enabled = CharacterRenderQFix_R.enabled = false;
        RenderQFix();
        Blocker.TurnOn();
        yield return Timing.WaitForSeconds(0.1f);
        BigTalkMainTween.PlayForward();
        NextStep(_stories);
    }
	
	private void ShowCG<T>(T[] _stories, bool _cgLoadingOn)
	{
		CGPlayer.StartCG(_stories, _cgLoadingOn);
	}

    private void ShowAnimTalk<T>(T[] _stories, int _bgm)
    {
        AnimTalkPlayer.StartAnimTalk(_stories, _bgm);
        NextStep(_stories);
    }
	
	// Note: 這方法只能做回合內對話切換，切換類型必須先呼叫 EndStory
	public void NextStep<T>(T[] _stories)
	{
        if (CurType == E_StoryType.CG) return;

        if (_isChangingL || _isChangingR) return;
        if (CharacterTweening) return;

        if (AnimTalkPlayer.IsPerforming) return;

        if (FillingText)
        {
            DOTween.Kill("FillingText");
            _tempContent = (string)GeneralUtility.GetValueFromType(_stories[CurStep], "content");
            MainInfo.ReplaceSymbols(ref _tempContent);
            TalkBoxContent.text = _tempContent;
            FillingText = false;
            TalkBoxArrow.SetActive(true);
            return;
        }
		
		CurStep += 1;
		
		// 對話結束
		if (CurStep >= _stories.Length)
		{
			InputTrigger.onClick.Clear();
			EndStory();
		}
		else
		{
			NextTypeValue = (int)GeneralUtility.GetValueFromType(_stories[CurStep], "type") + 1;
			
			// 不是單純對話切換，轉換類型
			if (NextTypeValue != TypeCache)
			{
				_waitForBigTalk = CurType == E_StoryType.BigTalk || CurType == E_StoryType.AnimTalk;
				EndStory(true);
                Timing.RunCoroutine(ContinueSmallTalk<T>(_stories, CurStep));
			}
			// 對話繼續
			else
			{
                switch (CurType)
                {
                    case E_StoryType.SmallTalk:
                        Timing.RunCoroutine(ProcessSmallTalk<T>(_stories));
                        break;
                    case E_StoryType.BigTalk:
                        Timing.RunCoroutine(ProcessBigTalk<T>(_stories));
                        break;
                    case E_StoryType.CG:
                        // CGPlayer是用單獨邏輯。
                        break;
                    case E_StoryType.AnimTalk:
                        Timing.RunCoroutine(AnimTalkPlayer.ProcessAnimTalk(_stories, _isContinue));
                        break;
                }
				
				if (_isContinue) _isContinue = false;
			}
		}
    }
	
	public void EndStory(bool _changeType = false)
	{
		// 是第一次完整劇情或轉換類型
		if (!MainInfo.Instance.IsStoryEnding(CurStoryID) || _changeType)
		{
			switch (CurType)
			{
				case E_StoryType.SmallTalk:
					RightBubbleTween.PlayReverse();
					LeftBubbleTween.PlayReverse();
					break;
				case E_StoryType.BigTalk:
					LPosMove(false);
                    RPosMove(false);
                    LColorChange(false);
                    RColorChange(false);
					TalkBoxTween.PlayReverse();
					// 大對話結束一律強制切換小對話代表結束，所以放回調代表答對時要Delay結束換小對話
                    BigTalkMainTween.PlayReverse(new EventDelegate(() =>
                    {
                        Blocker.TurnOff();
                        _waitForBigTalk = false;
                    }));
					break;
				case E_StoryType.CG:
					break;
				case E_StoryType.AnimTalk:
                    UIManager.Instance.SceneLoading.SetActive(true);
                    Timing.RunCoroutine(AnimTalkPlayer.EndAnimTalk());
					break;
			}
		}

		CurType = E_StoryType.None;
        CurTalkSide = E_TalkSide.None;
		InputTrigger.gameObject.SetActive(false);
		
		CancelInvoke();
		IsChangeType = _changeType;
		
		if (_changeType) return;

        IsTalking = false;
        // 防呆
        if (!MainInfo.Instance.IsForceRebirth(CurStoryID))
            BattleManager.IsPauseFight = false;
		
		// 有時狀況可能需要作所有英雄動作都中立化
		if (TypeCache != 4)
		{
			BattleManager.Instance.AllHerosIdle();
		}

		if ((bgmCache != -1 && bgmCache != 2 && !IsContinueStory) || (TypeCache == 3 && !IsContinueStory))
		{
			AudioManager.Instance.PlayBGM(eBGM.MainTheme, false);
		}
		
		// 劇情結束通知
		if (OnComplete != null) OnComplete();

		// 記錄劇情完成狀態，防止中途退出或更老的Bug;
		// CurEventID為0時，意味著應該提前結束，提前結束意味著在該段劇情未播完之前通關，劇情進度是不需要打標示的
		if (CurEventID.Equals(0)) return;

		PlayerSave.Instance.AddFlag(CurEventID);
		PlayerSave.Instance.AddFlag(CurStoryID);
		if (!MainInfo.Instance.IsPresetJourneyForPartnerLevel(CurEventID))
		{
			SettingUI.Instance.SignPrompt(2, CurEventID);		// 提示旅途通關
		}
		AchievementManager.instance.SendAchievement(E_GameCenterAchievement.StoryCompletion, CurStoryID);
	}

    public bool ContinueTalkWaiting
    {
        get { return _waitForBigTalk; }
        set { _waitForBigTalk = value; }
    }

    private IEnumerator<float> ProcessSmallTalk<T>(T[] _stories)
    {
        _lastSide = _nextSide;
        _nextSide = (int)GeneralUtility.GetValueFromType(_stories[CurStep], "side_1");
        CurTalkSide = (E_TalkSide)_nextSide;

        FillText((string)GeneralUtility.GetValueFromType(_stories[CurStep], "content"));
        while (FillingText)
#if UNITY_EDITOR
            yield return 0;
#else
            yield return Timing.WaitForSeconds(0.1f);
#endif

        switch (CurTalkSide)
        {
            case E_TalkSide.Left:
                if (_lastSide == _nextSide)
                {
                    if (HAHAHAH) LeftBubbleTween.ResetToBeginning();
                    else
                    {
                        ContinuousBubbleTween(CurTalkSide);
                        break;
                    }
                }
                RightBubbleTween.PlayReverse();
                LeftBubbleTween.PlayForward();
                break;
            case E_TalkSide.Right:
                if (_lastSide == _nextSide)
                {
                    if (HAHAHAH) RightBubbleTween.ResetToBeginning();
                    else
                    {
                        ContinuousBubbleTween(CurTalkSide);
                        break;
                    }
                }
                LeftBubbleTween.PlayReverse();
                RightBubbleTween.PlayForward();
                break;
        }
    }

    private IEnumerator<float> ProcessBigTalk<T>(T[] _stories)
    {
        _lastNpcL = _nextNpcL == 0 ? _lastNpcL : _nextNpcL;
        _lastNpcR = _nextNpcR == 0 ? _lastNpcR : _nextNpcR;
        _nextNpcL = (int)GeneralUtility.GetValueFromType(_stories[CurStep], "npc_id_1");
        _nextNpcR = (int)GeneralUtility.GetValueFromType(_stories[CurStep], "npc_id_2");

        if ((_nextNpcL != 0) && (_nextNpcR != 0))
        {
            Debug.LogError("There are something wrong with story data.");
            CurTalkSide = E_TalkSide.None;
            yield break;
        }
        else if (_nextNpcL == 0 && _nextNpcR == 0) CurTalkSide = E_TalkSide.Normal;
        else CurTalkSide = _nextNpcL != 0 ? E_TalkSide.Left : E_TalkSide.Right;

        switch (CurTalkSide)
        {
            case E_TalkSide.Left:
                RColorChange(false);
                LColorChange(true);
                _appearStateL = (E_AppearState)(int)GeneralUtility.GetValueFromType(_stories[CurStep], "appear_all");
                switch (_appearStateL)
                {
                    case E_AppearState.Normal:
                        break;
                    case E_AppearState.AppearAll:
                        _tempNpc = GetNeareastNpc<T>(_stories, E_TalkSide.Right);
                        _lastNpcR = _tempNpc;
                        _tempbaseCharacterR = DataManager_Super.Instance.GetGameDataByKey<baseCharacter>("npc_id", _tempNpc);
                        _tempbaseNpcR = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_tempNpc);
                        Timing.RunCoroutine(ChangeSpine<T>(CharacterCH_R, _tempbaseNpcR.pic, _tempbaseCharacterR, E_TalkSide.Right, false, _stories[Mathf.Min(CurStep + 1, _stories.Length - 1)]));
                        RPosMove(_nextNpcR == _lastNpcR, new EventDelegate(() => {
                            _waitForTweenR = false;
                        }));
                        break;
                    case E_AppearState.DisappearAllAndShow:
                        RPosMove(false);
                        break;
                }
                if (_nextNpcL != _lastNpcL)
                {
                    _tempbaseCharacterL = DataManager_Super.Instance.GetGameDataByKey<baseCharacter>("npc_id", _nextNpcL);
                    _tempbaseNpcL = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_nextNpcL);
                    Timing.RunCoroutine(ChangeSpine<T>(CharacterCH_L, _tempbaseNpcL.pic, _tempbaseCharacterL, CurTalkSide, true, _stories[CurStep]));
                    LPosMove(false, new EventDelegate(() =>
                    {
                        _waitForTweenL = false;
                    }));
                }
                else
                {
                    LPosMove(true);
                    if (_appearStateL != E_AppearState.AppearAll || _nextNpcL == _lastNpcL)
                        CharacterCH_L.SetAnimCrossFade(MainInfo.Instance.GetHeroCHExpression((int)GeneralUtility.GetValueFromType(_stories[CurStep], "expression"), _nextNpcL.Equals(100000)));
                }
                break;
            case E_TalkSide.Right:
                LColorChange(false);
                RColorChange(true);
                _appearStateR = (E_AppearState)(int)GeneralUtility.GetValueFromType(_stories[CurStep], "appear_all");
                switch (_appearStateR)
                {
                    case E_AppearState.Normal:
                        break;
                    case E_AppearState.AppearAll:
                        _tempNpc = GetNeareastNpc<T>(_stories, E_TalkSide.Left);
                        _lastNpcL = _tempNpc;
                        _tempbaseCharacterL = DataManager_Super.Instance.GetGameDataByKey<baseCharacter>("npc_id", _tempNpc);
                        _tempbaseNpcL = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_tempNpc);
                        Timing.RunCoroutine(ChangeSpine<T>(CharacterCH_L, _tempbaseNpcL.pic, _tempbaseCharacterL, E_TalkSide.Left, false, _stories[Mathf.Min(CurStep + 1, _stories.Length - 1)]));
                        LPosMove(_nextNpcL == _lastNpcL, new EventDelegate(() => {
                            _waitForTweenL = false;
                        }));
                        break;
                    case E_AppearState.DisappearAllAndShow:
                        LPosMove(false);
                        break;
                }
                if (_nextNpcR != _lastNpcR)
                {
                    _tempbaseCharacterR = DataManager_Super.Instance.GetGameDataByKey<baseCharacter>("npc_id", _nextNpcR);
                    _tempbaseNpcR = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_nextNpcR);
                    Timing.RunCoroutine(ChangeSpine<T>(CharacterCH_R, _tempbaseNpcR.pic, _tempbaseCharacterR, CurTalkSide, true, _stories[CurStep]));
                    RPosMove(false, new EventDelegate(() =>
                    {
                        _waitForTweenR = false;
                    }));
                }
                else
                {
                    RPosMove(true);
                    if (_appearStateR != E_AppearState.AppearAll || _nextNpcR == _lastNpcR)
                        CharacterCH_R.SetAnimCrossFade(MainInfo.Instance.GetHeroCHExpression((int)GeneralUtility.GetValueFromType(_stories[CurStep], "expression"), _nextNpcR.Equals(100000)));
                }
                break;
        }
        while (CharacterTweening)
#if UNITY_EDITOR
            yield return 0;
#else
            yield return Timing.WaitForSeconds(0.1f);
#endif
        if (CurTalkSide != E_TalkSide.Normal)
        {
            if (!TalkBox.enabled)
            {
                TalkBox.enabled = true;
                TalkBoxNoArrow.enabled = false;
                TalkBoxName.gameObject.SetActive(true);
            }
            TalkBox.flip = CurTalkSide == E_TalkSide.Left ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
            TalkBoxName.text = MainInfo.GetLang(CurTalkSide == E_TalkSide.Left ? _tempbaseNpcL.name[0] : _tempbaseNpcR.name[0]);
        }
        else
        {
            if (TalkBox.enabled)
            {
                TalkBoxNoArrow.enabled = true;
                TalkBox.enabled = false;
                TalkBoxName.gameObject.SetActive(false);
                LPosMove(false);
                RPosMove(false);
            }
        }

        if (TalkBox.color.a <= 0f) TalkBoxTween.PlayForward();

        if (CurStep >= _stories.Length || CurStep < 0 || IsChangeType) yield break;
        FillText((string)GeneralUtility.GetValueFromType(_stories[CurStep], "content"));
    }
    
    private int GetNeareastNpc<T>(T[] _stories, E_TalkSide _side)
    {
        int _returnID = 0, _checkID = 0;
        for (int i = CurStep; i < _stories.Length; i++)
        {
            _checkID = (int)GeneralUtility.GetValueFromType(_stories[i], _side == E_TalkSide.Left ? "npc_id_1" : "npc_id_2");
            if (_checkID != 0)
            {
                _returnID = _checkID;
                break;
            }
        }
        return _returnID;
    }

	public IEnumerator<float> ContinueSmallTalk<T>(T[] _stories, int _step)
	{
		while (_waitForBigTalk)
#if UNITY_EDITOR
			yield return 0;
#else
			yield return Timing.WaitForSeconds(0.2f);
#endif
		ShowStory(_stories, _step);
	}

    private void LPosMove(bool _moveIn, EventDelegate _onFinished = null)
    {
        if (_onFinished != null) CharacterTween_L.AddOnFinished(_onFinished);
        else if (CharacterTween_L.onFinished.Count > 0) CharacterTween_L.onFinished.Clear();
        CharacterTween_L.Play(_moveIn);
    }

    private void RPosMove(bool _moveIn, EventDelegate _onFinished = null)
    {
        if (_onFinished != null) CharacterTween_R.AddOnFinished(_onFinished);
        else if (CharacterTween_R.onFinished.Count > 0) CharacterTween_R.onFinished.Clear();
        CharacterTween_R.Play(_moveIn);
    }

    private void LColorChange(bool _lightOn)
    {
        _tempCCL = _lightOn ? Color.grey : Color.white;
        if (!CharacterCH_L.SKAnim.skeleton.GetColor().Equals(_tempCCL))
            return;
        DOTween.To(() => _tempCCL, x => _tempCCL = x, _lightOn ? Color.white : Color.grey, 0.2f).OnUpdate(() =>
        {
            CharacterCH_L.SKAnim.skeleton.SetColor(_tempCCL);
        });
    }

    private void RColorChange(bool _lightOn)
    {
        _tempCCR = _lightOn ? Color.grey : Color.white;
        if (!CharacterCH_R.SKAnim.skeleton.GetColor().Equals(_tempCCR))
            return;
        DOTween.To(() => _tempCCR, x => _tempCCR = x, _lightOn ? Color.white : Color.grey, 0.2f).OnUpdate(() =>
        {
            CharacterCH_R.SKAnim.skeleton.SetColor(_tempCCR);
        });
    }

    private void FillText(string _content)
    {
        TalkBoxArrow.SetActive(false);
        TalkBoxContent.text = string.Empty;
        MainInfo.ReplaceSymbols(ref _content);
        FillingText = true;
        float _tIME = _content.Length * 0.035f;
        DG.Tweening.Tween DOT = null;
        switch (CurType)
        {
            case E_StoryType.SmallTalk:
                switch(CurTalkSide)
                {
                    case E_TalkSide.Left:
                        LeftTextContent.text = _content;
                        break;
                    case E_TalkSide.Right:
                        RightTextContent.text = _content;
                        break;
                }
                FillingText = false;
                break;
            case E_StoryType.BigTalk:
                DOT = DOTween.To(() => TalkBoxContent.text, x => TalkBoxContent.text = x, _content, _tIME)
                    .SetId("FillingText")
                    .OnComplete(() =>
                    {
                        FillingText = false;
                        TalkBoxArrow.SetActive(true);
                    });
                break;
            case E_StoryType.CG:

                break;
        }
    }

    private void ContinuousBubbleTween(E_TalkSide _side)
    {
        switch (_side)
        {
            case E_TalkSide.Left:
                LeftBubbleTween.from.Set(1f, 1f, 1f);
                LeftBubbleTween.to.Set(1.2f, 1.2f, 1f);
                LeftBubbleTween.animationCurve = ContinuousBubbleAC;
                _resetBubbleFunc = new EventDelegate(() => {
                    ResetBubbleTween(_side);
                });
                LeftBubbleTween.AddOnFinished(_resetBubbleFunc);
                LeftBubbleTween.ResetToBeginning();
                LeftBubbleTween.PlayForward();
                break;
            case E_TalkSide.Right:
                RightBubbleTween.from.Set(1f, 1f, 1f);
                RightBubbleTween.to.Set(1.2f, 1.2f, 1f);
                RightBubbleTween.animationCurve = ContinuousBubbleAC;
                _resetBubbleFunc = new EventDelegate(() => {
                    ResetBubbleTween(_side);
                });
                RightBubbleTween.AddOnFinished(_resetBubbleFunc);
                RightBubbleTween.ResetToBeginning();
                RightBubbleTween.PlayForward();
                break;
        }
    }

    public void ResetBubbleTween(E_TalkSide _side)
    {
        switch (_side)
        {
            case E_TalkSide.Left:
                LeftBubbleTween.from.Set(0f, 0f, 1f);
                LeftBubbleTween.to.Set(1f, 1f, 1f);
                LeftBubbleTween.animationCurve = OriBubbleAC;
                LeftBubbleTween.RemoveOnFinished(_resetBubbleFunc);
                break;
            case E_TalkSide.Right:
                RightBubbleTween.from.Set(0f, 0f, 1f);
                RightBubbleTween.to.Set(1f, 1f, 1f);
                RightBubbleTween.animationCurve = OriBubbleAC;
                RightBubbleTween.RemoveOnFinished(_resetBubbleFunc);
                break;
        }
    }

    public bool CharacterTweening { get { return CharacterTween_R.enabled || CharacterTween_L.enabled; } }
    private IEnumerator<float> ChangeSpine<T>(SKAnimController _SKAnim, string[] _SKNames, baseCharacter _characterInfo, E_TalkSide _tarSide, bool _lightOn, T _story)
    {
        if (_tarSide == E_TalkSide.Left) {
            _waitForTweenL = true;
            _isChangingL = true;
        } else if (_tarSide == E_TalkSide.Right) {
            _waitForTweenR = true;
            _isChangingR = true;
        }

        string _path = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/CHPic/", _SKNames[0], _SKNames[1]);
        var _skData = UnityEngine.Resources.Load<SkeletonDataAsset>(_path);

        while (_waitForTweenL || _waitForTweenR)
#if UNITY_EDITOR
            yield return 0;
#else
            yield return Timing.WaitForSeconds(0.1f);
#endif
        if (!_characterInfo.npc_id.Equals(100000)) _SKAnim.SKAnim.AnimationName = "00_Idle";
        _SKAnim.SetSkeleton(_skData, _SKNames[2]);
        switch (_tarSide)
        {
            case E_TalkSide.Left:
                _SKAnim.transform.localPosition = new Vector3(_characterInfo.npc_id.Equals(100000) ? _characterInfo.talk_spine_x : 60, -376f + _characterInfo.talk_spine_y);
                _SKAnim.transform.localScale = new Vector3(_characterInfo.talk_spine_flip != 1 ? -1.5f : 1.5f, 1.5f, 1f);
                LPosMove(true);
                break;
            case E_TalkSide.Right:
                _SKAnim.transform.localPosition = new Vector3(_characterInfo.npc_id.Equals(100000) ? -60 : _characterInfo.talk_spine_x, -376f + _characterInfo.talk_spine_y);
                _SKAnim.transform.localScale = new Vector3(_characterInfo.talk_spine_flip != 0 ? -1.5f : 1.5f, 1.5f, 1f);
                RPosMove(true);
                break;
        }
        _SKAnim.SKAnim.skeleton.SetColor(_lightOn ? Color.white : Color.grey);
        _SKAnim.SetAnimCrossFade(MainInfo.Instance.GetHeroCHExpression((int)GeneralUtility.GetValueFromType(_story, "expression"), _characterInfo.npc_id.Equals(100000)));

        if (_tarSide == E_TalkSide.Left) {
            _isChangingL = false;
        } else if (_tarSide == E_TalkSide.Right) {
            _isChangingR = false;
        }
    }
}
