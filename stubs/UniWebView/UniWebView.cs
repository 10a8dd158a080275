// Stand-in for UniWebView: there is no web view here; what it is asked to show is logged.
using System;
using UnityEngine;

public enum UniWebViewTransitionEdge { None }

public class UniWebView : MonoBehaviour
{
    public bool toolBarShow;

    public string url { get; set; }

    public void Load() => Debug.Log("UniWebView: load " + url);

    public void LoadHTMLString(string htmlString, string baseUrl) => Debug.Log("UniWebView: load an HTML text of " + (htmlString ?? "").Length + " characters");

    public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        Debug.Log("UniWebView: show");
        finishAction?.Invoke();
    }
}
