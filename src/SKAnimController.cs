/*
 * Wraps a Spine SkeletonAnimation on the same object: it loads skeleton data and skins, plays
 * animations on track 0 with optional completion callbacks, and routes Spine animation events to
 * registered actions. Completion callbacks are deferred by 0.1 seconds through MEC coroutines.
 * Event actions live in one dictionary shared by a single default entry and per-animation-name
 * entries. The subscribe coroutines poll every 0.5 seconds until the skeleton and its state exist,
 * so actions can be registered before the skeleton is initialized.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Spine.Unity;

using MEC;

public class SKAnimController : MonoBehaviour
{
#region Data
	private string _path = string.Empty;

	private int _combo;
	private int _maxCombo;

	private SkeletonAnimation _skAnim;
	
	private Dictionary<string, Action> _mEvents = new Dictionary<string, Action>();
	private Action _endEvent;

	private const string DefaultEventName = "Default";
#endregion

	public SkeletonAnimation SKAnim
	{
		get
		{
			if (_skAnim == null)
			{
				_skAnim = GetComponent<SkeletonAnimation>();
			}
			return _skAnim;
		}
	}

#region Inherited Methods
	void Awake()
	{
		_skAnim = GetComponent<SkeletonAnimation>();
	}
#endregion

	/// <summary>
	/// Sorting order is overridden only when _layer exceeds 5, so the default leaves the renderer's
	/// order alone. Initialize(true) rebuilds the state, so the event handler is attached to the
	/// new state afterwards.
	/// </summary>
	public void SetSkeleton(SkeletonDataAsset _data, string _skinName, int _layer = 5)
	{
		if (_skAnim == null)
		{
			_skAnim = GetComponent<SkeletonAnimation>();
		}
		
		_skAnim.AnimationName = string.Empty;
		_skAnim.skeletonDataAsset = _data;
		_skAnim.initialSkinName = _skinName;
		if (_layer > 5)
		{
			_skAnim.GetComponent<Renderer>().sortingOrder = _layer;
		}
		_skAnim.Initialize(true);
		_skAnim.state.Event += AnimationEvent;
	}
	
	public void SetSkin(string _skinName)
	{
		if (_skAnim == null)
		{
			_skAnim = GetComponent<SkeletonAnimation>();
		}
		_skAnim.skeleton.SetSkin(_skinName);
	}

	public void SetAnim(string _anim, bool _isLoop = false, float _speed = 1f, Action _onFinished = null)
	{
		if (_skAnim == null)
		{
			_skAnim = GetComponent<SkeletonAnimation>();
		}
        
		if (_skAnim.state == null) return;
		
		_skAnim.state.TimeScale = _speed;
		_skAnim.state.ClearTrack(0);
		_skAnim.state.SetAnimation(0, _anim, _isLoop);
        // The hero's Move plays once and is then followed by a looping Idle, queued with no delay.
        if (gameObject.name.Equals("Hero") && _anim.Equals("Move"))
        {
            _skAnim.state.AddAnimation(0, "Idle", true, 0);
        }

		_skAnim.state.ClearEndDelegate();
		if (_onFinished != null)
		{
			// Completion fires the callback 0.1 seconds later through _LateOnFinished.
			_skAnim.state.Complete += delegate {
				Timing.RunCoroutine(_LateOnFinished(_onFinished));
			};
		}
	}

	public void SetAnimCrossFade(string _anim, bool _isLoop = false, float _speed = 1f, Action _onFinished = null)
	{
		if (_skAnim == null)
		{
			_skAnim = GetComponent<SkeletonAnimation>();
		}
		
		_skAnim.state.TimeScale = _speed;
		_skAnim.loop = _isLoop;
		// Unlike SetAnim, this goes through the AnimationName property and leaves the current
		// track uncleared.
		_skAnim.AnimationName = _anim;
		
		if (_onFinished != null)
		{
			_skAnim.state.Complete += delegate {
				_skAnim.state.ClearEndDelegate();
				Timing.RunCoroutine(_LateOnFinished(_onFinished));
			};
		}
	}
    
	private void EndEvent(Spine.TrackEntry _trackEntry)
	{
		if (_endEvent == null) return;

		Timing.RunCoroutine(_LateOnFinished(_endEvent));
		_endEvent = null;
	}

	IEnumerator<float> _LateOnFinished(Action _onFinished)
	{
		yield return Timing.WaitForSeconds(0.1f);
		_onFinished();
	}

	public void ClearEndDelegate()
	{
		_skAnim.state.ClearEndDelegate();
	}

	/// <summary>
	/// Any Spine event, whatever its name, triggers the action stored under the default key.
	/// </summary>
	private void AnimationEvent(Spine.TrackEntry _trackEntry, Spine.Event _e)
	{
		if (_mEvents.Count <= 0) return;
		if (!_mEvents.ContainsKey(DefaultEventName)) return;

		_mEvents[DefaultEventName]();
	}
    
	private void AnimationEventByName(Spine.TrackEntry _trackEntry, Spine.Event _e)
	{
		Action temp = null;
		// Looks up the action by the currently set AnimationName, not by the event's own name.
		if (!_mEvents.TryGetValue(_skAnim.AnimationName, out temp)) return;

		temp();
	}

	/// <summary>
	/// 標記事件
	/// </summary>
	/// <param name="_event">事件</param>
	/// <param name="_manualSign">偵測是否需要等待物件初始化</param>
	public void SignEvent(Action _event, bool _manualSign = false)
	{
		_mEvents[DefaultEventName] = _event;
		if (_manualSign)
		{
			Timing.RunCoroutine(ManualSignEvent());
		}
	}
    
	IEnumerator<float> ManualSignEvent()
	{
		while (_skAnim == null)
		{
			yield return Timing.WaitForSeconds(0.5f);
		}

		while (_skAnim.state == null)
		{
			yield return Timing.WaitForSeconds(0.5f);
		}
		_skAnim.state.Event += AnimationEvent;
	}

	/// <summary>
	/// 標記事件
	/// </summary>
	/// <param name="_event">事件</param>
	/// <param name="_name">動畫名稱</param>
	public void SignEventByName(Action _event, string _name)
	{
		// Names share the dictionary with the default entry, so a name equal to DefaultEventName
		// is rejected once SignEvent has run.
		if(_mEvents.ContainsKey(_name))
		{
			Debug.LogWarning(string.Format("The Key '{0}' has already been used for another event!!", _name));
			return;
		}
		
		_mEvents.Add(_name, _event);
		
		Timing.RunCoroutine(ManualSignEventByName());
	}

	IEnumerator<float> ManualSignEventByName()
	{
		while (_skAnim == null)
		{
			yield return Timing.WaitForSeconds(0.5f);
		}

		while(_skAnim.state == null)
		{
			yield return Timing.WaitForSeconds(0.5f);
		}
		// Removing first keeps the handler attached once even when several names are registered.
		_skAnim.state.Event -= AnimationEventByName;
		_skAnim.state.Event += AnimationEventByName;
	}
	
	public void ClearEvent()
	{
		_mEvents.Clear();
		_skAnim.state.ClearAnimEventDelegate();
	}
}
