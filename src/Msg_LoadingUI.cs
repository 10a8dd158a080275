/*
 * Loading dialog with an error mode. After UIManager is ready it hides itself, and Appear fades it
 * in with the error label and exit button hidden. SetErroorCode later reveals both, using the
 * localized msg_000018 prefix followed by the given code. IsShow marks a running fade, so show or
 * hide requests made during one are ignored.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class Msg_LoadingUI : BaseForm
{
    [SerializeField]
    GameObject ErrorCode;
    [SerializeField]
    GameObject ExitBtn;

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
        // SetInfo has no body, so this call and SetLang change nothing on this form.
        SetInfo();
        IsInit = true;
        gameObject.SetActive(false);
    }

    public override void Appear()
    {
        if (IsShow)
        {
            return;
        }
        Timing.RunCoroutine(CheckToAppear());
    }

    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;
        gameObject.SetActive(true);
        ErrorCode.SetActive(false);
        ExitBtn.SetActive(false);
        SetLang();
        GetComponent<TweenAlpha>().PlayForward();
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }
        IsShow = false;
    }

    public override void DisAppear()
    {
        if (IsShow)
        {
            return;
        }
        Timing.RunCoroutine(CheckToDisAppear());
    }

    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;
        GetComponent<TweenAlpha>().PlayReverse();
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }
        gameObject.SetActive(false);
        IsShow = false;
    }

    public override void SetLang()
    {
        SetInfo();
    }
    public override void SetInfo()
    {
    }

    /// <summary>
    /// Can be called while the dialog is visible; the next Appear hides both objects again.
    /// </summary>
    public void SetErroorCode(string code)
    {
        ErrorCode.GetComponent<UILabel>().text = MainInfo.GetLang("msg_000018") + code;
        ErrorCode.SetActive(true);
        ExitBtn.SetActive(true);
    }
}
