/*
 * Runs tutorial sequences. Once data and the main manager are ready, it unlocks the areas of
 * tutorials finished in earlier sessions and resumes one saved as in progress. Notify requests a
 * tutorial. LateShow then looks up its trigger events, saves it as in progress, waits for loading
 * screens and other overlays to clear, pauses battle and starts step 0. SetStep gives each trigger
 * event a callback that either advances to the next step or restarts the sequence. After the last
 * step, ResetStep removes the callbacks and records the id as finished. curID, eventStep and
 * triggerEvent hold the state of the running sequence.
 */
namespace Tutorial
{
    using System.Collections.Generic;
    using MEC;
    using UnityEngine;

    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Set to the most recently awakened instance for static access.
        /// </summary>
        public static TutorialManager instance;

        /// <summary>
        /// isTest stops ResetStep from saving completion; isClose disables tutorials and unlocks
        /// every area.
        /// </summary>
        public bool isTest;
        public bool isClose;
        public bool isTeaching;
        public string curID;
        public Transform[] root;

        [SerializeField]
        private GameObject sceneLoading;

        [SerializeField]
        private GameObject offlineStuff;

        [SerializeField]
        private GameObject simpleBlocker;

        [SerializeField]
        private GameObject changeScenery;

        private bool isReady;
        private LimitController limitController;
        private GameObject blocker;
        private TutorialEvent tutorEvent;
        private IndicatorController indicator;
        private int tutorialType;
        private string eventID;
        private List<string> finishedID;
        /// <summary>
        /// Zero-based index of the current event within triggerEvent.
        /// </summary>
        private int eventStep;
        private Vector3 pos;
        /// <summary>
        /// nextEventIndexes[i] is the value SetNextEvent returned for triggerEvent[i]; ResetStep
        /// passes it back to remove that callback.
        /// </summary>
        private List<int> nextEventIndexes;
        private TriggerEvent[] triggerEvent;

        private bool IsInputHeldDown
        {
            get
            {
                // Counts as held when the left mouse button is down or more than one finger
                // touches; a single touch does not count.
                if (Input.GetMouseButton(0)) { return true; }
                if (Input.touchCount > 1) { return true; }
                return false;
            }
        }

        private void Awake()
        {
            instance = this;
            // The order must match UILayer values, because ChangeLayer indexes root by (int)layer.
            root = new Transform[3];
            root[0] = GameObject.Find("UI Root").transform;
            root[1] = GameObject.Find("PopUI Root").transform;
            root[2] = GameObject.Find("Border Root").transform;
            limitController = transform.GetComponentInChildren<LimitController>();
            blocker = transform.Find("Blocker").gameObject;
            tutorEvent = transform.GetComponentInChildren<TutorialEvent>();
            indicator = transform.GetComponentInChildren<IndicatorController>();
            pos = Vector3.zero;
            nextEventIndexes = new List<int>();
            blocker.SetActive(false);
        }

        public void Init()
        {
            Timing.RunCoroutine(InitTutorial());
        }

        private IEnumerator<float> InitTutorial()
        {
            while (DataManager_Super.Instance == null)
            {
                yield return Timing.WaitForOneFrame;
            }

            while (!DataManager_Super.Instance.IsInit)
            {
                yield return Timing.WaitForOneFrame;
            }

            tutorEvent.LoadData();
            limitController.Init();

            // When tutorials are closed, only data loading and unlocking run; save state is not
            // read.
            if (isClose)
            {
                limitController.UnlockAll();
                yield break;
            }

            while (!MainManager.IsReady)
            {
                yield return Timing.WaitForOneFrame;
            }

            LoadInfo();

            // Re-unlocks the areas of tutorials finished in earlier sessions.
            for (int i = 0; i < finishedID.Count; i++)
            {
                limitController.UnlockAreaByID(finishedID[i]);
            }

            isReady = true;

            // Resumes a tutorial saved as in progress, for example after the game quit
            // mid-sequence. The curID check avoids restarting one that is already running.
            if (!string.IsNullOrEmpty(eventID) && !finishedID.Contains(eventID) && curID != eventID)
            {
                Timing.RunCoroutine(LateShow(NotifyTypeConvert(tutorialType), eventID));
            }
        }

        public void Notify(NotifyType type, string _id)
        {
            if (isClose) { return; }
            Timing.RunCoroutine(LateShow(type, _id));
        }

        public void CloseTutorial()
        {
            if (!limitController || !blocker) { return; }
            if (!limitController.isInit) { return; }

            isClose = true;
            blocker.SetActive(false);
            limitController.UnlockAll();
        }

        private IEnumerator<float> LateShow(NotifyType type, string _id)
        {
            if (isClose) { yield break; }
            // Waits until InitTutorial sets isReady, so Notify can be called before setup has
            // finished.
            while (!isReady) { yield return Timing.WaitForOneFrame; }
            var id = tutorEvent.RenameID(type, _id);
            if (finishedID.Contains(id)) { yield break; }
            var _events = tutorEvent.ResearchEvent(type, id);
            if (_events != null && curID != id)
            {
                curID = id;
                triggerEvent = _events;
                limitController.UnlockAreaByID(id);
                // Saving the tutorial as in progress before it is shown lets InitTutorial resume
                // it after an interruption.
                SaveInfo((int)type, id);
                Debug.Log("Enter Tutorial");
            }
            else { yield break; }

            // Checks every frame and continues only once none of these conditions hold.
            while (sceneLoading.GetComponent<UIWidget>().alpha != 0 || 
                   simpleBlocker.GetComponent<UIPanel>().alpha != 0 || 
                   changeScenery.GetComponent<BoxCollider>().enabled ||
                   BattleManager.Instance.StoryController.IsTalking ||
                   BattleManager.IsMoving ||
                   PlayerSave.Instance.Info.miles % 1 == 0 ||
                   offlineStuff.activeSelf)
            {
                yield return Timing.WaitForOneFrame;
            }

            // Clears the screen and pauses battle, attaches the step callbacks, then waits 0.2 s
            // before showing the first step.
            UIManager.Instance.CloseAllForm();
            SideManager.Instance.CloseForm();
            BattleManager.IsPauseFight = true;
            blocker.SetActive(true);
            SetHeroIdle();
            SetStep();
            isTeaching = true;
            yield return Timing.WaitForSeconds(0.2f);
            TriggerEvent(0);
        }

        private void SetStep()
        {
            for (int i = 0; i < triggerEvent.Length; i++)
            {
                var ev = triggerEvent[i];
                var next = 0;
                // The callback hides the target unless it is marked staying. With a condition, it
                // advances when the condition holds and restarts when it fails and input is not
                // held. Without a condition, it advances. ev is declared per iteration, so each
                // closure keeps its own event.
                next = ev.SetNextEvent(new EventDelegate(() =>
                {
                    if (!ev.isStaying) { ev.target.SetActive(false); }

                    if (ev.reachCondition != null)
                    {
                        if (ev.reachCondition())
                        {
                            AfterEvent(ev.step);
                        }
                        else if (!IsInputHeldDown)
                        {
                            RestartEvent();
                        }
                    }
                    else
                    {
                        AfterEvent(ev.step);
                    }

                    return;
                }));
                nextEventIndexes.Add(next);
            }
        }

        private void ResetStep()
        {
            blocker.SetActive(false);
            // Removes each callback with the value recorded in SetStep and hides each target, then
            // clears the running state. SaveInfo moves the saved eventID into finishedID.
            for (int i = triggerEvent.Length - 1; i >= 0; i--)
            {
                triggerEvent[i].RemoveNextEvent(nextEventIndexes[i]);
                triggerEvent[i].target.SetActive(false);
            }
            eventStep = 0;
            nextEventIndexes.Clear();
            transform.localPosition = Vector3.zero;
            triggerEvent = null;
            curID = string.Empty;
            if (!isTest)
            {
                SaveInfo(0, string.Empty, true);
            }
            BattleManager.IsPauseFight = false;
            isTeaching = false;
        }

        private void TriggerEvent(int _step)
        {
            ChangeLayer(triggerEvent[_step].layer);
            triggerEvent[_step].target.SetActive(true);
            indicator.StartToIndicate(triggerEvent[_step].indicateType, triggerEvent[_step], curID);
        }

        private void AfterEvent(int evStep)
        {
            // ev.step is a one-based position, so the sequence advances only when step equals
            // eventStep + 1; for example, eventStep 0 accepts step 1. Callbacks from other steps
            // are ignored.
            if ((evStep - 1) != eventStep)
            {
                return;
            }

            indicator.EndToIndicate();
            eventStep++;
            if (eventStep < triggerEvent.Length)
            {
                TriggerEvent(eventStep);
            }
            else
            {
                ResetStep();
            }
            return;
        }

        private void RestartEvent()
        {
            indicator.EndToIndicate();
            // Hides all targets and replays from step 0; the callbacks stay attached.
            for (int i = 0; i < triggerEvent.Length; i++)
            {
                triggerEvent[i].target.SetActive(false);
            }
            eventStep = 0;
            TriggerEvent(0);
        }

        private NotifyType NotifyTypeConvert(int type)
        {
            switch (type)
            {
                // Saved type 1 maps to StoryTeaching; any other value maps to None.
                case 1:
                    return NotifyType.StoryTeaching;

                default:
                    return NotifyType.None;
            }
        }

        /// <summary>
        /// 調整教學事件父物件
        /// </summary>
        private void ChangeLayer(UILayer layer)
        {
            // Moves the tutorial object under the root for the layer and recenters it there.
            transform.SetParent(root[(int)layer]);
            transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// 讓hero與夥伴在主介面時保持待機姿勢
        /// </summary>
        private void SetHeroIdle()
        {
            string motion = MainInfo.Instance.GetSummonHeroIdle(BattleManager.Instance.Hero.SummonLaunching);

            BattleManager.Instance.Hero.SKAnim.SetAnim(motion, true);

            for (int i = 0; i < BattleManager.Instance.PartnerList.Count; i++)
            {
                // partnerInfo is indexed by the same position as PartnerList; only partners that
                // are alive, unlocked and still in the team are set to idle.
                if (!PlayerSave.Instance.Info.partnerInfo[i].isDead &&
                    !PlayerSave.Instance.Info.partnerInfo[i].isLock &&
                    !PlayerSave.Instance.Info.partnerInfo[i].isLeaveTeam )
                {
                    BattleManager.Instance.PartnerList[i].SKAnim.SetAnim("Idle", true);
                }
            }
        }

        /// <summary>
        /// 將完成的教學事件寫進存檔中
        /// </summary>
        private void SaveInfo(int type, string id, bool isFinished = false)
        {
            if (!isFinished)
            {
                // Each chained assignment updates both the save and the local field.
                PlayerSave.Instance.Info.tutorialInfo.tutorialType = tutorialType = type;
                PlayerSave.Instance.Info.tutorialInfo.eventID = eventID = id;
            }
            else
            {
                // Adds the stored eventID, not the id argument. finishedID is the save's list,
                // shared since LoadInfo, so the addition also reaches the save.
                finishedID.Add(eventID);
                PlayerSave.Instance.Info.tutorialInfo.tutorialType = tutorialType = 0;
                PlayerSave.Instance.Info.tutorialInfo.eventID = eventID = string.Empty;
            }
        }

        /// <summary>
        /// 讀取目前事件狀態
        /// </summary>
        private void LoadInfo()
        {
            tutorialType = PlayerSave.Instance.Info.tutorialInfo.tutorialType;
            eventID = PlayerSave.Instance.Info.tutorialInfo.eventID;
            finishedID = PlayerSave.Instance.Info.tutorialInfo.finishedID;
        }
    }
}
