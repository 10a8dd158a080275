/*
 * Shows tutorial hints as a pointing finger, a speech bubble or both, driven by a TriggerEvent.
 * StartToIndicate records the type, event and id and then starts the matching parts. EndToIndicate
 * reads the same stored state to undo them and then clears it, so each start should be paired with
 * one end before the next start. The finger gets either a short back-and-forth tween or, for
 * particular event steps, a looping DOTween animation that is paused again when the hint finishes.
 */
using UnityEngine;
using DG.Tweening;

namespace Tutorial
{
    /// <summary>
    /// 新手引導提示控制
    /// </summary>
	public class IndicatorController : MonoBehaviour
    {
        private GameObject finger;
        private TweenPosition fingerPosAnim;
        private GameObject dialog;
        private UIWidget dialogWidget;
        private UILabel dialogText;

        /// <summary>
        /// Set by StartToIndicate and read later by EndToIndicate and the finger and dialog
        /// helpers.
        /// </summary>
        private string curEventID;
        private IndicateType curType;
        private TriggerEvent curEvent;
        /// <summary>
        /// Kept so that SPAnimRecover can pause the looping special animation.
        /// </summary>
        private Tweener sp_tweener;
        private Sequence sp_squence;

        // Use this for initialization
        void Start()
        {
            finger = transform.Find("Finger").gameObject;
            fingerPosAnim = finger.GetComponent<TweenPosition>();

            this.dialog = transform.Find("Dialog").gameObject;
            this.dialogWidget = dialog.GetComponent<UIWidget>();
            this.dialogText = dialog.GetComponentInChildren<UILabel>();

            // Starting at zero scale lets ConversationStart grow the bubble to full size.
            dialog.transform.localScale = Vector3.zero;

            finger.SetActive(false);
            dialog.SetActive(false);
        }

        public void StartToIndicate(IndicateType type, TriggerEvent _event, string _id)
        {
            this.curType = type;
            this.curEvent = _event;
            this.curEventID = _id;

            switch (type)
            {
                case IndicateType.Finger:
                    FingerPoint();
                    break;
                case IndicateType.Dialog:
                    ConversationStart();
                    break;
                case IndicateType.Both:
                    FingerPoint();
                    ConversationStart();
                    break;
            }
        }

        public void EndToIndicate()
        {
            switch (curType)
            {
                case IndicateType.Finger:
                    FingerFinish();
                    break;
                case IndicateType.Dialog:
                    ConversationFinish();
                    break;
                case IndicateType.Both:
                    FingerFinish();
                    ConversationFinish();
                    break;
            }

            // Cleared so that a second EndToIndicate matches no case and does nothing.
            curType = IndicateType.None;
            curEvent = null;
            curEventID = string.Empty;
        }

        #region - FINGER PART -
        private void FingerPoint()
        {
            finger.transform.localPosition = curEvent.fingerPos;
            // Only the z rotation from the event is used.
            finger.transform.localRotation = Quaternion.Euler(0, 0, curEvent.fingerRot.z);

            fingerPosAnim.from = curEvent.fingerPos;
            // The tween ends 20 units from the start, along the angle from GetDirectionPI.
            // Rotation 90 gives 3π/4, so the finger swings by about (-14.1, +14.1).
            fingerPosAnim.to = new Vector3(curEvent.fingerPos.x + 20 * Mathf.Cos(GetDirectionPI(curEvent.fingerRot.z)),
                                                    curEvent.fingerPos.y + 20 * Mathf.Sin(GetDirectionPI(curEvent.fingerRot.z)), 0);
            // A special animation takes the place of the plain tween, so the tween plays only when
            // no special animation is requested.
            if (curEvent.needFingerAnim && !curEvent.needSpAnim)
            {
                fingerPosAnim.PlayForward();
            }
            if (curEvent.needSpAnim)
            {
                PlaySPAnim(curEventID, curEvent.step);
            }

            finger.SetActive(true);
        }

        private void FingerFinish()
        {
            finger.SetActive(false);
            if (curEvent.needFingerAnim && !curEvent.needSpAnim)
            {
                fingerPosAnim.enabled = false;
            }
            if (curEvent.needSpAnim)
            {
                SPAnimRecover(curEventID, curEvent.step);
            }

            // Moves the finger back to the event's start so a stopped tween leaves no offset.
            finger.transform.localPosition = curEvent.fingerPos;
        }
        #endregion

        #region - DIALOG PART -
        private void ConversationStart()
        {
            dialog.transform.localPosition = curEvent.dialogPos;
            dialogText.text = curEvent.content;
            dialogText.width = curEvent.textWidth;

            // Grows over 0.2 seconds from the zero scale set in Start or ConversationFinish.
            dialog.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutCubic);
            dialog.SetActive(true);
        }

        private void ConversationFinish()
        {
            dialog.SetActive(false);
            // Reset to zero so the next ConversationStart scales up again.
            dialog.transform.localScale = Vector3.zero;
        }
        #endregion

        /// <summary>
        /// Maps only the exact angles 0, 90, 180 and 270 to the diagonals π/4, 3π/4, 5π/4 and 7π/4.
        /// Any other angle gives 0, a push straight along +x.
        /// </summary>
        private float GetDirectionPI(float _angle)
        {
            if (_angle == 0)
                return Mathf.PI / 4;
            else if (_angle == 90)
                return Mathf.PI / 4 * 3;
            else if (_angle == 180)
                return Mathf.PI / 4 * 5;
            else if (_angle == 270)
                return Mathf.PI / 4 * 7;
            else
                return 0;
        }

        /// <summary>
        /// Only event s310004 at step 2 has a special animation; other ids and steps leave the
        /// finger without one.
        /// </summary>
        private void PlaySPAnim(string _id, int _step)
        {
            switch (_id)
            {
                case "s310004":
                    {
                        #region - 省略法略解 -
                        if (_step == 2)
                        {
                            Vector3 dest = Vector3.zero;
                            dest.Set(-250, -430, 0);
                            // Moves the finger to (-250, -430) over 1.3 seconds and restarts
                            // forever, since -1 loops means infinite.
                            sp_tweener = finger.transform.DOLocalMove(dest, 1.3f).SetEase(Ease.OutQuad).SetLoops(-1);

                            // Scales this object to one over 0.8 seconds, then fades the finger to
                            // alpha 0 over 0.5 seconds, repeating forever.
                            sp_squence = DOTween.Sequence();
                            sp_squence.Append(transform.DOScale(Vector3.one, 0.8f))
                                .Append(DOTween.ToAlpha(() => finger.GetComponent<UISprite>().color, x => finger.GetComponent<UISprite>().color = x, 0, 0.5f)).SetLoops(-1);
                        }
                        #endregion
                    }

                    break;
                default:

                    break;
            }
        }

        private void SPAnimRecover(string _id, int _step)
        {
            switch (_id)
            {
                case "s310004":
                    {
                        #region - 省略法略解 -
                        if (_step == 2)
                        {
                            // The tweens are paused rather than killed, and the fade is undone by
                            // setting the color back to white.
                            sp_tweener.Pause();
                            sp_squence.Pause();

                            finger.GetComponent<UISprite>().color = Color.white;
                        }
                        #endregion
                    }

                    break;
            }
        }
    }
}
