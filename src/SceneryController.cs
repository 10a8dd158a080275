/*
 * Scrolls a four-layer parallax background and swaps its atlas. Each layer's x position is stepped
 * by a tween along a 650-unit strip split into a layer-specific number of steps, wrapping back to
 * the start. A roll chains several steps by restarting the move coroutine after layer 0's tween
 * finishes, and BattleManager.IsMoving stays true until the last step's duration has elapsed.
 * SetBg loads atlas data and a material from Resources into a runtime UIAtlas used by all four
 * sprites.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Spine.Unity;

using MEC;

using UnityStandardAssets.ImageEffects;

public class SceneryController : MonoBehaviour
{
	private SKAnimController SceneryVFX;

	private KfUIAtalas atlas;

	public string BGID {get; private set;}
	public string BGName {get; private set;}

    private TweenPosition[] MapChildTween = new TweenPosition[4];
    private UISprite[] MapChild = new UISprite[4];

    private int[] MoveStep = new int[4] {0, 0, 0, 0};
    /// <summary>
    /// Step counts per layer, in the same order as MapChildTween; a larger value gives smaller
    /// steps and slower apparent movement.
    /// </summary>
    private int[] MoveDelta = new int[4] {31, 5, 91, 61};

    [SerializeField]
    private float MoveDuration = 0.5f;
	[SerializeField]
	private AnimationCurve MoveEase = new AnimationCurve();

    private bool _rolling;
    private int _rollTimes;

	private EventDelegate _moveNext;

    [HideInInspector]
	private bool _waitTween;

	void Awake()
	{
		MapChildTween[0] = transform.GetTypeInChildren<TweenPosition>("mid_BG");
		MapChildTween[1] = transform.GetTypeInChildren<TweenPosition>("Ground");
		MapChildTween[2] = transform.GetTypeInChildren<TweenPosition>("sky_BG");
		MapChildTween[3] = transform.GetTypeInChildren<TweenPosition>("far_BG");

		MapChild[0] = MapChildTween[0].transform.GetComponent<UISprite>();
		MapChild[1] = MapChildTween[1].transform.GetComponent<UISprite>();
		MapChild[2] = MapChildTween[2].transform.GetComponent<UISprite>();
		MapChild[3] = MapChildTween[3].transform.GetComponent<UISprite>();

		atlas = gameObject.AddComponent<KfUIAtalas>();

		for (int i = 0; i < 4; i++)
		{
			MapChild[i].atlas = atlas;
		}

		SceneryVFX = GameObject.Find("SceneryVFX").GetComponent<SKAnimController>();
	}

	public void RollBGByTime(float _duration, Action _onFinished = null)
	{
		// Converts seconds into half-second steps rounded up; for example, 1.2 seconds gives
		// CeilToInt(2.4) = 3 steps.
		RollBG(Mathf.CeilToInt(_duration / 0.5f), _onFinished);
	}

	public void RollBG(int _times, Action _onFinished = null)
	{
		_rolling = true;
		_rollTimes = _times;

		MoveBG(_onFinished);
	}

	public void MoveBG(Action _onFinished = null)
	{
		Timing.RunCoroutine(_MoveBGRoutine(_onFinished));
	}

	IEnumerator<float> _MoveBGRoutine(Action _onFinished = null)
	{
		BattleManager.IsMoving = true;

		// While rolling, the next step waits here until layer 0's tween finish callback clears the
		// flag.
		while (_waitTween)
		{
			yield return Timing.WaitForOneFrame;
		}

		for (int i = 0; i < 4; i++)
		{
			MapChildTween[i].duration = MoveDuration;
            // For Ground (MoveDelta 5) the step width is 650/4 = 162.5, so step 0 tweens x from
            // 324 to 161.5 and step 3 from -163.5 to -326, after which the step wraps to 0.
            MapChildTween[i].from = new Vector3(324f - 650f / (MoveDelta[i] - 1) * MoveStep [i], MapChildTween[i].transform.localPosition.y, 0);
            MapChildTween[i].to = new Vector3(324f - 650f / (MoveDelta[i] - 1) * (MoveStep [i] + 1), MapChildTween[i].transform.localPosition.y, 0);

            if (i == 0)
			{
                if (_rolling)
                {
                    if (MapChildTween[i].onFinished.Count <= 0)
                    {
                        _moveNext = new EventDelegate(() => {
                            _waitTween = false;
                        });
                        MapChildTween[i].AddOnFinished(_moveNext);
                    }
            
                    _rollTimes = _rollTimes - 1;
                    // With RollBG(3) the count goes 2, 1, 0 across three chained calls, so three
                    // steps play before ResetStatus is scheduled.
                    if (_rollTimes <= 0)
                    {
                        Timing.RunCoroutine(ResetStatus(MapChildTween[i].duration, _onFinished));
                        MapChildTween[i].RemoveOnFinished(_moveNext);
                        _rolling = false;
                    }
                    else
                    {
                        // Set before starting the next routine, so that routine waits for this
                        // step's tween to end.
                        _waitTween = true;
                        Timing.RunCoroutine(_MoveBGRoutine(_onFinished));
                    }
                }
                else
                {
                    Timing.RunCoroutine(ResetStatus(MapChildTween[i].duration, _onFinished));
                }
			}

			MapChildTween[i].ResetToBeginning();
			MapChildTween[i].PlayForward();
			// Steps run from 0 to MoveDelta-2, so the final tween ends at x = -326 and the next
			// one starts again at 324.
			if (MoveStep[i] < MoveDelta[i] - 2)
			{
                MoveStep[i]++;
			}
			else
			{
				MoveStep[i] = 0;
			}
		}

		yield break;
	}

	IEnumerator<float> ResetStatus(float _delayTime, Action _onFinished)
	{
		// Waiting one tween duration lets the last step finish before the callback runs and
		// IsMoving is cleared.
		yield return Timing.WaitForSeconds(_delayTime);
        if (_onFinished != null)
        {
			_onFinished();
        }

		BattleManager.IsMoving = false;
	}

	public void SetBg(string _id = "", string _name = "")
	{ 
		BGID = !string.IsNullOrEmpty(_id) ? _id : PlayerSave.Instance.Info.sceneryInfo.BgID;
		BGName = !string.IsNullOrEmpty(_name) ? _name : PlayerSave.Instance.Info.sceneryInfo.Name;

		string loadPath = string.Format("{0}{1}/{2}", "Atlas/", BGID, BGID);
		// Sprites are refreshed only when the atlas actually loaded new data.
		if (atlas.Init(loadPath))
		{
			for (int i = 0; i < 4; i++)
			{
				MapChild[i].RefreshSprite();
			}
		}

        SceneryVFX.SetAnimCrossFade(MainInfo.Instance.GetSceneVFXName, true);
	}

	/// <summary>
	/// A UIAtlas filled at runtime from a JSON TextAsset and a Material that share the same
	/// Resources path.
	/// </summary>
	private sealed class KfUIAtalas : UIAtlas
	{
		private bool IsSet;
		private string LastPth = string.Empty;

		public bool Init(string _path)
		{
			// The first call always loads. Later calls reload only for a different path, and then
			// also unload the previous material; an unchanged path returns false.
			if (!IsSet)
			{
				LastPth = _path;
				TextAsset data = Resources.Load<TextAsset>(_path);
				AdDta(data.text);
				Resources.UnloadAsset(data);
				spriteMaterial = Resources.Load<Material>(_path);
				IsSet = true;
				return true;
			}

			if (LastPth != _path)
			{
				LastPth = _path;
				TextAsset data = Resources.Load<TextAsset>(_path);
				AdDta(data.text);
				Resources.UnloadAsset(data);
				Resources.UnloadAsset(spriteMaterial);
				spriteMaterial = Resources.Load<Material>(_path);
				return true;
			}

			return false;
		}

		private void AdDta(string _txt)
		{
			Dta data = JsonUtility.FromJson<Dta>(_txt);
			mSprites = data.mSprites;
			mPixelSize = data.mPixelSize;
			mCoordinates = data.mCoordinates;
			sprites = data.sprites;
		}

		[Serializable]
		private sealed class Dta
		{
			[SerializeField]
			public UIAtlas.Coordinates mCoordinates;
			[SerializeField]
			public List<UISpriteData> mSprites = new List<UISpriteData>();
			[SerializeField]
			public float mPixelSize = 1f;
			[SerializeField]
			public List<UIAtlas.Sprite> sprites = new List<UIAtlas.Sprite>();
		}
	}
}
