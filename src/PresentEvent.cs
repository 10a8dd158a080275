/*
 * Runs the 24-hour countdown badge for the present offer. When MainManager.IsCB is false, Start
 * stamps the offer's start time on the first run and starts a language setup coroutine and a
 * tagged countdown coroutine. When it is true, Start clears the stamp and hides both the badge and
 * its sibling "Event3". The countdown ends the offer when the 24 hours run out, when the clock is
 * behind the stamp, or once the present has been taken; EndPresentTime then stops both timers and
 * hides the badge for good.
 */
using valvatec.EasyTimer;
using MEC;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PresentEvent : MonoBehaviour
{
    [SerializeField] private UILabel timeLbl;
    [SerializeField] private UILabel content;

    private BaseTimer leftTimer;

    private bool isEnd = false;

    private void Start()
    {
        if (!MainManager.Instance.IsCB)
        {
            // DateTime.MinValue marks an unset start, so the stamp is written only once and is
            // kept across later launches.
            if (PlayerSave.Instance.Info.presentStartTime == DateTime.MinValue)
            {
                PlayerSave.Instance.Info.presentStartTime = DateTime.Now;
            }

            Timing.RunCoroutine(_Init());

            // The tag lets EndPresentTime kill this coroutine by name.
            Timing.RunCoroutine(_UpdateTimer(), "LeftPresentCoroutine");
        }
        else
        {
            if (PlayerSave.Instance.Info.presentStartTime != DateTime.MinValue)
                PlayerSave.Instance.Info.presentStartTime = DateTime.MinValue;

            GameObject presentEvent = transform.parent.Find("Event3").gameObject;
            presentEvent.GetComponent<BoxCollider>().enabled = false;
            presentEvent.GetComponent<UISprite>().enabled = false;
            this.gameObject.SetActive(false);
        }
    }

    private IEnumerator<float> _Init()
    {
        while(!MainManager.IsReady)
            yield return Timing.WaitForSeconds(0.2f);

        // Registered so the content text follows later language changes; it is also set once right
        // away for the current language.
        UIManager.Instance.AddLangEvent(() =>
        {
            content.text = MainInfo.GetLang("msg_000054");
        });
        content.text = MainInfo.GetLang("msg_000054");
    }

    private System.Collections.Generic.IEnumerator<float> _UpdateTimer()
    {
        while (PlayerSave.Instance.Info == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }

        TimeSpan _left = DateTime.Now - PlayerSave.Instance.Info.presentStartTime;
        TimeSpan _limit = new TimeSpan(1, 0, 0, 0);

        // The offer ends if the elapsed time is negative, longer than one day, or the present was
        // already taken; e.g. a start 6.5 hours ago leaves 17.5 hours, 63000 s, for the timer.
        if (_left.TotalSeconds < 0 || _left > _limit || PlayerSave.Instance.Info.GetPresent)
        {
            EndPresentTime();
            yield break;
        }

        leftTimer = EasyTimer
            .StartTimer("LeftPresent", (float)(_limit - _left).TotalSeconds, false)
            .OnTimerComplete(() =>
        {
            EndPresentTime();
        });

        while (true)
        {
            if (PlayerSave.Instance.Info.GetPresent)
            {
                EndPresentTime();
                yield break;
            }

            // Only hours, minutes and seconds are shown, and the time left is always under one day
            // here, so no day part is lost.
            timeLbl.text = string.Format("{0:D2}:{1:D2}:{2:D2}", leftTimer.TimeLeft.Hours, leftTimer.TimeLeft.Minutes, leftTimer.TimeLeft.Seconds);
            yield return Timing.WaitForSeconds(1f);
        }
    }

    public void EndPresentTime()
    {
        EasyTimer.StopTimer("LeftPresent");
        Timing.KillCoroutines("LeftPresentCoroutine");
        // isEnd stops SwitchEventBtn from showing the badge again after the offer has ended.
        isEnd = true;
        this.gameObject.SetActive(false);
    }

    public void GoToMsgPage()
    {
        UIManager.Instance.AppearForm(FormType.Msg_Present, AppearType.OnlyAppear);
    }

    public void SwitchEventBtn(bool _isActive)
    {
        if (isEnd)
            return;
        this.gameObject.SetActive(_isActive);
    }
}
