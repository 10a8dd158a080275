/*
 * Shows one or more text messages as tweened bars, drawing each bar from a pool of copies of a
 * hidden child template. ShowMsgBar hands the strings to a coroutine that takes a free bar, sets
 * its label, plays its tween and hides the bar again once the tween finishes. When several strings
 * arrive together, each one waits until the previous bar's tween y value reaches 190.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

using MEC;

public class MsgBarController : MonoBehaviour 
{
	public static MsgBarController Instance;

	private GameObject _mainObj;
  
	public class MsgBarObj
	{
		public MsgBarObj(GameObject _o)
		{
			_obj = _o;
			_isShowing = false;
			_playTween = _obj.GetComponent<UIPlayTween>();
			_tPos = _obj.GetComponent<TweenPosition>();
			_tContent = _obj.transform.GetTypeInChildren<UILabel>("Content");
		}

		public GameObject _obj{get; set;}
		public bool _isShowing{get; set;}
		public UIPlayTween _playTween{get; set;}
		public TweenPosition _tPos{get; set;}
		public UILabel _tContent{get; set;}

		public float _tValue{get{return _tPos.value.y;}}
      	
		public void SetActive(bool _bo)
		{
			_obj.SetActive(_bo);
			_isShowing = _bo;
		}
      
		public void SetContent(string _content)
		{
			if (_tContent == null) return;
			_tContent.text = _content;
		}
	}

	private MsgBarObj _lastMsgObj;

	public List<MsgBarObj> MBObjs = new List<MsgBarObj>();

	private static Predicate<MsgBarObj> bms = delegate(MsgBarObj x) {
		return x._isShowing.Equals(false);
	};

	/// <summary>
	/// Reuses the first bar that is not showing, or clones the template under this object when
	/// every bar is showing. A new clone stays unmarked until the caller sets its flag.
	/// </summary>
	private MsgBarObj MBObj
	{
		get
		{
			MsgBarObj temp = null;
			temp = MBObjs.Find(bms);

			if (temp != null)
			{				
				temp._isShowing = true;
			}
			else
			{
				var tempObj = NGUITools.AddChild(this.gameObject, _mainObj);
				temp = new MsgBarObj(tempObj);
				MBObjs.Add(temp);
			}
			return temp;
		}
	}

	private void Awake()
	{
		Instance = this;
		_mainObj = transform.Find("MsgBarObj").gameObject;

		_mainObj.SetActive(false);
	}

	public void ShowMsgBar(params string[] _contents)
	{
		Timing.RunCoroutine(LateShowMsgBar(_contents));
	}

	IEnumerator<float> LateShowMsgBar(params string[] _contents)
	{
		MsgBarObj mb = null;
		for (int i = 0; i < _contents.Length; i++)
		{
			mb = MBObj;
			// Captured per iteration so each finish callback hides its own bar, not whichever bar
			// mb last pointed to.
			var current = mb;
			if (_contents.Length > 1 && _lastMsgObj != null)
			{
				while (_lastMsgObj._tValue < 190f)
				{
					yield return Timing.WaitForSeconds(0.2f);
				}
			}
			mb._isShowing = true;
			mb._tContent.text = _contents[i];
			mb.SetActive(true);
			mb._playTween.onFinished.Clear();
			mb._playTween.onFinished.Add(new EventDelegate(() => 
			{
				current.SetActive(false);
			}));
			mb._playTween.Play(true);

			if (_contents.Length > 1)
			{
				_lastMsgObj = mb;
			}
            
			yield return Timing.WaitForSeconds(0.2f);
		}
	}
	
	public void TurnOffObj(GameObject _obj)
	{
		_obj.SetActive(false);
	}
}
