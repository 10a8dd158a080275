/*
 * Runs one scene in which the player drags the camera sideways, a hero sprite follows it, and
 * clicks on world objects start scripted story talks that move the save's main-event progress
 * forward. Init waits for MainManager and then calls the Init* methods in a fixed order. After
 * that, Update keeps the hero, the NGUI triggers and the talk bubble aligned with the moving
 * camera. A click goes to valvatecEvent, which checks the current main event's preconditions
 * against PlayerSave and then calls StartTalk. The talk runs through _StartTalk, NextTalkStep,
 * ProcessAnimTalk and ProcessAnimDetail, and EndStory finally runs the caller's completion
 * callback. Shared state includes PlayerSave's event index, the UsingSKC and PoolSKC avatar pools,
 * and the IsTalking, IsPerforming, _fillingText, IsVO and CamMoving flags, which decide whether a
 * tap may advance a talk. Once the last main event is reached, the two ending performances chain
 * through EndingEvent, and ReviewEnding can replay them later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using DG.Tweening;
using MEC;
using AdvancedInspector;

public class quanoRexManager : MonoBehaviour 
{
    #region Instance & initial
    /// <summary>
    /// Singleton reference, assigned in Awake. Start, and therefore Init, only runs after every
    /// Awake, so other components can reach this manager before it finishes initialising.
    /// </summary>
    public static quanoRexManager Instance;
    /// <summary>
    /// Static readiness flag. It stays false until Init has wired up everything, and Update skips
    /// all per-frame work while it is false. SceneryChange clears it again just before it reloads
    /// this same scene.
    /// </summary>
    public static bool isReady;

    void Awake()
    {
        Instance = this;
        isReady = false;
    }

    // Use this for initialization
    void Start () 
	{
        // Init runs as an MEC coroutine rather than inline because it has to poll until
        // MainManager and later AudioManager report ready.
        Timing.RunCoroutine(Init());
    }
	#endregion

	#region Initial Process
    IEnumerator<float> Init()
    {
		// The Init* calls below read PlayerSave and DataManager_Super tables, so they are held
		// back until MainManager exists and reports ready, polling every 0.1 seconds.
		while (MainManager.Instance == null)
		{
			yield return Timing.WaitForSeconds(0.1f);
		}
		while(!MainManager.IsReady)
		{
			yield return Timing.WaitForSeconds(0.1f);
		}

        /* Functional init */
        InitDragCam();
        // The order of these calls matters. InitEventObjs ends with SetFloor, which needs CamTrans
        // from InitDragCam and HeroSK from InitHero. InitTalk reads DipScreenController, which
        // InitEventObjs assigns, and also reads CamTrans for the bloom effect.
        InitHero();
        InitEventObjs();
		InitTalk();
		InitOther();
		InitEnding();

        /* Initial Setting */
        SetEventObjs(PlayerSave.Instance.Info.lastbuhoStatus, true);
        // SetEnvironment swaps in the dark backgrounds and hides scene objects for late progress.
        // It finishes in one step, so it completes within this frame.
        Timing.RunCoroutine(SetEnvironment());
        // Lights the timeline node of every main event already completed. With a saved event index
        // of 5, the nodes for MainEventData[0] to MainEventData[4] light up.
        for (int i = 0; i < PlayerSave.Instance.GetbuhoEventIdx; ++i)
        {
            TimeNodes[MainEventData[i].id].RefreshNodeLight(true);
        }
        // Recentres the timeline on the current event and shows or hides the worker hint that
        // RefreshPrecondition placed during InitEventObjs.
        RefreshEventState(true);

        /* UI scene control */
        GameObject.Find("SceneLoading").GetComponent<SceneLoading>().SetBorder(false, false);
        // Removes the loading border and overlay once the scene is fully wired.
        GameObject.Find("SceneLoading").GetComponent<SceneLoading>().SetActive(false);

        /* Others */
        EnterEventCheck();

        // Set before the audio wait below, so Update starts moving the hero and triggers even
        // while background music is still loading.
        isReady = true;
		UpdateOtherInfo();

		// Music sources are loaded only when AudioManager is not ready yet. The loop after this
		// then waits for the load to finish.
		if(!AudioManager.IsReady)
		{
			AudioManager.Instance.LoadBGMSources();
		}
		while(!AudioManager.IsReady)
		{
			yield return Timing.WaitForSeconds(0.1f);
		}
		// Before event index 19, or once the ending can be reviewed, the scene music plays. At
		// index 19 or later with storyRound below 4, the state in which EnterEventCheck starts the
		// ending, the music fades out over 0.1 seconds instead.
		if (PlayerSave.Instance.GetbuhoEventIdx < 19 || CanReviewEnding)
		{
			AudioManager.Instance.PlayBGM(eBGM.quanoRex, true);
		}
		else
		{
			AudioSetting _audioSet = new AudioSetting();
			_audioSet.fadeTime = 0.1f;
			AudioManager.Instance.BGMPlayer.FadeOutAnyway(_audioSet);
		}
	}
    // Update is called once per frame
    void Update () 
	{
        // Nothing per frame runs until Init has finished, because the hero, triggers and talk
        // objects are still unassigned before then.
        if (!isReady)
        {
            return;
        }
        UpdateHero();
        UpdateEventObjs();
        UpdateTalkObjs();
    }
    #endregion

    #region Drag Camera
    /// <summary>
    /// Master switch for camera input. OnPress and OnDrag ignore input while it is false, and
    /// valvatecEvent and SetFloorFormEditor also refuse to act. Floor changes and the ending clear
    /// it, and SetFloor's tween callbacks or EndingBack set it again.
    /// </summary>
    public bool CamDragEnabled = true;

    [Space]
    [Header("Drag Camera Stuff")]
    public Transform CamTrans;
    /// <summary>
    /// Offset that the last RollCam step subtracted from the camera. ResetStatus sets it back to
    /// zero once the release glide ends.
    /// </summary>
    public Vector3 DragDelta { get; private set; }
    /// <summary>
    /// Multiplier applied to every drag and glide step before the fixed 0.32 factor in RollCam.
    /// </summary>
    [Range(0, 2)]
    public float CamDamp = 1;

    /// <summary>
    /// Allowed world X range for the camera, 0 to 13 by default and adjustable in the inspector
    /// between -15 and 15. RollCam clamps to it after every step.
    /// </summary>
    [RangeValue(-15, 15)]
    [Inspect]
    AdvancedInspector.RangeFloat CamPanRange = new AdvancedInspector.RangeFloat(0, 13);

    /// <summary>
    /// Becomes true with the first non-zero drag delta of a gesture and stays true through the
    /// release glide, until ResetStatus clears it.
    /// </summary>
    public bool IsCamDragging;
    /// <summary>
    /// Set by DoPress. While it is true, OnDrag halves every step.
    /// </summary>
    private bool _isEventTrigger;
    private bool _camRolling;
    private float _camDeltaX;
    /// <summary>
    /// Horizontal velocity handed to the release glide. OnDrag sets it to the last drag delta, and
    /// StopCamPanning resets it to 0.19.
    /// </summary>
    private float _camVel;
    /// <summary>
    /// MEC tag of the running glide coroutine, or null when none is running, so a new press can
    /// kill the glide by tag.
    /// </summary>
    private string _camPanning;

    private void InitDragCam()
    {
        CamTrans = Camera.main.transform;
    }

    /// <summary>
    /// Public entry point for press input that is forwarded from elsewhere. It marks the input as
    /// event-triggered, which halves later drag steps.
    /// </summary>
    public void DoPress(bool _isDown)
    {
        _isEventTrigger = true;
        OnPress(_isDown);
    }
    void OnPress(bool _isDown)
    {
        if (!CamDragEnabled)
        {
            return;
        }

        // A press stops any glide that is still running. A release decides whether to glide: only
        // a last drag delta larger than 8 in magnitude starts one. For example, 12 glides, while 5
        // just resets the drag state.
        if (_isDown)
        {
            StopCamPanning();
        }
        else
        {
            _camRolling = Mathf.Abs(_camDeltaX) > 8 ? true : false;

            _camPanning = "CamPanning";

            // The glide runs in the FixedUpdate segment under the tag stored above, so its speed
            // does not depend on frame rate and StopCamPanning can kill it by name.
            Timing.RunCoroutine(ProcessReleased(), Segment.FixedUpdate, _camPanning);
        }
    }
    private void StopCamPanning()
    {
        // Resets the carried velocity and kills the tagged glide coroutine, if there is one, so a
        // new press freezes the camera at once.
        _camVel = 0.19f;
        if (_camPanning != null)
        {
            Timing.KillCoroutines(_camPanning);
            _camPanning = null;
        }
    }

    /// <summary>
    /// Release glide. The velocity is clamped to ±15, and every fixed step moves its magnitude 0.7
    /// toward zero and moves the camera by 0.8 times the velocity. For example, a velocity of 12
    /// runs 18 steps: 11.3, 10.6 and so on, down to -0.6, at which point the sign test ends the
    /// loop.
    /// </summary>
    IEnumerator<float> ProcessReleased()
    {
        // When the release was too slow to glide, the coroutine goes straight to ResetStatus.
        if (_camRolling)
        {
            // The direction is taken before clamping, and clamping keeps the sign, so a velocity
            // of -20 becomes -15 and takes the negative branch.
            bool _isPositive = _camVel > 0 ? true : false;
            if (_camVel > 15f)
            {
                _camVel = 15f;
            }
            else if (_camVel < -15f)
            {
                _camVel = -15f;
            }

            if (_isPositive)
            {
                while (_camVel > 0)
                {
                    _camVel -= 0.7f;
                    Vector3 _velocity = new Vector3(_camVel * 0.8f, 0, 0);
                    RollCam(_velocity);
                    yield return Timing.WaitForOneFrame;
                    // _camRolling is cleared once the speed drops below 0.2, but the loop itself
                    // keeps running until the velocity changes sign.
                    if (_camVel < 0.2f)
                    {
                        _camRolling = false;
                    }
                }
            }
            else
            {
                while (_camVel < 0)
                {
                    _camVel += 0.7f;
                    Vector3 _velocity = new Vector3(_camVel * 0.8f, 0, 0);
                    RollCam(_velocity);
                    yield return Timing.WaitForOneFrame;
                    if (_camVel > -0.2f)
                    {
                        _camRolling = false;
                    }
                }
            }
        }

        // Drag state is cleared only after the glide, so IsCamDragging stays true while the camera
        // is still coasting.
        ResetStatus();
    }
    private void ResetStatus()
    {
        IsCamDragging = false;
        DragDelta = Vector3.zero;
    }

    public void DoDrag(Vector2 _delta)
    {
        OnDrag(_delta);
    }
    /// <summary>
    /// The first non-zero delta of a gesture is replaced by ±0.001 in the delta's X direction, so
    /// the touch-down jump barely moves the camera and only later deltas move it fully. A zero
    /// delta still passes through and rolls the camera by zero.
    /// </summary>
    void OnDrag(Vector2 _delta)
    {
        if (!CamDragEnabled)
        {
            return;
        }

        Vector2 _dragDelta = _delta;
        if (_delta != Vector2.zero)
        {
            if (!IsCamDragging)
            {
                if (_delta.x > 0)
                {
                    _dragDelta = Vector2.one * 0.001f;
                }
                else
                {
                    _dragDelta = Vector2.one * -0.001f;
                }
            }
            IsCamDragging = true;
        }
        
        // The same X value becomes both the last delta and the glide velocity, so a release starts
        // coasting at the speed of the last drag step.
        _camDeltaX = _dragDelta.x;
        _camVel = _camDeltaX;
        var velocity = new Vector3(_dragDelta.x, 0, 0);
        // Input that arrived through DoPress moves the camera at half speed.
        velocity = !_isEventTrigger ? velocity : velocity * 0.5f;

        RollCam(velocity);
    }
    /// <summary>
    /// Each step moves the camera by velocity × CamDamp × 0.32, subtracted so that dragging right
    /// moves the view left. For example, a delta of 10 with CamDamp 1 moves the camera 3.2 units
    /// toward negative X.
    /// </summary>
    private void RollCam(Vector3 _velocity)
    {
        DragDelta = (_velocity * CamDamp) * 0.32f;
        // The move is applied only while the camera is inside the range, including exactly on an
        // edge. The two clamps below then pull any overshoot back to the edge, so the camera can
        // still leave an edge in either direction.
        if (CamTrans.position.x <= CamPanRange.max && CamTrans.position.x >= CamPanRange.min)
        {
            CamTrans.position -= DragDelta;
        }
        
        if (CamTrans.position.x > CamPanRange.max)
        {
            CamTrans.position = new Vector3(CamPanRange.max, CamTrans.position.y, CamTrans.position.z);
        }
        if (CamTrans.position.x < CamPanRange.min)
        {
            CamTrans.position = new Vector3(CamPanRange.min, CamTrans.position.y, CamTrans.position.z);
        }
    }
    #endregion

    #region Hero Stuff

    [Space]
    [Header("Hero Stuff")]
    public bool HeroFollowCam = true;
    public SKAnimController HeroSK;
    /// <summary>
    /// Walking speed in world units per second. Running doubles the step, and the crossfade call in
    /// UpdateHero also uses 0.8 times this value.
    /// </summary>
    public float HeroMoveSpeed = 10.0f;
    /// <summary>
    /// Horizontal gap between hero and camera above which the hero starts to walk toward the
    /// camera.
    /// </summary>
    public float HeroMaxDistance = 4.5f;
    /// <summary>
    /// Extra gap beyond HeroMaxDistance at which walking turns into running. With the defaults, the
    /// hero runs above 6.5 units.
    /// </summary>
    public float HeroMaxWalkDist = 2.0f;
    public bool IsHeroMoveFast { get; private set; }
    /// <summary>
    /// Scale captured from the scene hero in InitHero. HeroRevScale is the same scale with X
    /// negated, and swapping between the two turns the sprite around.
    /// </summary>
    private Vector3 HeroOriScale;
    private Vector3 HeroRevScale;

    /// <summary>
    /// Absolute horizontal distance between the hero and the camera in world space. It is the only
    /// input to the walk, run and idle choice.
    /// </summary>
    float CalDistance
	{
        get
		{
            var _localPos = HeroSK.transform.position;
            return Mathf.Abs((_localPos.x - CamTrans.position.x));
        }
	}

    void InitHero()
    {
        HeroSK = GameObject.Find("HeroSK").GetComponent<SKAnimController>();
        HeroOriScale = HeroSK.transform.localScale;
        // Mirrored copy used for facing the other way. Y and Z are kept as they are.
        HeroRevScale = new Vector3(HeroOriScale.x * -1, HeroOriScale.y, HeroOriScale.z);
    }
    /// <summary>
    /// With the defaults, a gap of 5 makes the hero walk at 10 units per second, a gap of 7 makes
    /// it run at an effective 20, and a gap of 4.5 or less switches it to Idle. Animation changes
    /// are sent only when the current name differs, so a looping animation is not restarted every
    /// frame.
    /// </summary>
    void UpdateHero()
    {
        if (!HeroFollowCam)
        {
            return;
        }

        // During a loop talk, once the camera has stopped and the hero is within range, following
        // is switched off so the hero stays put. EndStory turns it back on.
        if (IsLoopTalkEvent && !CamMoving && CalDistance <= HeroMaxDistance)
        {
            HeroFollowCam = false;
        }

        if (CalDistance > HeroMaxDistance)
        {
            // Anything more than HeroMaxDistance + HeroMaxWalkDist away counts as fast, so the
            // hero switches to the "Run" animation and a doubled step.
            HeroRunFast(CalDistance > (HeroMaxDistance + HeroMaxWalkDist) ? true : false);

            // Change to run animation
            string _animName = IsHeroMoveFast ? "Run" : "Walk";
            if (!HeroSK.SKAnim.AnimationName.Equals(_animName))
            {
                HeroSK.SetAnimCrossFade(_animName, true, HeroMoveSpeed * 0.8f, null);
            }

            // Hero move direction
            bool _isFaceRight = (HeroSK.transform.position.x > CamTrans.position.x) ? true : false;

            // Hero move
            var _moveDistance = new Vector3((HeroMoveSpeed * Time.deltaTime), 0, 0);
            // The hero always steps toward the camera: when the hero is to the right of the
            // camera, the step is negated. While running, the step is doubled. The sprite keeps
            // HeroOriScale when it faces left and uses HeroRevScale when it faces right.
            _moveDistance = !_isFaceRight ? _moveDistance : _moveDistance * -1;
            HeroSK.transform.position += !IsHeroMoveFast ? _moveDistance : _moveDistance * 2;

            // Hero change scale
            HeroSK.transform.localScale = !_isFaceRight? HeroOriScale : HeroRevScale;
        }
        else
        {
            // Inside the follow distance the hero idles, and the crossfade starts only if Idle is
            // not already playing.
            if (!HeroSK.SKAnim.AnimationName.Equals("Idle"))
            {
                HeroSK.SetAnimCrossFade("Idle", true, 1, null);
            }
        }
    }
    /// <summary>
    /// Public so that code elsewhere can force the walk or run choice. UpdateHero overwrites it
    /// again every frame while the hero is following the camera.
    /// </summary>
    public void HeroRunFast(bool _isFast)
    {
        IsHeroMoveFast = _isFast;
    }

    #endregion

    #region EventObjs Stuff
    // Variables
    /* quanoRex */
	[Serializable]
	public struct EventObj
	{
		/// <summary>
		/// A value-type bundle of a scene object, its clickable NGUI trigger and an optional name
		/// label. Copies of the struct share the same object references, so SetActive or
		/// UpdateTrigger on a copy still affects the real objects.
		/// </summary>
		public GameObject GameObject;
		public SKAnimController SKAnim;
        public UIEventTrigger InputTrigger;
        public GameObject NameLabel;

		/// <summary>
		/// Only the object and its SKAnimController are filled in here. Trigger and label start as
		/// null, and InitEventObjs assigns them afterwards.
		/// </summary>
		public EventObj(GameObject _obj)
		{
			GameObject = _obj;
            SKAnim = _obj.GetComponent<SKAnimController>();
            InputTrigger = null;
            NameLabel = null;
		}

        public Transform Transform
        {
            get
            {
                return GameObject.transform;
            }
        }
        public string Name
        {
            get
            {
                return GameObject.name;
            }
        }
        public bool IsActive
        {
            get
            {
                return GameObject.activeSelf;
            }
        }
        /// <summary>
        /// Shows or hides the object together with its trigger and label, skipping whichever of the
        /// two extras is not set.
        /// </summary>
        public void SetActive(bool _active)
        {
            GameObject.SetActive(_active);
            if (InputTrigger != null)
            {
                InputTrigger.gameObject.SetActive(_active);
            }
            if (NameLabel != null)
            {
                NameLabel.gameObject.SetActive(_active);
            }
        }
        /// <summary>
        /// Called every frame by UpdateEventObjs. It pins the trigger and label to the object's
        /// projected screen point, so clicks still hit the object while the camera pans.
        /// </summary>
        public void UpdateTrigger()
        {
            if (InputTrigger != null)
            {
                InputTrigger.transform.position = GeneralUtility.WorldToNGUIPoint(Transform);
            }
            if (NameLabel != null)
            {
                NameLabel.transform.position = GeneralUtility.WorldToNGUIPoint(Transform);
            }
        }
	}
	
    /// <summary>
    /// Workers in the hierarchy order returned by GetComponentsInChildren. A status value or
    /// precondition value n refers to element n - 1, so that order has to match the numbering used
    /// by the data.
    /// </summary>
    public List<EventObj> valvatecWorkers = new List<EventObj>();
	/// <summary>
	/// All clickable non-worker objects. OtherEObjsIdx maps each object's name to its position
	/// here; a repeated name keeps the index of the last object added.
	/// </summary>
	public List<EventObj> OtherEObjs = new List<EventObj>();
	public Dictionary<string, int> OtherEObjsIdx = new Dictionary<string, int>();

    /// <summary>
    /// 1 is the upper floor and 2 is the lower one. CheckFloor decides which floor a pose belongs
    /// to by whether its Y is above -1.
    /// </summary>
    public int CurFloor { get; private set; }

    // Methods
    public void InitEventObjs()
    {
        // Get parents
        valvatecWorkerInputParent = GameObject.Find("valvatecWorkerInputs").transform;
        // Each parent holds a disabled template child, named with a trailing underscore, that
        // CreateInputTrigger and CreateWorkerLabel clone.
        OtherInputParent = GameObject.Find("OtherInputs").transform;
        valvatecWorkerLabelParent = GameObject.Find("valvatecWorkerLabels").transform;
		AD_01 = GameObject.Find("AD_01").transform;

        // Get UITriggers tamplate
        valvatecWorkerInputPrefab = valvatecWorkerInputParent.Find("valvatecWorkerInput_").GetComponent<UIEventTrigger>();
        OtherInputPrefab = OtherInputParent.Find("OtherInput_").GetComponent<UIEventTrigger>();
        MrRunInputPrefab = OtherInputParent.Find("MrRunInput_").GetComponent<UIEventTrigger>();
        valvatecWorkerLabelPrefab = valvatecWorkerLabelParent.Find("valvatecWorkerLabel_").gameObject;
        // The templates themselves are hidden, so only their clones appear on screen.
        valvatecWorkerInputPrefab.gameObject.SetActive(false);
        OtherInputPrefab.gameObject.SetActive(false);
        MrRunInputPrefab.gameObject.SetActive(false);
        valvatecWorkerLabelPrefab.gameObject.SetActive(false);
		
		// Init dip screen
		this.DipScreenController = GameObject.Find("DipScreen").GetComponent<DipScreenController>();

        // Get all event objs
        var _valvatecWorkerParent = GameObject.Find("valvatecWorkers").transform;
        var _otherEObjParent = GameObject.Find("OtherEObjs").transform;
        valvatecWorkerParent = _valvatecWorkerParent;
        // GetComponentsInChildren also returns the parent itself and every nested descendant,
        // which is why the loops below filter by name.
        Transform[] _valvatecWorkerChildren = _valvatecWorkerParent.GetComponentsInChildren<Transform>();
        Transform[] _otherEObjChildren = _otherEObjParent.GetComponentsInChildren<Transform>();
        EventObj _tempEObj;
        for (int i = 0; i < _valvatecWorkerChildren.Length; ++i)
        {
            
            // Children whose names contain "valvatecWorker_" get a trigger, a name label and a
            // click handler, and are kept. Children named with "down_" are just hidden and not
            // stored anywhere.
            if (_valvatecWorkerChildren[i].name.Contains("valvatecWorker_"))
            {
                // valvatecWorker_xx
                _tempEObj = new EventObj(_valvatecWorkerChildren[i].gameObject);
                _tempEObj.InputTrigger = CreateInputTrigger(_tempEObj);
                _tempEObj.NameLabel = CreateWorkerLabel(_tempEObj);
                AssignMethod(_tempEObj);
                valvatecWorkers.Add(_tempEObj);
            }
            else if (_valvatecWorkerChildren[i].name.Contains("down_"))
            {
                // down_xx
                _tempEObj = new EventObj(_valvatecWorkerChildren[i].gameObject);
                _tempEObj.SetActive(false);
            }
        }

        for (int i = 0; i < _otherEObjChildren.Length; ++i)
        {
            
            // Every descendant except the parent itself becomes a clickable object with its own
            // trigger. The name-to-index map lets code such as SetEnvironment find a door by its
            // name.
            if (!_otherEObjChildren[i].name.Equals("OtherEObjs"))
            {
                // Other objs
                _tempEObj = new EventObj(_otherEObjChildren[i].gameObject);
                _tempEObj.InputTrigger = CreateInputTrigger(_tempEObj);
                AssignMethod(_tempEObj);
                OtherEObjs.Add(_tempEObj);
                OtherEObjsIdx[_otherEObjChildren[i].gameObject.name] = OtherEObjs.Count - 1;
            }
        }

		// AD_01
		if (AD_01)
		{
			// AD_01 lives outside OtherEObjs in the hierarchy, so it is added by hand.
			// CreateInputTrigger gives it the MrRun trigger template instead of the generic one.
			_tempEObj = new EventObj(AD_01.gameObject);
			_tempEObj.InputTrigger = CreateInputTrigger(_tempEObj);
			AssignMethod(_tempEObj);
			OtherEObjs.Add(_tempEObj);
			OtherEObjsIdx[AD_01.gameObject.name] = OtherEObjs.Count - 1;
		}

        SimpleObjParent = GameObject.Find("SimpleObjs").transform;
        // Hidden template for the walk-across animation. PickGBMGBG clones it into a pool.
        GBMGBGSKPrefab = SimpleObjParent.Find("GiBaiMaoGiBaiGo").GetComponent<SKAnimController>();
        GBMGBGSKPrefab.gameObject.SetActive(false);

        // Get event Data
        var _data = DataManager_Super.Instance.GetGameData<basebuhoEvent>();
		// The event table is split by id: main story events are below 309000 (excluding 0), and
		// loop events lie strictly between 309000 and 320000. PlayerSave's event index is used
		// directly as a position in MainEventData, so the table's order is the story order.
		MainEventData = _data.FindAll(x => x.id < 309000 && !x.id.Equals(0));
		LoopEventData = _data.FindAll(x => x.id > 309000 && x.id < 320000);

        // UI
        MainUIPanel = GameObject.Find("MainUI_Panel").GetComponent<UIPanel>();

        // TimeLine
        TimeLineWidget = MainUIPanel.transform.Find("TimeLineWidget").GetComponent<UIWidget>();
        TimeLineScroller = TimeLineWidget.GetComponentInChildren<UIScrollView>();
        TimeLineGrid = TimeLineWidget.GetComponentInChildren<UIGrid>();
        TimeNode = TimeLineGrid.transform.parent.Find("TimeNode").gameObject;
        // InitTimeNodes builds one node per main event, so it has to run after MainEventData is
        // filled above.
        InitTimeNodes();

        // Effect
        effectParents = GameObject.Find("Effect").transform;
        // Effects are stored by child name, and all start hidden. SwitchWorkerHint and
        // SetWorkerHint later look up the "BuhorHint" entry.
        for (int i = 0; i < effectParents.childCount; ++i)
        {
            effects[effectParents.GetChild(i).name] = effectParents.GetChild(i).gameObject;
            effects[effectParents.GetChild(i).name].SetActive(false);
        }
        // Runs only now, because SetWorkerHint needs both the effects dictionary and the worker
        // list.
        RefreshPrecondition();

        // Background
        BGParent = GameObject.Find("BGParent").transform;
        UpFloorRenderer = BGParent.Find("UpFloor").GetComponent<SpriteRenderer>();
        DownFloorRenderer = BGParent.Find("DownFloor").GetComponent<SpriteRenderer>();

		// Front floor
        FrontFloorTrans = GameObject.Find("FrontFloor").transform;
		FrontFloorBlocker = GameObject.Find("FrontFloor_Blocker").transform;

        // Called with no argument, so it takes the initial case: floor 1, camera at the origin and
        // hero at x -1.86.
        SetFloor();
    }
    /// <summary>
    /// Keeps every trigger and label on its object every frame. The timeline resize runs only
    /// between the scroll view's drag-start and stopped-moving callbacks.
    /// </summary>
    public void UpdateEventObjs()
    {
        for (int i = 0; i < valvatecWorkers.Count; ++i)
        {
            // Copying the struct into a local is enough, because UpdateTrigger only moves objects
            // that the copy references.
            var _tempObj = valvatecWorkers[i];
            _tempObj.UpdateTrigger();
        }
        for (int i = 0; i < OtherEObjs.Count; ++i)
        {
            OtherEObjs[i].UpdateTrigger();
        }

        if (TimeLineUpdating)
        {
            UpdateTimeLine();
        }
    }

	private Transform valvatecWorkerParent;
	private Transform SimpleObjParent;
	private Transform valvatecWorkerInputParent;
	private Transform OtherInputParent;
    private Transform valvatecWorkerLabelParent;
	private Transform AD_01;
    private UIEventTrigger valvatecWorkerInputPrefab;
    private UIEventTrigger OtherInputPrefab;
    private UIEventTrigger MrRunInputPrefab;
    private GameObject valvatecWorkerLabelPrefab;
    private SKAnimController GBMGBGSKPrefab;
    /// <summary>
    /// Clones of the walk-across template. A clone counts as free whenever its GameObject is
    /// inactive.
    /// </summary>
    private List<SKAnimController> GBMGBGSKPool = new List<SKAnimController>();
    /// <summary>
    /// The walk-across starts at x 15 and ShowGBMGBG tweens it to x -2. Only the X of the target is
    /// used.
    /// </summary>
    private Vector3 GBMGBGFront = new Vector3(15.0f, -0.6f, 0.0f);
    private Vector3 GBMGBGTo = new Vector3(-2.0f, -0.6f, 0.0f);

    /* Time line panel*/
    public static List<basebuhoEvent> MainEventData = new List<basebuhoEvent>();
    public static List<basebuhoEvent> LoopEventData = new List<basebuhoEvent>();
	
	/// <summary>
	/// Timeline nodes keyed by main event id, filled once by InitTimeNodes.
	/// </summary>
	public Dictionary<int, TimeNodeObj> TimeNodes = new Dictionary<int, TimeNodeObj>(new IntergerComparer());
    public UIPanel MainUIPanel;

    [Serializable]
    public struct TimeNodeObj
    {
        public GameObject GameObject;

        /// <summary>
        /// Position of this node's event within MainEventData. It is found by parsing the
        /// GameObject's name, so the name has to be the numeric event id; InitTimeNodes sets that
        /// name before calling the constructor.
        /// </summary>
        public int Index;

        public UISprite MainSprite;
        public UISprite LightInputSprite;
        public UIEventTrigger LightInputTrigger;
        public UILabel TimeLabel;
        public UILabel TitleLabel;
        /// <summary>
        /// Window of scroller X positions in which this node grows, 280 wide and centred on -140 ×
        /// Index. For Index 2, the window runs from -420 to -140.
        /// </summary>
        public RangeAttribute ResizeRange;
		
        public TimeNodeObj(GameObject _obj)
        {
            GameObject = _obj;
            // int.Parse throws on a name that is not numeric, and FindIndex returns -1 when the id
            // is not a main event, which would make the MainEventData lookups below fail.
            Index = MainEventData.FindIndex(x => x.id.Equals(int.Parse(_obj.name)));
            MainSprite = _obj.GetComponent<UISprite>();
            LightInputSprite = _obj.transform.Find("Light&Input").GetComponent<UISprite>();
            LightInputTrigger = LightInputSprite.GetComponent<UIEventTrigger>();
            TimeLabel = _obj.transform.Find("TimeLabel").GetComponent<UILabel>();
            TitleLabel = _obj.transform.Find("Title").GetComponent<UILabel>();
			
            // Collapsed look: width 64, gray time label at y -50, and fully transparent title.
            // UpdateTimeLine grows these values only while the scroller is inside ResizeRange.
            MainSprite.width = 64;
            TimeLabel.transform.localPosition = new Vector3(0, -50, 0);
            TimeLabel.color = new Color(0.45f, 0.45f, 0.45f);
            TitleLabel.color = new Color(1, 1, 1, 0f);
            TimeLabel.text = MainEventData[Index].time;
            TitleLabel.text = MainInfo.GetLang(MainEventData[Index].title);
            ResizeRange = new RangeAttribute(-140 + (Index * -140), 140 + (Index * -140));
        }

        public Transform Transform
        {
            get { return GameObject.transform; }
        }
        public float PosX
        {
            get { return GameObject.transform.localPosition.x; }
        }
        public string ID
        {
            get { return GameObject.name; }
        }

        public void AssignInputMethod(EventDelegate _delegate)
        {
            LightInputTrigger.onClick.Add(_delegate);
        }
        /// <summary>
        /// A lit node shows its overlay in opaque white, and an unlit one makes it fully
        /// transparent.
        /// </summary>
        public void RefreshNodeLight(bool _hasFlag)
        {
            LightInputSprite.color = _hasFlag ? Color.white : new Color(1, 1, 1, 0);
        }
    }
    /// <summary>
    /// Values that UpdateTimeLine restores when a node leaves its resize window.
    /// </summary>
    private Color _oriTimeNodeTitle = new Color(1, 1, 1, 0);
    private Vector3 _oriTimeNodeLabel = new Vector3(0, -1, 0);
    private UIWidget TimeLineWidget;
    private UIScrollView TimeLineScroller;
    private UIGrid TimeLineGrid;
    private GameObject TimeNode;
    /// <summary>
    /// True between the scroll view's drag start and its stop. While it is set, UpdateEventObjs
    /// recomputes node sizes every frame.
    /// </summary>
    private bool TimeLineUpdating;

	/* Effect */
	Dictionary<string, GameObject> effects = new Dictionary<string, GameObject>();
	Transform effectParents;
	/// <summary>
	/// From event index 19 on, the worker hint can only be hidden. A request to show it returns
	/// without doing anything.
	/// </summary>
	void SwitchWorkerHint(bool _active)
	{
        if (PlayerSave.Instance.GetbuhoEventIdx >= 19)
        {
            if (_active)
            {
                return;
            }
        }
		effects["BuhorHint"].SetActive(_active);
	}
	/// <summary>
	/// Shared position buffer. SetWorkerHint fills it and then copies it into the hint effect.
	/// </summary>
	Vector3 valvatecWorkerHintPos = Vector3.zero;

    /* Background */
    Transform BGParent;
    SpriteRenderer UpFloorRenderer;
    SpriteRenderer DownFloorRenderer;

    Transform FrontFloorTrans;
	Transform FrontFloorBlocker;
	/// <summary>
	/// Two-point stair paths for the hero. Going down uses the same points in reverse order.
	/// </summary>
	Vector3[] _heroGoUpStairs = new Vector3[] { new Vector3(14.5f, -7.6f), new Vector3(16.05f, -6f) };
	Vector3[] _heroGoDownStairs = new Vector3[] { new Vector3(16.05f, -6f), new Vector3(14.5f, -7.6f) };

	/// <summary>
	/// Works out a pose's floor from its Y: above -1 is floor 1, otherwise floor 2. When that
	/// differs from CurFloor, it starts a camera pan without waiting for the hero, records the new
	/// floor and returns true; otherwise it returns false. LatePanCam computes its targets from
	/// CurFloor, which is why it is started before CurFloor is updated.
	/// </summary>
	bool CheckFloor(int _pos, float _time = 0.5f)
	{
		int _floorIdx = (Poses[_pos].position.y > -1f) ? 1 : 2;
		bool _isDiff = (_floorIdx != CurFloor) ? true : false;

		if (_isDiff)
		{
			Timing.RunCoroutine(LatePanCam(_time, false));
			CurFloor = _floorIdx;
			return true;
		}
		return false;
	}

    /* Event objs setting*/
    public void valvatecEvent(string _objName)
    {
        // Clicks are ignored while a talk runs or while camera input is locked, for example during
        // floor changes and the ending.
        if (IsTalking || !CamDragEnabled)
        {
            return;
        }

        // Object names end in "_NN". For example, "Door_02" gives the name "Door" and index 2, and
        // "valvatecWorker_07" gives "valvatecWorker" and index 7.
        string _name = _objName.Substring(0, _objName.Length - 3);
        int _valvatecIdx = int.Parse(_objName.Substring(_objName.Length - 2));
		basebuhoEvent _event = new basebuhoEvent();
        basebuhoStory[] _story = new basebuhoStory[] { };

        // Main path: the click satisfies every precondition of the current main event, so that
        // event's story plays and progress moves forward. Otherwise the else branch handles the
        // click as a free interaction.
        if (CheckPreconditions(_name, _valvatecIdx))
        {
            // The current main event is read before the index is advanced. An id of 0 stops here
            // without recording a flag.
            _event = MainEventData[PlayerSave.Instance.GetbuhoEventIdx];
            if (_event.id.Equals(0))
            {
                return;
            }
            _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(_event.story_id).ToArray();
            // Progress is advanced before the talk starts, so RefreshPrecondition and the
            // achievement call already see the next event. The worker layout is saved only when
            // the event carries a real status.
            PlayerSave.Instance.AddbuhoEventIdx();
            if (ContinueEventObjSetting(_event.status_flag))
            {
                PlayerSave.Instance.SetbuhoStatus(_event.status_flag);
            }
            // Loads the preconditions of the next main event and hides the hint until the talk
            // ends; RefreshEventState shows it again.
            RefreshPrecondition();
            SwitchWorkerHint(false);
            TimeNodes[_event.id].RefreshNodeLight(true);

            // Send achievement complate
            AchievementManager.instance.SendAchievement(E_GameCenterAchievement.StudioEvent, PlayerSave.Instance.GetbuhoEventIdx);

            // Set Features
            if (_name == "Door")
            {
                // For Door_02, the prepare callback switches floors toward the story's first
                // camera pose while the screen is black, and completion then applies the worker
                // layout. For Door_01, completion calls SceneryChange, which loads another scene.
                if (_valvatecIdx == 2)
                {
                    StartTalk(_story, () =>
                    {
                        CheckFloor(enterCamPos, 0.5f);
                    }, () =>
                    {
                        SetEventObjs(_event.status_flag, false);
                        RefreshEventState(true);
                    });
                }
                else if (_valvatecIdx == 1)
                {
                    StartTalk(_story,
                    null,
                    () =>
                    {
                        SceneryChange(_valvatecIdx);
                    });
                }
            }
            else
            {
                // Every other main event plays its story and applies the event's worker layout and
                // timeline state when the talk ends.
                StartTalk(_story,
                    null,
                    () =>
                    {
                        SetEventObjs(_event.status_flag, false);
                        RefreshEventState(true);
                    });
            }
        }
        else
        {
            switch (_name)
            {
                case "valvatecWorker":
                    // A worker clicked outside the main path plays a short loop talk chosen by
                    // MainInfo for that worker index. An id of 0 means no talk is available.
                    _event = MainInfo.Instance.GetbuhorLoopTalkEvent(_valvatecIdx);
                    if (_event.id.Equals(0))
                    {
                        return;
                    }
                    _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(_event.story_id).ToArray();
                    IsLoopTalkEvent = true;
                    StartTalk(_story);
                    break;

                case "Door":
                    // Door_01 plays the short story of event 309014 before leaving the scene,
                    // except at event index 19, where it changes scenery straight away.
                    if (_valvatecIdx == 1 && PlayerSave.Instance.GetbuhoEventIdx != 19)
                    {
                        _event = DataManager_Super.Instance.GetGameDataByID<basebuhoEvent>(309014);
                        _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(_event.story_id).ToArray();
                        IsLoopTalkEvent = true;
                        StartTalk(_story,
                        null,
                        () =>
                        {
                            SceneryChange(_valvatecIdx);
                        });
                        break;
                    }

                    // Door_02 and Door_03 switch floors, and Door_01 at index 19 changes the scene
                    // directly.
                    SceneryChange(_valvatecIdx);
                    break;

                case "Computer":
                    // The computer plays story group 319013 until the ending can be reviewed.
                    // After that, it plays group 319014 and then starts ReviewEnding.
                    if (!CanReviewEnding)
                    {
                        _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(319013).ToArray();
                        IsLoopTalkEvent = true;
                        StartTalk(_story);
                    }
                    else
                    {
                        _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(319014).ToArray();
                        IsLoopTalkEvent = true;
                        StartTalk(_story, () => { }, 
                        () =>
                        {
                            ReviewEnding();
                        });
                    }
                    break;
            }
        }

        // Records a flag with value 1 for whichever event this click resolved. Paths that return
        // early record nothing.
        PlayerSave.Instance.AddbuhoFlag(_event.id, 1);
    }

    /// <summary>
    /// Replays a main event's story from its timeline node. Progress, status and preconditions are
    /// left untouched, and a flag with value 0 is recorded.
    /// </summary>
    public void valvatecEventReview(int _idx)
    {
        if (IsTalking || !CamDragEnabled)
        {
            return;
        }
        // A negative index, which is what a node would carry if its id were not found in
        // MainEventData, is ignored.
        if (_idx < 0)
        {
            return;
        }

        basebuhoStory[] _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(MainEventData[_idx].story_id).ToArray();
        SwitchWorkerHint(false);
        StartTalk(_story,
            () =>
            {
                CheckFloor(enterCamPos, 0.5f);
            }, 
            () =>
            {
                RefreshEventState(true);
            });

        PlayerSave.Instance.AddbuhoFlag(MainEventData[_idx].id, 0);
    }

    /// <summary>
    /// Case 0 is the initial placement. Case 1 walks the hero up the stairs path and case 2 walks
    /// it down. Both cases hide the worker labels during the 1.2-second path and, when it
    /// completes, turn camera input, hero following and the labels back on.
    /// </summary>
    void SetFloor(int aFloor = 0)
    {
        if (aFloor == 0)
	    {
		    CurFloor = 1;
            CamTrans.localPosition = new Vector3(0f, 0f, -10f);
            HeroSK.transform.localPosition = new Vector3(-1.86f, -0.6f, 0);
	    }
	    else if (aFloor == 1)
	    {
		    CurFloor = 1;
            valvatecWorkerLabelParent.gameObject.SetActive(false);
		    HeroSK.SetAnimCrossFade("Walk", true, 1.5f, null);
            // Linear CatmullRom path through the two stair points. On completion the hero is
            // snapped to x 15.5 on the upper floor, facing the mirrored way.
            HeroSK.transform.DOPath(_heroGoUpStairs, 1.2f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.Linear).OnComplete(() =>
		    {
                HeroSK.transform.localScale = HeroRevScale;
                HeroSK.transform.localPosition = new Vector3(15.5f, -0.6f, 0f);
                CamDragEnabled = true;
                HeroFollowCam = true;
                valvatecWorkerLabelParent.gameObject.SetActive(true);
		    });
	    }
	    else if (aFloor == 2)
	    {
		    CurFloor = 2;
            valvatecWorkerLabelParent.gameObject.SetActive(false);
            HeroSK.transform.localScale = HeroRevScale;
            HeroSK.transform.localPosition = new Vector3(16.05f, -6.0f, 0f);
		    HeroSK.SetAnimCrossFade("Walk", true, 1.5f, null);
            HeroSK.transform.DOPath(_heroGoDownStairs, 1.2f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.Linear).OnComplete(() =>
		    {
                CamDragEnabled = true;
                HeroFollowCam = true;
                valvatecWorkerLabelParent.gameObject.SetActive(true);
		    });
	    }
    }
	/// <summary>
	/// Runs the hero to the stairs (x 15.5 on floor 1, x 14.5 on floor 2) at 2.5 units per second,
	/// then calls SetFloor for the other floor. For example, a hero at x 5.5 on floor 1 runs for
	/// (15.5 - 5.5) / 2.5 = 4 seconds. The camera pan starts in parallel and waits until the hero
	/// reaches x 13.77.
	/// </summary>
	private void SetFloorFormEditor()
	{
		if (!CamDragEnabled)
		{
			return;
		}

		float _endPosX = (CurFloor.Equals(1)) ? 15.5f : 14.5f;
		float _camPosY = (CurFloor.Equals(1)) ? -6.95f : 0f;
		float _frontFloorY = (CurFloor.Equals(1)) ? 1100f : -620f;
		
		Timing.RunCoroutine(LatePanCam(2f, true));

		var _heroTransPos = HeroSK.transform.localPosition;
		// A hero already at or past the stairs switches floors at once, without the run.
		if (_heroTransPos.x >= _endPosX)
		{
			if(CurFloor == 1)
			{
				SetFloor(2);
			}
			else if (CurFloor == 2)
			{
				SetFloor(1);
			}
			return;
		}
		
		// Input and following stay off until SetFloor's path tween completes.
		CamDragEnabled = false;
		HeroFollowCam = false;

		HeroSK.SetAnimCrossFade("Run", true, 1f, null);
		HeroSK.transform.localScale = HeroOriScale;
		// The duration equals distance divided by 2.5, so the run speed stays constant whatever
		// the start position.
		HeroSK.transform.DOLocalMoveX(_endPosX, (_endPosX - HeroSK.transform.localPosition.x) / 2.5f).SetEase(Ease.Linear).OnComplete(() =>
		{
			if (CurFloor == 1)
			{
				SetFloor(2);
			}
			else if (CurFloor == 2)
			{
				SetFloor(1);
			}
		});
	}

    /// <summary>
    /// Pans the camera, the front floor and its blocker to the other floor over _time with a sine
    /// ease. Leaving floor 1 sends the camera to y -6.95, the front floor to 5.0 and the blocker to
    /// 1100; leaving floor 2 sends them to 0, -4.78 and -620. When waitForHero is set, it first
    /// polls every 0.2 seconds until the hero reaches x 13.77.
    /// </summary>
    IEnumerator<float> LatePanCam(float _time = 2f, bool waitForHero = true)
    {
		var _camPosY = (CurFloor.Equals(1)) ? -6.95f : 0f;
		var _frontFloorY = (CurFloor.Equals(1)) ? 5.0f : -4.78f;
		var _frontFloorBlockerY = (CurFloor.Equals(1)) ? 1100f : -620f;

		if (waitForHero)
		{
			while (HeroSK.transform.localPosition.x < 13.77f)
			{
				yield return Timing.WaitForSeconds(0.2f);
			}
		}

		CamTrans.DOLocalMoveY(_camPosY, _time).SetEase(Ease.InOutSine);
		FrontFloorTrans.DOLocalMoveY(_frontFloorY, _time).SetEase(Ease.InOutSine);
		FrontFloorBlocker.DOLocalMoveY(_frontFloorBlockerY, _time).SetEase(Ease.InOutSine);
	}

    /* Sprites List */
    List<int> _performingIdx = new List<int>();
    
    // Methods
    void InitTimeNodes()
    {
        // The grid is expected to hold at least one child per main event after this call, because
        // the loop indexes its child list by event position.
        GeneralUtility.PrepareGridChildren(MainEventData.Count, TimeLineGrid, TimeNode);
        List<Transform> _children = TimeLineGrid.GetChildList();
        GameObject _node = null;
        for (int i = 0; i < MainEventData.Count; ++i)
        {
            int _id = MainEventData[i].id;
            _node = _children[i].gameObject;
            // Each node is named after its event id so the TimeNodeObj constructor can find its
            // index. It is then moved out of the grid to the grid's parent.
            _node.name = _id.ToString();
            _node.transform.parent = TimeLineGrid.transform.parent;
            TimeNodes.Add(_id, new TimeNodeObj(_node));
            // _id is declared inside the loop body, so each click handler captures its own event
            // id and replays that node's event through valvatecEventReview.
            TimeNodes[_id].AssignInputMethod(new EventDelegate(() =>
            {
                valvatecEventReview(TimeNodes[_id].Index);
            }));
            TimeNodes[_id].RefreshNodeLight(false);
            // The last node hides its "Stick" child. The template node is hidden once all clones
            // exist.
            if (i.Equals(MainEventData.Count - 1))
            {
                TimeNodes[_id].Transform.Find("Stick").gameObject.SetActive(false);
            }
        }
        TimeNode.SetActive(false);
        // These callbacks switch the per-frame resize in UpdateEventObjs on and off.
        TimeLineScroller.onDragStarted = OnTimeLineDrag;
        TimeLineScroller.onStoppedMoving = OnTimeLineStop;
    }
    void OnTimeLineDrag()
    {
        TimeLineUpdating = true;
    }
    void OnTimeLineStop()
    {
        TimeLineUpdating = false;
    }
    /// <summary>
    /// A node whose window contains the scroller's X grows linearly toward the window centre and
    /// shrinks again after it. For example, for Index 1 (window -280 to 0) and scroller x -140, the
    /// width is 64 + 140 × 0.257 ≈ 99, the time label sits at y -50 + 140 × 0.35 = -1, and the
    /// title alpha is 140 / 140 = 1. At either edge of the window, the values are back to 64, -50
    /// and 0.
    /// </summary>
    void UpdateTimeLine()
    {
        for (int i = 0; i < MainEventData.Count; ++i)
        {
            if (TimeLineScroller.transform.localPosition.x >= TimeNodes[MainEventData[i].id].ResizeRange.min
                && TimeLineScroller.transform.localPosition.x <= TimeNodes[MainEventData[i].id].ResizeRange.max)
            {
                TimeNodes[MainEventData[i].id].MainSprite.width
                    = (TimeLineScroller.transform.localPosition.x > TimeNodes[MainEventData[i].id].ResizeRange.max - 140f) ?
                      (int)(64 + ((TimeLineScroller.transform.localPosition.x - TimeNodes[MainEventData[i].id].ResizeRange.max) * -0.257f))
                    : (int)(64 + ((TimeLineScroller.transform.localPosition.x - TimeNodes[MainEventData[i].id].ResizeRange.min) * 0.257f));
	
	            TimeNodes[MainEventData[i].id].TimeLabel.transform.localPosition
                    = new Vector3(0,
                    (float)((TimeLineScroller.transform.localPosition.x > TimeNodes[MainEventData[i].id].ResizeRange.max - 140f) ?
                      (int)(-50 + ((TimeLineScroller.transform.localPosition.x - TimeNodes[MainEventData[i].id].ResizeRange.max) * -0.35f))
                    : (int)(-50 + ((TimeLineScroller.transform.localPosition.x - TimeNodes[MainEventData[i].id].ResizeRange.min) * 0.35f))));
	
	            TimeNodes[MainEventData[i].id].TitleLabel.color
                    = new Color(1f, 1f, 1f, (TimeLineScroller.transform.localPosition.x > TimeNodes[MainEventData[i].id].ResizeRange.max - 140f) ?
                      (TimeLineScroller.transform.localPosition.x - TimeNodes[MainEventData[i].id].ResizeRange.max) / -140f
                    : (TimeLineScroller.transform.localPosition.x - TimeNodes[MainEventData[i].id].ResizeRange.min) / 140f);
                continue;
            }

            // A node outside its window is pushed back to the collapsed width and a transparent
            // title.
            if (TimeNodes[MainEventData[i].id].MainSprite.width > 64)
            {
                TimeNodes[MainEventData[i].id].MainSprite.width = 64;
            }
            if (TimeNodes[MainEventData[i].id].TimeLabel.transform.localPosition.Equals(_oriTimeNodeLabel))
            {
                TimeNodes[MainEventData[i].id].TimeLabel.transform.localPosition = _oriTimeNodeLabel;
            }
            if (TimeNodes[MainEventData[i].id].TitleLabel.color.a < 1)
            {
                TimeNodes[MainEventData[i].id].TitleLabel.color = _oriTimeNodeTitle;
            }
        }
    }
    /// <summary>
    /// Jumps the scroller so that the current event's node sits in the centre. For example, at
    /// event index 3 the scroller moves to x -420 and the clip offset to x 420. UICenterOnChild is
    /// switched off during the jump and on again afterwards.
    /// </summary>
    void UpdateScrollPos()
    {
        TimeLineScroller.GetComponent<UICenterOnChild>().enabled = false;
        TimeLineScroller.transform.localPosition = new Vector3((PlayerSave.Instance.GetbuhoEventIdx) * -140, -479);
        TimeLineScroller.GetComponent<UIPanel>().clipOffset = new Vector2((PlayerSave.Instance.GetbuhoEventIdx) * 140, 55);
        TimeLineScroller.GetComponent<UICenterOnChild>().enabled = true;
    }
    /// <summary>
    /// Picks the trigger template by object name (worker, AD_01 or generic), clones it under the
    /// matching parent, and names the clone "&lt;object&gt;_Input".
    /// </summary>
    UIEventTrigger CreateInputTrigger(EventObj _obj)
    {
        GameObject _obj2 = null;
        if (_obj.Name.Contains("valvatecWorker_"))
        {
            _obj2 = NGUITools.AddChild(valvatecWorkerInputParent.gameObject, valvatecWorkerInputPrefab.gameObject);
        }
		else if (_obj.Name.Contains("AD_01"))
		{
			_obj2 = NGUITools.AddChild(OtherInputParent.gameObject, MrRunInputPrefab.gameObject);
		}
        else
        {
            _obj2 = NGUITools.AddChild(OtherInputParent.gameObject, OtherInputPrefab.gameObject);
        }
        _obj2.SetActive(true);
        _obj2.name = string.Format("{0}_Input", _obj.Name);
        return _obj2.GetComponent<UIEventTrigger>();
    }
    /// <summary>
    /// Reads the worker's number from the last two characters of its name. Worker 10 gets no label
    /// and returns null, which SetActive and UpdateTrigger accept. The language key is "valvatec_"
    /// followed by 100100 plus the index, so worker 3 uses "valvatec_100103".
    /// </summary>
    GameObject CreateWorkerLabel(EventObj _obj)
    {
        int _idx = int.Parse(_obj.Name.Substring(_obj.Name.Length - 2));
        if (_idx == 10)
        {
            return null;
        }
        var _labelObj = NGUITools.AddChild(valvatecWorkerLabelParent.gameObject, valvatecWorkerLabelPrefab);
        _labelObj.SetActive(true);
        _labelObj.name = string.Format("{0}_Label", _obj.Name);
        _labelObj.GetComponentInChildren<UILabel>().text = MainInfo.GetLang("valvatec_" + (100100 + _idx).ToString());
        _labelObj.transform.GetChild(0).localPosition = new Vector3(0, MainInfo.Instance.NameLabelHeight(_idx), 0);
        return _labelObj;
    }
    void AssignMethod(EventObj _obj)
    {
        if (_obj.Name.Contains("valvatecWorker_"))
        {
            // The lambda captures the struct copy, so the click passes the object's name as it was
            // when the trigger was created.
            _obj.InputTrigger.onClick.Add(new EventDelegate(() => valvatecEvent(_obj.Name)));
        }
        else
        {
            EventDelegate _method = null;
            // Doors and the computer go through valvatecEvent just like workers. Mini-game objects
            // open the mini-games in reverse numbering, the walk-across input spawns a walker, and
            // the AD_* objects open external pages in the browser.
            switch (_obj.Name)
            {
                case "Decoration_01":
                    break;
                case "Decoration_02":
                    break;
                case "MiniGame_01":
                    _method = new EventDelegate(StartMiniGame01);
                    break;
                case "MiniGame_02":
                    _method = new EventDelegate(StartMiniGame02);
                    break;
                case "MiniGame_03":
                    _method = new EventDelegate(StartMiniGame03);
                    break;
                case "MiniGame_04":
                    _method = new EventDelegate(StartMiniGame04);
                    break;
                case "MiniGame_05":
                    _method = new EventDelegate(StartMiniGame05);
                    break;
                case "Door_01":
                    _method = new EventDelegate(() => valvatecEvent(_obj.Name));
                    break;
                case "Door_02":
                    _method = new EventDelegate(() => valvatecEvent(_obj.Name));
                    break;
                case "Door_03":
                    _method = new EventDelegate(() => valvatecEvent(_obj.Name));
                    break;
                case "Computer_01":
                    _method = new EventDelegate(() => valvatecEvent(_obj.Name));
                    break;
                case "GBMGBGInput":
                    _method = new EventDelegate(ShowGBMGBG);
                    break;
                case "AD_01":
                    _method = new EventDelegate(() => { Application.OpenURL("https://partner-01.example/"); });
                    break;
                case "AD_02":
                    _method = new EventDelegate(() => { Application.OpenURL("https://partner-02.example/"); });
                    break;
                case "AD_03":
                    _method = new EventDelegate(() => { Application.OpenURL("https://partner-03.example/"); });
                    break;
				case "AD_04":
					_method = new EventDelegate(() => { Application.OpenURL("https://partner-04.example/"); });
					break;
				case "AD_05":
					_method = new EventDelegate(() => { Application.OpenURL("https://partner-05.example/"); });
					break;
                case "AD_06":
					_method = new EventDelegate(() => { Application.OpenURL("https://partner-06.example/"); });
					break;
                case "AD_07":
					_method = new EventDelegate(() => { Application.OpenURL("https://partner-07.example/"); });
					break;
            }
            _obj.InputTrigger.onClick.Add(_method);
        }
    }
    /// <summary>
    /// MiniGame_01 opens MiniGame05, and the other four follow the same reversed mapping.
    /// </summary>
    public void StartMiniGame01()
    {
        MiniGame05.Instance.Appear();
    }
    public void StartMiniGame02()
    {
        MiniGame04.Instance.Appear();
    }
    public void StartMiniGame03()
    {
        MiniGame03.Instance.Appear();
    }
    public void StartMiniGame04()
    {
        MiniGame02.Instance.Appear();
    }
    public void StartMiniGame05()
    {
        MiniGame01.Instance.Appear();
    }
    /// <summary>
    /// Takes a free or new clone, starts it at x 15 and tweens it linearly to x -2 over 3 seconds.
    /// Hiding it at the end returns it to the pool.
    /// </summary>
    public void ShowGBMGBG()
    {
        var _skObj = PickGBMGBG;
        _skObj.transform.localPosition = GBMGBGFront;
        _skObj.gameObject.SetActive(true);
        _skObj.transform.DOLocalMoveX(GBMGBGTo.x, 3.0f).SetEase(Ease.Linear).OnComplete(() =>
        {
            _skObj.gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// Returns the first inactive clone. When all clones are busy, for example after rapid clicks,
    /// it instantiates a new one under SimpleObjParent, so the pool only grows.
    /// </summary>
    SKAnimController PickGBMGBG
    {
        get
        {
            int i;
            if (GBMGBGSKPool.Count > 0)
            {
                for (i = 0; i < GBMGBGSKPool.Count; ++i)
                {
                    if (!GBMGBGSKPool[i].gameObject.activeSelf)
                    {
                        return GBMGBGSKPool[i];
                    }
                }
            }
            var _sk = GameObject.Instantiate(GBMGBGSKPrefab, GBMGBGFront, Quaternion.identity);
            _sk.transform.parent = SimpleObjParent;
            GBMGBGSKPool.Add(_sk);
            return GBMGBGSKPool[GBMGBGSKPool.Count - 1];
        }
    }
    /// <summary>
    /// With _isInit set, every worker is hidden first, even when the status is empty. Otherwise
    /// workers are hidden only when a real status follows. Each listed worker is then shown and the
    /// status saved; for example, status {2, 5} shows valvatecWorkers[1] and valvatecWorkers[4].
    /// </summary>
    void SetEventObjs(int[] _status, bool _isInit)
    {
        if (_isInit || (!_isInit && ContinueEventObjSetting(_status)))
        {
            for (int i = 0; i < valvatecWorkers.Count; ++i)
            {
                var _tempObj = valvatecWorkers[i];
                _tempObj.SetActive(false);
            }
        }
        if (!ContinueEventObjSetting(_status))
        {
            return;
        }
        for (int i = 0; i < _status.Length; ++i)
        {
            // Status values are 1-based; value 1 shows valvatecWorkers[0].
            valvatecWorkers[_status[i] - 1].SetActive(true);
        }
        PlayerSave.Instance.SetbuhoStatus(_status);
    }
    /// <summary>
    /// A null array, or a single 0, means the event leaves the worker layout unchanged.
    /// </summary>
    bool ContinueEventObjSetting(int[] _status)
    {
        return (_status != null && !(_status.Length.Equals(1) && _status[0].Equals(0)));
    }
    /// <summary>
    /// From event index 19 on, activating only refreshes node sizes; the hint stays hidden and the
    /// timeline is not recentred. Below 19, the hint follows _active, and activation also recentres
    /// the timeline.
    /// </summary>
    void RefreshEventState(bool _active)
    {
        if (PlayerSave.Instance.GetbuhoEventIdx >= 19)
        {
            if (_active)
            {
                UpdateTimeLine();
                return;
            }
        }

        SwitchWorkerHint(_active);
        
        if (_active)
        {
            UpdateScrollPos();
            UpdateTimeLine();
        }
    }
    /// <summary>
    /// At event index 0 (first entry) and index 11 (restart), the opening is fired automatically as
    /// a click on worker 01. isOpeningEvent lets CheckPreconditions accept that simulated click. At
    /// index 19 with storyRound below 4, the ending begins instead.
    /// </summary>
    void EnterEventCheck()
    {
        if (PlayerSave.Instance.GetbuhoEventIdx.Equals(0))
        {
            // First enter
            isOpeningEvent = true;
            valvatecEvent("valvatecWorker_01");
        }
        else if (PlayerSave.Instance.GetbuhoEventIdx.Equals(11))
        {
            // After restart
            isOpeningEvent = true;
            valvatecEvent("valvatecWorker_01");
        }
        else if (PlayerSave.Instance.GetbuhoEventIdx.Equals(19) && PlayerSave.Instance.Info.storyRound < 4)
        {
            EndingEvent();
        }
    }

    /* Events Check */
    [HideInInspector]
    basebuhoPrecondition[] _preconditions;
    /// <summary>
    /// An empty precondition list never matches, so clicks fall through to the free path. At event
    /// index 0 or 11, only the automatic opening can match, and at any other index the opening flag
    /// is cleared. Entries with id 0 are skipped, and every other entry has to pass.
    /// </summary>
    bool CheckPreconditions(string _name, int _idx)
    {
        if (_preconditions.Length == 0)
        {
            return false;
        }

        if (PlayerSave.Instance.GetbuhoEventIdx.Equals(0) ||
            PlayerSave.Instance.GetbuhoEventIdx.Equals(11))
        {
            if (!isOpeningEvent)
            {
                return false;
            }
        }
        else
        {
            isOpeningEvent = false;
        }

        for (int i = 0; i < _preconditions.Length; ++i)
        {
            if (_preconditions[i].id.Equals(0))
            {
                continue;
            }
            if (!CheckPrecondition(_preconditions[i], _name, _idx))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// CharacterIdx matches the clicked worker's number. EventFlag requires that a flag with the
    /// given value has already been recorded. DoorIdx stores a zero-based door number, so value 1
    /// matches Door_02. Computer matches any computer click.
    /// </summary>
    bool CheckPrecondition(basebuhoPrecondition _precond, string _name, int _idx)
    {
        switch ((E_valvatecEventPrecondition)_precond.kind)
        {
            case E_valvatecEventPrecondition.CharacterIdx:
                return _idx.Equals(_precond.value) && _name.Equals("valvatecWorker");
            case E_valvatecEventPrecondition.EventFlag:
                return PlayerSave.Instance.GetbuhoFlagIdx(_precond.value) >= 0;
            case E_valvatecEventPrecondition.DoorIdx:
                return _idx.Equals(_precond.value + 1) && _name.Equals("Door");
            case E_valvatecEventPrecondition.Computer:
                return _name.Equals("Computer");
            default:
                return false;
        }
    }
    /// <summary>
    /// Sizes the array from the current main event's precondition list. Once the index is past the
    /// last main event, the list indexer throws ArgumentOutOfRangeException and the array is left
    /// empty, so no click can match the main path.
    /// </summary>
    void RefreshPrecondition()
    {
        try
        {
            _preconditions = new basebuhoPrecondition[MainEventData[PlayerSave.Instance.GetbuhoEventIdx].precondition.Length];
        }
        catch (Exception _e)
        {
            if (_e is ArgumentOutOfRangeException)
            {
                _preconditions = new basebuhoPrecondition[0];
            }
        }
        for (int i = 0; i < _preconditions.Length; ++i)
        {
            _preconditions[i] = DataManager_Super.Instance.GetGameDataByID<basebuhoPrecondition>(
                MainEventData[PlayerSave.Instance.GetbuhoEventIdx].precondition[i]);
            // Each precondition moves the hint, so the last one that sets a position decides where
            // the hint ends up.
            SetWorkerHint(_preconditions[i]);
        }
    }
    /// <summary>
    /// Doors 2 and 3 switch floors within the scene. Door 1 loads another scene: this scene again,
    /// with isReady cleared first, when storyRound is 3 or more at event index 11; otherwise the
    /// Battle scene.
    /// </summary>
    void SceneryChange(int _idx)
    {
        if (_idx == 2 || _idx == 3)
        {
            SetFloorFormEditor();
        }
        else
        {
			if(PlayerSave.Instance.Info.storyRound >= 3 && PlayerSave.Instance.GetbuhoEventIdx.Equals(11))
			{
			    GameObject.Find("SceneLoading").GetComponent<SceneLoading>().SetBorder(true, true);
				isReady = false;
				MainManager.Instance.ChangeScene(E_Scene.quanoRex);
			}
			else
			{
			    GameObject.Find("SceneLoading").GetComponent<SceneLoading>().SetBorder(true, true);
			    MainManager.Instance.ChangeScene(E_Scene.Battle);
			}
        }
    }
    /// <summary>
    /// CharacterIdx puts the hint above worker value - 1, at a height MainInfo gives for that
    /// worker, and value 0 hides it. DoorIdx 0 and 1 use the left door (x -1.98) and the right door
    /// (x 15.0). Computer uses x 2.82, y -5.6. Any other kind hides the hint and returns without
    /// moving it.
    /// </summary>
    void SetWorkerHint(basebuhoPrecondition _precond)
    {
        switch ((E_valvatecEventPrecondition)_precond.kind)
        {
            case E_valvatecEventPrecondition.CharacterIdx:
                if (_precond.value != 0)
                {
                    float _posX = valvatecWorkers[_precond.value - 1].GameObject.transform.position.x;
                    float _posY = MainInfo.Instance.GetBuhorHintHeight(_precond.value);
                    valvatecWorkerHintPos.Set(_posX, _posY, 0);
                    break;
                }
                SwitchWorkerHint(false);
                return;
            case E_valvatecEventPrecondition.DoorIdx:
                switch (_precond.value)
                {
                    case 0:
                        valvatecWorkerHintPos.Set(-1.98f, 0.85f, 0);
                        break;
                    case 1:
                        valvatecWorkerHintPos.Set(15.00f, 0.85f, 0);
                        break;
                }
                break;
            case E_valvatecEventPrecondition.Computer:
                valvatecWorkerHintPos.Set(2.82f, -5.6f, 0);
                break;
            default:
                SwitchWorkerHint(false);
                return;
        }
        effects["BuhorHint"].transform.position = valvatecWorkerHintPos;
    }

	/* Perform Methods */
	private void EndingEvent()
	{
		// While the ending can be reviewed, ReviewEnding drives the performances itself, so this
		// chain does nothing.
		if (CanReviewEnding)
		{
			return;
		}

		// curEnding starts at -1, so the first call runs startPerform[0] and the next runs
		// startPerform[1]. Each performance ends by calling back here. When PlayerSave reports no
		// ending for the next number, curEnding resets to -1 and the credits play through to their
		// end.
		curEnding += 1;
		if (PlayerSave.Instance.GetEnding(curEnding))
		{
			startPerform[curEnding].Invoke();
		}
		else
		{
			curEnding = -1;
			// starts to ed
			creditPlayer.StartToEnd();
		}
	}

    /* Talk Scene Functions */
    // Variables
    [Header("Event & Scenery Obj Stuff")]
    [Space]
    public bool IsLoopTalkEvent;
    public DipScreenController DipScreenController;
    /// <summary>
    /// Set only by EnterEventCheck for the automatic opening at index 0 or 11. CheckPreconditions
    /// clears it at any other index.
    /// </summary>
    private bool isOpeningEvent;

    // Methods
    public void InitTalk()
    {
        // The talk UI lives under Talk_Panel. Its full-screen TalkInput stays hidden until a talk
        // starts.
        TalkPanel = GameObject.Find("Talk_Panel").transform;
        BubbleWidget = TalkPanel.Find("BubbleWidget").GetComponent<UIWidget>();
        BubbleTween = BubbleWidget.GetComponent<TweenScale>();
        BubbleContent = BubbleWidget.GetComponentInChildren<UILabel>();
        TalkInput = TalkPanel.Find("TalkInput").GetComponent<UIEventTrigger>();
        TalkInput.gameObject.SetActive(false);
        // The voice-over label lives under the dip screen's blocker, so narration is drawn over
        // the black screen.
        VoiceOverObject = DipScreenController.transform.Find("Blocker").GetComponentInChildren<UILabel>();
		VoiceOverObject.text = string.Empty;
        AnimPool = GameObject.Find("AnimTalkPool").transform;

        Transform _posesParent = GameObject.Find("Positions").transform;
        // Poses[i] is the child named "Pos_i", so story camera indices, script points and talk
        // indices of 100 and above address scene positions by number.
        Poses = new Transform[_posesParent.childCount];
        for (int i = 0; i < Poses.Length; ++i)
        {
            Poses[i] = _posesParent.Find(string.Format("Pos_{0}", i));
        }

        // Bloom effect on the camera, used only by LenaRevivePerformance.
        bloom = CamTrans.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
    }
    /// <summary>
    /// While a talk runs, the bubble is moved every frame to the projected screen point of whatever
    /// it is attached to.
    /// </summary>
    void UpdateTalkObjs()
    {
        if (!IsTalking)
        {
            return;
        }
        if (_bubbleTarget)
        {
            BubbleWidget.transform.position = GeneralUtility.WorldToNGUIPoint(_bubbleTarget);
        }
    }
    /// <summary>
    /// Resets the step counter, keeps the callbacks, and remembers the first story line's camera
    /// pose for EndStory; the stories array therefore must not be empty. Loop talks start at once.
    /// Any other talk dips to black for 2 seconds first, and _dipWaiting blocks taps until the
    /// first performed step releases the hold.
    /// </summary>
    public void StartTalk(basebuhoStory[] _stories, Action _onPrepare = null, Action _onComplete = null)
    {
        CurStep = -1;
        CurStories = _stories;
        TalkCompleteMethod = _onComplete;
        TalkPrepareMethod = _onPrepare;
        enterCamPos = _stories[0].cam_focus_index;
        IsTalking = true;
		
		if (IsLoopTalkEvent)
        {
            _StartTalk(false);
            return;
        }

        _dipWaiting = true;
		DipScreenController.DipToBlack(2f, () => 
        {
            valvatecWorkerLabelParent.gameObject.SetActive(false);
            if (TalkPrepareMethod != null)
            {
                TalkPrepareMethod();
            }
            _StartTalk();
            if (_stories[0].id == 312008)
            {
                AudioManager.Instance.PlayBGM(eBGM.Partner_08, true);
            }
        });
    }
    bool _dipWaiting;
    /// <summary>
    /// Shows the full-screen tap catcher and, for non-loop talks, hides the hero, the workers and
    /// the main UI. It replaces any old click handler with one that advances the talk, unless the
    /// dip is still holding, and then runs the first step.
    /// </summary>
    void _StartTalk(bool _setGO = true)
    {
        TalkInput.gameObject.SetActive(true);
        if (_setGO)
        {
            SetGOs(false);
        }
        if (TalkInput.onClick.Count > 0)
        {
            TalkInput.onClick.Clear();
        }
        TalkInputMethod = new EventDelegate(() => 
        {
            if (!_dipWaiting)
            {
                NextTalkStep();
            }
        });
        TalkInput.onClick.Add(TalkInputMethod);
        NextTalkStep();
    }
    /// <summary>
    /// A tap does nothing while the camera pans, narration plays or a step is performing. A tap
    /// while text is typing completes the text at once instead of advancing. Otherwise it kills the
    /// step coroutines, moves to the next line, and either plays that line or ends the story.
    /// </summary>
    public void NextTalkStep()
    {
        if (CamMoving)
        {
            return;
        }
        if (IsVO)
        {
            return;
        }
        if (IsPerforming)
        {
            return;
        }
        if (_fillingText)
        {
            // The id "valvatecFillingText" is also used by the voice-over and ShowBubbleWithOther
            // tweens, so this kill stops any of them.
            DOTween.Kill("valvatecFillingText");
            _tempContent = GetLangContent(CurStories[CurStep]);
            MainInfo.ReplaceSymbols(ref _tempContent);
            BubbleContent.text = _tempContent;
            _fillingText = false;
            return;
        }

        if (talkCoroutine != null)
        {
            Timing.KillCoroutines(talkCoroutine);
            talkCoroutine = null;
            IsPerforming = false;
        }
        if (animCoroutine.Count > 0)
        {
            foreach (var _anim in animCoroutine)
            {
                Timing.KillCoroutines(_anim.Value);
            }
            animCoroutine.Clear();
            _performingIdx.Clear();
        }
        
        CurStep += 1;

        // Past the last line, input is cleared before EndStory, so further taps cannot re-enter.
        if (CurStep >= CurStories.Length)
        {
            TalkInput.onClick.Clear();
            EndStory();
        }
        else
        {
            talkCoroutine = "AnimTalk";
            Timing.RunCoroutine(ProcessAnimTalk());
        }
    }
    IEnumerator<float> ProcessAnimTalk()
    {
        if (CurStep.Equals(0) && !IsLoopTalkEvent)
        {
            yield return Timing.WaitForSeconds(1.0f);
        }

        IsPerforming = true;
        int _scriptID = CurStories[CurStep].script_id;
        if (!_scriptID.Equals(0) && !_scriptID.Equals(_lastScriptID))
        {
            CurAnimScript = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoScript>(_scriptID);
        }
        int _talkIdx = CurStories[CurStep].talk_index;

        bool _isOpenBGM = false;
        bool _isStopBGM = false;
        bool _isBackBGM = false;
        if (CurStories[CurStep].id == 312008 && CurStep == 0)
        {
            // Start of greatB talk
            _isOpenBGM = true;
        }
        else if(CurStories[CurStep].id == 312008 && CurStep == 14)
        {
            // End of greatB talk
            _isStopBGM = true;
        }
        else if(CurStories[CurStep].id == 312008 && CurStep == 15)
        {
            // Back to studio BGM
            _isBackBGM = true;
        }
        if (_isOpenBGM)
        {
            AudioManager.Instance.PlayBGM(eBGM.Partner_08, true);
        }
        else if (_isStopBGM)
        {
            AudioManager.Instance.BGMPlayer.FadeOutAnyway(new AudioSetting() { fadeTime = 0.5f });
        }
        else if (_isBackBGM)
        {
            AudioManager.Instance.PlayBGM(eBGM.quanoRex, true);
        }

        if (CurStories[CurStep].talk_index.Equals(0) && !IsLoopTalkEvent)
        {
            // Talk index == 0, show voice over
            ShowVoiceOver(GetLangContent(CurStories[CurStep]));
            IsPerforming = false;
            yield break;
        }

        CamFocus(CurStories[CurStep].cam_focus_index);
        if (_scriptID.Equals(0))
        {
            if (!IsLoopTalkEvent)
            {
                // Below 100, talk_index is the 1-based script line whose NPC speaks. From 100 up,
                // it is a scene pose: 103 places the bubble on Poses[3].
                if (_talkIdx < 100)
                {
                    // Hero perform talk
                    ShowBubble(GetLangContent(CurStories[CurStep]),
                            UsingSKC[CurAnimScript[_talkIdx - 1].npc_id].transform,
                            CurAnimScript[_talkIdx - 1].npc_id, -1);
                }
                else
                {
                    // Other talks
                    ShowBubble(GetLangContent(CurStories[CurStep]),
                            Poses[_talkIdx - 100], 0, _talkIdx);
                }
                
            }
            else
            {
                // In loop talks, 0 is the hero, 100 and above is a pose, and anything else is a
                // worker number: 4 means valvatecWorkers[3].
                ShowBubble(GetLangContent(CurStories[CurStep]),
                    (_talkIdx.Equals(0)) ? HeroSK.transform : (_talkIdx >= 100) ? 
                        Poses[_talkIdx - 100] : valvatecWorkers[_talkIdx - 1].Transform,
                    0, CurStories[CurStep].talk_index);
            }
            IsPerforming = false;
            yield break;
        }
        // Content "n/a" hides the bubble while the animations play.
        if (GetLangContent(CurStories[CurStep]).Equals("n/a"))
        {
            ResetBubble(Vector3.zero);
        }

        // Perform animation
        for (int i = 0; i < CurAnimScript.Count; ++i)
        {
            // One coroutine per script line. animCoroutine records a tag per NPC id so that
            // NextTalkStep can kill them.
            animCoroutine[CurAnimScript[i].npc_id] = string.Format("Detail_{0}", CurAnimScript[i].npc_id);
            Timing.RunCoroutine(ProcessAnimDetail(CurAnimScript[i]));
        }
        while (_performingIdx.Count > 0)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        // The first line that actually performs releases the black hold that StartTalk started,
        // and unblocks taps.
        if (_dipWaiting)
        {
            DipScreenController.BreakHold();
            _dipWaiting = false;
        }

        // With no avatars in use, the line is skipped and the next one plays immediately.
        if (UsingSKC.Count <= 0)
        {
            IsPerforming = false;
            NextTalkStep();
            yield break;
        }
        if (_talkIdx < 100)
        {
            ShowBubble(GetLangContent(CurStories[CurStep]),
                        UsingSKC[CurAnimScript[_talkIdx - 1].npc_id].transform,
                        CurAnimScript[_talkIdx - 1].npc_id, 0);
        }
        else
        {
            ShowBubble(GetLangContent(CurStories[CurStep]),
                            Poses[_talkIdx - 100], 0, _talkIdx);
        }

        // The bubble is still typing in almost every case, so the talk waits for a tap. Only when
        // nothing is typing, as with "n/a" content, does it advance by itself after 1 second.
        if (!_fillingText)
        {
            yield return Timing.WaitForSeconds(1);
            IsPerforming = false;
            talkCoroutine = null;
            NextTalkStep();
        }
        else
        {
            IsPerforming = false;
            talkCoroutine = null;
        }
    }
    /// <summary>
    /// Tweens the camera's X to the pose linearly over time, and sets CamMoving to block taps until
    /// the tween completes. When the camera already sits at that X, it returns at once without
    /// calling onComplete.
    /// </summary>
    void CamFocus(int _pos, float time = 1, Action onComplete = null)
    {
        if (CamTrans.position.x.Equals(Poses[_pos].position.x))
        {
            return;
        }
        CamMoving = true;
        CamTrans.DOMoveX(Poses[_pos].position.x, time).SetEase(Ease.Linear).OnComplete(() =>
        {
            CamMoving = false;
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// The first line's camera pose. EndStory and the Door_02 and review prepare callbacks return
    /// the camera and floor to it.
    /// </summary>
    int enterCamPos;
    bool CamMoving;
    private int _lastScriptID;
    Transform AnimPool;

    string talkCoroutine;
    Dictionary<int, string> animCoroutine = new Dictionary<int, string>();
    List<basebuhoScript> CurAnimScript = new List<basebuhoScript>();

    /// <summary>
    /// Avatars currently on stage, keyed by NPC id. Id 100000 maps to the scene hero. Other avatars
    /// are hidden clones of the hero, and PoolSKC holds the idle ones for reuse.
    /// </summary>
    Dictionary<int, SKAnimController> UsingSKC = new Dictionary<int, SKAnimController>(new IntergerComparer());
    List<SKAnimController> PoolSKC = new List<SKAnimController>();
    /// <summary>
    /// Parking spot for recycled avatars.
    /// </summary>
    Vector3 AnimPoolOri = new Vector3(0, 15, 0);

    /* Other Methods */
    IEnumerator<float> ProcessAnimDetail(basebuhoScript _animScript)
    {
        // Registered first, so ProcessAnimTalk waits for this line. NPC ids from 100000 to 109999
        // load hero skeletons, id 0 drives the camera, ids from 139901 to 139999 load this scene's
        // cast, and any other id unregisters and exits.
        _performingIdx.Add(_animScript.index);
        SKAnimController _skAnim = null;
        int kind = 0;
        bool _whileWaiting = false, _yielderWaiting = false;
        bool isCam = false;
        if (_animScript.npc_id >= 100000 && _animScript.npc_id < 110000)
        {
            // HeroGroup
            _skAnim = CreateAvatar(_animScript.npc_id);
            baseNpc _baseNpc = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_animScript.npc_id);
            kind = _baseNpc.kind;

            switch (kind)
            {
                case 1:
                    break;
                default:
                    string _backPath = "SpineModules/Hero/";
                    string _skelatonPath = string.Format("{0}{1}/{2}_SkeletonData",
                        _backPath, _baseNpc.skeleton[0], _baseNpc.skeleton[1]);
                    SkeletonDataAsset _skelatonAsset = Resources.Load<SkeletonDataAsset>(_skelatonPath);
                    // A kind-2 hero with a non-Idle main animation starts with its mesh hidden.
                    // Main-animation loop mode 2 shows it again 0.1 seconds after the animation
                    // starts.
                    if (kind == 2 && _animScript.main_anim != "Idle")
                    {
						_skAnim.GetComponent<MeshRenderer>().enabled = false;
                    }
                    _skAnim.SetSkeleton(_skelatonAsset, _baseNpc.skeleton[2], (int)E_TalkSide.Left);

                    // NPC 100005 always gets the "Hero_06_noMask" skin.
                    if (_animScript.npc_id == 100005)
                    {
                        _skAnim.SetSkin("Hero_06_noMask");
                    }
                    break;
            }
            // Hero skeletons face one way with +0.12 scale when initial_face is 0. The cast below
            // uses the opposite sign for the same value.
            _skAnim.transform.localScale = new Vector3(
                (_animScript.initial_face.Equals(0)) ? .12f : -.12f, .12f, _skAnim.transform.localScale.z);
        }
        else if(_animScript.npc_id.Equals(0))
        {
            kind = 0;
            isCam = true;
        }
        else if (_animScript.npc_id > 139900 && _animScript.npc_id < 140000)
        {
            // quanoRex 
            _skAnim = CreateAvatar(_animScript.npc_id);
            baseNpc _baseNpc = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_animScript.npc_id);
            kind = _baseNpc.kind;
            
            // Only status 0 loads a skeleton for cast members. Animations whose names contain
            // "Show" start hidden and become visible 0.2 seconds into the main animation.
            switch (_animScript.status)
            {
                case 0: // Initial (或正常動畫)
                    string _backPath = "SpineModules/quanoRex/";
                    string _skelatonPath = string.Format("{0}{1}/{2}_SkeletonData", 
                        _backPath, _baseNpc.skeleton[0], _baseNpc.skeleton[1]);
                    SkeletonDataAsset _skelatonAsset = Resources.Load<SkeletonDataAsset>(_skelatonPath);
					if (_animScript.main_anim.Contains("Show"))
					{
						_skAnim.GetComponent<MeshRenderer>().enabled = false;
					}
					else
					{
                        _skAnim.GetComponent<MeshRenderer>().enabled = true;
                    }
                    _skAnim.SetSkeleton(_skelatonAsset, _baseNpc.skeleton[2], (int)E_TalkSide.Left);
                    // Animals (ids 139911 to 139916) idle with "Idle", and every other cast member
                    // uses the idle name that MainInfo gives for its id.
                    _skAnim.SetAnim((IsbuhoAnimal(_animScript.npc_id)) ? "Idle" : MainInfo.Instance.GetbuhorIdle(_animScript.npc_id), true);
                    break;
            }
            _skAnim.transform.localScale = new Vector3(
                (_animScript.initial_face.Equals(0)) ? -.12f : .12f, .12f, _skAnim.transform.localScale.z);
        }
        else
        {
            _performingIdx.Remove(_animScript.index);
            yield break;
        }
		
        if (_skAnim != null)
        {
            _skAnim.transform.Find("HeroShadow").GetComponent<SpriteRenderer>().enabled = ShadowEnabled(_animScript.npc_id);
        }
		
        // A moving line hides the bubble first. Camera lines wait move_delay and pan to the
        // target, waiting 2 seconds more when that crosses floors. Avatars wait move_delay and
        // then tween from the start pose to the target pose over move_duration. When the start and
        // target poses are the same, the avatar simply waits that long.
        if (_animScript.is_move.Equals(1))
        {
            ResetBubble(Vector3.zero);

            if (isCam)
            {
                // Camera pan case
                yield return Timing.WaitForSeconds(_animScript.move_delay);
                if (!_animScript.start_point.Equals(_animScript.target_point))
                {
					_whileWaiting = true;
					if (CheckFloor(_animScript.target_point, 2f))
					{
						yield return Timing.WaitForSeconds(2f);
					}
					CamFocus(_animScript.target_point, _animScript.move_duration, () =>
					{
						_whileWaiting = false;
					});
                    
                }
                
                
            }
            else
            {
                // Normal case
                _skAnim.transform.localScale = new Vector3(
                    (kind != 5) ? (_animScript.move_face.Equals(0)) ? .12f : -.12f : (_animScript.move_face.Equals(0) ? -.12f : .12f), _skAnim.transform.localScale.y, _skAnim.transform.localScale.z);
                yield return Timing.WaitForSeconds(_animScript.move_delay);

                if (!_animScript.start_point.Equals(_animScript.target_point))
                {
                    _whileWaiting = true;
                    _skAnim.transform.position = Poses[_animScript.start_point].position;
                    DOTween.To(() => _skAnim.transform.position, x => _skAnim.transform.position = x,
                        Poses[_animScript.target_point].position, _animScript.move_duration).OnComplete(delegate
                    {
                        _whileWaiting = false;
                    });
                }
                else
                {
                    _yielderWaiting = true;
                    _skAnim.transform.position = Poses[_animScript.start_point].position;
                }
                _skAnim.SetAnim(_animScript.move_anim, _animScript.move_anim_loop.Equals(1));
            }
        }
        else if(!isCam)
        {
            // A line without movement places the avatar straight at its target pose.
            _skAnim.transform.position = Poses[_animScript.target_point].position;
        }

        // Each ProcessAnimDetail run keeps its own move flags, so one line's move does not delay the others.
        if (_yielderWaiting)
        {
            yield return Timing.WaitForSeconds(_animScript.move_duration);
            _yielderWaiting = false;
        }
        while (_whileWaiting)
        {
            yield return Timing.WaitForSeconds(0.5f);
        }
        // Status 1 skips the main animation. Loop mode 0 plays it once and then returns to idle,
        // mode 1 loops it, and mode 2 plays it once and holds the last frame.
        if (_animScript.status != 1 && !isCam)
        {
            yield return Timing.WaitForSeconds(_animScript.main_anim_delay);
            _skAnim.transform.localScale = new Vector3(
                (kind != 5) ? (_animScript.main_anim_face.Equals(0)) ? .12f : -.12f : (_animScript.main_anim_face.Equals(0) ? -.12f : .12f), _skAnim.transform.localScale.y, _skAnim.transform.localScale.z);
            switch (_animScript.main_anim_loop)
            {
                case 0:
                    _skAnim.SetAnim(_animScript.main_anim, false, 1.0f, () =>
                    {
                        _skAnim.SetAnim((IsbuhoAnimal(_animScript.npc_id)) ? "Idle" : MainInfo.Instance.GetbuhorIdle(_animScript.npc_id), true);
                    });
					if (_animScript.main_anim.Contains("Show"))
					{
						yield return Timing.WaitForSeconds(0.2f);
						_skAnim.GetComponent<MeshRenderer>().enabled = true;
					}
                    break;
                case 1:
                    _skAnim.SetAnim(_animScript.main_anim, true);
                    break;
                case 2:
                    _skAnim.SetAnim(_animScript.main_anim, false);
                    if (kind == 2)
                    {
                        yield return Timing.WaitForSeconds(0.1f);
                        _skAnim.GetComponent<MeshRenderer>().enabled = true;
                    }
                    break;
            }
        }
        
        // Script 3210132 on NPC 100005 also starts the revive lighting effect.
        if (_animScript.id == 3210132 && _animScript.npc_id == 100005)
        {
            Timing.RunCoroutine(LenaRevivePerformance());
        }
        

        // Every line counts as finished only after main_anim_duration. With status 2, script
        // 3210132 also returns its avatar to the pool.
        yield return Timing.WaitForSeconds(_animScript.main_anim_duration);

        if (_animScript.id == 3210132 && _animScript.status.Equals(2))
        {
            RecycleAvatar(_skAnim, _animScript.npc_id);
        }
        _performingIdx.Remove(_animScript.index);
        animCoroutine.Remove(_animScript.index);
    }
    /// <summary>
    /// Content "n/a" just hides the bubble. Otherwise the text is placed at a height above the
    /// speaker: 165 for the hero (100000), 120 for animals, the MainInfo height for other NPCs, or,
    /// when npcID is 0, the height for the talk index. The text types in at 0.04 seconds per
    /// character, so 50 characters take 2 seconds.
    /// </summary>
    private void ShowBubble(string _content, Transform _obj, int npcID = 0, int index = 0)
    {
        if (_content.Equals("n/a"))
        {
            ResetBubble(Vector3.zero);
            return;
        }
        MainInfo.ReplaceSymbols(ref _content);

        ResetBubble(GeneralUtility.WorldToNGUIPoint(_obj));
        _bubbleTarget = _obj;

        Vector3 _tempContent = Vector3.zero;
        if (npcID != 0)
        {
            _tempContent.Set(-98, 
            (npcID != 100000) ? (!IsbuhoAnimal(npcID) ? MainInfo.Instance.GetbuhorHeight(npcID) : 120) : 120 + 45, 0);
        }
        else
        {
            _tempContent.Set(-98,
            (index != 0) ? MainInfo.Instance.GetBuhorHeightWithIndex(index) : 120 + 45, 0);
        }
        BubbleContent.transform.localPosition =_tempContent;

        BubbleTween.ResetToBeginning();
        BubbleTween.PlayForward();
        
        _fillingText = true;

        float _fillTime = _content.Length * 0.04f;
        DOTween.To(() => BubbleContent.text, x => BubbleContent.text = x, _content, _fillTime)
            .SetId("valvatecFillingText").OnComplete(() =>
            {
                _fillingText = false;
            });
    }
    /// <summary>
    /// Scale zero hides the bubble. The scale tween is disabled so it does not bring the bubble
    /// back, and the text is cleared.
    /// </summary>
    void ResetBubble(Vector3 _tarPos)
    {
        BubbleTween.enabled = false;
        BubbleWidget.transform.localScale = Vector3.zero;
        BubbleWidget.transform.position = _tarPos;
        BubbleContent.text = string.Empty;
    }
    
    /// <summary>
    /// When the screen is already held black, the narration types at 0.08 seconds per character
    /// straight away. Otherwise it dips to black first. CotinueTalking runs after the text
    /// finishes.
    /// </summary>
    void ShowVoiceOver(string _content)
    {
        ResetBubble(Vector3.zero);
        IsVO = true;

        MainInfo.ReplaceSymbols(ref _content);

        if (DipScreenController.Hold)
        {
            float _fillTime = _content.Length * 0.08f;
            DOTween.To(() => VoiceOverObject.text, x => VoiceOverObject.text = x, _content, _fillTime)
                .SetId("valvatecFillingText").OnComplete(() =>
                {
                    Timing.RunCoroutine(CotinueTalking());
                });
        }
        else
        {
            DipScreenController.DipToBlack(2f, () =>
            {
                float _fillTime = _content.Length * 0.08f;
                DOTween.To(() => VoiceOverObject.text, x => VoiceOverObject.text = x, _content, _fillTime)
                    .SetId("valvatecFillingText").OnComplete(() =>
                    {
                        Timing.RunCoroutine(CotinueTalking());
                    });
            });
        }
    }
    /// <summary>
    /// After 2 seconds, if the next line is also narration, the screen stays black and the talk
    /// advances. Otherwise the hold is released, and the talk advances 1 second later. IsVO is
    /// cleared before NextTalkStep, because that flag blocks it.
    /// </summary>
    IEnumerator<float> CotinueTalking()
    {
        yield return Timing.WaitForSeconds(2);
        if (CurStep < CurStories.Length - 1 && CurStories[CurStep + 1].talk_index.Equals(0))
        {
			VoiceOverObject.text = String.Empty;
            IsVO = false;
            NextTalkStep();
        }
        else
        {
            DipScreenController.BreakHold();
            yield return Timing.WaitForSeconds(1.0f);
            IsVO = false;
			VoiceOverObject.text = string.Empty;
            NextTalkStep();
        }
    }
    /// <summary>
    /// A loop talk restores following and input, clears the talk flags and runs the callback
    /// immediately. Any other talk dips to black, parks and pools every avatar except the hero at
    /// Poses[29], restores the floor and camera to the entry pose, shows the scene again, and runs
    /// the callback. IsTalking is cleared only in DipToBlack's second callback.
    /// </summary>
    public void EndStory()
    {
        ResetBubble(Vector3.zero);
        if (IsLoopTalkEvent)
        {
            HeroFollowCam = true;
            TalkInput.gameObject.SetActive(false);
            IsTalking = false;

            IsLoopTalkEvent = false;
            if (TalkCompleteMethod != null)
            {
                TalkCompleteMethod();
            }
        }
        else
        {
            DipScreenController.DipToBlack(2f, () =>
            {
                foreach (var _sk in UsingSKC)
                {
                    if (_sk.Key.Equals(100000))
                    {
                        // Hero
                        continue;
                    }
                    else
                    {
                        _sk.Value.transform.position = Poses[29].position;
                        _sk.Value.gameObject.SetActive(false);
                        PoolSKC.Add(_sk.Value);
                    }
                }
                UsingSKC.Clear();
                CurAnimScript.Clear();

                TalkInput.gameObject.SetActive(false);

                CheckFloor(enterCamPos, 0.5f);
                CamTrans.DOMoveX(Poses[enterCamPos].position.x, .1f);

                SetGOs(true);
                valvatecWorkerLabelParent.gameObject.SetActive(true);

                if (TalkCompleteMethod != null)
                {
                    TalkCompleteMethod();
                }
            }, false, () =>
            {
                IsTalking = false;
            });
        }
    }
    /// <summary>
    /// Shows or hides the hero, the worker group and the main UI together, and ties hero following
    /// to the same state.
    /// </summary>
    void SetGOs(bool _active)
    {
        HeroSK.gameObject.SetActive(_active);
        HeroFollowCam = _active;
        valvatecWorkerParent.gameObject.SetActive(_active);
        MainUIPanel.gameObject.SetActive(_active);
    }
    /// <summary>
    /// Id 0 returns null. An NPC already on stage returns its existing avatar. Id 100000 returns
    /// the scene hero itself. Any other id takes the oldest pooled clone, or a fresh clone of the
    /// hero under AnimPool.
    /// </summary>
    SKAnimController CreateAvatar(int _npcId)
    {
        if (_npcId.Equals(0))
        {
            return null;
        }
        SKAnimController _anim;
        bool _isIn = UsingSKC.TryGetValue(_npcId, out _anim);
        if (_isIn)
        {
            return _anim;
        }
        if (_npcId.Equals(100000))
        {
            // Hero instance
            HeroSK.gameObject.SetActive(true);
            UsingSKC.Add(_npcId, HeroSK);
            return HeroSK;
        }
        if (PoolSKC.Count > 0)
        {
            _anim = PoolSKC[0];
            PoolSKC.RemoveAt(0);

            _anim.gameObject.SetActive(true);
            UsingSKC.Add(_npcId, _anim);
            return _anim;
        }
        else
        {
            _anim = GameObject.Instantiate(HeroSK.gameObject).GetComponent<SKAnimController>();
            _anim.transform.SetParent(AnimPool);

            _anim.gameObject.SetActive(true);
            UsingSKC.Add(_npcId, _anim);
            return _anim;
        }
    }
    /// <summary>
    /// The hero is only hidden, because it belongs to the scene. Other avatars are parked, hidden
    /// and returned to the pool. Both are removed from UsingSKC.
    /// </summary>
    void RecycleAvatar(SKAnimController _skAnim, int _npcId)
    {
        if (_npcId.Equals(100000))
        {
            _skAnim.gameObject.SetActive(false);
            UsingSKC.Remove(_npcId);
            return;
        }
        _skAnim.transform.position = AnimPoolOri;
        _skAnim.gameObject.SetActive(false);
        PoolSKC.Add(_skAnim);
        UsingSKC.Remove(_npcId);
    }
    /// <summary>
    /// Only the hero (100000) shows its shadow.
    /// </summary>
    bool ShadowEnabled(int _npcId)
    {
        switch (_npcId)
        {
            case 100000:
                return true;
            default:
                return false;
        }
    }
    /// <summary>
    /// Animals are ids 139911 to 139916. They idle with "Idle" and get the fixed bubble height of
    /// 120.
    /// </summary>
    bool IsbuhoAnimal(int _npcId)
    {
        return (_npcId > 139910 && _npcId < 139917);
    }

    /// <summary>
    /// Picks the story text column for the current language. Any language not listed yields an
    /// empty string.
    /// </summary>
    string GetLangContent(basebuhoStory _story)
    {
        switch (MainInfo.Lang)
        {
            case E_Lang.TW:
                return _story.content;
            case E_Lang.EN:
                return _story.content_en;
            case E_Lang.JP:
                return _story.content_jp;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// After 1 second, bloom rises from 0 to 0.75 over 1 second, and then the time scale drops to
    /// 0.7. After 4.6 seconds more, the time scale returns to 1, and bloom fades out over 1 second
    /// and is switched off.
    /// </summary>
    IEnumerator<float> LenaRevivePerformance()
    {
		yield return Timing.WaitForSeconds(1.0f);
		bloom.enabled = true;
        bloom.intensity = 0f;
        DOTween.To(() => bloom.intensity, x => bloom.intensity = x, 0.75f, 1f).OnComplete(delegate
        {
            TimeUtility.TimeScale = 0.7f;
        });
        yield return Timing.WaitForSeconds(4.6f);
        TimeUtility.TimeScale = 1f;
        DOTween.To(() => bloom.intensity, x => bloom.intensity = x, 0f, 1f).OnComplete(delegate
        {
            bloom.enabled = false;
        });
    }

    /* Other info */
    [Space]
    [Header("Other")]
    public MoneyWidgetController MoneyController;

    void InitOther()
    {
        MoneyController = GameObject.Find("MoneyWidget").GetComponent<MoneyWidgetController>();
    }
    /// <summary>
    /// Refreshes the money display but keeps the widget invisible with alpha 0.
    /// </summary>
    void UpdateOtherInfo()
    {
        MoneyController.UpdateMoney();
        MoneyController.GetComponent<UIWidget>().alpha = 0f;
    }
    IEnumerator<float> SetEnvironment()
    {
        // From event index 11 on, both floors use the dark backgrounds.
        if (PlayerSave.Instance.GetbuhoEventIdx >= 11)
        {
            UpFloorRenderer.sprite = Resources.Load<Sprite>(string.Format("{0}BG_Studio_Dark", "Image/quanoRex/"));
            DownFloorRenderer.sprite = Resources.Load<Sprite>(string.Format("{0}BG_Base_Dark", "Image/quanoRex/"));
        }
        // Before the first ending (index 19 or more, storyRound below 4), every input, worker,
        // door, the TV and camera dragging is switched off. EnterEventCheck then starts the
        // ending.
        if (PlayerSave.Instance.GetbuhoEventIdx >= 19 && PlayerSave.Instance.Info.storyRound < 4)
        {
            valvatecWorkerInputParent.gameObject.SetActive(false);
            OtherInputParent.gameObject.SetActive(false);
            SetGOs(false);
            SwitchWorkerHint(false);
            valvatecWorkerLabelParent.gameObject.SetActive(false);
            var _tempDoor = OtherEObjs[OtherEObjsIdx["Door_01"]];
            _tempDoor.GameObject.SetActive(false);
            _tempDoor = OtherEObjs[OtherEObjsIdx["Door_02"]];
            _tempDoor.GameObject.SetActive(false);
            _tempDoor = OtherEObjs[OtherEObjsIdx["Door_03"]];
            _tempDoor.GameObject.SetActive(false);
            BGParent.Find("TV_valvatec").gameObject.SetActive(false);
            CamDragEnabled = false;
        }
        yield break;
    }

    /* Variables */
    // TalkPanel
    [Space]
    [Header("Talk Stuff")]
    public Transform TalkPanel;

    // BubbleWidget
    UIWidget BubbleWidget;
    TweenScale BubbleTween;
    UILabel BubbleContent;

	// VoiceOver
	UILabel VoiceOverObject;

    // TalkInput
    UIEventTrigger TalkInput;
    EventDelegate TalkInputMethod;
    Action TalkCompleteMethod;
    Action TalkPrepareMethod;

    // Flags
    public bool IsTalking;
    public bool IsPerforming;
    bool _fillingText;
	bool IsVO;
    /// <summary>
    /// The story lines of the current talk. CurStep is -1 before the first line and is shared with
    /// the ending conversation's NextStep.
    /// </summary>
    basebuhoStory[] CurStories;
    Transform[] Poses = new Transform[0];
    Transform _bubbleTarget;
    string _tempContent = string.Empty;
    public int CurStep = -1;

	/* Ending Perform */
	UnityStandardAssets.ImageEffects.BloomOptimized bloom;
	
	[Header("Ending")]
    [SpaceAttribute]
    public int curEnding = -1;
    /// <summary>
    /// Index 0 starts FirstEndingPerform and index 1 starts SecondEndingPerform. EndingEvent
    /// chooses between them by curEnding.
    /// </summary>
    Action[] startPerform;
    Transform DarkDoorOpen;
	UISprite underlayer;
	CS_SEPlayer SEPlayer;
	 

    // part one
    Transform partONE;
    Transform dialogObj;
    GameObject dialogWidget;
	
	[HideInInspector]
	bool _dialogMoving;
	
	SKAnimController Hero_End;
	
    /// <summary>
    /// Six floating dialog widgets, created on the first ending run and reused afterwards.
    /// </summary>
    List<GameObject> dialogPool;

    // part two
	CreditPlayer creditPlayer;
    Transform partTWO;
    UILabel donationText;
    Transform fakedDonation;
    
	[HideInInspector]
	bool _waitForCredits;
    [HideInInspector]
    bool _waitForAnswer;
	
    // part three
    Transform partThree;
    CS_TweenPlayer BigTalkMainTween;

    SZUIRenderQueue chRenderQFix_R;
    SZUIRenderQueue chRenderQFix_L;
    SKAnimController ch_R;
    SKAnimController ch_L;
    TweenPosition chTween_R;
    TweenPosition chTween_L;
    string curNpc_R;
    string curNpc_L;
    string lastAnim_R;
    string lastAnim_L;

    UISprite talkBox;
    GameObject talkBoxArrow;
    UILabel talkBoxName;
    UILabel talkBoxContent;
    TweenAlpha talkBoxTween;
    UIEventTrigger talkInput;
	SimpleBlockerController blocker;

    List<EndingConversation> endingConversation;

    [HideInInspector]
	bool _waitForBigTalk;

	private void InitEnding()
	{
        // The two ending performances, stored as actions so EndingEvent can start them by number.
        startPerform = new Action[]
        {
            () =>
            {
                Timing.RunCoroutine(FirstEndingPerform());
            },
            () =>
            {
                Timing.RunCoroutine(SecondEndingPerform());
            },
        };
        DarkDoorOpen = GameObject.Find("DarkDoorOpen").transform;
		underlayer = GameObject.Find("Underlayer").GetComponent<UISprite>();

		SEPlayer = GameObject.Find("Sound").GetComponent<CS_SEPlayer>();

        Transform p;
        p = GameObject.Find("EndingPerformance").transform;
        partONE = p.Find("PartOne");
        dialogObj = partONE.Find("DialogObj");
        dialogWidget = dialogObj.Find("DialogWidget").gameObject;
        Hero_End = partONE.Find("HeroSK_EndingPlay").GetComponent<SKAnimController>();
        
		creditPlayer = GameObject.Find("CGPlayer_Panel").GetComponent<CreditPlayer>();
        partTWO = p.Find("PartTwo");
        donationText = partTWO.Find("Content").GetComponent<UILabel>();
        fakedDonation = partTWO.Find("FakedDonation");

        partThree = GameObject.Find("PartThree").transform;
        BigTalkMainTween = partThree.Find("BigTalkWidget").GetComponent<CS_TweenPlayer>();

        chRenderQFix_R = BigTalkMainTween.transform.Find("CharacterWidget_R").GetComponentInChildren<SZUIRenderQueue>();
        ch_R = BigTalkMainTween.transform.Find("CharacterWidget_R").GetComponentInChildren<SKAnimController>();
        chTween_R = BigTalkMainTween.transform.Find("CharacterWidget_R").GetComponent<TweenPosition>();
        chRenderQFix_L = BigTalkMainTween.transform.Find("CharacterWidget_L").GetComponentInChildren<SZUIRenderQueue>();
        ch_L = BigTalkMainTween.transform.Find("CharacterWidget_L").GetComponentInChildren<SKAnimController>();
        chTween_L = BigTalkMainTween.transform.Find("CharacterWidget_L").GetComponent<TweenPosition>();
		
        talkBox = BigTalkMainTween.transform.Find("TalkBox").GetComponent<UISprite>();
        talkBoxArrow = talkBox.transform.Find("Arrow").gameObject;
        talkBoxName = talkBox.transform.Find("Name").GetComponent<UILabel>();
        talkBoxContent = talkBox.transform.Find("TextContent").GetComponent<UILabel>();
        talkBoxTween = talkBox.GetComponent<TweenAlpha>();

        talkInput = partThree.Find("TalkInput").GetComponent<UIEventTrigger>();
		blocker = GameObject.Find("Blocker_Panel").GetComponent<SimpleBlockerController>();
        endingConversation = new List<EndingConversation>();

        // Every ending object starts hidden. The performances show their own parts.
        DarkDoorOpen.gameObject.SetActive(false);

		underlayer.gameObject.SetActive(false);
        partONE.gameObject.SetActive(false);
        partTWO.gameObject.SetActive(false);
        fakedDonation.gameObject.SetActive(false);
        partThree.gameObject.SetActive(false);
        talkBoxArrow.SetActive(false);
        talkInput.gameObject.SetActive(false);
    }
	/// <summary>
	/// Dips to black for 3 seconds, forces the dark backgrounds when progress is below 11, and
	/// hides every input, worker, door and the TV. It then plays both endings and EndingBack in
	/// sequence. EndingEvent does nothing while the ending can be reviewed, so only this sequence
	/// drives the replay.
	/// </summary>
	private void ReviewEnding()
	{
		DipScreenController.DipToBlack(3f, () =>
        {
            AudioManager.Instance.BGMPlayer.FadeOutAnyway(new AudioSetting() { fadeTime = 0.5f });
			if (PlayerSave.Instance.GetbuhoEventIdx < 11)
			{
				UpFloorRenderer.sprite = Resources.Load<Sprite>(string.Format("{0}BG_Studio_Dark", "Image/quanoRex/"));
				DownFloorRenderer.sprite = Resources.Load<Sprite>(string.Format("{0}BG_Base_Dark", "Image/quanoRex/"));
			}
            valvatecWorkerInputParent.gameObject.SetActive(false);
			OtherInputParent.gameObject.SetActive(false);
            SetGOs(false);
            SwitchWorkerHint(false);
            valvatecWorkerLabelParent.gameObject.SetActive(false);
            var _tempDoor = OtherEObjs[OtherEObjsIdx["Door_01"]];
            _tempDoor.GameObject.SetActive(false);
            _tempDoor = OtherEObjs[OtherEObjsIdx["Door_02"]];
			_tempDoor.GameObject.SetActive(false);
			_tempDoor = OtherEObjs[OtherEObjsIdx["Door_03"]];
			_tempDoor.GameObject.SetActive(false);
            BGParent.Find("TV_valvatec").gameObject.SetActive(false);
			CamDragEnabled = false;

			Timing.RunCoroutine(_processReviewEnding());
		}, false);
	}
	/// <summary>
	/// Each stage waits for the previous one to finish, so the first ending, the second ending and
	/// the scene restore never overlap.
	/// </summary>
	IEnumerator<float> _processReviewEnding()
	{
		var _coroutine = Timing.RunCoroutine(FirstEndingPerform());
		yield return Timing.WaitUntilDone(_coroutine);
		_coroutine = Timing.RunCoroutine(SecondEndingPerform());
		yield return Timing.WaitUntilDone(_coroutine);
		_coroutine = Timing.RunCoroutine(EndingBack());
		yield return Timing.WaitUntilDone(_coroutine);
	}
	/// <summary>
	/// True once storyRound has reached 4 and event index 19 or more has been reached.
	/// </summary>
	bool CanReviewEnding
	{
		get
		{
			return (PlayerSave.Instance.Info.storyRound >= 4 && PlayerSave.Instance.GetbuhoEventIdx >= 19);
		}
	}

	IEnumerator<float> FirstEndingPerform()
	{
        underlayer.gameObject.SetActive(true);
        partONE.gameObject.SetActive(true);
        
        /* Dialog part */
        // Initial dialog
        if (dialogPool == null)
        {
            // The six widgets are built once with alpha 0. The template is then hidden, so a
            // replay reuses the same widgets.
            dialogPool = new List<GameObject>();
            for (int i = 0; i < 6; ++i)
            {
                var _instance = NGUITools.AddChild(dialogObj.gameObject, dialogWidget);
                _instance.GetComponent<UIWidget>().alpha = 0f;
                dialogPool.Add(_instance);
            }
            dialogWidget.SetActive(false);
        }

        var _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(320001).ToArray();

        // Perform-1 (On Screen)
        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[0], new Vector3(-120f, 225f), GetLangContent(_story[0]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[1], new Vector3(95f, 120f), GetLangContent(_story[1]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[2], new Vector3(0f, -150f), GetLangContent(_story[2]), 1.5f, Ease.Linear));
		SEPlayer.SEPlayOneShot(0, 1f);

        yield return Timing.WaitForSeconds(5.0f);
        SetDialogParent(dialogObj.gameObject, 1136f, 2f, Ease.OutCubic);

        // Perform-2 (Out Screen)
        yield return Timing.WaitForSeconds(2.5f);
        ResetDialog();
		AudioManager.Instance.PlayBGM(eBGM.ED_Part1, false);
        Timing.RunCoroutine(SetDialog(dialogPool[0], new Vector3(-120f, 280f), GetLangContent(_story[3]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[1], new Vector3(0f, 175f), GetLangContent(_story[4]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[2], new Vector3(85f, 87f), GetLangContent(_story[5]), 1.5f, Ease.Linear));

        yield return Timing.WaitForSeconds(4.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[3], new Vector3(-28, -240f), GetLangContent(_story[6]), 1.5f, Ease.OutQuart));

        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[4], new Vector3(95f, -328f), GetLangContent(_story[7]), 1.5f, Ease.OutQuart));

        yield return Timing.WaitForSeconds(5.0f);
        SetDialogParent(dialogObj.gameObject, 1136f, 2f, Ease.OutCubic);

        // Perform-3 (Out Screen)
        yield return Timing.WaitForSeconds(3.0f);
        ResetDialog();

        Timing.RunCoroutine(SetDialog(dialogPool[0], new Vector3(-80f, 240f), GetLangContent(_story[8]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[1], new Vector3(-25f, 150f), GetLangContent(_story[9]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[3], new Vector3(70f, -100f), GetLangContent(_story[10]), 1.5f, Ease.OutQuart));

        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[4], new Vector3(95f, -190f), GetLangContent(_story[11]), 1.5f, Ease.OutQuart));
        
        yield return Timing.WaitForSeconds(5.0f);
        SetDialogParent(dialogObj.gameObject, 1136f, 2f, Ease.OutCubic);
        
        // Perform-4 (Out Screen)
        yield return Timing.WaitForSeconds(3.0f);
        ResetDialog();

        Timing.RunCoroutine(SetDialog(dialogPool[0], new Vector3(-110f, 415f), GetLangContent(_story[12]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[1], new Vector3(0f, 325f), GetLangContent(_story[13]), 1.5f, Ease.Linear));
        
        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[2], new Vector3(45f, 235f), GetLangContent(_story[14]), .5f, Ease.Linear));

        yield return Timing.WaitForSeconds(4.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[3], new Vector3(0f, 0f), GetLangContent(_story[15]), 1.5f, Ease.OutQuart));

        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[4], new Vector3(-80f, -240f), GetLangContent(_story[16]), 1.5f, Ease.OutQuart));

        yield return Timing.WaitForSeconds(2.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[5], new Vector3(65f, -330f), GetLangContent(_story[17]), 1.5f, Ease.OutQuart));
        
        yield return Timing.WaitForSeconds(5.0f);
        SetDialogParent(dialogObj.gameObject, 1136f, 2f, Ease.OutCubic);

        // Perform-5 (Out Screen)
        yield return Timing.WaitForSeconds(3.0f);
        ResetDialog();

        Timing.RunCoroutine(SetDialog(dialogPool[0], new Vector3(-180f, 360f), GetLangContent(_story[18]), 1.5f, Ease.Linear));

        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[1], new Vector3(0f, 240f), GetLangContent(_story[19]), 1.5f, Ease.OutQuart));

        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[2], new Vector3(0f, -140f), GetLangContent(_story[20]), 1.5f, Ease.OutQuart));

        yield return Timing.WaitForSeconds(3.0f);
        Timing.RunCoroutine(SetDialog(dialogPool[3], new Vector3(0, -230f), GetLangContent(_story[21]), 1.5f, Ease.OutQuart));
        

        yield return Timing.WaitForSeconds(5.0f);
        SetDialogParent(dialogObj.gameObject, 1136f, 2f, Ease.OutCubic);
        
		AudioSetting _audioSet = new AudioSetting();
		_audioSet.fadeTime = 0.1f;
		AudioManager.Instance.BGMPlayer.FadeOutAnyway(_audioSet);


        // Final perform
        yield return Timing.WaitForSeconds(3.0f);
        ResetDialog();

        float _soundTime = 0f;
        int _step = 5;
        Vector3 _heroOldPos = Hero_End.transform.localPosition;
        Hero_End.SetAnimCrossFade("Walk", true);
        // While the hero walks to x 0 over 5 seconds, a footstep plays at least 0.15 seconds after
        // the last one, and only when the effect player is idle. It alternates between sounds 5
        // and 6.
        Hero_End.transform.DOLocalMoveX(0, 5f).SetEase(Ease.Linear).OnUpdate(delegate
        {
            _soundTime += Time.deltaTime;
            if (_soundTime >= 0.15f)
            {
                if (SEPlayer.SEPlayer.isPlaying)
                {
                    return;
                }
                SEPlayer.SEPlayOneShot(_step, 1f);
                _step = (_step == 5) ? _step + 1 : 5;
                _soundTime = 0f;
            }
        });
		yield return Timing.WaitForSeconds(4.9f);
        Hero_End.SetAnimCrossFade("Idle", true);
		yield return Timing.WaitForSeconds(1.0f);
        SEPlayer.SEPlayOneShot(1, 1f);
        Hero_End.SetAnim("Evove2", false);
        yield return Timing.WaitForSeconds(2.0f);

        // Change
        DipScreenController.DipToBlack(3f, () =>
        {
            Hero_End.transform.localPosition = _heroOldPos;
            partONE.gameObject.SetActive(false);
			
			underlayer.gameObject.SetActive(false);
			
			_audioSet = new AudioSetting();
			_audioSet.fadeTime = 1f;
			AudioManager.Instance.BGMPlayer.FadeOutAnyway(_audioSet);

            // Behind the black screen, the camera jumps to pose 9. The hero is loaded idle, and
            // seven cast members are loaded hidden for later cameos.
            CheckFloor(9, 0.5f);
            CamTrans.DOMoveX(Poses[9].position.x, .1f);
            LoadCharacter(100000, 9, "Idle_Hero", 1);
            LoadCharacter(139915, 0, "Idle", 1, true);
            LoadCharacter(139916, 0, "Idle", 1, true);
            LoadCharacter(139901, 0, "Talk_AJ", 1, true);
            LoadCharacter(139919, 0, "Stand_SLW", 1, true);
            LoadCharacter(139905, 0, "Idle_Do", 1, true);
            LoadCharacter(139918, 0, "Stand_KF", 1, true);
            LoadCharacter(139917, 0, "Stand_Cia", 1, true);
        }, false);
        
        // Credit part

        yield return Timing.WaitForSeconds(4.0f);
        // Cleared by the credits callback. The performance waits on it before the final question.
        _waitForCredits = true;
		creditPlayer.StartCredits(2, () =>
        {
            _waitForCredits = false;
        });
        
        // Marks the scene as talking, so world clicks are ignored during the rest of the
        // performance.
        IsTalking = true;
        _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(320002).ToArray();
        
        yield return Timing.WaitForSeconds(18.6f);
        ChangeCharacterPos(139915, 42, 1);
        ChangeCharacterPos(139901, 10, 1);
        ChangeCharacterPos(139919, 28, -1);

        
        yield return Timing.WaitForSeconds(1f);
        // Each cameo types line n+1 starting from line n, so the bubble changes from one text into
        // the other.
        ShowBubbleWithOther(GetLangContent(_story[1]), UsingSKC[139915].transform, 139915, GetLangContent(_story[0]));

        yield return Timing.WaitForSeconds(2f);
        ShowBubbleWithOther(GetLangContent(_story[3]), UsingSKC[139901].transform, 139901, GetLangContent(_story[2]));

        yield return Timing.WaitForSeconds(2f);
        ShowBubbleWithOther(GetLangContent(_story[5]), UsingSKC[139919].transform, 139919, GetLangContent(_story[4]));

        yield return Timing.WaitForSeconds(2f);
        ResetBubble(Vector3.zero);

        yield return Timing.WaitForSeconds(.4f);
        UsingSKC[139915].gameObject.SetActive(false);
        UsingSKC[139901].gameObject.SetActive(false);
        UsingSKC[139919].gameObject.SetActive(false);

        ChangeCharacterPos(139905, 42, 1);
        ChangeCharacterPos(139918, 28, -1);
        ChangeCharacterPos(139916, 8, -1);
        ChangeCharacterPos(139917, 27, -1);

        yield return Timing.WaitForSeconds(1f);
        ShowBubbleWithOther(GetLangContent(_story[7]), UsingSKC[139918].transform, 139918, GetLangContent(_story[6]));

        yield return Timing.WaitForSeconds(2f);
        ShowBubbleWithOther(GetLangContent(_story[9]), UsingSKC[139917].transform, 139917, GetLangContent(_story[8]));

        yield return Timing.WaitForSeconds(2f);
        ShowBubbleWithOther(GetLangContent(_story[11]), UsingSKC[139916].transform, 139916, GetLangContent(_story[10]));

        yield return Timing.WaitForSeconds(2f);
        ShowBubbleWithOther(GetLangContent(_story[13]), UsingSKC[139905].transform, 139905, GetLangContent(_story[12]));

        yield return Timing.WaitForSeconds(2f);
        ResetBubble(Vector3.zero);

        yield return Timing.WaitForSeconds(1.0f);
        UsingSKC[139905].gameObject.SetActive(false);
        UsingSKC[139916].gameObject.SetActive(false);
        UsingSKC[139918].gameObject.SetActive(false);
        UsingSKC[139917].gameObject.SetActive(false);

        yield return Timing.WaitForSeconds(18.0f);

        ChangeCharacterPos(139916, 11, 1);
        ChangeCharacterPos(139919, 26, -1);
        ChangeCharacterPos(139901, 10, 1);
        ChangeCharacterPos(139917, 28, 1);

        yield return Timing.WaitForSeconds(1.3f);
        UsingSKC[139916].gameObject.SetActive(false);
        UsingSKC[139901].gameObject.SetActive(false);

        ChangeCharacterPos(139915, 12, 1);
        ChangeCharacterPos(139905, 6, -1);
        ChangeCharacterPos(139917, 27, -1);
        ChangeCharacterPos(139918, 8, 1);
        ChangeCharacterPos(139919, 10, 1);

        yield return Timing.WaitForSeconds(1.4f);
        UsingSKC[139915].gameObject.SetActive(false);
        UsingSKC[139917].gameObject.SetActive(false);
        UsingSKC[139918].gameObject.SetActive(false);

        ChangeCharacterPos(139915, 42, -1);
        ChangeCharacterPos(139919, 28, 1);
        ChangeCharacterPos(139901, 26, -1);
        ChangeCharacterPos(139905, 12, 1);

        yield return Timing.WaitForSeconds(1f);
        // Every avatar used in the cameos goes back to the pool before the credits finish.
        RecycleAvatar(UsingSKC[100000], 100000);
        RecycleAvatar(UsingSKC[139901], 139901);
        RecycleAvatar(UsingSKC[139905], 139905);
        RecycleAvatar(UsingSKC[139915], 139915);
        RecycleAvatar(UsingSKC[139916], 139916);
        RecycleAvatar(UsingSKC[139917], 139917);
        RecycleAvatar(UsingSKC[139918], 139918);
        RecycleAvatar(UsingSKC[139919], 139919);

        underlayer.gameObject.SetActive(true);
        while (_waitForCredits)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }

        // Final talk

        yield return Timing.WaitForSeconds(5.0f);
        partTWO.gameObject.SetActive(true);
        _story = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(320003).ToArray();
        
        string _content = string.Empty;
        float _time = 0f;
        EventDelegate _yesEvent = null;
        EventDelegate _noEevnt = null;

        // Yes and No both type a reply, disable and clear both buttons, and clear _waitForAnswer
        // once the reply has finished typing. The loop below polls that flag every 3 seconds.
        _yesEvent = new EventDelegate(() =>
        {
            _content = GetLangContent(_story[1]);
            _time = _content.Length * 0.08f;
            donationText.text = string.Empty;
            MainInfo.ReplaceSymbols(ref _content);
            DOTween.To(() => donationText.text, x => donationText.text = x, _content, _time)
                .SetId("valvatecFillingText_ForEnding").OnComplete(() =>
                {
                    _waitForAnswer = false;
                });
            for (int i = 0; i < fakedDonation.childCount; ++i)
            {
                fakedDonation.GetChild(i).GetComponent<BoxCollider>().enabled = false;
                fakedDonation.GetChild(i).GetComponent<UILabel>().color = Color.clear;
            }
        });
        _noEevnt = new EventDelegate(() =>
        {
            _content = GetLangContent(_story[2]);
            _time = _content.Length * 0.08f;
            donationText.text = string.Empty;
            MainInfo.ReplaceSymbols(ref _content);
            DOTween.To(() => donationText.text, x => donationText.text = x, _content, _time)
                .SetId("valvatecFillingText_ForEnding").OnComplete(() =>
                {
                    _waitForAnswer = false;
                });
            for (int i = 0; i < fakedDonation.childCount; ++i)
            {
                fakedDonation.GetChild(i).GetComponent<BoxCollider>().enabled = false;
                fakedDonation.GetChild(i).GetComponent<UILabel>().color = Color.clear;
            }
        });
		
        _waitForAnswer = true;
        _content = GetLangContent(_story[0]);
        _time = _content.Length * 0.08f;
        donationText.text = string.Empty;
        MainInfo.ReplaceSymbols(ref _content);
        // The question types in at 0.08 seconds per character. Only after it has finished are the
        // buttons shown, enabled and given their handlers.
        DOTween.To(() => donationText.text, x => donationText.text = x, _content, _time)
            .SetId("valvatecFillingText_ForEnding").OnComplete(() =>
        {
            fakedDonation.gameObject.SetActive(true);
            for (int i = 0; i < fakedDonation.childCount; ++i)
            {
                fakedDonation.GetChild(i).GetComponent<BoxCollider>().enabled = true;
                fakedDonation.GetChild(i).GetComponent<UILabel>().color = Color.white;
            }
            fakedDonation.Find("Yes").GetComponent<UIEventTrigger>().onClick.Add(_yesEvent);
            fakedDonation.Find("No").GetComponent<UIEventTrigger>().onClick.Add(_noEevnt);
        });

        while (_waitForAnswer)
        {
            yield return Timing.WaitForSeconds(3);
        }
		DipScreenController.DipToBlack(3f, () =>
        {
			underlayer.gameObject.SetActive(false);
            partTWO.gameObject.SetActive(false);
            EndingEvent();
        });
    }
    /// <summary>
    /// Plays a five-line portrait conversation between NPC 100001 on the right and NPC 120001 on
    /// the left, driven by taps. The cast is loaded fully transparent at pose 43 and later fades in
    /// one by one, walking to pose 20 over 7 seconds, and the hero finally walks to pose 31 and
    /// transforms. A last dip recycles every avatar and calls EndingEvent.
    /// </summary>
    IEnumerator<float> SecondEndingPerform()
    {
        partThree.gameObject.SetActive(true);

        CheckFloor(31, 0.5f);
        CamTrans.DOMoveX(Poses[31].position.x, .1f);
        DarkDoorOpen.gameObject.SetActive(true);
        chRenderQFix_R.enabled = true;

        LoadBigCharacter(100001, E_TalkSide.Right, out curNpc_R);
        LoadBigCharacter(120001, E_TalkSide.Left, out curNpc_L);

        LoadCharacter(100001, 44, "Idle", -1, false, "Hero_02_Skin2", 10);

        LoadCharacter(100000, 43, "Walk", 1, true, "Hero_Skin3", 11);
        LoadCharacter(139901, 43, "Walk", 1, true, "Hero_Skin3", 11, true);
        LoadCharacter(139905, 43, "Walk", 1, true, "Hero_Skin3", 11, true);
        LoadCharacter(139915, 43, "Walk", 1, true, "Hero_Skin3", 11, true);
        LoadCharacter(139916, 43, "Walk", 1, true, "Hero_Skin3", 11, true);
        LoadCharacter(139917, 43, "Walk", 1, true, "Hero_Skin3", 11, true);
        LoadCharacter(139918, 43, "Walk", 1, true, "Hero_Skin3", 11, true);
        LoadCharacter(139919, 43, "Walk", 1, true, "Hero_Skin3", 11, true);

        UsingSKC[100000].SKAnim.skeleton.SetColor(Color.clear);
        UsingSKC[139901].SKAnim.skeleton.SetColor(Color.clear);
        UsingSKC[139905].SKAnim.skeleton.SetColor(Color.clear);
        UsingSKC[139915].SKAnim.skeleton.SetColor(Color.clear);
        UsingSKC[139916].SKAnim.skeleton.SetColor(Color.clear);
        UsingSKC[139917].SKAnim.skeleton.SetColor(Color.clear);
        UsingSKC[139918].SKAnim.skeleton.SetColor(Color.clear);
        UsingSKC[139919].SKAnim.skeleton.SetColor(Color.clear);

        var _bigTalkStory = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(320004).ToArray();
        var _animTalkStory = DataManager_Super.Instance.GetGameDataGroupByID<basebuhoStory>(320005).ToArray();
        // The conversation is built only on the first run. A replay reuses the same lines,
        // including the names captured then.
        if (endingConversation.Count == 0)
        {
            endingConversation.Add(new EndingConversation() { id = 100001, side = E_TalkSide.Right, name = curNpc_R, animName = MainInfo.Instance.GetHeroCHExpression(3), content = GetLangContent(_bigTalkStory[0]) });
            endingConversation.Add(new EndingConversation() { id = 120001, side = E_TalkSide.Left, name = curNpc_L, animName = MainInfo.Instance.GetHeroCHExpression(0), content = GetLangContent(_bigTalkStory[1]) });
            endingConversation.Add(new EndingConversation() { id = 100001, side = E_TalkSide.Right, name = curNpc_R, animName = MainInfo.Instance.GetHeroCHExpression(1), content = GetLangContent(_bigTalkStory[2]) });
            endingConversation.Add(new EndingConversation() { id = 100001, side = E_TalkSide.Right, name = curNpc_R, animName = "05_Black", content = GetLangContent(_bigTalkStory[3]) });
            endingConversation.Add(new EndingConversation() { id = 120001, side = E_TalkSide.Left, name = curNpc_L, animName = MainInfo.Instance.GetHeroCHExpression(0), content = GetLangContent(_bigTalkStory[4]) });
        }

		blocker.TurnOn();
        BigTalkMainTween.PlayForward();
        ch_R.SetAnimCrossFade(MainInfo.Instance.GetHeroCHExpression(3), true);
        lastAnim_R = MainInfo.Instance.GetHeroCHExpression(3);
        chTween_R.PlayForward();
        // The right portrait starts black and eases to white over 2 seconds, 0.5 seconds after the
        // hold is released.
        ch_R.SKAnim.skeleton.SetColor(Color.black);
        
        if (talkInput.onClick.Count != 0)
        {
            talkInput.onClick.Clear();
        }
        talkInput.onClick.Add(new EventDelegate(() =>
        {
            NextStep(endingConversation.ToArray());
        }));

        // Start perform
        yield return Timing.WaitForSeconds(1.0f);
        DipScreenController.BreakHold();
		AudioManager.Instance.PlayBGM(eBGM.quanoRex, false);
        yield return Timing.WaitForSeconds(0.5f);
        Color _fadeToWhite = Color.black;
        DOTween.To(() => _fadeToWhite, x => _fadeToWhite = x, Color.white, 2f).SetEase(Ease.InCubic)
            .OnUpdate(delegate
        {
            ch_R.SKAnim.skeleton.SetColor(_fadeToWhite);
        });
        yield return Timing.WaitForSeconds(1.5f);
        _waitForBigTalk = true;
        IsTalking = true;
        CurStep = -1;
        // The first line passes customColor, so the speaker and listener tint does not override
        // the fade that is still running.
        NextStep(endingConversation.ToArray(), true);
        talkInput.gameObject.SetActive(true);
		
        // NextStep clears _waitForBigTalk once the last line has been tapped past and the main
        // tween has reversed.
        while (_waitForBigTalk)
        {
            yield return Timing.WaitForSeconds(1f);
        }
        
        talkInput.onClick.Clear();
        
        PerformHeroMove(100000, 43, 20, 7, "Hero_Skin3");
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);
        PerformHeroMove(139901, 43, 20, 7, "Hero_Skin3");
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);
        PerformHeroMove(139905, 43, 20, 7, "Hero_Skin2");
        SEPlayer.SEPlayOneShot(3, 1f);
        yield return Timing.WaitForSeconds(.5f);
        ShowBubbleWithOther(GetLangContent(_animTalkStory[0]), UsingSKC[100001].transform, 100001);
        yield return Timing.WaitForSeconds(1f);
        PerformHeroMove(139915, 43, 20, 7, "Hero_Skin3");
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);
        PerformHeroMove(139916, 43, 20, 7, "Hero_Skin3");
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);

        ResetBubble(Vector3.zero);
        PerformHeroMove(100000, 43, 20, 7);
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);
        PerformHeroMove(139901, 43, 20, 7);
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);
        PerformHeroMove(139905, 43, 20, 7);
        SEPlayer.SEPlayOneShot(3, 1f);
        yield return Timing.WaitForSeconds(.5f);
        ShowBubbleWithOther(GetLangContent(_animTalkStory[1]), UsingSKC[100001].transform, 100001);
        yield return Timing.WaitForSeconds(1f);
        PerformHeroMove(139915, 43, 20, 7);
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);
        PerformHeroMove(139916, 43, 20, 7);
        SEPlayer.SEPlayOneShot(2, 1f);
        yield return Timing.WaitForSeconds(1.5f);
        ResetBubble(Vector3.zero);

        yield return Timing.WaitForSeconds(1.5f);
        PerformHeroMove(100000, 43, 31, 2.5f, "Hero");
        SEPlayer.SEPlayOneShot(4, 1f);
        yield return Timing.WaitForSeconds(.4f);
        ShowBubbleWithOther(GetLangContent(_animTalkStory[2]), UsingSKC[100001].transform, 100001);
        yield return Timing.WaitForSeconds(2f);
        UsingSKC[100000].SetAnimCrossFade("Idle", true);
        yield return Timing.WaitForSeconds(.6f);
        ShowBubbleWithOther(GetLangContent(_animTalkStory[3]), UsingSKC[100001].transform, 100001);
        yield return Timing.WaitForSeconds(3f);
        ResetBubble(Vector3.zero);
        UsingSKC[100000].SetAnim("Evove2", false);
        SEPlayer.SEPlayOneShot(1, 1f);
        yield return Timing.WaitForSeconds(2f);
        AudioManager.Instance.BGMPlayer.FadeOutAnyway(new AudioSetting() { fadeTime = 3f });
        DipScreenController.DipToBlack(3f, () =>
        {
            RecycleAvatar(UsingSKC[100000], 100000);
            RecycleAvatar(UsingSKC[100001], 100001);
            RecycleAvatar(UsingSKC[139901], 139901);
            RecycleAvatar(UsingSKC[139905], 139905);
            RecycleAvatar(UsingSKC[139915], 139915);
            RecycleAvatar(UsingSKC[139916], 139916);
            RecycleAvatar(UsingSKC[139917], 139917);
            RecycleAvatar(UsingSKC[139918], 139918);
            RecycleAvatar(UsingSKC[139919], 139919);
            IsTalking = false;
            EndingEvent();
        }, true);
    }
	/// <summary>
	/// Restores the scene after a review: scene music, light backgrounds below index 11, and every
	/// input, worker, door, the TV, idle hero and camera dragging. After 1 second it releases the
	/// black hold.
	/// </summary>
	IEnumerator<float> EndingBack()
	{
		yield return Timing.WaitForSeconds(3.0f);
		AudioManager.Instance.PlayBGM(eBGM.quanoRex, false);
		if (PlayerSave.Instance.GetbuhoEventIdx < 11)
		{
			UpFloorRenderer.sprite = Resources.Load<Sprite>(string.Format("{0}BG_Studio_Light", "Image/quanoRex/"));
			DownFloorRenderer.sprite = Resources.Load<Sprite>(string.Format("{0}BG_Base_Light", "Image/quanoRex/"));
		}

		DarkDoorOpen.gameObject.SetActive(false);
		
		valvatecWorkerInputParent.gameObject.SetActive(true);
		OtherInputParent.gameObject.SetActive(true);
		SetGOs(true);
		SwitchWorkerHint(true);
		valvatecWorkerLabelParent.gameObject.SetActive(true);
		var _tempDoor = OtherEObjs[OtherEObjsIdx["Door_01"]];
		_tempDoor.GameObject.SetActive(true);
		_tempDoor = OtherEObjs[OtherEObjsIdx["Door_02"]];
		_tempDoor.GameObject.SetActive(true);
		_tempDoor = OtherEObjs[OtherEObjsIdx["Door_03"]];
		_tempDoor.GameObject.SetActive(true);
		BGParent.Find("TV_valvatec").gameObject.SetActive(true);
        HeroSK.SetAnim("Idle", true);
		CamDragEnabled = true;

		yield return Timing.WaitForSeconds(1.0f);
		DipScreenController.BreakHold();
	}

    /// <summary>
    /// The label starts 150 below its target. A tween eases a separate vector toward 50 below the
    /// target over _time, and each frame adds that tween's change plus an upward drift of 5 units
    /// per second. For example, a target y of 225 starts at 75 and eases to 175 in 1.5 seconds
    /// while drifting. Alpha rises to 1 after a 0.5-second delay.
    /// </summary>
    public IEnumerator<float> SetDialog(GameObject _obj, Vector3 _pos, string _content, float _time, Ease _ease = Ease.Linear)
    {
        Vector3 _oriPos = Vector3.zero;
        Vector3 _velocityPos = Vector3.zero;
        Vector3 _oldPos = Vector3.zero;
        Vector3 _newPos = Vector3.zero;
        Vector3 _addPos = Vector3.up * 5.0f;

        _oriPos.Set(_pos.x, _pos.y - 150, _pos.z);
        _obj.transform.localPosition = _oriPos;
        _obj.GetComponentInChildren<UILabel>().text = _content;
        _velocityPos = _oldPos = _newPos = _obj.transform.localPosition;

        DOTween.To(() => _velocityPos, x => _velocityPos = x, _pos - Vector3.up * 50f, _time).SetEase(Ease.OutQuad);
        DOTween.To(() => _obj.GetComponent<UIWidget>().alpha, x => _obj.GetComponent<UIWidget>().alpha = x, 1f, _time).SetEase(_ease).SetDelay(0.5f);
        _dialogMoving = true;
        // _dialogMoving is shared by all running dialog coroutines, so one ResetDialog call stops
        // every one of them.
        while (_dialogMoving)
        {
            _newPos += _velocityPos - _oldPos + (_addPos * Time.deltaTime);
            _obj.transform.localPosition = _newPos;
            _oldPos = _velocityPos;
            yield return Timing.WaitForOneFrame;
        }
    }
    /// <summary>
    /// Slides the whole dialog group to _posY and restarts its alpha tween from the beginning.
    /// </summary>
    public void SetDialogParent(GameObject _obj, float _posY, float _time, Ease _ease = Ease.Linear)
    {
        _obj.transform.DOLocalMoveY(_posY, _time).SetEase(_ease);
        _obj.GetComponent<TweenAlpha>().ResetToBeginning();
        _obj.GetComponent<TweenAlpha>().PlayForward();
    }
    /// <summary>
    /// Stops every drifting label, makes all six invisible, and puts the group back at the origin
    /// with full alpha, ready for the next wave.
    /// </summary>
    public void ResetDialog()
    {
        _dialogMoving = false;
        for (int i = 0; i < 6; ++i)
        {
            dialogPool[i].GetComponent<UIWidget>().alpha = 0f;
        }

        dialogObj.localPosition = Vector3.zero;
        dialogObj.GetComponent<UIWidget>().alpha = 1;
    }
    /// <summary>
    /// Used in the endings. The bubble follows _obj through UpdateTalkObjs while IsTalking is set.
    /// Both hero ids, 100000 and 100001, use height 165. An empty _hideContent shows the text at
    /// once; otherwise the text starts from _hideContent and types toward _content at 0.03 seconds
    /// per character after a 0.2-second delay.
    /// </summary>
    void ShowBubbleWithOther(string _content, Transform _obj, int npcID = 0, string _hideContent = "")
    {
        MainInfo.ReplaceSymbols(ref _content);

        ResetBubble(Vector3.zero);

        _bubbleTarget = _obj;

        Vector3 _tempContent = Vector3.zero;
        _tempContent.Set(-98,
        (npcID != 100000 && npcID != 100001) ? (!IsbuhoAnimal(npcID) ? MainInfo.Instance.GetbuhorHeight(npcID) : 120) : 120 + 45, 0);
        BubbleContent.transform.localPosition = _tempContent;

        BubbleTween.ResetToBeginning();
        BubbleTween.PlayForward();

        if (_hideContent == String.Empty)
        {
            BubbleContent.text = _content;
        }
        else
        {
            float _fillTime = _content.Length * 0.03f;
            BubbleContent.text = _hideContent;
            DOTween.To(() => BubbleContent.text, x => BubbleContent.text = x, _content, _fillTime)
                .SetId("valvatecFillingText").SetEase(Ease.Linear).SetDelay(0.2f).OnComplete(() =>
                {
                    _fillingText = false;
                });
        }
    }
    /// <summary>
    /// Flips the box toward the speaker's side and fades it in when it is invisible. The text types
    /// at 0.035 seconds per character under the id "FillingText", and the continue arrow appears
    /// when it is done.
    /// </summary>
    void ShowBigTalk(string _content, E_TalkSide _side, string _name = "")
    {
        talkBoxArrow.SetActive(false);
        if (!talkBox.enabled)
        {
            talkBox.enabled = true;
        }
        talkBox.flip = (_side == E_TalkSide.Left) ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
        talkBoxName.text = MainInfo.GetLang(_name);
        if (talkBox.color.a <= 0)
        {
            talkBoxTween.PlayForward();
        }
        talkBoxContent.text = string.Empty;

        MainInfo.ReplaceSymbols(ref _content);

        _fillingText = true;

        float _fillTime = _content.Length * 0.035f;
        DOTween.To(() => talkBoxContent.text, x => talkBoxContent.text = x, _content, _fillTime).SetId("FillingText").OnComplete(delegate
        {
            _fillingText = false;
            talkBoxArrow.SetActive(true);
        });
    }

	/// <summary>
	/// The NPC's kind chooses the skeleton folder. Kind 1 with "Idle_Hero" uses the worker skeleton
	/// instead of its own, and any kind not listed keeps the current skeleton. _toHero reads the
	/// hero's NPC data instead of its own. X scale is 0.12 times _face, and _preload leaves the
	/// avatar loaded but inactive.
	/// </summary>
	void LoadCharacter(int _id, int _pos, string _animName, int _face, bool _preload = false, string _skinName = "", int _order = 10, bool _toHero = false)
    {
        var _anim = CreateAvatar(_id);
        baseNpc _baseNpc = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_id);
        if (_toHero)
        {
            _baseNpc = DataManager_Super.Instance.GetGameDataByID<baseNpc>(100000);
        }
        int kind = _baseNpc.kind;
        string _backPath = string.Empty;
        switch (kind)
        {
            case 1:
                if (_animName == "Idle_Hero")
                {
                    _backPath = "SpineModules/quanoRex/Valvatec_buhors/Buhors_SkeletonData";
                }
                else
                {
                    _backPath = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/Hero/", _baseNpc.skeleton[0], _baseNpc.skeleton[1]);
                }
                break;
            case 2:
                _backPath = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/Hero/", _baseNpc.skeleton[0], _baseNpc.skeleton[1]);
                break;
            case 5:
                _backPath = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/quanoRex/", _baseNpc.skeleton[0], _baseNpc.skeleton[1]);
                break;
            default:
                break;
        }
        SkeletonDataAsset _skelatonAsset = null;
        if (_backPath != string.Empty)
        {
            _skelatonAsset = Resources.Load<SkeletonDataAsset>(_backPath);
            _anim.SetSkeleton(_skelatonAsset, _baseNpc.skeleton[2], (int)E_TalkSide.Left);
        }
        if (_skinName != string.Empty)
        {
            _anim.SetSkin(_skinName);
        }
        _anim.GetComponent<MeshRenderer>().sortingOrder = _order;
        _anim.transform.position = Poses[_pos].position;
        _anim.transform.localScale = new Vector3(.12f * _face, .12f, 1);
        _anim.SetAnimCrossFade(_animName, true);
        _anim.gameObject.SetActive(!_preload);
    }
	
	/// <summary>
	/// Loads the NPC's portrait skeleton onto the left or right portrait and returns its first name
	/// entry. The left portrait uses a fixed X of 60, and the right one uses the character's own X.
	/// The flip rules are opposite for the two sides.
	/// </summary>
	void LoadBigCharacter(int _id, E_TalkSide _side, out string _npcName)
    {
        SKAnimController _anim = (_side == E_TalkSide.Left) ? ch_L : ch_R;
        baseCharacter _baseCh = DataManager_Super.Instance.GetGameDataByKey<baseCharacter>("npc_id", _id);
        baseNpc _baseNpc = DataManager_Super.Instance.GetGameDataByID<baseNpc>(_id);
        string _backPath = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/CHPic/", _baseNpc.pic[0], _baseNpc.pic[1]);
        SkeletonDataAsset _skelatonAsset = Resources.Load<SkeletonDataAsset>(_backPath);
        _anim.SKAnim.AnimationName = "00_Idle";
        _npcName = _baseNpc.name[0];
        _anim.SetSkeleton(_skelatonAsset, _baseNpc.pic[2], (int)E_TalkSide.Left);

        switch (_side)
        {
            case E_TalkSide.Left:
                ch_L.transform.localPosition = new Vector3(60, -376 + _baseCh.talk_spine_y);
                ch_L.transform.localScale = new Vector3((_baseCh.talk_spine_flip == 1) ? 1.5f : -1.5f, 1.5f, 1);
                break;
            case E_TalkSide.Right:
                ch_R.transform.localPosition = new Vector3(_baseCh.talk_spine_x, -376 + _baseCh.talk_spine_y);
                ch_R.transform.localScale = new Vector3((_baseCh.talk_spine_flip == 0) ? 1.5f : -1.5f, 1.5f, 1);
                break;
        }
    }
	/// <summary>
	/// Moves an avatar that is already loaded to a pose, sets its facing as 0.12 times _face, and
	/// shows it.
	/// </summary>
	void ChangeCharacterPos(int _id, int _idx, int _face)
    {
        UsingSKC[_id].transform.position = Poses[_idx].position;
        UsingSKC[_id].transform.localScale = new Vector3(.12f * _face, .12f, 1);
        UsingSKC[_id].gameObject.SetActive(true);
    }
	/// <summary>
	/// Starts the avatar at _startPos with an invisible skeleton and shadow, and moves it linearly
	/// in X to _endPos. After 0.2 seconds it fades the skeleton to white over 1 second and the
	/// shadow to half-transparent black over 2 seconds, both with an elastic ease.
	/// </summary>
	void PerformHeroMove(int _id, int _startPos, int _endPos, float _time, string _skinName = "")
    {
        Color _fadeIn = new Color(1f, 1f, 1f, 0f);
        Color _fadeInShad = Color.clear;
        UsingSKC[_id].transform.position = Poses[_startPos].position;
        UsingSKC[_id].SKAnim.skeleton.SetColor(_fadeIn);
        UsingSKC[_id].GetComponentInChildren<SpriteRenderer>().color = _fadeInShad;
        if (_skinName != string.Empty)
        {
            UsingSKC[_id].SetSkin(_skinName);
        }
        UsingSKC[_id].gameObject.SetActive(true);
        UsingSKC[_id].transform.DOMoveX(Poses[_endPos].position.x, _time).SetEase(Ease.Linear);
        DOTween.To(() => _fadeIn, x => _fadeIn = x, Color.white, 1f).SetDelay(0.2f).SetEase(Ease.InOutElastic).OnUpdate(delegate
        {
            UsingSKC[_id].SKAnim.skeleton.SetColor(_fadeIn);
        });
        DOTween.To(() => _fadeInShad, x => _fadeInShad = x, Color.black * .5f, 2f).SetDelay(0.2f).SetEase(Ease.InOutElastic).OnUpdate(delegate
        {
            UsingSKC[_id].GetComponentInChildren<SpriteRenderer>().color = _fadeInShad;
        });
    }
    /// <summary>
    /// A tap while a line is typing completes that line. Past the last line, every tween is
    /// reversed and, once the main tween has reversed, the blocker turns off and _waitForBigTalk
    /// clears. Otherwise the speaker's expression changes only when it differs from the last one,
    /// the portrait slides in when it is still at its start, and the speaker is tinted white and
    /// the listener gray over 0.2 seconds.
    /// </summary>
    void NextStep(EndingConversation[] _story, bool customColor = false)
    {
        if (_fillingText)
        {
            DOTween.Kill("FillingText");
            _tempContent = _story[CurStep].content;
            MainInfo.ReplaceSymbols(ref _tempContent);
            talkBoxContent.text = _tempContent;
            _fillingText = false;
            talkBoxArrow.SetActive(true);
            return;
        }

        CurStep += 1;
        if (CurStep >= _story.Length)
        {
            TalkInput.onClick.Clear();
            CurStep = -1;
            chTween_R.PlayReverse();
            chTween_L.PlayReverse();
            talkBoxTween.PlayReverse();
            BigTalkMainTween.PlayReverse(new EventDelegate(delegate()
            {
				blocker.TurnOff();
				_waitForBigTalk = false;
            }));
            talkInput.gameObject.SetActive(false);
            return;
        }
        switch (_story[CurStep].side)
        {
            case E_TalkSide.Left:
                if (lastAnim_L != _story[CurStep].animName)
                {
                    ch_L.SetAnimCrossFade(_story[CurStep].animName, true);
                    lastAnim_L = _story[CurStep].animName;
                }
                if (chTween_L.transform.localPosition == chTween_L.from)
                {
                    chTween_L.PlayForward();
                }
                break;
            case E_TalkSide.Right:
                if (lastAnim_R != _story[CurStep].animName)
                {
                    ch_R.SetAnimCrossFade(_story[CurStep].animName, true);
                    lastAnim_R = _story[CurStep].animName;
                }
                if (chTween_R.transform.localPosition == chTween_R.from)
                {
                    chTween_R.PlayForward();
                }
                break;
            default:
                break;
        }

        if (customColor)
        {
            // Do nothing
        }
        else
        {
            Color _tempCCL = (_story[CurStep].side == E_TalkSide.Left) ? Color.white : Color.gray;
            Color _tempCCR = (_story[CurStep].side == E_TalkSide.Right) ? Color.white : Color.gray;
            DOTween.To(() => _tempCCL, x => _tempCCL = x, (_story[CurStep].side == E_TalkSide.Left) ? Color.white : Color.gray, 0.2f).OnUpdate(delegate
            {
                ch_L.SKAnim.skeleton.SetColor(_tempCCL);
            });
            DOTween.To(() => _tempCCR, x => _tempCCR = x, (_story[CurStep].side == E_TalkSide.Right) ? Color.white : Color.gray, 0.2f).OnUpdate(delegate
            {
                ch_R.SKAnim.skeleton.SetColor(_tempCCR);
            });
        }
        
        ShowBigTalk(_story[CurStep].content, _story[CurStep].side, _story[CurStep].name);
    }

    /// <summary>
    /// One line of the ending conversation: speaker id, side, name, portrait animation and
    /// already-localised text.
    /// </summary>
    struct EndingConversation
    {
        public int id;
        public E_TalkSide side;
        public string name;
        public string animName;
        public string content;
    }
    #endregion
}
