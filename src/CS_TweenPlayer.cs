/*
 * Plays a list of groups of NGUI tweens one group after another, either forward from the first
 * group or backward from the last, inside an MEC coroutine tagged with a per-instance GUID for
 * that direction. A group can wait before it starts (LatePlaySelf) and before the next group
 * starts (LatePlayNext), and all members of a group start in the same frame. Finish callbacks are
 * rewired on every run: a group's OnFinished goes onto its last member, and the caller's callback
 * goes onto one chosen member. ResetAll stops the most recently started run through the shared
 * _Coroutine tag and rewinds the tweeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;

[AddComponentMenu("valvatec/CS_TweenPlayer")]
public class CS_TweenPlayer : MonoBehaviour
{
	[HideInInspector]
	public bool IsPlaying{ get; private set;}

	[SerializeField]
	private bool PlayOnAwake;

	[SerializeField]
	private bool IgnoreTimeScale = true;

	/// <summary>
	/// When set, group delays are counted by TimeUtility.WaitForRealSeconds instead of
	/// Timing.WaitForSeconds.
	/// </summary>
	[SerializeField]
	private bool WaitForRealTime;

	[SerializeField]
	public List<PlayGroup> Groups = new List<PlayGroup>();

	/// <summary>
	/// _Coroutine holds the tag of the most recently started run, either the forward id or the
	/// backward id, and ResetAll kills coroutines by that tag.
	/// </summary>
	private string _Coroutine, _instanceId_forward, _instanceId_backward;

	void Start()
	{
		IsPlaying = false;

		// The tags are assigned before PlayOnAwake starts a run, so that first run is tagged too
		// and ResetAll can kill it by tag.
		_instanceId_forward = System.Guid.NewGuid ().ToString ();
		_instanceId_backward = System.Guid.NewGuid ().ToString ();

		if (PlayOnAwake) { PlayForward (); }
	}

	/// <summary>
	/// _lastIndex counts groups from the end. The caller's callback is attached to the group at
	/// index Groups.Count - _lastIndex, so the default of 1 picks the last group, and with 4 groups
	/// a value of 2 picks index 2.
	/// </summary>
	public void PlayForward(EventDelegate _onfinish = null, int _lastIndex = 1)
	{
		if (Groups.Count <= 0) 
		{ 
			return; 
		}

		// Recording the tag here points ResetAll at this run, while a run started earlier in the
		// other direction keeps its own tag.
		_Coroutine = _instanceId_forward;
		Timing.RunCoroutine (LatePlayForward (_onfinish, _lastIndex), _Coroutine);
	}

	IEnumerator<float> LatePlayForward(EventDelegate _onfinish, int _lastIndex)
	{
		IsPlaying = true;

		for (int x = 0; x < Groups.Count; x++) 
		{
			PlayGroup _group = Groups [x];

			if (_group.LatePlaySelf > 0f) 
			{
				if (!WaitForRealTime) 
				{
					yield return Timing.WaitForSeconds (_group.LatePlaySelf);
				} 
				else 
				{
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (TimeUtility.WaitForRealSeconds (_group.LatePlaySelf)));
				}
			}

			for (int y = 0; y < _group.Members.Count; y++) 
			{
				switch (_group.Members [y].Type) 
				{
				case PlayGroup.MemberType.Tweener:

					UITweener _ttween = _group.Members [y].TTween;
					// Setting the factor to 0 rewinds the tween, so PlayForward starts from the
					// beginning even when an earlier run left it finished.
					_ttween.tweenFactor = 0f;

					// Clearing drops callbacks added by earlier runs, so they do not pile up and
					// fire more than once.
					if (_ttween.onFinished.Count > 0) { _ttween.onFinished.Clear (); }
					if (y == _group.Members.Count - 1) 
					{
						if (_group.OnFinished.Count > 0) 
						{
							_ttween.onFinished.AddRange (_group.OnFinished);
						}
						if (x == Groups.Count - _lastIndex) 
						{
							// The Contains check stops the caller's callback from being added
							// twice when it is also one of the group's OnFinished entries.
							if (_onfinish != null && !_ttween.onFinished.Contains(_onfinish)) {
								_ttween.AddOnFinished (_onfinish);
							}
						}
					}

					// OnStart entries fire once per group, just before its first member starts and
					// after that member's callbacks are set up.
					if (y == 0 && _group.OnStart.Count > 0) 
					{
						for (int z = 0; z < _group.OnStart.Count; z++) 
						{
							_group.OnStart [z].Execute ();
						}
					}
					_ttween.PlayForward ();

					break;
				case PlayGroup.MemberType.PlayTween:

					UIPlayTween _ptween = _group.Members [y].PTween;
					// Set on every forward run so the play tween starts its targets from the
					// beginning, like the tweenFactor reset in the Tweener case.
					_ptween.resetOnPlay = true;
					if (_ptween.onFinished.Count > 0) { _ptween.onFinished.Clear (); }
					if (y == _group.Members.Count - 1 && _group.OnFinished.Count > 0) 
					{
						_ptween.onFinished.AddRange (_group.OnFinished);
					}
					if (x == Groups.Count - _lastIndex) {
						if (y == _group.Members.Count - 1) 
						{							
							if (_onfinish != null && !_ptween.onFinished.Contains (_onfinish)) {
								_ptween.onFinished.Add (_onfinish);
							}
						}
					}

					if (y == 0 && _group.OnStart.Count > 0) 
					{
						for (int z = 0; z < _group.OnStart.Count; z++) 
						{
							_group.OnStart [z].Execute ();
						}
					}
					// Play(true) plays forward; the reverse path calls Play(false).
					_ptween.Play (true);

					break;
				}
			}

			// LatePlayNext is counted from the moment all members were started, not from when they
			// finish, so the next group can begin while this one is still moving.
			if (_group.LatePlayNext > 0f) 
			{
				if (!WaitForRealTime) 
				{
					yield return Timing.WaitForSeconds (_group.LatePlayNext);
				} 
				else 
				{
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (TimeUtility.WaitForRealSeconds (_group.LatePlayNext)));
				}
			}
		}

		// This line runs only when the coroutine completes; for a killed run, ResetAll clears
		// IsPlaying instead.
		IsPlaying = false;
	}

	public void PlayReverse(EventDelegate _onfinish = null, int _lastIndex = 1)
	{
		if (Groups.Count <= 0) 
		{ 
			return; 
		}

		_Coroutine = _instanceId_backward;
		Timing.RunCoroutine (LatePlayReverse (_onfinish, _lastIndex), _Coroutine);
	}

	/// <summary>
	/// Walks groups and members from last to first. The group OnStart and OnFinished lists are not
	/// used, and tweens are not rewound, so each one reverses from its current position. The
	/// caller's callback goes on member 0 of group 0, which starts last, and _lastIndex is not
	/// read.
	/// </summary>
	IEnumerator<float> LatePlayReverse(EventDelegate _onfinish, int _lastIndex)
	{
		IsPlaying = true;

		for (int x = Groups.Count - 1; x >= 0; x--) 
		{
			PlayGroup _group = Groups [x];

			// Each group keeps its own delays: its LatePlaySelf still comes before it and its
			// LatePlayNext after it, now moving toward lower indices.
			if (_group.LatePlaySelf > 0f) 
			{
				if (!WaitForRealTime) 
				{
					yield return Timing.WaitForSeconds (_group.LatePlaySelf);
				} 
				else 
				{
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (TimeUtility.WaitForRealSeconds (_group.LatePlaySelf)));
				}
			}

			for (int y = _group.Members.Count - 1; y >= 0; y--) 
			{
				switch (_group.Members [y].Type) 
				{
				case PlayGroup.MemberType.Tweener:

					UITweener _ttween = _group.Members [y].TTween;
					if (_ttween.onFinished.Count > 0) { _ttween.onFinished.Clear (); }

					if (x == 0 && y == 0 && _onfinish != null && !_ttween.onFinished.Contains(_onfinish)) {
						_ttween.AddOnFinished (_onfinish);
					}

					_ttween.PlayReverse ();

					break;
				case PlayGroup.MemberType.PlayTween:

					UIPlayTween _ptween = _group.Members [y].PTween;
					if (_ptween.onFinished.Count > 0) { _ptween.onFinished.Clear (); }
					if (x == 0 && y == 0 && _onfinish != null && !_ptween.onFinished.Contains(_onfinish)) {
						_ptween.onFinished.Add (_onfinish);
					}

					_ptween.Play (false);

					break;
				}
			}

			if (_group.LatePlayNext > 0f) 
			{
				if (!WaitForRealTime) 
				{
					yield return Timing.WaitForSeconds (_group.LatePlayNext);
				} 
				else 
				{
					yield return Timing.WaitUntilDone (Timing.RunCoroutine (TimeUtility.WaitForRealSeconds (_group.LatePlayNext)));
				}
			}
		}

		IsPlaying = false;
	}

	/// <summary>
	/// With _setFactor false, every tweener is reset to its beginning except one whose object name
	/// equals _exception. With _setFactor true, only the factor is set to 0 and _exception is
	/// ignored. PlayTween members are left untouched in both modes.
	/// </summary>
	public void ResetAll(bool _setFactor = false, string _exception = "")
	{
		if (IsPlaying) 
		{
			// Only the run tagged by the most recent Play call is stopped.
			Timing.KillCoroutines (_Coroutine);
			IsPlaying = false;
		}

		for (int x = 0; x < Groups.Count; x++) 
		{
			PlayGroup _group = Groups [x];
			for (int y = 0; y < _group.Members.Count; y++) 
			{
				switch (_group.Members [y].Type) 
				{
				case PlayGroup.MemberType.Tweener:

					UITweener _ttween = _group.Members [y].TTween;
					if (!_setFactor)
					{
						// This break leaves the switch and not the loop, so only this one member
						// is skipped.
						if (_ttween.name.Equals (_exception)) { break; }
						_ttween.ResetToBeginning ();
					} 
					else 
					{
						_ttween.tweenFactor = 0f;
					}

					break;
				case PlayGroup.MemberType.PlayTween:

					break;
				}
			}
		}
	}

	/// <summary>
	/// One step of the sequence: its members start together between the two delays, with optional
	/// start and finish events.
	/// </summary>
	[System.Serializable]
	public class PlayGroup
	{
		public List<Member> Members;

		/// <summary>
		/// Seconds to wait before this group starts and after it has started all its members. A
		/// value of zero or less skips that wait.
		/// </summary>
		public float LatePlaySelf, LatePlayNext;

		public List<EventDelegate> OnStart;
		/// <summary>
		/// On forward runs this is attached to the group's last member, so it fires when that
		/// member's tween finishes.
		/// </summary>
		public List<EventDelegate> OnFinished;
		[HideInInspector]
		public string CustomGN;
		[HideInInspector]
		public bool CustomLPN;

		/// <summary>
		/// OnStart is not recreated here and keeps its previous list, or gets an empty one if it had none.
		/// </summary>
		public void Init()
		{
			Members = new List<PlayGroup.Member> ();

			LatePlaySelf = 0f;
			LatePlayNext = 0f;
			CustomLPN = false;

			OnFinished = new List<EventDelegate> ();
			if (OnStart == null) { OnStart = new List<EventDelegate> (); }
		}

		public void SetGN(string _name)
		{
			CustomGN = _name;
		}

		[System.Serializable]
		public class Member
		{
			/// <summary>
			/// Selects which of TTween or PTween the player reads; the other field is ignored.
			/// </summary>
			public MemberType Type;
			public UITweener TTween;
			public UIPlayTween PTween;
			[HideInInspector]
			public int TweenIndex;
		}

		public enum MemberType
		{
			Tweener, PlayTween
		}
	}
}
