/*
 * Builds a horizontal row of partner buttons, one per character record of kind 2, and drives their
 * level-up controls. Init waits for the data manager, creates the hold stopwatch and the row, then
 * hides the form. SetInfo, SetUpdataVal and DoUpdateInfo redraw each button from save data, battle
 * figures and the crystal balance. Handlers read the partner index from the two digits after
 * "Partner" in the clone's name. Holding a level-up button past 1.2 seconds, checked in
 * FixedUpdate, reveals 10-level and 100-level buttons, which hide again about 3 seconds after
 * release. Prompt lights persist per partner in cache data.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Diagnostics;

using UnityEngine;
using MEC;
using Debug = UnityEngine.Debug;


public class SidePartner : BaseForm
{
    /// <summary>
    /// 夥伴按鍵
    /// </summary>
    [SerializeField] private GameObject PartnerPrefab;

    /// <summary>
    /// 所有夥伴
    /// </summary>
    private List<GameObject> Partners;
    /// <summary>
    /// Character records of kind 2 in button order; index i here, in Partners, in Prompts and in
    /// the save's partnerInfo list is treated as the same partner.
    /// </summary>
    private List<baseCharacter> CharacterData;

    /// <summary>
    /// 提示燈
    /// </summary>
    private List<GameObject> Prompts;
    /// <summary>
    /// Indices whose prompt light is on; when a light is switched off and this list is left empty,
    /// the side manager is told to clear prompt 1.
    /// </summary>
    private List<int> PromptsOn = new List<int>();
    /// <summary>
    /// label 表
    /// </summary>
    [SerializeField] private UILabel[] LabelArray;

    // 連按升級Btn

    /// <summary>
    /// 連按升級計時器
    /// </summary>
    private float UpParterLvTime;

    /// <summary>
    /// Times the current press of a level-up button: started on press, stopped and reset on
    /// release. UpParterLvTime stays 0 while the multi buttons are hidden, and once they appear it
    /// counts seconds since release toward the 3-second hide.
    /// </summary>
    private Stopwatch UpParterLvSW;
    /// <summary>
    /// 當前選擇升級夥伴
    /// </summary>
    private int SelectIdx = -1;

    /// <summary>
    /// True while the 10 and 100 buttons of SelectIdx are shown; DoUpdateInfo computes multi-level
    /// costs only while this is set.
    /// </summary>
    private bool _multipleLvBtnShowing = false;

    /// <summary>
    /// Recomputed for each unlocked partner in DoUpdateInfo, so after a full redraw it holds the
    /// cost of the last unlocked partner drawn.
    /// </summary>
    private SuperBigNum _nextCost1;

    /// <summary>
    /// The 10-level and 100-level costs are set only for the selected partner while its multi
    /// buttons are showing.
    /// </summary>
    private SuperBigNum _nextCost10;

    private SuperBigNum _nextCost100;

    /// <summary>
    /// Level lists passed to the cost lookup: for a partner at level 5, _lvUp10 holds 6 through 15
    /// and _lvUp100 holds 6 through 105.
    /// </summary>
    private int[] _lvUp10 = null;

    private int[] _lvUp100 = null;

    /// <summary>
    /// Journey records already fetched by id, so repeated presses of the recruit button reuse them
    /// instead of querying the data manager again.
    /// </summary>
    [HideInInspector] private List<baseJourney> _journeyCachce = new List<baseJourney>();
    /// <summary>
    /// Precondition records, cached the same way by their id.
    /// </summary>
    [HideInInspector] private List<baseJourneyPrecondition> _precondCache = new List<baseJourneyPrecondition>();


    /// <summary>
    /// Partners exists only after RefreshPartnerList has run, and _idx must lie within it.
    /// </summary>
    public Transform PartnerBtnTrans(int _idx)
    {
        return Partners[_idx].transform;
    }

    void Start()
    {
        Timing.RunCoroutine(Init()); // 初始化
    }

    /// <summary>
    /// Polls every 0.2 seconds, first for the data manager instance and then for its loaded flag,
    /// so RefreshPartnerList never reads tables that are not loaded yet.
    /// </summary>
    private IEnumerator<float> Init()
    {
        while (DataManager_Super.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f); //等待DataManager
        }
        //等待資料
        while (DataManager_Super.Instance.IsInit == false)
        {
            yield return Timing.WaitForSeconds(0.2f); //等待DataManager
        }

        // 連按夥伴升級計時器初始
        UpParterLvTime = 0f;
        // The stopwatch is created only here, which is why FixedUpdate checks it for null and why
        // the press handlers rely on Init having finished.
        UpParterLvSW = new Stopwatch();


        //刷新夥伴列表
        RefreshPartnerList();

        // IsInit is set only after the row exists; SetPrompt ignores non-initial calls until then.
        IsInit = true;
        gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// 刷新夥伴列表
    /// </summary>
    public void RefreshPartnerList()
    {

        // Destroys the buttons and prompt lights of a previous build; both lists are filled in the
        // same loop, so their counts match.
        if (Partners != null && Prompts != null)
        {
            for (int i = 0; i < Partners.Count; i++)
            {
                Destroy(Partners[i]);
                Destroy(Prompts[i]);
            }
        }

        CharacterData = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", 2);

        Partners = new List<GameObject>();
        Prompts = new List<GameObject>();

        GameObject Temp = null;
        // LeaveCount counts partners that left the team so far, so visible buttons close up: if
        // partner 1 has left, partner 2 is placed in slot 1, 130 units right of the template.
        int LeaveCount = 0;
        for (int i = 0; i < CharacterData.Count; i++)
        {
            // 生出夥伴按鈕
            Temp = Instantiate(PartnerPrefab);
            Temp.SetActive(true);
            Temp.transform.parent = PartnerPrefab.transform.parent;
            Temp.transform.localScale = Vector3.one;
            // The two-digit index, as in Partner07, is read back by the handlers with Substring(7,
            // 2), which skips the seven letters of "Partner"; this covers indices 00 to 99.
            Temp.name = "Partner" + i.ToString("D2"); //輸出夥伴編號
            Temp.transform.localPosition = new Vector3(PartnerPrefab.transform.localPosition.x + (i - LeaveCount) * 130, PartnerPrefab.transform.localPosition.y);
            // The sprite with suffix _2 is used while the partner is locked; DoUpdateInfo switches
            // to the plain sprite once it is unlocked.
            Temp.GetComponent<UISprite>().spriteName = CharacterData[i].ui_pic + "_2";
            // Each clone needs a child named NewItemPrompt, which becomes this partner's prompt
            // light.
            Prompts.Add(Temp.transform.Find("NewItemPrompt").gameObject);
            

            // The light's state is restored from cache data under PartnerPrompt_ plus the
            // one-based index; passing true as the third argument lets SetPrompt run although
            // IsInit is still false.
            bool _first = MainManager.Instance.MainCacheData.GetBool(string.Format("PartnerPrompt_{0}", i + 1));
            SetPrompt(i, _first, true);

            Partners.Add(Temp);
            // A partner that left the team keeps its button, but the button is hidden and skipped
            // in the layout; partnerInfo needs at least as many entries as CharacterData.
            if (PlayerSave.Instance.Info.partnerInfo[i].isLeaveTeam)
            {
                Partners[i].SetActive(false);
                LeaveCount += 1;
            }
        }
    }
    
    /// <summary>
    /// 若是一直按著 顯示10個按鈕跟100個按鈕
    /// </summary>
    void FixedUpdate()
    {
        // 開始連按upLV
        if (UpParterLvTime != 0)
        {
            // Release time accumulates only while the stopwatch is stopped, that is after the
            // button is let go, so the multi buttons stay up for as long as it is held.
            if (UpParterLvSW.IsRunning == false)
            {
                UpParterLvTime += Time.deltaTime;
            }
            // 連按超過三秒，顯示連點10個連點100個按鈕
            if (UpParterLvTime > 3f)
            {
                // More than 3 seconds after release the selected partner's multi buttons are
                // hidden, and the timer returns to 0, which re-arms the hold check below.
                UpParterLvTime = 0;
                Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("10Up").gameObject.SetActive(false);
                Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("100Up").gameObject.SetActive(false);
                _multipleLvBtnShowing = false;
            }
        }


        //開啓連按協程
        if (UpParterLvSW != null)
        {
            // Fires once per hold: elapsed time must exceed 1.2 seconds while UpParterLvTime is 0,
            // and setting that timer to this frame's delta makes it nonzero, so later frames skip
            // this block.
            if (UpParterLvSW.Elapsed.TotalSeconds > 1.2f && UpParterLvTime == 0)
            {
                UpParterLvTime += Time.deltaTime;
                Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("10Up").gameObject.SetActive(true);
                Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("100Up").gameObject.SetActive(true);
                _multipleLvBtnShowing = true;
                DoUpdateInfo(SelectIdx); // 顯示10 or 100可以升級 就顯示可升級
            }
        }

    }

    /// <summary>
    /// /更新語系
    /// </summary>
    public override void SetLang()
    {
        // Sets the form title from the language table, then redraws everything, because the button
        // labels also contain localised text.
        LabelArray[0].text = MainInfo.GetLang("common_002002");
        SetInfo();
    }

    /// <summary>
    /// 更新介面訊息
    /// </summary>
    public override void SetInfo()
    {
        // 將長按歸零
        UpParterLvTime = 0;
        // Zeroing the timer and resetting the stopwatch cancels any hold in progress, so a redraw
        // never leaves the hold detector running.
        UpParterLvSW.Stop();
        UpParterLvSW.Reset();
        // 是否有顯示10個按鈕跟100個按鈕 隱藏
        if (SelectIdx >= 0 && SelectIdx < Partners.Count)
        {
            Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("10Up").gameObject.SetActive(false);
            Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("100Up").gameObject.SetActive(false);
        }

        SetUpdataVal();
    }

    /// <summary>
    /// 更新介面變動資訊
    /// </summary>
    public override void SetUpdataVal()
    {
        // Includes hidden buttons of partners that left the team.
        for (int i = 0; i < Partners.Count; i++)
        {            
            DoUpdateInfo(i);
        }
    }

    /// <summary>
    /// 執行更新
    /// </summary>
    /// <param name="_idx"></param>
    public void DoUpdateInfo(int _idx)
    {
        // A locked partner shows only its recruit button; an unlocked one shows DPS, level and
        // level-up controls instead.
        if (PlayerSave.Instance.Info.partnerInfo[_idx].isLock)
        {
            Partners[_idx].GetComponent<UISprite>().spriteName = CharacterData[_idx].ui_pic + "_2"; // 有2個代表有沒有鎖

            // 有沒有解鎖
            Partners[_idx].transform.Find("DPS:").gameObject.SetActive(false);
            Partners[_idx].transform.Find("PartnerLevelUpBtn").gameObject.SetActive(false);
            Partners[_idx].transform.Find("LVLabel").gameObject.SetActive(false);
            Partners[_idx].transform.Find("PartnerWarBtn").gameObject.SetActive(true);
        }
        else
        {
            Partners[_idx].GetComponent<UISprite>().spriteName = CharacterData[_idx].ui_pic; //顯示精靈

            // 有沒有解鎖
            Partners[_idx].transform.Find("DPS:").gameObject.SetActive(true);
            // DPS
            Partners[_idx].transform.Find("DPS:").Find("DPSLabel").GetComponent<UILabel>().text
                = BattleManager.Instance.GetPartnerDPS(_idx).ToString();

            Partners[_idx].transform.Find("PartnerLevelUpBtn").gameObject.SetActive(true);
            Partners[_idx].transform.Find("LVLabel").gameObject.SetActive(true);
            // LVLabel
            Partners[_idx].transform.Find("LVLabel").GetComponent<UILabel>().text = MainInfo.GetLang("common_000029")
                + PlayerSave.Instance.Info.partnerInfo[_idx].lv.ToString();

            Partners[_idx].transform.Find("PartnerWarBtn").gameObject.SetActive(false);

            // A dead partner gets a lock icon over its level-up button; whether 1Up is enabled
            // still depends on crystals alone.
            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("lock").gameObject.SetActive(PlayerSave.Instance.Info.partnerInfo[_idx].isDead); // 有沒有死 有就顯示鎖

            // 1Up的上 升級費用
            _nextCost1 = BattleManager.Instance.PartnerUpgradeCost(_idx,
                    (PlayerSave.Instance.Info.partnerInfo[_idx].lv + 1));

            // 1Up按鈕，錢不夠會出現半透
            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("1Up").GetComponent<UIButton>().isEnabled =
                PlayerSave.Instance.IsCrystalEnough(_nextCost1);


            // Shows the single-level cost and the DPS the battle manager reports for the partner's
            // next level.
            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("1Up").Find("ExpLabel").GetComponent<UILabel>().text = _nextCost1.ToString();
            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("1Up").Find("levelUpDPSLabel").GetComponent<UILabel>().text = BattleManager.Instance.GetPartnerNextDPS(_idx).ToString();


            // Multi-level costs are computed only for the selected partner while its multi buttons
            // are showing, so a full redraw skips them for all other partners.
            if (!_multipleLvBtnShowing || SelectIdx != _idx)
            {
                return;
            }


            // 10 Up

            _lvUp10 = new int[10];

            // The ten consecutive levels a 10-level upgrade passes through, starting at the level
            // after the current one.
            for (int i = 0; i < 10; ++i)
            {
                _lvUp10[i] = PlayerSave.Instance.Info.partnerInfo[_idx].lv + 1 + i;
            }

            _nextCost10 = BattleManager.Instance.PartnerUpgradeCost(_idx, _lvUp10);

            // A multi button is disabled when the crystal balance cannot cover the cost of its
            // whole level range.
            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("10Up").GetComponent<UIButton>().isEnabled =
                 PlayerSave.Instance.IsCrystalEnough(_nextCost10);
            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("10Up").Find("Sprite").Find("ExpLabel").GetComponent<UILabel>().text
                = _nextCost10.ToString();

            // 100 Up

            _lvUp100 = new int[100];

            // One hundred levels, from lv + 1 through lv + 100.
            for (int i = 0; i < 100; ++i)
            {
                _lvUp100[i] = PlayerSave.Instance.Info.partnerInfo[_idx].lv + 1 + i;
            }

            _nextCost100 = BattleManager.Instance.PartnerUpgradeCost(_idx, _lvUp100);

            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("100Up").GetComponent<UIButton>().isEnabled =
                PlayerSave.Instance.IsCrystalEnough(_nextCost100);
            Partners[_idx].transform.Find("PartnerLevelUpBtn").Find("100Up").Find("Sprite").Find("ExpLabel").GetComponent<UILabel>().text
                = _nextCost100.ToString();
        }
    }

    /// <summary>
    /// 打開夥伴資訊
    /// </summary>
    /// <param name="btnName"></param>
    public void ParterInfoBtn(string btnName)
    {
        int PatnerIdx = 0;
        // Recovers the index from the button name, so Partner03 gives 3; a name without two digits
        // from position 7 makes int.Parse throw.
        PatnerIdx = int.Parse(btnName.Substring(7, 2));
        UIManager.Instance.AppearForm(FormType.PartnerInfoUI, AppearType.OnlyAppear, PatnerIdx);
        // Opening the info panel switches off this partner's prompt light and stores that state.
        if (Prompts[PatnerIdx].activeSelf)
        {
            SetPrompt(PatnerIdx, false);
        }
        
    }

    /// <summary>
    /// Handles a locked partner's recruit button: it opens the partner-level dialog unless a
    /// partner-level battle is already running or the journey preconditions are not all met, each
    /// refusal showing its own message.
    /// </summary>
    public void PartnerWarBtn(string btnName)
    {
        int idx = 0;
        idx = int.Parse(btnName.Substring(7, 2));

        if (BattleManager.Instance.CurType == E_BattleType.PartnerLevel)
        {
            BattleManager.Instance.MsgBarController.ShowMsgBar(MainInfo.GetLang("msg_000029"));
            return;
        }
        
        if (PreconditionsComplete(idx) == false)
        {
            BattleManager.Instance.MsgBarController.ShowMsgBar(MainInfo.GetLang("msg_000027"));
            return;
        }
        
        UIManager.Instance.AppearForm(FormType.Msg_PartnerLevelUI, AppearType.OnlyAppear, idx);
        
    }


   /// <summary>
   ///   新增的判定方式
   /// </summary>
   /// <param name="_idx"></param>
   /// <returns></returns>
    private bool PreconditionsComplete(int _idx)
    {
        baseJourney _journey;
        baseJourneyPrecondition _condition;

        // The journey id comes from the battle manager's partner list at the button's index, so
        // that list must be in the same order as Partners.
        var index = _journeyCachce.FindIndex(x => x.id.Equals(BattleManager.Instance.PartnerList[_idx].CharacterInfo.BaseInfo.journey_id));
        if (index < 0)
        {
            _journey = DataManager_Super.Instance.GetGameDataByID<baseJourney>(BattleManager.Instance.PartnerList[_idx].CharacterInfo.BaseInfo.journey_id);
            _journeyCachce.Add(_journey);
        }
        else
        {
            _journey = _journeyCachce[index];
        }
        
        // Preconditions are checked in order and the first failure returns false; a journey with
        // no preconditions passes.
        for (var i = 0; i < _journey.precondition.Length; i++)
        {
            index = _precondCache.FindIndex(x => x.id.Equals(_journey.precondition[i]));
            if (index < 0)
            {
                _condition = DataManager_Super.Instance.GetGameDataByID<baseJourneyPrecondition>(_journey.precondition[i]);
                _precondCache.Add(_condition);
            }
            else
            {
                _condition = _precondCache[index];
            }


            if (BattleManager.Instance.CheckPrecondition(_condition) == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Opens the resurrect dialog for the partner whose index is parsed from the button name.
    /// </summary>
    public void PartnerResurrectBtn(string btnName)
    {
        int idx = 0;
        idx = int.Parse(btnName.Substring(7, 2));
        UIManager.Instance.AppearForm(FormType.Msg_PartnerResurrectUI, AppearType.OnlyAppear, idx);
    }

    /// <summary>
    /// 升級夥伴
    /// </summary>
    public void BtnUpParterLV(string btnName)
    {

        int PatnerIdx = 0;

        PatnerIdx = int.Parse(btnName.Substring(7, 2));

        // Cost of the single next level. The balance is checked first and a short balance ignores
        // the press without a message; crystals are spent before the level is raised, and every
        // button is then redrawn with new costs and enabled states.
        SuperBigNum TempCrystalForUpgrade = BattleManager.Instance.PartnerUpgradeCost(PatnerIdx,
            PlayerSave.Instance.Info.partnerInfo[PatnerIdx].lv + 1);

        if (PlayerSave.Instance.IsCrystalEnough(TempCrystalForUpgrade) == false)
        {
            return;
        }


        PlayerSave.Instance.UseCrystal(TempCrystalForUpgrade);

        PlayerSave.Instance.PartnerUpgrade(PatnerIdx);
        SetUpdataVal();
    }

    /// <summary>
    /// 升級夥伴 ～升10等
    /// </summary>
    public void BtnUpParterLV10(string btnName)
    {
        int PatnerIdx = 0;

        PatnerIdx = int.Parse(btnName.Substring(7, 2));

        // 建立等級陣列

        int[] GetLVUpGroup = new int[10];

        // The ten levels lv + 1 to lv + 10, the same range whose cost DoUpdateInfo showed on the
        // button.
        for (int i = 0; i < 10; i++)
        {
            GetLVUpGroup[i] = PlayerSave.Instance.Info.partnerInfo[PatnerIdx].lv + 1 + i;
        }

        SuperBigNum TempCrystalForUpgrade = BattleManager.Instance.PartnerUpgradeCost(PatnerIdx,
            GetLVUpGroup);

        if (PlayerSave.Instance.IsCrystalEnough(TempCrystalForUpgrade) == false)
        {
            return;
        }


        PlayerSave.Instance.UseCrystal(TempCrystalForUpgrade);

        // The save raises the level by 10 only after the full cost has been paid.
        PlayerSave.Instance.PartnerUpgrade(PatnerIdx, 10);
        // After the redraw, the timer is set to a small nonzero value, which restarts the 3-second
        // hide countdown and keeps the multi buttons up for repeated presses.
        SetUpdataVal();

        // 多歷經一次
        UpParterLvTime = 0.01f;
    }

    /// <summary>
    /// 升級夥伴 ~升100等
    /// </summary>
    public void BtnUpParterLV100(string btnName)
    {
        int PatnerIdx = 0;

        PatnerIdx = int.Parse(btnName.Substring(7, 2));

        // 建立等級陣列

        int[] GetLVUpGroup = new int[100];

        // One hundred levels, lv + 1 to lv + 100, priced and paid as one step.
        for (int i = 0; i < 100; i++)
        {
            GetLVUpGroup[i] = PlayerSave.Instance.Info.partnerInfo[PatnerIdx].lv + 1 + i;
        }


        SuperBigNum TempCrystalForUpgrade = BattleManager.Instance.PartnerUpgradeCost(PatnerIdx,
            GetLVUpGroup);

        if (PlayerSave.Instance.IsCrystalEnough(TempCrystalForUpgrade) == false)
        {
            return;
        }

        PlayerSave.Instance.UseCrystal(TempCrystalForUpgrade);

        PlayerSave.Instance.PartnerUpgrade(PatnerIdx, 100);
        // The hide countdown is restarted here too.
        SetUpdataVal();

        // 多歷經一次
        UpParterLvTime = 0.01f;
    }

    /// <summary>
    /// 連點夥伴 ~按著Btn
    /// </summary>
    public void BtnUpParterLVDown(string btnName)
    {
        int PatnerIdx = 0;
        PatnerIdx = int.Parse(btnName.Substring(7, 2));
        //選中夥伴
        // 若之前按其他夥伴 先收起再用新的
        if (SelectIdx >= 0 && SelectIdx < Partners.Count && SelectIdx != PatnerIdx)
        {
            // Pressing a different partner hides the previous partner's multi buttons and zeros
            // the timer, so the hold check can fire for the new one.
            Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("10Up").gameObject.SetActive(false);
            Partners[SelectIdx].transform.Find("PartnerLevelUpBtn").Find("100Up").gameObject.SetActive(false);
            UpParterLvTime = 0;
        }

        SelectIdx = PatnerIdx;
        // The stopwatch restarts from zero on each press, so only the current hold counts.
        UpParterLvSW.Reset();
        UpParterLvSW.Start();
    }

    /// <summary>
    /// 連點夥伴 ~放開
    /// </summary>
    public void BtnUpParterLVUp(string btnName)
    {
        int PatnerIdx = 0;

        PatnerIdx = int.Parse(btnName.Substring(7, 2));
        SelectIdx = PatnerIdx;
        // Stopping and resetting sets Elapsed to zero, which keeps the hold check from firing and
        // lets FixedUpdate count release time if the multi buttons are showing.
        UpParterLvSW.Stop();
        UpParterLvSW.Reset();
    }

    /// <summary>
    /// 開啟關閉夥伴
    /// </summary>
    /// <param name="Idx"></param>
    public void HidePartner(int Idx)
    {
        if (Idx >= 0 && Idx < Partners.Count)
        {
            // Toggles the button, then lays out all visible buttons from the template in 130-unit
            // steps: with buttons 0 to 3 and button 1 hidden, button 2 moves to x + 130 and button
            // 3 to x + 260.
            Partners[Idx].SetActive(!Partners[Idx].activeSelf);
            int count = 0;
            for (int i = 0; i < Partners.Count; i++)
            {
                if (Partners[i].activeSelf)
                {
                    Partners[i].transform.localPosition =
                        new Vector3(PartnerPrefab.transform.localPosition.x + count * 130, PartnerPrefab.transform.localPosition.y);
                    count += 1;
                }
            }
        }
    }

    /// <summary>
    /// Switches one prompt light, stores its state under the one-based key and keeps PromptsOn in
    /// step; outside initialisation it does nothing until IsInit is set.
    /// </summary>
    public void SetPrompt(int _idx, bool _active, bool _init = false)
    {
        if (!_init && !IsInit)
        {
            return;
        }
        Prompts[_idx].SetActive(_active);
        MainManager.Instance.MainCacheData.SetBool(string.Format("PartnerPrompt_{0}", _idx + 1), _active);
        if (_active)
        {
            PromptsOn.Add(_idx);
        }
        else
        {
            PromptsOn.Remove(_idx);
            // This also runs during initialisation for a partner whose cached flag is false while
            // no light is on yet.
            if (PromptsOn.Count <= 0)
            {
                SideManager.Instance.UnsignPrompt(1);
            }
        }
    }

}
