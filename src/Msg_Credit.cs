/*
 * Shows a credits panel with a logo, company label and an EnterStudio element laid out below the
 * scrolling credits text. Start hides the studio prompt, and it hooks the scroll view's momentum
 * callback so valvatecSK appears once the credits have scrolled far enough. Appear fills the text
 * and runs SetInfo to place the elements; DisAppear fades the panel out. Clicking valvatecSK swaps
 * the credit list for the studio prompt, and CheckEnterStudio either calls into BattleManager or
 * swaps back.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class Msg_Credit : BaseForm
{
    [SerializeField] UIWidget CreditList;
    [SerializeField] UIWidget Msg_EnterStudio;
    [SerializeField] GameObject others;
    [SerializeField] UILabel CreditsLabel;
    [SerializeField] UISprite Logo;
    [SerializeField] UILabel CompanyLabel;
    [SerializeField] UIWidget EnterStudio;
    [SerializeField] GameObject DragPanel;
    [SerializeField] UILabel Msg_Title;

    SKAnimController valvatecSK;
    UIDragScrollView dragScroll;
    int enterStudioNum = 7;

    void Start()
    {
        // The studio prompt starts invisible and cannot be clicked; OnValvatecInput makes it
        // visible and clickable.
        Msg_EnterStudio.alpha = 0;
        Msg_EnterStudio.GetComponent<BoxCollider>().enabled = false;

        valvatecSK = EnterStudio.GetComponentInChildren<SKAnimController>();
        dragScroll = DragPanel.GetComponent<UIDragScrollView>();
        dragScroll.scrollView.onMomentumMove = () =>
        {
            // While the studio prompt is visible, scrolling does not change valvatecSK's
            // visibility.
            if (Msg_EnterStudio.alpha != 0)
            {
                return;
            }

            // valvatecSK is shown only when the credits' parent has reached local y 1075 or more
            // and is hidden below that.
            if (CreditsLabel.transform.parent.localPosition.y >= 1075)
            {
                valvatecSK.gameObject.SetActive(true);
            }
            else
            {
                valvatecSK.gameObject.SetActive(false);
            }
        };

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
        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        // EnterStudio is hidden on close; SetInfo shows it again on the next Appear if the story
        // condition still holds.
        EnterStudio.gameObject.SetActive(false);
        GetComponent<TweenAlpha>().PlayReverse();

        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }

        gameObject.SetActive(false);
        IsShow = false;
    }

    // ---- Call this ---- //
    public override void SetLang()
    {
        CreditsLabel.text = MainInfo.GetLang("ui_007001");
        Msg_Title.text = MainInfo.GetLang("ui_007002");
        // ---- Call again ---- //
        SetInfo();
    }

    // ---- Call this ---- //
    public override void SetInfo()
    {
        // Everything is placed below the credits text by its height plus a fixed gap: with the
        // label at y 0 and height 900, Logo sits at -1000, CompanyLabel at -1050 and EnterStudio
        // at -1232.
        Logo.transform.localPosition = CreditsLabel.transform.localPosition - Vector3.up * (CreditsLabel.localSize.y + 100);
        CompanyLabel.transform.localPosition = CreditsLabel.transform.localPosition - Vector3.up * (CreditsLabel.localSize.y + 150);
        EnterStudio.transform.localPosition = CreditsLabel.transform.localPosition - Vector3.up * (CreditsLabel.localSize.y + 332);
        // EnterStudio is shown only once storyRound reaches 4 or more.
        EnterStudio.gameObject.SetActive(PlayerSave.Instance.Info.storyRound >= 4);
    }

    // ---- Call this ---- //
    public void OpenUrl()
    {
        // The form is closed before the external link is opened.
        UIManager.Instance.CloseForm();
        Application.OpenURL("https://studio.example/");
    }

    public void OnValvatecInput()
    {
        // Plays "Click" once, and its completion callback then switches valvatecSK to a looping
        // "Idle".
        valvatecSK.SetAnim("Click", false, 1, () =>
        {
            valvatecSK.SetAnim("Idle", true);
        });

        // Fades the credit list out and the studio prompt in, enabling its collider so its buttons
        // can be clicked.
        CreditList.GetComponent<TweenAlpha>().PlayReverse();
        Msg_EnterStudio.GetComponent<TweenAlpha>().PlayForward();
        Msg_EnterStudio.GetComponent<BoxCollider>().enabled = true;

        valvatecSK.SetAnim("Idle", true);
        valvatecSK.SKAnim.gameObject.SetActive(false);
        others.SetActive(false);
    }

    public void CheckEnterStudio(GameObject _obj)
    {
        // The choice is made by the clicked object's name: "CheckBtn" continues through
        // BattleManager, and any other name undoes OnValvatecInput.
        if (_obj.name == "CheckBtn")
        {
            BattleManager.Instance.GotoquanoRex();
        }
        else
        {
            CreditList.GetComponent<TweenAlpha>().PlayForward();
            Msg_EnterStudio.GetComponent<TweenAlpha>().PlayReverse();
            Msg_EnterStudio.GetComponent<BoxCollider>().enabled = false;

            valvatecSK.SKAnim.gameObject.SetActive(true);
            others.SetActive(true);
        }
    }
}
