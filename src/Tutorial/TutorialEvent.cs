/*
 * Loads tutorial steps from the data tables and keeps them by story event name. LoadData reads
 * groups 700001, 700002 and upward until one comes back empty. It turns each row into a
 * TriggerEvent bound to a child of this object, hides that child, and finally attaches custom
 * reach conditions. RenameID and ResearchEvent let callers normalise a story id and fetch its
 * steps.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tutorial
{
    /// <summary>
    /// 封裝到Prefab上用於儲存資料的Script
    /// </summary>
	public class TutorialEvent : MonoBehaviour
    {
        // 存放新手教學資料
        private Dictionary<string, List<TriggerEvent>> storyEvent = new Dictionary<string, List<TriggerEvent>>();

        public void LoadData()
        {
            bool dataLoaded = false;
            int currentID = 1;
            TriggerEvent triggerEvent = null;

            while (!dataLoaded)
            {
                // Groups are read by consecutive ids, so a missing id ends loading even if later
                // ids exist.
                List<baseTutorialEvents> dbData = DataManager_Super.Instance.GetGameDataGroupByID<baseTutorialEvents>(700000 + currentID);

                if (dbData.Count != 0)
                {
                    // The list is keyed by the first row's name, but each row is then added under
                    // its own name, so all rows of a group are expected to share one name.
                    storyEvent[dbData[0].eventName] = new List<TriggerEvent>();
                    for (int i = 0; i < dbData.Count; i++)
                    {
                        triggerEvent = new TriggerEvent();

                        #region - SETUP TRIGGER DATA. -
                        triggerEvent.step = dbData[i].step;
                        triggerEvent.isStaying = DataBoolConvert(dbData[i].isStaying);

                        triggerEvent.layer = UITypeConvert(dbData[i].layer);
                        triggerEvent.nextInput = InputTypeConvert(dbData[i].nextInput);

                        // 統一都需要獲得掛事件的生命週期關係
                        triggerEvent.target = transform.Find(dbData[i].targetPath).gameObject;
                        // targetPath must name an existing child of this object, or Find returns
                        // null and the line above throws. The target must also carry the
                        // UIEventTrigger that SetEvent hooks into.
                        triggerEvent.trigger = triggerEvent.target.GetComponent<UIEventTrigger>();

                        // 執行到各自步驟後都需要隱藏
                        triggerEvent.target.SetActive(false);
                        #endregion

                        #region - SETUP INDICATOR DATA. -
                        triggerEvent.indicateType = IndicatorTypeConvert(dbData[i].indicateType);
                        triggerEvent.needFingerAnim = DataBoolConvert(dbData[i].needFingerAnim);
                        triggerEvent.needDialogAnim = DataBoolConvert(dbData[i].needDialogAnim);
                        triggerEvent.needSpAnim = DataBoolConvert(dbData[i].needSpAnim);
                        triggerEvent.textWidth = dbData[i].textWidth;

                        // Stores the raw key; TriggerEvent localizes it when it is read.
                        triggerEvent.content = dbData[i].content;

                        triggerEvent.fingerPos.Set(dbData[i].fingerPos_x, dbData[i].fingerPos_y, 0);
                        triggerEvent.fingerRot.Set(0, 0, dbData[i].fingerRot_z);
                        triggerEvent.dialogPos.Set(dbData[i].dialogPos_x, dbData[i].dialogPos_y, 0);
                        #endregion

                        storyEvent[dbData[i].eventName].Add(triggerEvent);
                    }

                    currentID++;
                }
                else
                {
                    dataLoaded = true;
                    break;
                }
            }

            // Runs after all groups have loaded because it indexes into them. It needs at least
            // three rows under s310004, since index 2 is the third loaded row and not the row
            // whose step field is 2.
            SetReachCondition();
        }

        #region - SETUP EVENT TRIGGER HOOK. -
        /// <summary>
        /// For story ids, adds an s prefix when it is missing, so 310004 becomes s310004; ids that
        /// already start with s are kept as they are. Any other notify type gives null.
        /// </summary>
        public string RenameID(NotifyType _type, string _id)
        {
            string tempID = null;
            if (_type == NotifyType.StoryTeaching)
            {
                if (_id.Substring(0, 1) != "s")
                {
                    tempID = "s" + _id;
                }
                else
                {
                    tempID = _id;
                }

                return tempID;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a copy of the step list for a story id, or null for an unknown id or any other
        /// notify type.
        /// </summary>
        public TriggerEvent[] ResearchEvent(NotifyType _type, string _id)
        {
            if (_type == NotifyType.StoryTeaching)
            {
                if (storyEvent.ContainsKey(_id.ToString()))
                {
                    return storyEvent[_id.ToString()].ToArray();
                }
            }

            return null;
        }
        #endregion




        #region - TRIGGEREVENT CONDITION JUDGMENT HOOK. -
        private static ConditionalEvent chn;

        /// <summary>
        /// Only 1 counts as true; 0 and every other value are false.
        /// </summary>
        private bool DataBoolConvert(int number)
        {
            if (number == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Codes 1 to 3 choose the hint type; any other code means no hint.
        /// </summary>
        private IndicateType IndicatorTypeConvert(int number)
        {
            switch (number)
            {
                case 1:
                    return IndicateType.Finger;
                case 2:
                    return IndicateType.Dialog;
                case 3:
                    return IndicateType.Both;
                default:
                    return IndicateType.None;
            }
        }

        /// <summary>
        /// Codes 1 and 2 choose UI and PopUI; every other code falls back to Border.
        /// </summary>
        private UILayer UITypeConvert(int number)
        {
            switch (number)
            {
                case 1:
                    return UILayer.UI;
                case 2:
                    return UILayer.PopUI;
                default:
                    return UILayer.Border;
            }
        }

        /// <summary>
        /// Keeps the table order with one entry per code. Unknown codes become NONE, which SetEvent
        /// skips.
        /// </summary>
        private InputType[] InputTypeConvert(int[] numbers)
        {
            InputType[] types = new InputType[numbers.Length];

            for (int i = 0; i < numbers.Length; i++)
            {
                switch (numbers[i])
                {
                    case 1:
                        types[i] = InputType.PRESS;
                        break;
                    case 2:
                        types[i] = InputType.RELEASE;
                        break;
                    case 3:
                        types[i] = InputType.CLICK;
                        break;
                    case 4:
                        types[i] = InputType.DRAGOVER;
                        break;
                    case 5:
                        types[i] = InputType.DRAGOUT;
                        break;
                    default:
                        types[i] = InputType.NONE;
                        break;
                }
            }

            return types;
        }

        /// <summary>
        /// 設定觸發條件
        /// </summary>
        private void SetReachCondition()
        {
            // # 04 絲奴送上神罰
            storyEvent["s310004"][2].reachCondition = () =>
            {
                // The step counts as reached once the summon launch controller's last selection is
                // nonzero.
                if (BattleManager.Instance.SummonLaunchController.LastSelected != 0)
                {
                    return true;
                }
                return false;
            };
        }
        #endregion
    }
}
