/*
 * Shows a rate-us prompt with a localized title and description that fades in over a blurred
 * screen, and opens this app's store page when the player confirms. Awake looks up the labels and
 * the tween by child name, and Start waits for the UI manager before hiding the form. Appear and
 * DisAppear run the fade coroutines, both guarded by IsShow.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class Msg_RateUs : BaseForm
{
    private UILabel TitleText;
    private UILabel Description;

    private TweenAlpha TweenA;

    private void Awake()
    {
        // These child names must match the prefab; otherwise Find returns null and the
        // GetComponent call on it throws.
        TitleText = transform.Find("Title").GetComponent<UILabel>();
        Description = transform.Find("Description").GetComponent<UILabel>();
        TweenA = GetComponent<TweenAlpha>();
    }


    private void Start()
    {
        Timing.RunCoroutine(Init());
    }

    private IEnumerator<float> Init()
    {
        IsInit = false;
        while (UIManager.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        while (!UIManager.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        IsInit = true;
        this.gameObject.SetActive(false);
    }



    public override void Appear()
    {
        if (IsShow) return;
        Timing.RunCoroutine(CheckToAppear());
    }

    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;

        this.gameObject.SetActive(true);
        SetLang();

        TweenA.PlayForward();
        UIManager.Instance.ScreenBlurEffect.SetActive(true);

        // Waits until the tween component is no longer active and enabled, which is taken as the
        // end of the fade.
        while (TweenA.isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }

        IsShow = false;
    }

    public override void DisAppear()
    {
        if (IsShow) return;
        Timing.RunCoroutine(CheckToDisAppear());
    }

    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;

        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        TweenA.PlayReverse();

        while (TweenA.isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }
        this.gameObject.SetActive(false);

        IsShow = false;
    }

    #region Set

    public override void SetLang()
    {
        TitleText.text = MainInfo.GetLang("msg_000033");
        Description.text = MainInfo.GetLang("msg_000034");
        SetInfo();
    }

    /// <summary>
    /// Empty, so SetLang fills only the two labels.
    /// </summary>
    public override void SetInfo()
    {

    }
    #endregion

    // 실제 동작 부분
    public void Comfirm()
    {
        string url = string.Format("market://details?id={0}",
            MainManager.Instance.BundleID);
        if (string.IsNullOrEmpty(url)) return;
        MainManager.Instance.Rating = true;
        Application.OpenURL(url);
    }
}
