/*
 * Keeps the platform's achievement list and reports achievements and leaderboard scores through
 * Unity's Social API. InitAchievements starts a coroutine that asks Social for the achievements,
 * caches them in achievedList from the load callback and sets IsReady. StartAutoSend,
 * SendAchievement and SendLeaderboard return early until IsReady is set. In the Battle scene a
 * tagged countdown runs for 300 seconds and then calls SendLeaderboard, which reads three saved
 * values from PlayerSave, reports each nonzero one and, while still in Battle, restarts the
 * countdown. SendAchievement maps a category and reach value to an ID through GetID and reports
 * full progress only for a cached entry not yet completed.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last component to awake is the one other code reaches through this
    /// field.
    /// </summary>
    public static AchievementManager instance = null;
    
    // Public 變數
    public bool IsReady { get; private set; }

    /// <summary>
    /// Cleared by SendLeaderboard; the countdown checks it after each one-second wait and skips its
    /// send when it has been cleared.
    /// </summary>
    public bool autoSendCounting;
    /// <summary>
    /// Seconds left before the countdown sends the leaderboard; reset to 300 each time a countdown
    /// starts and lowered by one per second.
    /// </summary>
    public int nextSendingLeft;

    // Private 變數
    private List<IAchievement> achievedList;
	
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// 初始化成就系統
    /// </summary>
    public void InitAchievements()
    {
        // Setup runs in _Init through MEC's Timing, so this method returns without waiting for the
        // achievement load to finish.
        Timing.RunCoroutine(_Init());
    }

    IEnumerator<float> _Init()
    {
        // The lambda is a callback Social invokes when the load completes; IsReady below is set
        // right after the request is made, not inside this callback.
        Social.LoadAchievements((IAchievement[] achievements) =>
        {
            // On a failed load achievedList stays null, and SendAchievement then reports nothing.
            if (achievements == null)
            {
                Debug.LogError("Load Achievements Error");
                return;
            }
            // A fresh list is built on every successful load, so calling InitAchievements again
            // replaces the cached entries instead of appending to them.
            achievedList = new List<IAchievement>();
            for (int i = 0; i < achievements.Length; i++)
            {
                achievedList.Add(achievements[i]);
            }
        });

        IsReady = true;

        // The leaderboard countdown starts automatically only when setup happens in the Battle
        // scene; elsewhere StartAutoSend has to be called separately.
        if (MainManager.Instance.Scene.Equals(E_Scene.Battle))
        {
            StartAutoSend();
        }

        yield break;
    }

    public void StartAutoSend()
    {
        // Before IsReady is set no countdown starts and autoSendCounting is left unchanged.
        if (!IsReady)
        {
            return;
        }

        autoSendCounting = true;
        // The "AutoLeaderboard" tag lets SendLeaderboard kill this countdown by name before it
        // starts a new one.
        Timing.RunCoroutine(_NextSendingDuration(), Segment.Update, "AutoLeaderboard");
    }

    /// <summary>
    /// Counts down 300 one-second waits, about five minutes, then calls SendLeaderboard; if
    /// autoSendCounting is cleared meanwhile, the loop ends and the guard below returns without
    /// sending.
    /// </summary>
    IEnumerator<float> _NextSendingDuration()
    {
        nextSendingLeft = 300;
        while (autoSendCounting)
        {
            if (nextSendingLeft == 0)
            {
                break;
            }
            yield return Timing.WaitForSeconds(1);
            nextSendingLeft--;
        }

        if (!autoSendCounting)
        {
            yield break;
        }

        SendLeaderboard();
    }

    public void SendAchievement(E_GameCenterAchievement _type, int _reach)
    {
        if (!IsReady)
        {
            return;
        }
        // GetID returns null for any category and reach pair it has no case for.
        string _id = GetID(_type, _reach);
        if (_id == string.Empty)
        {
            return;
        }
        if (achievedList == null)
        {
            return;
        }
        // Matches the mapped ID against the IDs loaded in _Init; an ID the platform did not return
        // is skipped.
        int _index = achievedList.FindIndex(x => x.id.Equals(_id));
        if (_index == -1)
        {
            return;
        }
        // Progress 100.0 marks the achievement done, and entries already completed are not
        // reported again; the callback ignores the result and the cached completed flag is not
        // updated here.
        if (!achievedList[_index].completed)
        {
            Social.ReportProgress(_id, 100.0f, (bool success) => { });
        }
    }

    public void SendLeaderboard()
    {
        // A new player reports nothing, and any running countdown and autoSendCounting are left as
        // they are.
        if (!IsReady || MainManager.Instance.ActualNewPlayer)
        {
            return;
        }

        // Clearing the flag makes a countdown still in its loop stop after its current wait
        // without sending a second time.
        autoSendCounting = false;

        // 最大關卡數
        long FarestMiles = 0;
        long Score = 0;

        // 克里斯塔
        long crystalCounts = 0;

        // Each of the three values is parsed in its own try block, so one bad value does not stop
        // the others. A saved 12345 parses and is reported as 12345, a numeric string beyond the
        // long range throws OverflowException and reports long.MaxValue, and any other parse
        // failure is logged and leaves 0.
        try
        {
            FarestMiles = long.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.FarestMiles).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                FarestMiles = long.MaxValue;
            }
            else
            {
                FarestMiles = 0;
                Debug.LogErrorFormat("Occur Exception : {0}", ex.Message);
            }
        }
        finally
        {
            // The report sits in finally so it runs after either the parse or the catch; a zero,
            // whether saved or left by a logged failure, is never sent.
            if (FarestMiles != 0)
            {
                Social.ReportScore(FarestMiles, "YOUR_LEADERBOARD_ID_1", (bool success) => { });
            }
        }

        // Same parse, cap and report steps as above, for the Click value on the second
        // leaderboard.
        try
        {
            Score = long.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.Click).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                Score = long.MaxValue;
            }
            else
            {
                Score = 0;
                Debug.LogErrorFormat("Occur Exception : {0}", ex.Message);
            }
        }
        finally
        {
            if (Score != 0)
            {
                Social.ReportScore(Score, "YOUR_LEADERBOARD_ID_2", (bool success) => { });
            }
        }

        // Same steps again for the Crystal value on the third leaderboard.
        try
        {
            crystalCounts = long.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.Crystal).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                crystalCounts = long.MaxValue;
            }
            else
            {
                crystalCounts = 0;
                Debug.LogErrorFormat("Occur Exception : {0}", ex.Message);
            }
        }
        finally
        {
            if (crystalCounts != 0)
            {
                Social.ReportScore(crystalCounts, "YOUR_LEADERBOARD_ID_3", (bool success) => { });
            }
        }

        // Outside Battle the scores are sent once and no further countdown is scheduled.
        if (!MainManager.Instance.Scene.Equals(E_Scene.Battle))
        {
            return;
        }

        // Killing the tagged countdown first keeps one countdown running at a time; StartAutoSend
        // then sets the flag again and begins a fresh 300 second wait.
        Timing.KillCoroutines("AutoLeaderboard");
        StartAutoSend();
    }

    public void ShowLeaderboard()
    {
        // When not logged in this only starts the login and does not open the leaderboard UI;
        // another call is needed once logged in.
        if (!MainManager.Instance.IsGameServiceLoggedIn)
        {
            MainManager.Instance.LoginGameService();
        }
        else
        {
            Social.ShowLeaderboardUI();
        }
    }

    /// <summary>
    /// Maps a category and reach value to an achievement ID through nested switches. A reach value
    /// with no case breaks out of its category and ends at the final return null: StoryCompletion
    /// with 310019 returns its mapped ID, while StoryCompletion with 1 returns null.
    /// </summary>
    string GetID(E_GameCenterAchievement _type, int _reach)
    {
        switch (_type)
        {
            case E_GameCenterAchievement.ReachMiles:
                {
                    switch (_reach)
                    {
                        case 1:
                            {
								return "YOUR_ACHIEVEMENT_ID_1";
                        }
                    }
                }
                break;
            case E_GameCenterAchievement.StoryCompletion:
                {
                    switch (_reach)
                    {
                        case 310019:
                            {
								return "YOUR_ACHIEVEMENT_ID_1";
							}
                        case 310117:
                            {
								return "YOUR_ACHIEVEMENT_ID_2";
                            }
                        case 310217:
                            {
								return "YOUR_ACHIEVEMENT_ID_3";
							}
                        case 320102:
                            {
								return "YOUR_ACHIEVEMENT_ID_4";
							}
                        case 320201:
                            {
								return "YOUR_ACHIEVEMENT_ID_5";
							}
                        case 320501:
                            {
								return "YOUR_ACHIEVEMENT_ID_6";
							}
                        case 320301:
                            {
								return "YOUR_ACHIEVEMENT_ID_7";
							}
                        case 320401:
                            {
								return "YOUR_ACHIEVEMENT_ID_8";
							}
                        case 320602:
                            {
								return "YOUR_ACHIEVEMENT_ID_9";
							}
                        case 320702:
                            {
								return "YOUR_ACHIEVEMENT_ID_10";
							}
                        case 320802:
                            {
								return "YOUR_ACHIEVEMENT_ID_11";
							}
                        case 310004:
                            {
								return "YOUR_ACHIEVEMENT_ID_12";
							}
                        case 310008:
                            {
								return "YOUR_ACHIEVEMENT_ID_13";
							}
                        case 310014:
                            {
								return "YOUR_ACHIEVEMENT_ID_14";
							}
                        case 310102:
                            {
								return "YOUR_ACHIEVEMENT_ID_15";
							}
                        case 310107:
                            {
								return "YOUR_ACHIEVEMENT_ID_16";
							}
                        case 310112:
                            {
								return "YOUR_ACHIEVEMENT_ID_17";
							}
                        case 310204:
                            {
								return "YOUR_ACHIEVEMENT_ID_18";
							}
                        case 310209:
                            {
								return "YOUR_ACHIEVEMENT_ID_19";
							}
                    }
                }
                break;
            // StudioEvent accepts only the reach values 1 and 19.
            case E_GameCenterAchievement.StudioEvent:
                {
                    switch (_reach)
                    {
                        case 1:
                            {
								return "YOUR_ACHIEVEMENT_ID_20";
							}
                        case 19:
                            {
								return "YOUR_ACHIEVEMENT_ID_21";
							}
                    }
                }
                break;
        }
        return null;
    }
}
