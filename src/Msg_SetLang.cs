/*
 * Lets the player pick the interface language with three child buttons. On the first opening it
 * attaches a click handler to children 1 to 3. A click saves the choice, sets the current
 * language, refreshes the side menu and all UI text, and closes the form. Fading in and out
 * follows the same IsShow-guarded pattern as the other forms.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class Msg_SetLang : BaseForm
{
    /// <summary>
    /// Stops the button handlers from being added, and stacked, again on later openings.
    /// </summary>
    private bool IsSet = false;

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

        if (!IsSet)
        {
            IsSet = true;
            // Child 0 gets no handler, and the child index is used as the language value, so
            // children 1, 2 and 3 map to E_Lang values 1, 2 and 3.
            for (int i = 1; i < 4; i++)
            {
                // Copied on each pass so every closure keeps its own index instead of sharing the
                // loop variable.
                int _bid = i;
                transform.GetChild(i).gameObject.AddComponent<KFBtn>().onClick = () =>
                {
                    // The choice is saved under "CurLang" before the language is switched, so it
                    // persists.
                    MainManager.Instance.MainCacheData.SetInt("CurLang", _bid);
                    MainInfo.Lang = (E_Lang)_bid;
                    SideManager.Instance.UpDateNowMenu();
                    UIManager.Instance.SetLang();
                    UIManager.Instance.CloseForm();
                    
                };
            }

        }
            this.gameObject.SetActive(true);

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
        if (IsShow) return;
        Timing.RunCoroutine(CheckToDisAppear());
    }

    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;

        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        GetComponent<TweenAlpha>().PlayReverse();

        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }
        this.gameObject.SetActive(false);

        IsShow = false;
    }
}
