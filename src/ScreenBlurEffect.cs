/*
 * Fades a blur on or off in one of two modes chosen by IsPostProcess. In one mode it tweens the
 * Interation and Offset values of a BlurPostProcess component. In the other it tweens _delta and
 * copies it into this object's MeshRenderer material "_Size". The component or renderer is enabled
 * when a fade-in starts and disabled when a fade-out completes. The Inspect attributes use the two
 * predicate methods to show only the fields for the selected mode.
 */
using UnityEngine;
using DG.Tweening;

public class ScreenBlurEffect : MonoBehaviour
{
    private MeshRenderer mMeshRender;

    [SerializeField]
    private bool IsPostProcess = false;

    [SerializeField]
    [AdvancedInspector.Inspect("IsNormalVisible")]
    private float Intensity = 3.3f;
    [SerializeField]
    [AdvancedInspector.Inspect("IsNormalVisible")]
    private float FadeDuration = 0.2f;

    [SerializeField]
    [AdvancedInspector.Inspect("IsPostProcessVisible")]
    private BlurPostProcess mOptimizedBlur;
    [SerializeField]
    [AdvancedInspector.Inspect("IsPostProcessVisible")]
    private int Interaction = 4;
    [SerializeField]
    [AdvancedInspector.Inspect("IsPostProcessVisible")]
    private float Offset = 1.3f;

    /// <summary>
    /// Holds the current blur size between calls, so each tween starts from wherever the last one
    /// left it.
    /// </summary>
    [HideInInspector]
    private float _delta;

    private bool IsNormalVisible()
    {
        return IsPostProcess == false;
    }
    private bool IsPostProcessVisible()
    {
        return IsPostProcess == true;
    }

    void Awake()
    {
        mMeshRender = GetComponent<MeshRenderer>();
    }

    public void SetActive(bool _active)
    {
        bool forward = true;
        if (_active == forward)
        {
            if (IsPostProcess)
            {
                mOptimizedBlur.enabled = true;
                // Interation reaches its target in half the duration; with defaults it reaches 4
                // in 0.1s while Offset reaches 1.3 in 0.2s.
                DOTween.To(() => mOptimizedBlur.Interation, x => mOptimizedBlur.Interation = x, Interaction, FadeDuration / 2f);
                DOTween.To(() => mOptimizedBlur.Offset, x => mOptimizedBlur.Offset = x, Offset, FadeDuration);
            }
            else
            {
                mMeshRender.enabled = true;

                DOTween.To(() => _delta, x => _delta = x, Intensity, FadeDuration)
                    .OnUpdate(() =>
                {
                    mMeshRender.material.SetFloat("_Size", _delta);
                });
            }
        }
        else
        {
            if (IsPostProcess)
            {
                // Interation returns to 1 rather than 0.
                DOTween.To(() => mOptimizedBlur.Interation, x => mOptimizedBlur.Interation = x, 1f, FadeDuration / 2f);
                // Disabling is tied to the Offset tween, which is the longer one, so both tweens
                // finish before the component turns off.
                DOTween.To(() => mOptimizedBlur.Offset, x => mOptimizedBlur.Offset = x, 0, FadeDuration)
                    .OnComplete(() =>
                {
                    mOptimizedBlur.enabled = false;
                });
            }
            else
            {
                // Keeps the renderer on until _size reaches 0, then hides it.
                DOTween.To(() => _delta, x => _delta = x, 0, FadeDuration)
                    .OnUpdate(() =>
                {
                    mMeshRender.material.SetFloat("_Size", _delta);
                })
                    .OnComplete(() =>
                {
                    mMeshRender.enabled = false;
                });
            }
        }
    }
}
