/*
 * Plays scripted story scenes in which Spine-animated NPC avatars walk between fixed pose points,
 * play animations and speak through two alternating NGUI speech bubbles. StartAnimTalk shows a
 * loading screen and runs LateStartAnimTalk, which hides the battle scene. ProcessAnimTalk then
 * runs once per story step: it loads the animation rows for the step's script, starts one
 * ProcessDetail coroutine per row, waits until every row has finished and then shows the step's
 * dialogue. Avatars are pooled per NPC id in UsingSKC and PoolSKC. EndAnimTalk, or
 * ProcessEndingAnim on an ending step, restores the scene and returns every avatar to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MEC;
using DG.Tweening;

public class AnimTalkPlayer : MonoBehaviour
{
    /// <summary>
    /// Inactive template that CreateAvatar clones when the pool is empty.
    /// </summary>
    SKAnimController                        SampleSKC;

    /// <summary>
    /// Filled in Awake with children Pos_0..Pos_15, so every start_point and target_point in a row
    /// must be in the range 0–15. Index 12 is where avatars are parked when they are pooled.
    /// </summary>
    Transform[]                             Poses                   = new Transform[0];

    /// <summary>
    /// Avatars currently on stage, keyed by NPC id, so every row of a script that names the same
    /// NPC drives the same controller.
    /// </summary>
    Dictionary<int, SKAnimController>       UsingSKC                = new Dictionary<int, SKAnimController>(new IntergerComparer());
    List<SKAnimController>                  PoolSKC                 = new List<SKAnimController>();

    Camera                                  UIRootCam;
    Camera                                  PopUIRootCam;

    UIWidget                                AnimTalkBubbleWidget;
    UIWidget                                AnimTalkBubble_1;
    UIWidget                                AnimTalkBubble_2;
    TweenScale                              TalkBubbleTween_1;
    TweenScale                              TalkBubbleTween_2;
    UILabel                                 TextContent_1;
    UILabel                                 TextContent_2;
    /// <summary>
    /// Index of the bubble shown last. Starting at 2 makes the first dialogue use bubble 1, and
    /// each later dialogue uses the other bubble.
    /// </summary>
    int                                     LastBubbleIdx           = 2;

    int                                     LastScriptID            = 0;

    List<baseAnimTalk>                      CurAnimScript           = new List<baseAnimTalk>();

    public bool                             IsPerforming            = false;
    public bool                             IsPlaying               = false;

    [HideInInspector]
    bool                                    _waitDip                = false;

    /// <summary>
    /// Holds the index of each row whose ProcessDetail is still running. Callers poll until it is
    /// empty to know that every row has finished.
    /// </summary>
    List<int>                               _performingIdx          = new List<int>();

    void Awake ()
    {
        // Pose names are built as "Pos_" + i. If a child is missing, Transform.Find returns null
        // and that slot stays null.
        Transform _poses = transform.Find("Poses");

        Poses = new Transform[16];
        for (int i = 0; i < Poses.Length; i++)
        {
            Poses[i] = _poses.Find("Pos_" + i);
        }

        SampleSKC = GeneralUtility.GetTypeInChildren<SKAnimController>(transform, "SKCharacter");
        // Hidden so that only clones appear on stage. Because clones start inactive as well,
        // CreateAvatar has to activate them.
        SampleSKC.gameObject.SetActive(false);

        UIRootCam = GameObject.Find("UI Root").transform.Find("Camera").GetComponent<Camera>();
        PopUIRootCam = GameObject.Find("PopUI Root").transform.Find("Camera").GetComponent<Camera>();

        AnimTalkBubbleWidget = GameObject.Find("AnimTalkBubbleWidget").GetComponent<UIWidget>();

        AnimTalkBubble_1 = AnimTalkBubbleWidget.transform.Find("AnimTalkBubble_1").GetComponent<UIWidget>();
        AnimTalkBubble_2 = AnimTalkBubbleWidget.transform.Find("AnimTalkBubble_2").GetComponent<UIWidget>();
        TalkBubbleTween_1 = AnimTalkBubble_1.GetComponent<TweenScale>();
        TalkBubbleTween_2 = AnimTalkBubble_2.GetComponent<TweenScale>();
        TextContent_1 = AnimTalkBubble_1.transform.Find("TextContent").GetComponent<UILabel>();
        TextContent_2 = AnimTalkBubble_2.transform.Find("TextContent").GetComponent<UILabel>();
    }

    public void StartAnimTalk<T> (T[] _stories, int _bgm)
    {
        IsPlaying = true;

        // When offline resources are still loading, the loading screen is left off here.
        // LateStartAnimTalk shows it once loading finishes.
        if (!BattleManager.Instance.OfflineResourcesWaiting)
        {
            UIManager.Instance.SceneLoading.SetActive(true);
            UIManager.Instance.SceneLoading.SetBorder(true, true);
        }

        Timing.RunCoroutine(LateStartAnimTalk(_stories, _bgm));
    }

    IEnumerator<float> LateStartAnimTalk<T> (T[] _stories, int _bgm)
    {
        if (BattleManager.Instance.OfflineResourcesWaiting)
        {
            UIManager.Instance.SceneLoading.SetActive(false);
            UIManager.Instance.SceneLoading.SetBorder(false);
        }

        // Polls every 0.2 s. When the resources become ready it shows the loading screen with its
        // borders and leaves the loop.
        while (BattleManager.Instance.OfflineResourcesWaiting)
        {
            yield return Timing.WaitForSeconds(0.2f);

            if (!BattleManager.Instance.OfflineResourcesWaiting)
            {
                UIManager.Instance.SceneLoading.SetActive(true);
                UIManager.Instance.SceneLoading.SetBorder(true, true);
                break;
            }
        }

        yield return Timing.WaitForSeconds(1f);

        // A value of -1 means "keep the current music"; any other value is cast to eBGM.
        if (_bgm != -1)
            AudioManager.Instance.PlayBGM((eBGM)_bgm);

        // Hides the UI cameras and the battle actors so that only the story avatars remain
        // visible.
        SetGOs(false);

        AnimTalkBubbleWidget.alpha = 1f;

        UIManager.Instance.SceneLoading.SetActive(false);
    }

    public IEnumerator<float> ProcessAnimTalk<T> (T[] _stories, bool _isContinue = false)
    {
        while (BattleManager.Instance.OfflineResourcesWaiting)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        // Adds a 2 s pause before the first step, and before a step that ProcessEndingAnim
        // continues into.
        if (BattleManager.Instance.StoryController.CurStep == 0 || _isContinue)
        {
            yield return Timing.WaitForSeconds(2f);
        }

        // Reverses whichever bubble is currently shown, so the previous line of dialogue
        // disappears before the new step plays.
        if (LastBubbleIdx.Equals(1))
        {
            TalkBubbleTween_1.PlayReverse();
        }
        else
        {
            TalkBubbleTween_2.PlayReverse();
        }

        IsPerforming = true;

        int _scriptID           = (int)GeneralUtility.GetValueFromType(_stories[BattleManager.Instance.StoryController.CurStep], "anim_talk_id");

        // A script id of 0 keeps the rows already in CurAnimScript. The step then only speaks with
        // a row's NPC and does not replay any animation.
        if (!_scriptID.Equals(0) && !_scriptID.Equals(LastScriptID))
        {
            CurAnimScript = DataManager_Super.Instance.GetGameDataGroupByID<baseAnimTalk>( _scriptID );
        }

        // anim_talk_index is 1-based. For example, an index of 3 selects CurAnimScript[2], and
        // that row's npc_id becomes the speaker.
        int _talkIdx            = (int)GeneralUtility.GetValueFromType(_stories[BattleManager.Instance.StoryController.CurStep], "anim_talk_index");
        int _endingID           = (int)GeneralUtility.GetValueFromType(_stories[BattleManager.Instance.StoryController.CurStep], "id");

        // Ending steps are handed off to ProcessEndingAnim. IsPerforming stays true until that
        // coroutine finishes.
        if (!_scriptID.Equals(0) && MainInfo.Instance.IsStoryEnding(_endingID))
        {
            Timing.RunCoroutine(ProcessEndingAnim(_stories, _endingID));
            yield break;
        }

        if (_scriptID.Equals(0))
        {
            ProcessDialogue(CurAnimScript[_talkIdx - 1].npc_id, (string)GeneralUtility.GetValueFromType(_stories[BattleManager.Instance.StoryController.CurStep], "content"), _stories);
            IsPerforming = false;
            yield break;
        }

        // All rows start together and run at the same time; the delay fields inside each row
        // sequence them.
        for (int i = 0; i < CurAnimScript.Count; i++)
        {
            Timing.RunCoroutine( ProcessDetail( CurAnimScript[i] ) );
        }

        while (_performingIdx.Count > 0)
            yield return Timing.WaitForSeconds(0.2f);

        // If every avatar was recycled (rows with status 2), no one is left to carry a bubble, so
        // the dialogue is skipped and the story advances.
        if (UsingSKC.Count <= 0)
        {
            IsPerforming = false;
            BattleManager.Instance.StoryController.ContinueTalkWaiting = true;
            BattleManager.Instance.StoryController.SetInputTrigger(false);
            BattleManager.Instance.StoryController.NextStep(_stories);
            yield break;
        }
        // The speaker must still have an avatar in UsingSKC, because ProcessDialogue indexes that
        // dictionary directly.
        ProcessDialogue(CurAnimScript[_talkIdx - 1].npc_id, (string)GeneralUtility.GetValueFromType(_stories[BattleManager.Instance.StoryController.CurStep], "content"), _stories);
        IsPerforming = false;
    }

    IEnumerator<float> ProcessDetail (baseAnimTalk _animTalk)
    {
        _performingIdx.Add(_animTalk.index);

        // Fetched or created before any other step, so even an NPC of kind 3 holds a controller
        // and counts in UsingSKC.
        SKAnimController        _skAnim             = CreateAvatar(_animTalk.npc_id);

        baseNpc                 _baseNpc            = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_animTalk.npc_id);

        if (_animTalk.status.Equals(0) && !_baseNpc.kind.Equals(3))   // 角色產生
        {
            string _skPath;

            // Chooses the folder: kind 4 uses Others for id 120001, Hero for the ids listed in
            // SpecialFuckingCase_Load and Monster for the rest. Every other kind uses Hero.
            if (_baseNpc.kind.Equals(4))
            {
                if (_baseNpc.id.Equals(120001))
                {
                    _skPath = "SpineModules/Others/";
                }
                else
                {
                    if (SpecialFuckingCase_Load(_baseNpc.id))
                    {
                        _skPath = "SpineModules/Hero/";
                    }
                    else
                    {
                        _skPath = "SpineModules/Monster/";
                    }
                }
            }
            else
            {
                _skPath = "SpineModules/Hero/";
            }

            // skeleton[0] is the subfolder and skeleton[1] the file prefix. For a Hero NPC with
            // skeleton {"A","B",…} the path is "SpineModules/Hero/A/B_SkeletonData". skeleton[2]
            // is then passed to SetSkeleton.
            string                  _path               = string.Format("{0}{1}/{2}_SkeletonData", _skPath, _baseNpc.skeleton[0], _baseNpc.skeleton[1]);
            Spine.Unity.SkeletonDataAsset _sda          = Resources.Load<Spine.Unity.SkeletonDataAsset>(_path);
            int                     _order              = 5;

            _skAnim.SetSkeleton(_sda, _baseNpc.skeleton[2], _order);
        }
        else if (_baseNpc.kind.Equals(3))
        {
            // A kind-3 NPC keeps its avatar but is never drawn; it only serves as a bubble anchor.
            _skAnim.SKAnim.meshRenderer.enabled = false;
        }

        string                  _skinName           = null;
        float                   _alpha              = 0f;

        // Lets game state swap in a different skin and alpha for this row.
        if (MainInfo.Instance.ChangeCharacterInStory(_animTalk.id, _baseNpc.id, out _skinName, out _alpha))
        {
            _skAnim.SetSkin(_skinName);
            _skAnim.SKAnim.skeleton.a = _alpha;
        }
        
        // A negative x mirrors the avatar. For kind 4 with id 120001 the scale is ±0.6, and a
        // non-zero face gives -0.6. For the listed special ids it is ±1, with non-zero giving -1.
        // For other kind-4 NPCs it is ±1 but inverted: non-zero gives +1 and zero gives -1. All
        // other kinds use ±0.6. The y scale is 0.6 or 1 to match.
        _skAnim.transform.localScale = new Vector3(
            _baseNpc.kind.Equals(4) ? (_baseNpc.id.Equals(120001) ? (!_animTalk.initial_face.Equals(0) ? -0.6f : 0.6f) : (SpecialFuckingCase_Face(_baseNpc.id) ? (!_animTalk.initial_face.Equals(0) ? -1 : 1) : (!_animTalk.initial_face.Equals(0) ? 1 : -1))) : (!_animTalk.initial_face.Equals(0)) ? -0.6f : 0.6f,
            _baseNpc.kind.Equals(4) ? (_baseNpc.id.Equals(120001) ? 0.6f : 1f) : 0.6f,
            _skAnim.transform.localScale.z);

        // Sorting is based on the destination pose even while the avatar is moving.
        _skAnim.SKAnim.meshRenderer.sortingOrder = GetOrder(_animTalk.target_point);
        
        Transform               _skShadow           = _skAnim.transform.Find("Shadow");
        // The shadow starts under the pose the avatar begins from; during a move it is tweened to
        // match the target.
        _skShadow.localPosition = ShadowPos(_animTalk.is_move.Equals(1) ? _animTalk.start_point : _animTalk.target_point);


        bool                    _moveWaiting        = false;
        bool                    _moveYielding       = false;

        if (_animTalk.is_move.Equals(1) && !_baseNpc.kind.Equals(3))      // 有移動
        {
            _skAnim.transform.localScale = new Vector3(
                _baseNpc.kind.Equals(4) ? (_baseNpc.id.Equals(120001) ? (!_animTalk.move_face.Equals(0) ? -0.6f : 0.6f) : (SpecialFuckingCase_Face(_baseNpc.id) ?  (!_animTalk.move_face.Equals(0) ? -1 : 1) : (!_animTalk.move_face.Equals(0) ? 1 : -1))) : (!_animTalk.move_face.Equals(0)) ? -0.6f : 0.6f,
                _skAnim.transform.localScale.y,
                _skAnim.transform.localScale.z);

            // The move facing is applied before move_delay, so the avatar turns first and then
            // waits.
            yield return Timing.WaitForSeconds(_animTalk.move_delay);

            // When start and target differ, the avatar snaps to the start and is tweened to the
            // target over move_duration. The OnComplete callback clears _moveWaiting.
            if (!_animTalk.start_point.Equals(_animTalk.target_point))
            {
                _moveWaiting = true;

                _skAnim.transform.position = Poses[_animTalk.start_point].position;

                DOTween.To(() => _skAnim.transform.position, x => _skAnim.transform.position = x, Poses[_animTalk.target_point].position, _animTalk.move_duration).OnComplete(() => _moveWaiting = false);
                DOTween.To(() => _skShadow.localPosition, x => _skShadow.localPosition = x, ShadowPos(_animTalk.target_point), _animTalk.move_duration);
            }
            else
            {
                // A move onto the same pose still takes move_duration, so it is waited out later
                // instead of being tweened.
                _moveYielding = true;
                
                _skAnim.transform.position = Poses[_animTalk.target_point].position;
            }

            _skAnim.SetAnim(_animTalk.move_anim, _animTalk.move_anim_loop.Equals(1));

            // Only the row with index 1 may scroll the background, so the background rolls once
            // per script.
            if (_animTalk.index.Equals(1))
            {
                if (_animTalk.move_roll_bg.Equals(1))
                    BattleManager.Instance.SceneController.RollBGByTime(_animTalk.move_duration);
            }

        }
        else
        {
            ((Component)_skAnim).transform.position     = Poses[_animTalk.target_point].position;
        }

        if (_moveYielding)
        {
            yield return Timing.WaitForSeconds(_animTalk.move_duration);
            _moveYielding = false;
        }

        // Each ProcessDetail coroutine keeps its own move flags, so one row's move completing
        // does not clear the wait for other rows that are still moving.
        while (_moveWaiting)
            yield return Timing.WaitForSeconds(0.5f);

        // Applies after any move has finished, so main_anim_delay counts from arrival at the
        // target.
        yield return Timing.WaitForSeconds(_animTalk.main_anim_delay);

        _skAnim.transform.localScale = new Vector3( _baseNpc.kind.Equals(4) ? (_baseNpc.id.Equals(120001) ? (!_animTalk.main_anim_face.Equals(0) ? -0.6f : 0.6f) : (SpecialFuckingCase_Face(_baseNpc.id) ?  (!_animTalk.main_anim_face.Equals(0) ? -1 : 1) : (!_animTalk.main_anim_face.Equals(0) ? 1 : -1) )) : (!_animTalk.main_anim_face.Equals(0)) ? -0.6f : 0.6f,
                _skAnim.transform.localScale.y,
                _skAnim.transform.localScale.z);

        if (!_baseNpc.kind.Equals(3))
        {
            // Loop mode 0 plays the animation once and then returns to "Idle". Mode 1 cross-fades
            // into the animation. Mode 2 plays it once with no follow-up. Any other value leaves
            // the current animation playing.
            switch (_animTalk.main_anim_loop)
            {
                case 0:
                    _skAnim.SetAnim(_animTalk.main_anim, false, 1f, () => _skAnim.SetAnim("Idle"));
                    break;
                case 1:
                    _skAnim.SetAnimCrossFade(_animTalk.main_anim);
                    break;
                case 2:
                    _skAnim.SetAnim(_animTalk.main_anim, false);
                    break;
            }
        }

        yield return Timing.WaitForSeconds(_animTalk.main_anim_duration);

        // Status 2 removes the avatar from UsingSKC once its main animation has finished.
        if (_animTalk.status.Equals(2))
        {
            RecycleAvatar(_skAnim, _animTalk.npc_id);
        }

        // Removed only after all waits, so callers that poll _performingIdx wait for the full
        // length of the row.
        _performingIdx.Remove(_animTalk.index);
    }

    void ProcessDialogue<T>(int _npcId, string _content, T[] _stories = null)
    {
        // The content "n/a" marks a step with no speech. It advances the story at once, just as
        // ProcessAnimTalk does when no avatars remain.
        if (_content.Equals("n/a"))
        {
            IsPerforming = false;
            BattleManager.Instance.StoryController.ContinueTalkWaiting      = true;
            BattleManager.Instance.StoryController.SetInputTrigger(false);
            BattleManager.Instance.StoryController.NextStep(_stories);
            return;
        }

        MainInfo.ReplaceSymbols(ref _content);

        Vector3 _talkBubble = Vector3.zero;

        // Alternates between the two bubbles. After bubble 1, bubble 2 is placed at the speaker's
        // projected screen position and shown, and LastBubbleIdx becomes 2; after bubble 2 it is
        // the reverse.
        switch (LastBubbleIdx)
        {
            case 1:
                _talkBubble = GeneralUtility.WorldToNGUIPointMainCam(((Component)UsingSKC[_npcId]).transform);
                ((Component)AnimTalkBubble_2).transform.position = new Vector3(_talkBubble.x, _talkBubble.y, _talkBubble.z);
                TextContent_2.text = _content;
                TalkBubbleTween_2.PlayForward();
                LastBubbleIdx = 2;
                break;
            case 2:
                _talkBubble = GeneralUtility.WorldToNGUIPointMainCam(((Component)UsingSKC[_npcId]).transform);
                ((Component)AnimTalkBubble_1).transform.position = new Vector3(_talkBubble.x, _talkBubble.y, _talkBubble.z);
                TextContent_1.text = _content;
                TalkBubbleTween_1.PlayForward();
                LastBubbleIdx = 1;
                break;
        }
    }

    IEnumerator<float> ProcessEndingAnim<T>(T[] _stories, int _id)
    {
        // The bloom effect starts enabled at intensity 0, so it only becomes visible once the
        // delayed tween raises it.
        var _bloom = BattleManager.Instance.MainCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
        _bloom.intensity = 0f;
        _bloom.enabled = true;

        // Time scale eases from 1 to 0.3 over 0.6 s after a 0.6 s delay. Bloom rises from 0 to
        // 0.75 over 0.5 s after a 1.1 s delay, so it starts just as the slowdown ends.
        Tweener _timeTween = DOTween.To(x => TimeUtility.TimeScale = x, 1f, 0.3f, 0.6f).SetDelay(0.6f);
        Tweener _bloomTween = DOTween.To(x => _bloom.intensity = x, 0f, 0.75f, 0.5f).SetDelay(1.1f);

        for (int i = 0; i < CurAnimScript.Count; i++)
        {
            Timing.RunCoroutine(ProcessDetail(CurAnimScript[i]));
        }

        while (_performingIdx.Count > 0)
            yield return Timing.WaitForSeconds(0.2f);

        // The step counter is advanced here, because this path does not return to
        // ProcessAnimTalk's normal dialogue flow.
        BattleManager.Instance.StoryController.CurStep++;

        // If steps remain, the next one runs as a continuation, which adds the 2 s pause in
        // ProcessAnimTalk.
        if (BattleManager.Instance.StoryController.CurStep < _stories.Length)
        {
            Timing.RunCoroutine(ProcessAnimTalk( _stories, true ));
        }
        else
        {
            _waitDip = true;
            // The callback clears _waitDip when the 3 s fade to white is done, and the loop below
            // polls that flag.
            BattleManager.Instance.DipScreenController.DipToWhite(3f, () => _waitDip = false, false);

            // Replaces the slowdown tween with one that brings time scale back from 0.3 to 1.
            _timeTween.Kill();
            _timeTween = DOTween.To(x => TimeUtility.TimeScale = x, 0.3f, 1f, 0.5f).SetDelay(0.6f);

            var _audioSet = new AudioSetting();
            _audioSet.fadeTime = 2.0f;
            AudioManager.Instance.BGMPlayer.FadeOutAnyway(_audioSet);

            while (_waitDip)
                yield return Timing.WaitForSeconds(0.5f);

            BattleManager.Instance.StoryController.EndStory(false);
            SetGOs(true);

            // Pools every avatar still on stage, in the same way as RecycleAvatar. UsingSKC is
            // cleared after the loop instead of while iterating over it.
            foreach (var _skc in UsingSKC)
            {
                _skc.Value.transform.position = Poses[12].position;
                _skc.Value.gameObject.SetActive(false);
                PoolSKC.Add(_skc.Value);
            }
            UsingSKC.Clear();

            yield return Timing.WaitForSeconds(0.5f);

            BattleManager.Instance.AllHerosIdle();
            CurAnimScript.Clear();

            BattleManager.Instance.StoryController.ContinueTalkWaiting = false;

            yield return Timing.WaitForSeconds(0.5f);
            // When the battle is ending, the main theme is not started and the border is cleared
            // with a second false argument.
            if (!BattleManager.Instance.isEnding)
            {
                UIManager.Instance.SceneLoading.SetBorder(false);
                AudioManager.Instance.PlayBGM(eBGM.MainTheme);
            }
            else
            {
                UIManager.Instance.SceneLoading.SetBorder(false, false);
            }

            // Kills both tweens and forces the final values, so time scale and bloom end in a
            // known state whatever the tweens had reached.
            _timeTween.Kill();
            _bloomTween.Kill();
            TimeUtility.TimeScale = 1f;
            _bloom.enabled = false;
            IsPerforming = false;
            IsPlaying = false;
        }
    }

    public IEnumerator<float> EndAnimTalk ()
    {
        if (LastBubbleIdx.Equals(1))
        {
            TalkBubbleTween_1.PlayReverse();
        }
        else
        {
            TalkBubbleTween_2.PlayReverse();
        }

        // Hides the bubble container immediately; LateStartAnimTalk sets its alpha back to 1 the
        // next time a talk starts.
        AnimTalkBubbleWidget.alpha = 0f;
        yield return Timing.WaitForSeconds(0.5f);

        SetGOs(true);

        foreach (var _skc in UsingSKC)
        {
            _skc.Value.transform.position = Poses[12].position;
            _skc.Value.gameObject.SetActive(false);
            PoolSKC.Add(_skc.Value);
        }

        UsingSKC.Clear();

        yield return Timing.WaitForSeconds(0.5f);

        UIManager.Instance.SceneLoading.SetActive(false);
        UIManager.Instance.SceneLoading.SetBorder(false);
        CurAnimScript.Clear();
        BattleManager.Instance.StoryController.ContinueTalkWaiting = false;
        
        yield return Timing.WaitForSeconds(1f);

        // Cleared only after the final 1 s wait, so IsPlaying stays true until the scene has fully
        // settled.
        IsPlaying = false;

        BattleManager.Instance.AllHerosIdle();
    }

    /// <summary>
    /// Passing false hides the UI cameras and the battle actors for the talk; passing true restores
    /// them. The partners are toggled through the parent of PartnerList[0], so that list must not
    /// be empty.
    /// </summary>
    void SetGOs (bool _active)
    {
        UIRootCam.enabled = _active;
        PopUIRootCam.enabled = _active;
        ((Component)BattleManager.Instance.Hero).gameObject.SetActive(_active);
        ((Component)BattleManager.Instance.PartnerList[0].transform.parent).gameObject.SetActive( _active );
        ((Component)BattleManager.Instance.Enemy).gameObject.SetActive( _active );
        ((Component)BattleManager.Instance.ValvatecSK).gameObject.SetActive( _active );
    }

    /// <summary>
    /// Returns the NPC's existing avatar. Otherwise it takes the oldest pooled one, or clones the
    /// template under this object as a last resort. The first two options register the avatar under
    /// _npcId.
    /// </summary>
    SKAnimController CreateAvatar (int _npcId)
    {
        SKAnimController     _skAnim;
        bool                _isUsing            = UsingSKC.TryGetValue(_npcId, out _skAnim);
        if (_isUsing)
        {
            return _skAnim;
        }

        if (PoolSKC.Count > 0)
        {
            _skAnim = PoolSKC[0];
            PoolSKC.RemoveAt(0);

            _skAnim.gameObject.SetActive(true);
            UsingSKC.Add(_npcId, _skAnim);
            return _skAnim;
        }
        
        _skAnim                 = Instantiate( SampleSKC.gameObject ).GetComponent<SKAnimController>();
        _skAnim.transform.SetParent( transform );
        _skAnim.gameObject.SetActive(true);
        UsingSKC.Add(_npcId, _skAnim);
        return _skAnim;
    }

    /// <summary>
    /// Parks the avatar at Poses[12] while it is inactive and pools it. Removing it from UsingSKC
    /// means a later row for the same NPC gets a fresh pooled controller.
    /// </summary>
    void RecycleAvatar (SKAnimController _skAnim, int _npcId)
    {
        _skAnim.transform.position = Poses[12].position;
        _skAnim.gameObject.SetActive(false);
        PoolSKC.Add(_skAnim);
        UsingSKC.Remove(_npcId);
    }

    /// <summary>
    /// Maps pose indices 0–12 to sorting orders; any other index gets 0. For example, an avatar at
    /// pose 1 (order 6) is drawn over one at pose 2 (order 3).
    /// </summary>
    int GetOrder (int _pos)
    {
        switch (_pos)
        {
            case 0:
                return 5;

            case 1:
                return 6;

            case 2:
                return 3;

            case 3:
                return 5;

            case 4:
                return 2;

            case 5:
                return 6;

            case 6:
                return 3;

            case 7:
                return 5;

            case 8:
                return 1;
            case 9:
                return 0;
            case 10:
                return 0;
            case 11:
                return 1;
            case 12:
                return 2;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Local shadow offset under the avatar. Poses 8 and 11 have their own heights, poses 9 and 10
    /// share -12.8, and all other poses use -0.04.
    /// </summary>
    Vector3 ShadowPos (int _pos)
    {
        switch (_pos)
        {
            case 8:
                return new Vector3(0.15f, -5.5f, 0f);
            case 9:
                return new Vector3(0.15f, -12.8f, 0f);
            case 10:
                return new Vector3(0.15f, -12.8f, 0f);
            case 11:
                return new Vector3(0.15f, -3.8f, 0f);

            default:
                return new Vector3(0.15f, -0.04f, 0f);
        }
    }

    /// <summary>
    /// The listed kind-4 ids load from the Hero folder instead of Monster.
    /// </summary>
    bool SpecialFuckingCase_Load (int _npcId)
    {
        switch (_npcId)
        {
            case 139006:
            case 139007:
            case 139009:
            case 132200:
                return true;
        }
        return false;
    }

    /// <summary>
    /// The same ids as above, which in the scale formulas get Hero-style facing at scale ±1.
    /// </summary>
    bool SpecialFuckingCase_Face (int _npcId)
    {
        switch (_npcId)
        {
            case 139006:
            case 139007:
            case 139009:
            case 132200:
                return true;
        }
        return false;
    }
}
