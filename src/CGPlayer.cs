/*
 * Plays scripted cutscenes. StartCG reads the cut id from the first story entry and ends the story
 * at once if no cut is registered. Otherwise ProcessCG waits for offline resources, shows the
 * mask, starts the music and instantiates the cut's prefab under this object, with the CG camera
 * placed at the prefab's CamPos_1. It then runs a hard-coded timeline of Spine animations and
 * camera effects, fades the music and destroys the prefab. EndCG closes the loading screen, ends
 * the story and clears IsPlaying. The camera helpers share camOri and camVector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using MEC;

public class CGPlayer : MonoBehaviour
{
	/// <summary>
	/// Per-cut settings: background music, Resources path of the prefab, and delay in seconds
	/// between hiding the loading screen and the first animation.
	/// </summary>
	private struct CGDetail
	{
		public eBGM ebgm;
		public string path;
		public float delay;
		public Action play;
	}

	[Space]
	[Header("Testing")]
	public float	waitTime01;
	public float	waitTime02;
	public float	duration;

	public Punch	punch;
	public Zoom		zoom;
	public Shake	shake;
	public Dip		dip;
	[Serializable]
	public struct Punch
	{
		public float rangeX;
		public float rangeY;
		public int	vibrato;
	}

	[Serializable]
	public struct Zoom
	{
		public Vector3 startPos;
		public float target;
		public float panX;//left:negative, right:positive
		public float panY;//up:positive, down:negative
	}

	[Serializable]
	public struct Shake
	{
		public float rangeX;
		public float rangeY;
		public float amplitude;
		public float fadeIn;
		public float fadeOut;
		public Ease fadeInType;
		public Ease fadeOutType;
	}

	[Serializable]
	public struct Dip
	{
		public float startTime;
		public float delay;
		public float backTime;
	}

	/// <summary>
	/// True from StartCG until one second after EndCG has ended the story.
	/// </summary>
	public bool IsPlaying;
	/// <summary>
	/// ProcessCG reads this at each step rather than keeping its own copy.
	/// </summary>
	public E_CGCut CurCut;

	private Camera CGCamera;
	private GameObject CGTextureMask;
	private GameObject dipScreen;
	private Dictionary<E_CGCut, CGDetail> cg_cuts;

	/// <summary>
	/// Folder under Resources that the cut prefabs load from.
	/// </summary>
	private string CGObjPath = "Prefab/CGObjs";
	/// <summary>
	/// Scratch vector reused by CamPunch and CamShake.
	/// </summary>
	private Vector3 camVector = Vector3.zero;
	/// <summary>
	/// Camera local position taken from CamPos_1; punch and zoom snap back to it.
	/// </summary>
	private Vector3 camOri = Vector3.zero;

	/// <summary>
	/// Child objects are found by name. Only OP and LenaDeath are registered as cuts.
	/// </summary>
	private void Awake()
	{
		CGCamera = GeneralUtility.GetTypeInChildren<Camera>(transform, "CG Camera");
		CGTextureMask = transform.Find("CGTextureMask").gameObject;
		CGTextureMask.SetActive(false);
		dipScreen = transform.Find("DipScreenForCG").gameObject;

		cg_cuts = new Dictionary<E_CGCut, CGDetail>();
		cg_cuts[E_CGCut.OP] = new CGDetail { ebgm = eBGM.OP, path = CGObjPath + "/OPObjNew", delay = 0f };
		cg_cuts[E_CGCut.LenaDeath] = new CGDetail { ebgm = eBGM.Dead, path = CGObjPath + "/OP2Obj", delay = 1f };
	}	
	
	/// <summary>
	/// _stories needs at least one element; its "id" value is cast to E_CGCut. The loading screen
	/// is shown here only if no offline download is pending; otherwise ProcessCG shows it when the
	/// download ends.
	/// </summary>
	public void StartCG<T>(T[] _stories, bool _cgLoadingOn)
	{
		CurCut = (E_CGCut)_stories[0].GetValueFromType("id");
		if (!cg_cuts.ContainsKey(CurCut))
		{
			BattleManager.Instance.StoryController.EndStory();
			return;
		}
		IsPlaying = true;

		if (_cgLoadingOn && !BattleManager.Instance.OfflineResourcesWaiting)
		{
			UIManager.Instance.SceneLoading.SetActive(true);
			UIManager.Instance.SceneLoading.SetBorder(true, true);
		}

		Timing.RunCoroutine(ProcessCG());
	}

	private IEnumerator<float> ProcessCG()
	{
		//wait for download new Resource
		if (BattleManager.Instance.OfflineResourcesWaiting)
		{
			UIManager.Instance.SceneLoading.SetActive(false);
			UIManager.Instance.SceneLoading.SetBorder(false);
		}
		// Polls every 0.2 s with the loading screen hidden, then shows it again once the download
		// finishes.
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

		GameObject _cgObj = null;
		CGTextureMask.SetActive(true);
		AudioManager.Instance.PlayBGM(cg_cuts[CurCut].ebgm, true);

		yield return Timing.WaitForSeconds(1f);
		_cgObj = Resources.Load<GameObject>(cg_cuts[CurCut].path);
		_cgObj = Instantiate(_cgObj);
		_cgObj.transform.parent = transform;
		_cgObj.transform.localPosition = Vector3.zero;
		_cgObj.transform.localEulerAngles = Vector3.zero;
		_cgObj.transform.localScale = Vector3.one;

		// The prefab must hold a CamPos_1 child and an SKAnimController. LenaDeath also plays a
		// ParticleSystem from it.
		Transform _camPos = _cgObj.transform.Find("CamPos_1");
		SKAnimController _skAnim = _cgObj.GetComponentInChildren<SKAnimController>();
		ParticleSystem _particle = _cgObj.GetComponentInChildren<ParticleSystem>();

		CGCamera.transform.localPosition = _camPos.localPosition;
		CGCamera.transform.localEulerAngles = _camPos.localEulerAngles;
		camOri = CGCamera.transform.localPosition;
		CGCamera.enabled = true;

		// The loading screen is hidden only after the camera is in place.
		UIManager.Instance.SceneLoading.SetHideAll(true);
		UIManager.Instance.SceneLoading.SetBorder(false);
		UIManager.Instance.SceneLoading.SetActive(false);

		yield return Timing.WaitForSeconds(cg_cuts[CurCut].delay);
		// Step times are fixed. For OP, the waits after the delay add up to 3 + 6×2.8 + 0.25 +
		// 2.55 + 3 = 25.6 s. The punch lands 0.25 s into "08", and "09" starts 2.8 s after "08".
		switch (CurCut)
		{
			case E_CGCut.OP:
				PlaySpineAnim(_skAnim, "01", false);
				yield return Timing.WaitForSeconds(3f);
				PlaySpineAnim(_skAnim, "02", false);
				yield return Timing.WaitForSeconds(2.8f);
				PlaySpineAnim(_skAnim, "03", true);
				yield return Timing.WaitForSeconds(2.8f);
				PlaySpineAnim(_skAnim, "04", false);
				yield return Timing.WaitForSeconds(2.8f);
				PlaySpineAnim(_skAnim, "05", false);
				yield return Timing.WaitForSeconds(2.8f);
				PlaySpineAnim(_skAnim, "06", false);
				yield return Timing.WaitForSeconds(2.8f);
				PlaySpineAnim(_skAnim, "07", false);
				yield return Timing.WaitForSeconds(2.8f);
				PlaySpineAnim(_skAnim, "08", false);
				yield return Timing.WaitForSeconds(0.25f);
				CamPunch(5f, 0f, 0.2f, 30);
				yield return Timing.WaitForSeconds(2.55f);
				PlaySpineAnim(_skAnim, "09", false);
				yield return Timing.WaitForSeconds(3f);
				break;

			// Uses SetAnim without crossfade on every step.
			case E_CGCut.LenaDeath:
				PlaySpineAnim(_skAnim, "S01", false, false);
				yield return Timing.WaitForSeconds(4f);
				PlaySpineAnim(_skAnim, "S02", false, false);
				yield return Timing.WaitForSeconds(3.5f);
				PlaySpineAnim(_skAnim, "S03", false, false);
				yield return Timing.WaitForSeconds(3.5f);
				PlaySpineAnim(_skAnim, "S04", false, false);
				yield return Timing.WaitForSeconds(3.5f);
				PlaySpineAnim(_skAnim, "S05", false, false);
				yield return Timing.WaitForSeconds(0.7f);
				// Starts at (0, 2.05, -4.7) and moves z to -8 over 3.3 s. Since startPos.y is
				// nonzero, y also tweens to 0. No x tween runs.
				CamZoomIn(new Vector3(0f, 2.05f, -4.7f), -8f, 3.3f);
				yield return Timing.WaitForSeconds(3.8f);
				PlaySpineAnim(_skAnim, "S06", false, false);
				yield return Timing.WaitForSeconds(3.5f);
				PlaySpineAnim(_skAnim, "S07", false, false);
				yield return Timing.WaitForSeconds(0.1f);
				// Shake speeds are 100 and 30, amplitude 0.25, over 3.4 s. It fades in over 2.4 s
				// and fades out in the last 0.5 s. The dip starts 2.4 s later, while the shake is
				// still running.
				CamShake(100f, 30f, 0.25f, 3.4f, 2.4f, Ease.InCubic, 0.5f, Ease.OutQuad);
				yield return Timing.WaitForSeconds(2.4f);
				CamDipToWhite(0.5f, 0.7f, 1.2f);
				yield return Timing.WaitForSeconds(1f);
				PlaySpineAnim(_skAnim, "S08", false, false);
				yield return Timing.WaitForSeconds(5f);
				PlaySpineAnim(_skAnim, "S09", false, false);
				yield return Timing.WaitForSeconds(0.35f);
				CamPunch(0.5f, 0f, 0.2f, 30);
				yield return Timing.WaitForSeconds(2.8f);
				CamDipToWhite(0.7f, 1.4f, 1f);
				yield return Timing.WaitForSeconds(0.85f);
				PlaySpineAnim(_skAnim, "S10", false, false);
				yield return Timing.WaitForSeconds(2f);
				_particle.Play();
				yield return Timing.WaitForSeconds(1f);
				PlaySpineAnim(_skAnim, "S11", false, false);
				yield return Timing.WaitForSeconds(3f);
				PlaySpineAnim(_skAnim, "S12", false, false);
				yield return Timing.WaitForSeconds(5.5f);
				break;
		}						

		// The music fades over 2 s while the loading screen comes back. The prefab is destroyed
		// under that screen 2.5 s later.
		AudioSetting _audioSet = new AudioSetting();
		_audioSet.fadeTime = 2;
		AudioManager.Instance.BGMPlayer.FadeOutAnyway(_audioSet);

		UIManager.Instance.SceneLoading.SetActive(true);
		UIManager.Instance.SceneLoading.SetBorder(true, true);

		yield return Timing.WaitForSeconds(2.5f);
		Destroy(_cgObj);

		Timing.RunCoroutine(EndCG());
	}

	private IEnumerator<float> EndCG()
	{
		yield return Timing.WaitForSeconds(2f);

		UIManager.Instance.SceneLoading.SetHideAll(false);
		UIManager.Instance.SceneLoading.SetActive(false);
		UIManager.Instance.SceneLoading.SetBorder(false);
		CGTextureMask.SetActive(false);

		BattleManager.Instance.StoryController.EndStory();

		// Runs after the prefab instance is destroyed, so its loaded assets can be freed.
		Resources.UnloadUnusedAssets();
		yield return Timing.WaitForSeconds(1f);

		IsPlaying = false;
	}



	/// <summary>
	/// The crossfade path is the default; LenaDeath passes false to switch animations directly.
	/// </summary>
	private void PlaySpineAnim(SKAnimController _skAnim, string _anim, bool _isLoop, bool _isFade = true, float _speed = 1f)
	{
		if (_isFade)
			_skAnim.SetAnimCrossFade(_anim, _isLoop, _speed);
		else
			_skAnim.SetAnim(_anim, _isLoop, _speed);
	}

	/// <summary>
	/// DOTween punch of the camera position. On completion it snaps back to camOri in case the
	/// punch left an offset.
	/// </summary>
	private void CamPunch(float x_range, float y_range, float time, int vibrato = 10)
	{
		camVector.Set(x_range, y_range, 0);
		CGCamera.transform.DOPunchPosition(camVector, time, vibrato).OnComplete(() =>
		{
			CGCamera.transform.localPosition = camOri;
		});
	}

	/// <summary>
	/// Each axis tweens linearly over time: z to end, x to panX, y to panY. x and y run only if the
	/// pan or that axis of startPos is nonzero. When a tween completes, the camera moves back to
	/// that axis of camOri in 0.1 s.
	/// </summary>
	private void CamZoomIn(Vector3 startPos, float end, float time, float panX = 0f, float panY = 0f)
	{
		if (startPos != Vector3.zero || startPos != camOri)
			CGCamera.transform.localPosition = startPos;
		else
			startPos = Vector3.zero;

		CGCamera.transform.DOLocalMoveZ(end, time).SetEase(Ease.Linear).OnComplete(() =>
		{
			CGCamera.transform.DOLocalMoveZ(camOri.z, 0.1f);
		});

		if (panX != 0f || startPos.x != 0f)
		{
			CGCamera.transform.DOLocalMoveX(panX, time).SetEase(Ease.Linear).OnComplete(() =>
			{
				CGCamera.transform.DOLocalMoveX(camOri.x, 0.1f);
			});
		}

		if (panY != 0f || startPos.y != 0f)
		{
			CGCamera.transform.DOLocalMoveY(panY, time).SetEase(Ease.Linear).OnComplete(() =>
			{
				CGCamera.transform.DOLocalMoveY(camOri.y, 0.1f);
			});
		}
	}

	/// <summary>
	/// Only x and y of camVector carry over, since CamShaking takes a Vector2.
	/// </summary>
	private void CamShake(float x_range, float y_range, float amp, float time, float fadeIn = 0f, Ease inType = Ease.InQuad, float fadeOut = 0f, Ease outType = Ease.OutQuad)
	{
		camVector.Set(x_range, y_range, 0);
		Timing.RunCoroutine(CamShaking(camVector, amp, fadeIn, inType, fadeOut, outType, time));
	}

	/// <summary>
	/// Each frame sets x and y to amp × sin(time × speed) per axis, keeping ori.z. For example,
	/// speed 100 at 0.01 s gives 0.25 × sin(1) ≈ 0.21. During the first fadeIn seconds the factor
	/// fadeX/fadeY tweens 0→1; during the last fadeOut seconds it tweens 1→0.
	/// </summary>
	private IEnumerator<float> CamShaking(Vector2 speed, float amp, float fadeIn, Ease inType, float fadeOut, Ease outType, float duration)
	{
		bool isFading = false;
		float _time = 0f;
		float moveX = 0f;
		float moveY = 0f;
		float fadeX = 0f;
		float fadeY = 0f;
		Vector3 move = Vector3.zero;
		Vector3 ori = CGCamera.transform.localPosition;

		while (_time < duration)
		{
			_time += Time.deltaTime;

			if (_time < fadeIn && fadeIn != 0)
			{
				// isFading stops a new tween from starting every frame. Only the x tween's
				// completion resets it.
				if (!isFading)
				{
					DOTween.To(x => fadeX = x, 0, 1, fadeIn).SetEase(inType).OnComplete(() =>
					{
						isFading = false;
					});
					DOTween.To(x => fadeY = x, 0, 1, fadeIn).SetEase(inType);
					isFading = true;
				}
				moveX = amp * Mathf.Sin(_time * speed.x) * fadeX;
				moveY = amp * Mathf.Sin(_time * speed.y) * fadeY;
			}
			else if (duration - _time < fadeOut && fadeOut != 0)
			{
				if (!isFading)
				{
					DOTween.To(x => fadeX = x, 1, 0, fadeOut).SetEase(outType).OnComplete(() =>
					{
						isFading = false;
					});
					DOTween.To(x => fadeY = x, 1, 0, fadeOut).SetEase(outType);
					isFading = true;
				}
				moveX = amp * Mathf.Sin(_time * speed.x) * fadeX;
				moveY = amp * Mathf.Sin(_time * speed.y) * fadeY;
			}
			else
			{
				moveX = amp * Mathf.Sin(_time * speed.x);
				moveY = amp * Mathf.Sin(_time * speed.y);
			}

			move.Set(moveX, moveY, ori.z);
			CGCamera.transform.localPosition = move;

			yield return Timing.WaitForOneFrame;
		}

		// Restores the position the camera had when the shake began.
		CGCamera.transform.localPosition = ori;
	}

	/// <summary>
	/// Fades the dip sprite to opaque over _time. The fade back starts _delay seconds after this
	/// call, not after the fade ends. So (0.5, 0.7, 1.2) holds full white for 0.2 s, then fades
	/// back over 1.2 s.
	/// </summary>
	private void CamDipToWhite(float _time, float _delay, float _backTime)
	{
		dipScreen.GetComponent<SpriteRenderer>().DOFade(1, _time);
		Timing.RunCoroutine(CamDipBack(_delay, _backTime));
	}

	private IEnumerator<float> CamDipBack(float _delay, float _backTime)
	{
		yield return Timing.WaitForSeconds(_delay);
		dipScreen.GetComponent<SpriteRenderer>().DOFade(0, _backTime);
	}
}
