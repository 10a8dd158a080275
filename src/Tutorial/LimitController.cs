/*
 * Hides locked features behind masks during the tutorial. Init reads the lock rows for ids 700001
 * to 700004, finds the child named by each row's UnlockFunction and pairs it with the next mask
 * from Mask, keyed by event name. The unlock methods then hide both halves of a pair, one key at a
 * time or all at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
    /// <summary>
    /// 功能鎖定的控制器
    /// </summary>
    public class LimitController : MonoBehaviour
    {
        public bool isInit;

        /// <summary>
        /// Both dictionaries always get their keys together, so any key in limitAreas also has a
        /// mask.
        /// </summary>
        private Dictionary<string, GameObject> limitAreas = new Dictionary<string, GameObject>();
        private Dictionary<string, GameObject> maskArea = new Dictionary<string, GameObject>();

        public void Init()
        {
            List<baseTutorialEvents> lockBaseData = DataManager_Super.Instance.GetGameDataByIDRange<baseTutorialEvents>(700001, 700004);
            // Masks are handed out in list order: the first matched row gets the hero mask, the
            // next the partner mask, then the summon mask.
            List<GameObject> maskObjGroup = new Mask().GetMaskGroup();

            int maskCount = 0;

            Transform trans = null;

            for (int i = 0; i < lockBaseData.Count; i++)
            {
                if (i == 0)
                {
                    trans = transform.Find(lockBaseData[i].UnlockFunction);
                    // A row whose child is not found uses up no mask.
                    if (trans != null)
                    {
                        limitAreas[lockBaseData[i].eventName] = trans.gameObject;
                        maskArea[lockBaseData[i].eventName] = maskObjGroup[maskCount];
                        maskCount++;
                    }
                }
                else
                {
                    // A row with the same id as the row before it is skipped, so each run of equal
                    // ids is paired only once.
                    if (lockBaseData[i].id != lockBaseData[i - 1].id)
                    {
                        trans = transform.Find(lockBaseData[i].UnlockFunction);
                        if (trans != null)
                        {
                            limitAreas[lockBaseData[i].eventName] = trans.gameObject;
                            maskArea[lockBaseData[i].eventName] = maskObjGroup[maskCount];
                            maskCount++;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            isInit = true;
        }

        public void UnlockAreaByID(string _id)
        {
            // Ids that were never paired are ignored.
            if (limitAreas.ContainsKey(_id))
            {
                limitAreas[_id].SetActive(false);
                maskArea[_id].SetActive(false);
            }
        }

        public void UnlockAll()
        {
            foreach (KeyValuePair<string, GameObject> i in limitAreas)
            {
                i.Value.SetActive(false);
            }

            foreach (KeyValuePair<string, GameObject> i in maskArea)
            {
                i.Value.SetActive(false);
            }
        }
    }
}
