/*
 * Sends player statistics, custom events and purchase records to Unity Analytics. SendEvent
 * forwards a dictionary under the event type's name unless the player is new, and SendPlayerData
 * fills a reused dictionary from values saved in PlayerSave and sends it through SendEvent.
 * StartAutoSend begins a tagged countdown of 600 one-second waits ending in SendPlayerData, which
 * in the Battle scene kills that countdown and starts another, so the statistics repeat about
 * every ten minutes during battle. SendTransationInfo pulls a signature out of a gold purchase's
 * receipt, records the transaction and logs the result.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Newtonsoft.Json;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last component to awake is the one other code reaches through this
    /// field.
    /// </summary>
    public static AnalyticsManager instance = null;

    /// <summary>
    /// Cleared by SendPlayerData so a running countdown ends after its current wait without
    /// sending.
    /// </summary>
    public bool autoSendCounting;
    public int nextSendingLeft;

    /// <summary>
    /// Holds the outcome of the latest CustomEvent or Transaction call; each send overwrites it.
    /// </summary>
    AnalyticsResult result;

    /// <summary>
    /// Created once and reused by every SendPlayerData call, so a key keeps its previous value when
    /// a later parse for it fails.
    /// </summary>
    Dictionary<string, object> playerEventData;

    void Awake()
    {
        instance = this;
    }

    public void StartAutoSend()
    {
        autoSendCounting = true;
        Timing.RunCoroutine(_NextSendingDuration(), Segment.Update, "AutoAnalytics");
    }

    /// <summary>
    /// Waits 600 one-second steps, about ten minutes, then sends unless autoSendCounting was
    /// cleared in the meantime.
    /// </summary>
    IEnumerator<float> _NextSendingDuration()
    {
        nextSendingLeft = 600;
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

        SendPlayerData();
    }

    public void SendEvent(E_AnalyticsType _type, Dictionary<string, object> _eventData)
    {
        // A null dictionary or a new player sends nothing and leaves result as it was.
        if (_eventData == null || MainManager.Instance.ActualNewPlayer)
        {
            return;
        }

        // The enum member's name becomes the custom event name, so renaming a member changes the
        // event that gets recorded.
        result = Analytics.CustomEvent(_type.ToString(), _eventData);
    }

    public void SendTransationInfo(E_AnalyticsType _type, Product _product)
    {
        // Only gold purchases with a product are recorded; any other type returns without sending.
        if (_type != E_AnalyticsType.BuyGold || _product == null)
        {
            return;
        }

        string _iapProductId = _product.definition.id;                  // In-App-Purchase Product ID
        decimal _localizedPrice = _product.metadata.localizedPrice;     // 產品的清單價格
        string _localizedPriceCurrencyCode = _product.metadata.isoCurrencyCode; // 幣值
        string _receipt = _product.receipt;                             // Google Play - 為 JSON Encoded 結構;Apple Appstore - 空字串
        string _signature = string.Empty;                               // Google Play - 回傳的簽名

        // A null receipt is parsed as an empty string, so the lookups below find no Payload and
        // the signature stays empty.
        JSONObject jsonReceipt = new JSONObject(_receipt ?? string.Empty);

        if (jsonReceipt["Payload"] != null)
        {
            // Payload holds a string that is itself parsed as JSON to reach the nested signature
            // field.
            JSONObject jsonPayload = new JSONObject(jsonReceipt["Payload"].str ?? string.Empty);
            if (jsonPayload["signature"] != null)
            {
                _signature = jsonPayload["signature"].str;
            }
        }

        // The raw receipt is passed along with the extracted signature; the switch below only logs
        // the outcome and does not retry.
        result = Analytics.Transaction(_iapProductId, _localizedPrice, _localizedPriceCurrencyCode, _receipt, _signature);
        switch (result)
        {
            case AnalyticsResult.InvalidData:
                Debug.LogError(string.Format("Send Transaction : {0} , Please Check Event Data", result.ToString()));
                break;
            case AnalyticsResult.TooManyRequests:
                Debug.LogWarning(string.Format("Send Transaction : {0} , Data is over than 100/hr.", result.ToString()));
                break;
            case AnalyticsResult.Ok:
                Debug.Log(string.Format("Send Transaction : {0} , Success!", result.ToString()));
                break;
            default:
                Debug.Log(string.Format("Send Transaction : {0}", result.ToString()));
                break;
        }
    }

    public void SendPlayerData()
    {
        if (MainManager.Instance.ActualNewPlayer)
        {
            return;
        }

        // Clearing the flag before building the data keeps a running countdown from sending a
        // second time.
        autoSendCounting = false;
        if (playerEventData == null)
        {
            playerEventData = new Dictionary<string, object>();
        }

        // 總英雄等級
        try
        {
            // Each statistic is parsed in its own try block. A value that overflows int, such as
            // 3000000000, stores int.MaxValue; any other failure is swallowed and leaves the key's
            // earlier value, or no key at all on the first call.
            playerEventData[AchieveEnum.TotalHeroLv.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.TotalHeroLv).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.TotalHeroLv.ToString()] = int.MaxValue;
            }
        }

        // 最遠關卡數
        try
        {
            playerEventData[AchieveEnum.FarestMiles.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.FarestMiles).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.FarestMiles.ToString()] = int.MaxValue;
            }
        }

        // 小怪擊殺數
        try
        {
            playerEventData[AchieveEnum.MonsterKill.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.MonsterKill).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.MonsterKill.ToString()] = int.MaxValue;
            }
        }

        // BOSS擊殺數
        try
        {
            playerEventData[AchieveEnum.BossKill.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.BossKill).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.BossKill.ToString()] = int.MaxValue;
            }
        }

        // 重生次數
        try
        {
            playerEventData[AchieveEnum.Rebirth.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.Rebirth).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.Rebirth.ToString()] = int.MaxValue;
            }
        }

        // 召喚次數
        try
        {
            playerEventData[AchieveEnum.SummonCall.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.SummonCall).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.SummonCall.ToString()] = int.MaxValue;
            }
        }

        // 地精醫院的總治療人數
        try
        {
            playerEventData[AchieveEnum.Gnome.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.Gnome).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.Gnome.ToString()] = int.MaxValue;
            }
        }

        // 可用的克里斯塔數
        playerEventData[AchieveEnum.Crystal.ToString()] = PlayerSave.Instance.GetAchieveValue(AchieveEnum.Crystal).ToString();

        // 英雄天賦點數
        try
        {
            playerEventData[AchieveEnum.TalentPoint.ToString()] = int.Parse(PlayerSave.Instance.GetAchieveValue(AchieveEnum.TalentPoint).ToStringForever());
        }
        catch (System.Exception ex)
        {
            if (ex is System.OverflowException)
            {
                playerEventData[AchieveEnum.TalentPoint.ToString()] = int.MaxValue;
            }
        }

        // The null and new-player checks in SendEvent apply again here; the Crystal entry above is
        // the only one stored as text, unparsed and without the int cap.
        SendEvent(E_AnalyticsType.Cumulation, playerEventData);

        // Outside Battle the data is sent once and no further countdown starts.
        if (!MainManager.Instance.Scene.Equals(E_Scene.Battle))
        {
            return;
        }

        // Killing the tagged countdown before starting a new one keeps one countdown running at a
        // time.
        Timing.KillCoroutines("AutoAnalytics");
        StartAutoSend();
    }
}
