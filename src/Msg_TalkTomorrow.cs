/*
 * Shows a scrolling text panel whose seventeen labels are filled from localized keys each time it
 * opens. Start waits for the UI manager and hides the form. Appear fades the panel in over a
 * blurred screen; DisAppear removes the blur first, then fades out before deactivating. SetLang
 * fills the labels, and SetInfo moves the scroll view back to its start.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class Msg_TalkTomorrow : BaseForm
{
    [SerializeField] private GameObject ScrollView;
    /// <summary>
    /// Must hold at least 17 labels: SetLang writes indices 0 to 16 and throws on a shorter array.
    /// </summary>
    [SerializeField] private UILabel[] LabelArray;
    [SerializeField] private GameObject MainCam;


    private void Start()
    {
        Timing.RunCoroutine(Init());
    }

    /// <summary>
    /// Polls every 0.2 s until UIManager exists and is initialized, then hides itself so the form
    /// starts closed.
    /// </summary>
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
        // Ignored while a fade is running, because IsShow stays true until the tween ends.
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
    #region Set

    #region Set
    public override void SetLang()
    {
        LabelArray[0].text = MainInfo.GetLang("ui_003001");
        LabelArray[1].text = MainInfo.GetLang("ui_003002");
        LabelArray[2].text = MainInfo.GetLang("ui_003003");
        LabelArray[3].text = MainInfo.GetLang("ui_003004");
        LabelArray[4].text = MainInfo.GetLang("ui_003005");
        LabelArray[5].text = MainInfo.GetLang("ui_003006");
        LabelArray[6].text = MainInfo.GetLang("ui_003007");
        LabelArray[7].text = MainInfo.GetLang("ui_003008");
        LabelArray[8].text = MainInfo.GetLang("ui_003009");
        LabelArray[9].text = MainInfo.GetLang("ui_003010");
        LabelArray[10].text = MainInfo.GetLang("ui_003011");
        LabelArray[11].text = MainInfo.GetLang("ui_003012");
        LabelArray[12].text = MainInfo.GetLang("ui_003013");
        LabelArray[13].text = MainInfo.GetLang("ui_003014");
        LabelArray[14].text = MainInfo.GetLang("ui_003015");
        LabelArray[15].text = MainInfo.GetLang("ui_003016");
        // The last label takes its text from a different key group than the first sixteen.
        LabelArray[16].text = MainInfo.GetLang("ui_013012");
        SetInfo();
    }

    public override void SetInfo()
    {
        // Resets the scroll position on every opening, so the text starts from its beginning
        // instead of where the player left it.
        ScrollView.GetComponent<UIScrollView>().ResetPosition();
    }
    #endregion
    #endregion
}
