/*
 * Shows a popup for a claimed achievement reward. Init waits for UIManager, loads the achievement
 * and achievement-content tables, and then hides the form. When the form appears, SetLang sets the
 * static label and calls SetInfo. SetInfo reads the achievement index from FormVal[0], uses the
 * player's claimed reward level to pick a content row, and fills in the title, description and
 * reward count. Btn passes the same index, level and texts on to the screenshot preview form.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class Msg_GetAchieve : BaseForm
{
    [SerializeField] UILabel Title;
    [SerializeField] UILabel Get;
    [SerializeField] UILabel Doc;
    [SerializeField] UILabel[] LabelArray; // 文字

    /// <summary>
    /// Filled once in Init; SetInfo indexes these lists, so it must not run before Init has
    /// finished.
    /// </summary>
    List<baseAchievement> AchievementData;
    List<baseAchievementContent> AchievementContentData;

    /// <summary>
    /// Index and Level are kept from SetInfo so Btn can forward them.
    /// </summary>
    int Index;
    int Level;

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

        AchievementData = DataManager_Super.Instance.GetGameData<baseAchievement>();
        AchievementContentData = DataManager_Super.Instance.GetGameData<baseAchievementContent>();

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
        LabelArray[0].text = MainInfo.GetLang("ui_008001");
        // ---- Call again ---- //
        SetInfo();
    }

    // ---- Call this ---- //
    public override void SetInfo()
    {
        // FormVal[0] is cast to int and used both as the position in AchievementData and as the
        // key into PlayerSave's achieve list.
        Index = (int)FormVal[0];
        // getRewardLv is converted to a zero-based index: a value of 3 selects the third matching
        // content row, so it must be between 1 and the number of matching rows.
        Level = PlayerSave.Instance.Info.achieve[Index].getRewardLv - 1;

        List<baseAchievementContent> _bcon = null;
        // FindAll returns the content rows in table order, and Level indexes into that filtered
        // list.
        _bcon = AchievementContentData.FindAll(X => X.id == AchievementData[Index].AchievementContent_id);

        Title.text = MainInfo.GetLang(AchievementData[Index].title);
        Doc.text = MainInfo.GetLang(AchievementData[Index].content);
        // The reward text is the localized common_000017 text, then a space, then the chosen row's
        // reward_count.
        Get.text = MainInfo.GetLang("common_000017") + " " + _bcon[Level].reward_count.ToString();
    }

    public void Btn() 
    {
        // The screenshot form gets the already-localized title and description, plus Index and
        // Level, and AppearType.CloseNowUI.
        UIManager.Instance.AppearForm(FormType.Msg_ScreenshotPreview, AppearType.CloseNowUI, Index, Level, Title.text, Doc.text);
    }
}
