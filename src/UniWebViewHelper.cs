using UnityEngine;

/// <summary>
/// Entry for normal developers to call to utilize the power of UniWebView.
/// </summary>
public class UniWebViewHelper
{
    /// <summary>
    /// Gets the height of the screen.
    /// </summary>
    /// <value>The height of the screen.</value>
    public static int screenHeight
    {       
        get {
            return Screen.height;
        }
    }
    
    /// <summary>
    /// Gets the width of the screen.
    /// </summary>
    /// <value>The width of the screen.</value>
    public static int screenWidth
    {
        get {
            return Screen.width;
        }
    }
    
    /// <summary>
    /// Gets the screen scale.
    /// </summary>
    /// <value>The screen scale.</value>
    public static int screenScale
    {
        get
        {
            return 1;
        }
    }

    #if !UNITY_WEBPLAYER
    /// <summary>
    /// Converts a local file path to a URL which file protocol and path prefix applied, targeting streaming asset folder.
    /// </summary>
    /// <returns>The URL of the local file path.</returns>
    /// <param name="path">Path for a local file stored in streaming asset folder. (relative path)
    /// The streamingAssetURLForPath should be called to get the URL for a local file stored in the streaming asset folder on disk.
    /// Because the streaming asset path is different on different platform, it is not recommended to get the URL through manual string concatenation.
    /// You can just call this method and use the returned URL to access the file.
    /// </param>
    public static string streamingAssetURLForPath(string path) {
    #if UNITY_ANDROID
        return "file:///android_asset/" + path;
    #else
        return "file://" + Application.streamingAssetsPath + "/" + path;
    #endif
    }
    #endif
}
