/*
 * Previews an achievement card and shares a screenshot of it. SetInfo reads the index, the
 * zero-based level, the title and the content from FormVal and fills the card. The first button
 * press computes a screen rectangle from corner marker objects and keeps it. Each press captures
 * that area through MainManager.PrintScreen, and the capture callback shares the image and closes
 * the form.
 */
using UnityEngine;
using MEC;
using System;
using System.Collections.Generic;

public class Msg_ScreenshotPreview : BaseForm
{
    private UILabel PicTitle;
    private UILabel PicContent;

    private TweenAlpha TweenA;

    /// <summary>
    /// Child objects that mark the card's corners; their world positions are turned into screen
    /// pixels to give the capture area.
    /// </summary>
    private Transform _tl_pos;
    private Transform _tr_pos;
    private Transform _dr_pos;
    private Transform _dl_pos;

    private int Index;
    private int Level;
    private Rect ScreenShotRect;

    /// <summary>
    /// Set while a capture is pending, so repeated presses do not start a second capture.
    /// </summary>
    [HideInInspector]
    bool _processing = false;

    private void Awake()
    {
        PicTitle = transform.Find("BasePic").Find("Title").GetComponent<UILabel>();
        PicContent = transform.Find("BasePic").Find("Content").GetComponent<UILabel>();
        TweenA = GetComponent<TweenAlpha>();

        _tl_pos = transform.Find("top-left");
        _tr_pos = transform.Find("top-right");
        _dr_pos = transform.Find("down-right");
        _dl_pos = transform.Find("down-left");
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

        while (TweenA.isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }

        IsShow = false;
    }

    public override void DisAppear()
    {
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
        SetInfo();
    }

    public override void SetInfo()
    {
        // FormVal must hold int, int, string, string in this order; any other type makes these
        // casts throw.
        Index = (int)FormVal[0];
        Level = (int)FormVal[1];

        string title = (string)FormVal[2];
        string content = (string)FormVal[3];

        PicTitle.text = title;
        // The level is stored zero-based, so content "Hero" with Level 2 shows "Hero LV. 3".
        PicContent.text = string.Format("{0} LV. {1}", content, Level + 1);
    }

    #endregion


    public void Btn()
    {
        if (_processing)
            return;

        // A default Rect means the area has not been computed yet; it is computed once and reused
        // after that.
        if (ScreenShotRect.Equals(default(Rect)))
            InitArea();

        ProcessScreenShot();
    }

    void ProcessScreenShot()
    {
        _processing = true;

        Texture2D _screenShot = null;

        MainManager.Instance.PrintScreen(ScreenShotRect, (_tex) =>
        {
            _screenShot = _tex;
            // File name example: Index 3 and Level 0 give "CC_Achievement_03_1", because D2 pads
            // the index to two digits.
            MainManager.Instance.NativeSharePic(_screenShot, string.Format("CC_Achievement_{0:D2}_{1}", Index, Level + 1));
            UIManager.Instance.CloseForm();
            _processing = false;
        });
    }

    void InitArea()
    {
        Vector3 pos_dl = UICamera.currentCamera.WorldToScreenPoint(_dl_pos.position);
        Vector3 pos_dr = UICamera.currentCamera.WorldToScreenPoint(_dr_pos.position);
        Vector3 pos_tl = UICamera.currentCamera.WorldToScreenPoint(_tl_pos.position);

        // Screen coordinates grow upward from the bottom-left, so the down-left marker is the
        // origin; e.g. down-left (100, 200), down-right x 500 and top-left y 800 give Rect(100,
        // 200, 400, 600).
        ScreenShotRect = new Rect(pos_dl.x, pos_dl.y, pos_dr.x - pos_dl.x, (pos_tl.y - pos_dl.y));
    }
}
