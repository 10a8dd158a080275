// Stand-in for Unity Analytics (UnityEngine.Analytics): nothing is sent; events are logged.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, TooManyRequests, InvalidData }

    public static class Analytics
    {
        /// <summary>
        /// Always returns Ok, whereas Unity Analytics can report errors such as TooManyRequests.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics: " + customEventName + " " + JsonConvert.SerializeObject(eventData));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            Debug.Log("Analytics: transaction " + productId + " " + amount + " " + currency);
            return AnalyticsResult.Ok;
        }
    }
}
