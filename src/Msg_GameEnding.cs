/*
 * Shows an end-of-game message whose text and exit button depend on MainManager.IsCB. Awake looks
 * up child objects by name, and Start's Init waits for UIManager before it hides or shows the exit
 * button and hides the form. Appear and DisAppear fade the form with TweenAlpha and toggle the
 * screen blur, ignoring calls made while a fade is running.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class Msg_GameEnding : BaseForm
{
    UILabel title;
    UILabel description;
    UILabel thankfulPart;
    GameObject exitBtn;

    private void Awake()
    {
        // Awake runs before Start, so these child lookups are done before Init uses exitBtn; each
        // named child must exist.
        title = transform.Find("Title").GetComponent<UILabel>();
        description = transform.Find("Description").GetComponent<UILabel>();
        thankfulPart = transform.Find("ThankfulPart").GetComponent<UILabel>();
        exitBtn = transform.Find("ExitBtn").gameObject;
    }

    void Start()
    {
        Timing.RunCoroutine(Init());
    }

    IEnumerator<float> Init()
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

        // The exit button is shown only when IsCB is false.
        exitBtn.SetActive(!MainManager.Instance.IsCB);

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

    IEnumerator<float> CheckToAppear()
    {
        IsShow = true;
        gameObject.SetActive(true);

        // ---- Set lang ---- //
        SetLang();

        // ---- TweenAlpha ---- //
        GetComponent<TweenAlpha>().PlayForward();
        UIManager.Instance.ScreenBlurEffect.SetActive(true);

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

    IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;
        GetComponent<TweenAlpha>().PlayReverse();
        UIManager.Instance.ScreenBlurEffect.SetActive(false);

        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }

        gameObject.SetActive(false);
        IsShow = false;
    }

    public override void SetLang()
    {
        // The description key is chosen by IsCB: ui_013013 when false, msg_000042 when true.
        description.text = !MainManager.Instance.IsCB ? MainInfo.GetLang("ui_013013") : MainInfo.GetLang("msg_000042");
    }

    public void LeaveBtn()
    {
        UIManager.Instance.CloseForm();
    }

    public void OpenUrl()
    {
        // The form is closed first only when IsCB is false; in either case the link is then
        // opened.
        if (!MainManager.Instance.IsCB)
        {
            UIManager.Instance.CloseForm();
        }

        Application.OpenURL("https://www.facebook.com/examplestudio/");
    }
}
