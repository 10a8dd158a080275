/*
 * Holds every form in UIAry and finds each one by matching its GameObject name against a FormType
 * name. Start waits for DataManager_Super, activates all forms, waits until each BaseForm reports
 * IsInit, then sets UIReady and may hide the loading screen. Opened forms are kept in UiStateList
 * as a navigation stack: Appear adds to the top, Close removes the top and CloseAll empties it.
 * IsShow is set for the whole of each open or close coroutine, so AppearForm, AppearFormByClick,
 * SendMsgToUI, CloseForm and CloseAllForm ignore calls while a transition runs. The SetInfo,
 * SetLang and SetUpdataVal families push refreshes to active forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MEC;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance;

    /// <summary>
    /// Extra language listeners added by AddLangEvent; SetLang invokes them after refreshing the
    /// active forms.
    /// </summary>
    Action LangEvent;

    [SerializeField]
    private GameObject[] UIAry;    //所有UI

    [HideInInspector]
    public ScreenBlurEffect ScreenBlurEffect;
    [HideInInspector]
    public SceneLoading SceneLoading;

    /// <summary>
    /// 紀錄導航
    /// </summary>
    private List<FormState> UiStateList = new List<FormState>();

    //UI顯示相關的方式
    public AppearType AppearType_OnlyAppear = AppearType.OnlyAppear;   //只有顯示（在背後的UI仍是活動的） 
    public AppearType AppearType_CloseNowUI = AppearType.CloseNowUI;  //關閉現在的UI
    public AppearType AppearType_CloseAllUI = AppearType.CloseAllUI; //關閉全部UI

    //初始化相關權限
    bool[] UIInit;
    /// <summary>
    /// IsInit turns true once DataManager_Super is ready, UIReady once every form reports its own
    /// IsInit, and IsShow marks a running open or close coroutine.
    /// </summary>
    public bool IsInit = false;
    public bool IsShow = false;
    public bool UIReady = false;

    public void AddLangEvent(Action _e)
    {
        LangEvent += _e;
    }

    private void Awake()
    {
        Instance = this;
        UIReady = false;
        // GameObject.Find returns only active objects, so both objects must exist and be active
        // when Awake runs, or GetComponent is called on null.
        ScreenBlurEffect = GameObject.Find("ScreenBlurEffect_Panel").GetComponent<ScreenBlurEffect>();
        SceneLoading = GameObject.Find("SceneLoading").GetComponent<SceneLoading>();
    }

    private void Start()
    {
        Timing.RunCoroutine(Inti());
    }

    /// <summary>
    /// 一開始需要初始化
    /// </summary>
    /// <returns></returns>
    IEnumerator<float> Inti()
    {
        // Polls every 0.2 s until DataManager_Super exists and has finished its own init, then
        // activates every form so its scripts run before readiness is polled.
        IsInit = false;
        while (DataManager_Super.Instance == null)
            yield return Timing.WaitForSeconds(0.2f);
        while (!DataManager_Super.Instance.IsInit)
            yield return Timing.WaitForSeconds(0.2f);
        IsInit = true;
        for (int i = 0; i < UIAry.Length; i++)
        {
            if (UIAry[i] != null)
                UIAry[i].SetActive(true);
        }
        UIInit = new bool[UIAry.Length];
        for (int i = 0; i < UIAry.Length; i++)  //所有UI的準備完成度
            UIInit[i] = false;
        // Each pass stops at the first form whose BaseForm is not ready: with three forms and the
        // second one not ready, _val becomes 1 and the check repeats 0.2 s later. Only a pass that
        // finds no unready form ends the loop.
        int _val = 0;
        bool _b = false;
        while (true)
        {
            _val = 0;
            for (int i = 0; i < UIAry.Length; i++)
            {
                _b = UIAry[i].GetComponent<BaseForm>().IsInit;
                if (!_b)
                {
                    _val++;
                    break;
                }
            }
            if (_val == 0)
                break;
            yield return Timing.WaitForSeconds(0.2f);
        }
        UIReady = true;
        // During CG or AnimTalk story playback the loading screen is left up.
        if (BattleManager.Instance.StoryController.CurType != E_StoryType.CG 
            && BattleManager.Instance.StoryController.CurType != E_StoryType.AnimTalk)
        {
            SceneLoading.SetActive(false);
            SceneLoading.SetBorder(false, true);
        }
    }

    #region 快速操作UI顯示

    /// <summary>
    /// 顯示（用在前置UI上）(注意，此方法不可被取代)
    /// </summary>
    /// <param name="ft"></param>
    public void AppearFormByClick(string ft,AppearType at)
    {
        // Ignored while another open or close transition runs or while dialogue is playing; an
        // unknown name gives -1 and nothing opens.
        if (IsShow)
            return;
        if (BattleManager.Instance.StoryController.IsTalking)
            return;
        int FormIdx = -1;
        FormIdx = FormNameToIndex(ft);
        if (FormIdx == -1)
            return;
        Timing.RunCoroutine(Appear(FormIdx, AppearType.OnlyAppear));
    }

    /// <summary>
    /// 滑鼠打到按鈕有反應形為
    /// </summary>
    /// <param name="ft"></param>
    public void AppearForm(FormType ft, AppearType at, params object[] vals)
    {
        // Same guards as AppearFormByClick; at decides what happens to forms already open, and
        // vals reach the form as its FormVal.
        if (IsShow)
            return;
        if (BattleManager.Instance.StoryController.IsTalking)
            return;
        int FormIdx = -1;
        FormIdx = FormNameToIndex(ft.ToString());
        if (FormIdx == -1)
            return;
        Timing.RunCoroutine(Appear(FormIdx, at, vals));
    }

    /// <summary>
    /// 跟指定UI叫
    /// </summary>
    /// <param name="ft">哪個UI</param>
    /// <param name="_method">呼叫的function</param>
    public void SendMsgToUI(FormType ft, string _method)
    {
        if (IsShow)
            return;
        if (BattleManager.Instance.StoryController.IsTalking)
            return;
        int FormIdx = -1;
        FormIdx = FormNameToIndex(ft.ToString());
        if (FormIdx == -1)
            return;
        // The form is activated so it can receive the message, but it is not added to UiStateList,
        // so Close and CloseAll won't close it. SendMessage with default options logs an error
        // when no component has _method.
        UIAry[FormIdx].SetActive(true);
        UIAry[FormIdx].SendMessage(_method);
    }

    /// <summary>
    /// 顯示UI選單
    /// </summary>
    /// <param name="FormIdx">UI種類</param>
    /// <param name="at">UI顯示方式</param>
    /// <param name="vals">傳送值 (page)--導航頁面</param>
    /// <returns></returns>
    IEnumerator<float> Appear(int FormIdx, AppearType at, object[] vals = null)
    {
        // Set for the whole coroutine and cleared only at its end; if the form never clears its
        // own IsShow, the wait below never ends and every guarded entry point stays blocked.
        IsShow = true;
        if (at == AppearType.CloseNowUI)    //關閉前一個的UI
        {
            if (UiStateList.Count > 0)
            {
                // The top form is told to DisAppear once it is active, then removed from the list
                // after 0.1 s without waiting for it to finish hiding.
                while (!UiStateList[UiStateList.Count - 1].Form.activeSelf)
                    yield return Timing.WaitForSeconds(0.1f);
                UiStateList[UiStateList.Count - 1].Form.SendMessage("DisAppear");
                yield return Timing.WaitForSeconds(0.1f);
                UiStateList.RemoveAt(UiStateList.Count - 1);
            }
        }
        else if (at == AppearType.CloseAllUI)  //關閉所有UI
        {
            if (UiStateList.Count > 0)
            {
                // ObjNum is taken before polling, and the list is cleared only once that many
                // forms report inactive, checked every 0.2 s.
                int ObjNum = UiStateList.Count;
                for (int i = 0; i <= UiStateList.Count - 1; i++)
                {
                    UiStateList[i].Form.SendMessage("DisAppear");
                }
                int TempVal = 0;
                while (true)
                {
                    for (int i = 0; i <= UiStateList.Count - 1; i++)
                    {
                        if (!UiStateList[i].Form.activeSelf)
                            TempVal++;
                    }
                    if (TempVal == ObjNum)
                    {
                        UiStateList.Clear();
                        break;
                    }
                    TempVal = 0;
                    yield return Timing.WaitForSeconds(0.2f);
                }
            }
        }
        // With OnlyAppear neither branch above runs, so forms already open stay open beneath the
        // new one.
        yield return Timing.WaitForSeconds(0.1f);
        UIAry[FormIdx].SetActive(true);
        //注意！此下Component要透過GetComponent來得到，因為此component可能是被動態建立的，與一開始的component不同
        BaseForm thisBaseForm = null;
        thisBaseForm = UIAry[FormIdx].GetComponent<BaseForm>();
        // FormVal is set before Appear so the values are in place when Appear runs.
        thisBaseForm.FormVal = vals;
        thisBaseForm.Appear();
        yield return Timing.WaitForSeconds(0.2f);
        while (UIAry[FormIdx].GetComponent<BaseForm>().IsShow) //等該UI執行完動作才離開（有些是有動畫，有些是直接顯示
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        // The form is recorded only after its appear finishes; opening a form that is already in
        // the list adds a second entry for it.
        FormState tempForm = new FormState(UIAry[FormIdx], FormIdx, vals);
        UiStateList.Add(tempForm); //存放導航
        IsShow = false;
    }
    #endregion
    #region 快速操作UI關閉

    /// <summary>
    /// 是否還有可以取消的UI
    /// </summary>
    /// <returns></returns>
    public bool CanCloseForm()
    {
        // Returns true whenever the stack is not empty, even if CloseForm then returns early
        // because a transition is running.
        if (!UIReady)
            return false;
        if (UiStateList.Count > 0)
        {
            CloseForm();
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// 取消最新的UI
    /// </summary>
    public void CloseForm()
    {
        if (IsShow)
            return;
        Timing.RunCoroutine(Close());
    }

    IEnumerator<float> Close()
    {
        IsShow = true;
        if (UiStateList.Count > 0)
        {
            BaseForm thisBaseForm = null;
            thisBaseForm = UiStateList[UiStateList.Count - 1].Form.GetComponent<BaseForm>();
            thisBaseForm.DisAppear();
            // Polls every 0.1 s until the top form is inactive and its recorded component reports
            // IsShow false, and only then removes its entry.
            while (UiStateList[UiStateList.Count - 1].Form.activeSelf || UiStateList[UiStateList.Count - 1].Component.IsShow)
            {
                yield return Timing.WaitForSeconds(0.1f);
            }
            UiStateList.RemoveAt(UiStateList.Count - 1);
        }
        IsShow = false;
    }

    /// <summary>
    /// 取消全部UI
    /// </summary>
    public void CloseAllForm()
    {
        if (IsShow)
            return;
        Timing.RunCoroutine(CloseAll());
    }

    IEnumerator<float> CloseAll()
    {
        IsShow = true;
        if (UiStateList.Count > 0)
        {
            int FormCount = UiStateList.Count;
            int CloseCount = 0;

            BaseForm thisBaseForm = null;
            for (int i = 0; i < FormCount; i++)
            {
                thisBaseForm = UiStateList[i].Form.GetComponent<BaseForm>();
                thisBaseForm.DisAppear();
            }
            // FormCount is fixed at the start; each pass recounts inactive forms, and there is
            // always at least one 0.1 s wait even if all forms close at once.
            while (CloseCount < FormCount)
            {
                CloseCount = 0;
                for (int i = 0; i < FormCount; i++)
                {
                    if (!UiStateList[i].Form.activeSelf)
                        CloseCount++;
                }
                yield return Timing.WaitForSeconds(0.1f);
            }
            UiStateList.Clear();
        }
        IsShow = false;
    }

    /// <summary>
    /// 檢查指定UI是否已經Active
    /// </summary>
    /// <param name="ft"></param>
    public bool FormShowing(FormType ft)
    {
        int FormIdx = -1;
        bool val = false;
        FormIdx = FormNameToIndex(ft.ToString());
        // An unknown name returns false instead of failing.
        if (FormIdx == -1)
            return val;
        val = UIAry[FormIdx].activeSelf;
        return val;
    }

    /// <summary>
    /// 轉換字串名稱到Form Enumu的index
    /// </summary>
    /// <param name="FormName">字串名稱</param>
    /// <returns></returns>
    int FormNameToIndex(string FormName)
    {
        // Linear search that returns the first form whose name matches exactly, or -1.
        int FormIndex = -1;
        for (int i = 0; i < UIAry.Length; i++)
        {
            if (UIAry[i].name == FormName)
            {
                return i;
            }
        }
        return FormIndex;
    }

    #endregion
    #region 更新相關--設定資料、設定LANG

    #region Information更新
    /// <summary>
    /// 讓所有含有BaseForm的物件設定資訊
    /// </summary>
    public void SetInfo()
    {
        BaseForm Comp = null;
        for (int i = 0; i < UIAry.Length; i++)
        {
            Comp = UIAry[i].GetComponent<BaseForm>();
            if (Comp.gameObject.activeSelf)
                Comp.SetInfo();
        }
    }

    /// <summary>
    /// 指定UI更新資料
    /// </summary>
    /// <param name="ft"></param>
    public void SetInfo(FormType ft)
    {
        int FormIdx = -1;
        FormIdx = FormNameToIndex(ft.ToString());
        if (FormIdx == -1)
            return;
        if (!UIAry[FormIdx].activeSelf)
            return;
        BaseForm Comp = null;
        Comp = UIAry[FormIdx].GetComponent<BaseForm>();
        Comp.SetInfo();
    }

    #endregion
    #region LANG更新

    /// <summary>
    /// 讓所有含有BaseForm的物件更新語系
    /// </summary>
    public void SetLang()
    {
        BaseForm Comp = null;
        for (int i = 0; i < UIAry.Length; i++)
        {
            if (!UIAry[i].activeSelf)
                continue;
            Comp = UIAry[i].GetComponent<BaseForm>();
            Comp.SetLang();
        }
        // Listeners run even when no form is active.
        LangEvent?.Invoke();
    }

    /// <summary>
    /// 指定UI更新語系
    /// </summary>
    /// <param name="ft"></param>
    public void SetLang(FormType ft)
    {
        int FormIdx = -1;
        FormIdx = FormNameToIndex(ft.ToString());
        if (FormIdx == -1)
            return;
        if (!UIAry[FormIdx].activeSelf)
            return;
        BaseForm Comp = null;
        Comp = UIAry[FormIdx].GetComponent<BaseForm>();
        Comp.SetLang();
    }
    #endregion

    #region 數據更新
    /// <summary>
    /// 更新所有UI(不一定需要
    /// </summary>
    public void SetUpdataVal()
    {
        BaseForm Comp = null;
        for (int i = 0; i < UIAry.Length; i++)
        {
            if (!UIAry[i].activeSelf)
                continue;
            Comp = UIAry[i].GetComponent<BaseForm>();
            Comp.SetUpdataVal();
        }
    }

    /// <summary>
    /// 針對指定UI更新數值
    /// </summary>
    /// <param name="ft"></param>
    public void SetUpdataVal(FormType ft, bool needActivated = true)
    {
        int FormIdx = -1;
        FormIdx = FormNameToIndex(ft.ToString());
        if (FormIdx == -1)
            return;
        // With needActivated false, an inactive form is refreshed too.
        if (needActivated)
        {
            if (!UIAry[FormIdx].activeSelf)
                return;
        }
        BaseForm Comp = null;
        Comp = UIAry[FormIdx].GetComponent<BaseForm>();
        Comp.SetUpdataVal();
    }

    /// <summary>
    /// 針對指定UI更新數值(可發送值)
    /// </summary>
    /// <param name="ft"></param>
    public void SetUpdataVal(FormType ft, bool needActivated, params object[] vals)
    {
        int FormIdx = -1;
        FormIdx = FormNameToIndex(ft.ToString());
        if (FormIdx == -1)
            return;
        if (needActivated)
        {
            if (!UIAry[FormIdx].activeSelf)
                return;
        }
        BaseForm Comp = null;
        Comp = UIAry[FormIdx].GetComponent<BaseForm>();
        // FormVal is replaced before SetUpdataVal so the new values are in place when it runs.
        Comp.FormVal = vals;
        Comp.SetUpdataVal();
    }
    #endregion
    #endregion
    public void LoadpGame()
    {
        // Loads build index 1; LoadScene's default single mode replaces the scenes that are open
        // now.
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
    }
}
