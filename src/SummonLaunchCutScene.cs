/*
 * Plays the summon cut scene over the battle view. PlayCutScene stores the summon type and end
 * callback, loads the right-hand character skeleton, applies the player's hero skin, rewinds the
 * slide tweens and starts ProcessCutScene. That coroutine zooms both cameras and waits on _waiting
 * until the camera tween has swapped the battle hero for the cut-scene hero. It then fades and
 * slides the characters, plays lighting, shakes the cameras, shows the battle hero again and
 * restores the cameras before calling the callback. Every method relies on the references cached
 * in Awake.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;

public class SummonLaunchCutScene : MonoBehaviour
{
    //===========================================================
    //Public
    //===========================================================
    public E_SummonType CurSummon;

    //===========================================================
    //Private
    //===========================================================
    private Camera MainCamera;
    private Camera BGCamera;
    private Transform MainCameraTrans;
    private Transform BGCameraTrans;
    private SZUIRenderQueue CharacterRenderQFix_L; //英雄的綠動畫渲染層級修正
    private SZUIRenderQueue CharacterRenderQFix_R; //英雄的綠動畫渲染層級修正

    private Spine.Unity.SkeletonAnimation HeroSpine;
    private Spine.Unity.SkeletonAnimation CutSceneHeroSpine;
    private SKAnimController CutSceneHeroSKAnim;
    private MeshRenderer CutSceneHeroRdr;

    private TweenPosition TweenCharacter_L;
    private TweenPosition TweenCharacter_R;
    private SKAnimController CharacterCH_R;
    private SZUIRenderQueue FixCharacterCH_L;
    private TweenAlpha TweenBlack;
    ParticleSystem Lighting01;
    ParticleSystem Lighting02;
    private UIPlayTween TweenShine;

    private CS_SEPlayer SEPlayer;

    // Delegates
    private System.Action EndEvent;

    //===========================================================
    //→Define Value
    //===========================================================
    private Vector3 _mainCamOriPos = new Vector3(-0.81f, 1.88f, -10f);
    /// <summary>
    /// Zoom-in targets used by TweenCameras. The Ori values are where ResetCameras returns the
    /// cameras.
    /// </summary>
    private Vector3 _mainCamTarPos = new Vector3(1.58f, 1.7f, -10f);
    private Vector3 _bgCamOriPos = new Vector3(0, 0, 0);
    private Vector3 _bgCamTarPos = new Vector3(40f, 0, 0);

    /// <summary>
    /// Start replaces this with the main camera's actual size.
    /// </summary>
    private float _oriOrthographicSize = 27.74204f;

    /// <summary>
    /// Set by TweenCameras and cleared when the main camera move completes. ProcessCutScene polls
    /// it.
    /// </summary>
    private bool _waiting;

    //===========================================================
    //Public Method
    //===========================================================

    void Awake()
    {
        MainCamera = Camera.main;
        BGCamera = GameObject.Find("BGUI Root").GetComponentInChildren<Camera>();
        MainCameraTrans = MainCamera.transform;
        BGCameraTrans = BGCamera.transform;
        CharacterRenderQFix_L = transform.Find("CharacterWidget_L").Find("CharacterCH").GetComponent<SZUIRenderQueue>();
        CharacterRenderQFix_R = transform.Find("CharacterWidget_R").Find("CharacterCH").GetComponent<SZUIRenderQueue>();

        // Both render-queue fixes start disabled and are enabled by RenderQFix after 0.5 s. Invoke
        // finds the method by its name string, so renaming RenderQFix breaks this silently.
        CharacterRenderQFix_L.enabled = false;
        CharacterRenderQFix_R.enabled = false;
        Invoke("RenderQFix", 0.5f);

        HeroSpine = GameObject.Find("Characters").transform.Find("Hero").GetComponent<Spine.Unity.SkeletonAnimation>();
        CutSceneHeroSpine = transform.Find("CutSceneHero").GetComponent<Spine.Unity.SkeletonAnimation>();
        CutSceneHeroSKAnim = CutSceneHeroSpine.GetComponent<SKAnimController>();
        CutSceneHeroRdr = CutSceneHeroSpine.GetComponent<MeshRenderer>();

        TweenCharacter_L = (TweenPosition)transform.Find("CharacterWidget_L").GetComponent<TweenPosition>();
        TweenCharacter_R = (TweenPosition)transform.Find("CharacterWidget_R").GetComponent<TweenPosition>();
        CharacterCH_R = GeneralUtility.GetTypeInChildren<SKAnimController>(TweenCharacter_R.transform, "CharacterCH");
        FixCharacterCH_L = GeneralUtility.GetTypeInChildren<SZUIRenderQueue>(TweenCharacter_L.transform, "CharacterCH");
        TweenBlack = (TweenAlpha)transform.Find("Black").GetComponent<TweenAlpha>();

        Lighting01 = transform.Find("VFX_1").Find("Lighting01").GetComponent<ParticleSystem>();
        Lighting02 = transform.Find("VFX_2").Find("Lighting02").GetComponent<ParticleSystem>();
        TweenShine = GeneralUtility.GetTypeInChildren<UIPlayTween>(transform, "Shine");
        SEPlayer = GetComponent<CS_SEPlayer>();
    }

    private void RenderQFix()
    {
        CharacterRenderQFix_L.enabled = true;
        CharacterRenderQFix_R.enabled = true;
    }

    // Use this for initialization
    void Start()
    {
        // The cut-scene hero stays invisible until ShowCutSceneHero fades it in.
        CutSceneHeroSpine.skeleton.A = 0;
        _oriOrthographicSize = MainCamera.orthographicSize;
    }

    public void PlayCutScene(E_SummonType _summon, System.Action _endEvent = null)
    {
        EndEvent = _endEvent;
        CurSummon = _summon;

        PrepareCutScene();
        Timing.RunCoroutine(ProcessCutScene());
    }

    private void PrepareCutScene()
    {
        //========================================================
        //設置英雄渲染順序
        //========================================================
        CharacterRenderQFix_L.enabled = false;
        // The render-queue components are switched off and then straight back on through
        // RenderQFix.
        CharacterRenderQFix_R.enabled = false;
        RenderQFix();

        SetCharacterCH_R();
        SetHeroSKSkin();
        ResetAllTween();
    }

    private IEnumerator<float> ProcessCutScene()
    {
        SEPlayer.SEPlayOneShot(0, 1f);

        TweenCameras();

        TweenBlack.PlayForward();

        // TweenCameras has just set _waiting, so this loop lasts at least until the 0.5 s camera
        // move completes, checking every 0.2 s.
        CutSceneHeroSKAnim.SetAnim("Summon", false);
        while (_waiting) yield return Timing.WaitForSeconds(0.2f);

        yield return Timing.WaitForSeconds(0.3f);

        // From here, the second lighting plays after 1 s, the cut-scene hero is hidden 0.2 s
        // later, and the cameras reset after another 1 s. Counting the 0.3 s pause, that is about
        // 2.5 s after the wait ends.
        Timing.RunCoroutine(TweenHeroColor());
        TweenCharacter_L.PlayForward();
        TweenCharacter_R.PlayForward();
        Lighting01.Play();
        yield return Timing.WaitForSeconds(1f);
        Lighting02.Play();
        yield return Timing.WaitForSeconds(0.2f);
        // The cut-scene hero is hidden after the lighting, and its texture fade is set back to 0.
        CutSceneHeroSpine.skeleton.A = 0;
        CutSceneHeroRdr.material.SetFloat("_TextureFade", 0);

        TweenShine.Play(true);
        TweenBlack.PlayReverse();

        // The main camera is punched 1 unit and the background camera 20 units vertically, with 30
        // vibrations over 1 s.
        MainCameraTrans.DOPunchPosition(new Vector3(0, 1), 1f, 30, 1f, false);
        BGCameraTrans.DOPunchPosition(new Vector3(0, 20), 1f, 30, 1f, false);
        ShowFinalHero();

        yield return Timing.WaitForSeconds(1f);

        ResetCameras();

        // The callback runs as the 0.2 s reset tweens start, not after they finish.
        if (EndEvent != null)
            EndEvent();
    }

    private void ResetAllTween()
    {
        TweenCharacter_L.ResetToBeginning();
        TweenCharacter_R.ResetToBeginning();
    }

    private void SetCharacterCH_R()
    {
        string[] tmpStr = MainInfo.Instance.GetSummonSKNames(CurSummon);
        // GetSummonSKNames must return at least three strings: folder, file prefix and skin. For {
        // "A", "B", "C" } the path is "SpineModules/CHPic/A/B_SkeletonData" with skin "C".
        string tmpPath = string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/CHPic/", tmpStr[0], tmpStr[1]);
        Spine.Unity.SkeletonDataAsset skeletonDataAsset = Resources.Load<Spine.Unity.SkeletonDataAsset>(tmpPath);
        CharacterCH_R.SetSkeleton(skeletonDataAsset, tmpStr[2]);
        CharacterCH_R.SetAnim("00_Idle");
    }

    private void SetHeroSKSkin()
    {
        //取得主角皮膚路徑
        string skin = MainInfo.Instance.GetHeroSkin(PlayerSave.Instance.Info.curHeroSkin);

        // The skin is set only when it differs from the current one.
        if (!CutSceneHeroSKAnim.SKAnim.skeleton.skin.name.Equals(skin))
        {
            CutSceneHeroSKAnim.SetSkin(skin);
        }
    }

    private void TweenCameras()
    {
        _waiting = true;
        // Four 0.5 s OutQuad tweens run in parallel. Only the main camera move has a completion
        // handler, which hides the battle hero, fades in the cut-scene hero and releases
        // ProcessCutScene.
        DOTween.To(() => { return MainCameraTrans.position; }, x => { MainCameraTrans.position = x; }, _mainCamTarPos, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            HeroSpine.skeleton.A = 0;
            Timing.RunCoroutine(ShowCutSceneHero());
            _waiting = false;
        });
        DOTween.To(() => { return MainCamera.orthographicSize; }, x => { MainCamera.orthographicSize = x; }, 23f, 0.5f).SetEase(Ease.OutQuad);
        DOTween.To(() => { return BGCameraTrans.localPosition; }, x => { BGCameraTrans.localPosition = x; }, _bgCamTarPos, 0.5f).SetEase(Ease.OutQuad);
        DOTween.To(() => { return BGCamera.orthographicSize; }, x => { BGCamera.orthographicSize = x; }, 0.82f, 0.5f).SetEase(Ease.OutQuad);
    }

    private IEnumerator<float> ShowCutSceneHero()
    {
        float tmpAlpha = 0;
        // SetUpdate(true) makes the 0.2 s fade ignore Time.timeScale. The coroutine ends at once,
        // and the tween drives the alpha on its own.
        DOTween.To(() => { return tmpAlpha; }, x => { tmpAlpha = x; }, 1, 0.2f).OnUpdate(() =>
        {
            CutSceneHeroSpine.skeleton.A = tmpAlpha;
        }).SetUpdate(true);

        yield break;
    }

    private IEnumerator<float> TweenHeroColor()
    {
        float tmpAlpha = 0;
        // Drives the _TextureFade shader value from 0 to 1 over 1.5 s, independent of time scale.
        // The coroutine returns immediately.
        DOTween.To(() => { return tmpAlpha; }, x => { tmpAlpha = x; }, 1, 1.5f).OnUpdate(() =>
        {
            CutSceneHeroRdr.material.SetFloat("_TextureFade", tmpAlpha);
        }).SetUpdate(true);
        yield break;
    }

    public void ResetCameras()
    {
        HeroSpine.skeleton.A = 1;
        DOTween.To(() => { return MainCameraTrans.position; }, x => { MainCameraTrans.position = x; }, _mainCamOriPos, 0.2f).SetEase(Ease.OutQuad);
        DOTween.To(() => { return MainCamera.orthographicSize; }, x => { MainCamera.orthographicSize = x; }, _oriOrthographicSize, 0.2f).SetEase(Ease.OutQuad);
        DOTween.To(() => { return BGCameraTrans.localPosition; }, x => { BGCameraTrans.localPosition = x; }, _bgCamOriPos, 0.2f).SetEase(Ease.OutQuad);
        // The background camera size returns to a fixed 1. The main camera instead uses the size
        // read in Start.
        DOTween.To(() => { return BGCamera.orthographicSize; }, x => { BGCamera.orthographicSize = x; }, 1f, 0.2f).SetEase(Ease.OutQuad);
    }

    private void ShowFinalHero()
    {
        // Starts the battle hero's summon for the chosen type and makes it visible again after
        // TweenCameras hid it.
        BattleManager.Instance.Hero.SummonLaunch(CurSummon);

        HeroSpine.skeleton.A = 1;
    }
}
