/*
 * Holds one tutorial step: which input moves past it, which trigger receives that input, and how
 * its finger and dialog hints look. SetNextEvent and RemoveNextEvent hook a delegate onto the
 * trigger's event lists for each input type in nextInput, and later remove it by the index that
 * adding returned.
 */
using UnityEngine;


namespace Tutorial
{
    /// <summary>
    /// 封裝後的新手教學事件
    /// </summary>
    public class TriggerEvent
    {
        public int step;
        public bool isStaying;    // 步驟事件執行過後是否需要停留

        public UILayer layer;
        public InputType[] nextInput;
        public GameObject target;
        public UIEventTrigger trigger;
        /// <summary>
        /// Optional extra check for the step; TutorialEvent sets one only for a single step.
        /// </summary>
        public ConditionalEvent reachCondition;

        #region - INDICATOR PART -
        public IndicateType indicateType;
        public bool needFingerAnim;
        public bool needDialogAnim;
        public bool needSpAnim;         // 是否要準備特別的動畫物件(不使用手指物件，但需要動畫)
        public Vector3 fingerPos = Vector3.zero;
        public Vector3 fingerRot = Vector3.zero;
        public Vector3 dialogPos = Vector3.zero;
        public int textWidth;
        private string _content;
        /// <summary>
        /// Stores a language key and localizes it on every read.
        /// </summary>
        public string content
        {
            get { return MainInfo.GetLang(_content); }
            set { _content = value; }
        }
        #endregion

        /// <summary>
        /// 用於設定下個步驟觸發條件的方法
        /// </summary>
        /// <param name="_ev">事件</param>
        /// <returns>索引值</returns>
        public int SetNextEvent(EventDelegate _ev)
        {
            return SetEvent(nextInput, _ev);
        }

        /// <summary>
        /// 方便檢測時為觸發添加自定義鑰匙事件
        /// </summary>
        /// <param name="_types">要掛血事件的類型陣列</param>
        /// <param name="_ev">要掛上的事件</param>
        /// <returns>索引值</returns>
        public int SetEvent(InputType[] _types, EventDelegate _ev)
        {
            if (_types == null)
                return -1;

            // The delegate is added to the trigger list for every non-NONE type, and the returned
            // value is its position in the last such list. For example, CLICK with two click
            // handlers already present returns 2. A null array returns -1, and an empty array or
            // all-NONE types return 0.
            int index = 0;

            for (int i = 0; i < _types.Length; i++)
            {
                switch (_types[i])
                {
                    case InputType.NONE:
                        break;
                    case InputType.PRESS:
                        trigger.onPress.Add(_ev);
                        index = trigger.onPress.Count - 1;
                        break;
                    case InputType.RELEASE:
                        trigger.onRelease.Add(_ev);
                        index = trigger.onRelease.Count - 1;
                        break;
                    case InputType.CLICK:
                        trigger.onClick.Add(_ev);
                        index = trigger.onClick.Count - 1;
                        break;
                    case InputType.DRAGOVER:
                        trigger.onDragOver.Add(_ev);
                        index = trigger.onDragOver.Count - 1;
                        break;
                    case InputType.DRAGOUT:
                        trigger.onDragOut.Add(_ev);
                        index = trigger.onDragOut.Count - 1;
                        break;
                }
            }

            return index;
        }

        public void RemoveNextEvent(int index)
        {
            RemoveEvent(nextInput, index);
        }

        /// <summary>
        /// Removes at the same index from each listed type's list, so the delegate is expected to
        /// sit at that index in all of them. A null array or a negative index does nothing.
        /// </summary>
        public void RemoveEvent(InputType[] _types, int index)
        {
            if (_types == null)
                return;

            if (index < 0)
                return;

            for (int i = 0; i < _types.Length; i++)
            {
                switch (_types[i])
                {
                    case InputType.NONE:
                        break;
                    case InputType.PRESS:
                        trigger.onPress.RemoveAt(index);
                        break;
                    case InputType.RELEASE:
                        trigger.onRelease.RemoveAt(index);
                        break;
                    case InputType.CLICK:
                        trigger.onClick.RemoveAt(index);
                        break;
                    case InputType.DRAGOVER:
                        trigger.onDragOver.RemoveAt(index);
                        break;
                    case InputType.DRAGOUT:
                        trigger.onDragOut.RemoveAt(index);
                        break;
                }
            }
        }
    }
}
