using UnityEngine;

public class LocalHTMLSceneManager : MonoBehaviour
{
    public string fileName;
    public string htmlText;

    public void LoadFromFile()
    {
        var webView = CreateWebView();
        
        webView.url = UniWebViewHelper.streamingAssetURLForPath(fileName);
        webView.Load();
        
        webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }

    public void LoadFromText()
    {
        var webView = CreateWebView();

        webView.LoadHTMLString(htmlText, null);

        webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }

    /// <summary>
    /// Reuses a GameObject named "WebView" if one exists. Its UniWebView component is also reused,
    /// and one is added only if none exists.
    /// </summary>
    UniWebView CreateWebView()
    {
        var webViewGameObject = GameObject.Find("WebView");
        if (webViewGameObject == null)
        {
            webViewGameObject = new GameObject("WebView");
        }

        var webView = webViewGameObject.GetComponent<UniWebView>();
        if (webView == null)
        {
            webView = webViewGameObject.AddComponent<UniWebView>();
        }
        webView.toolBarShow = true;

        return webView;
    }
}
