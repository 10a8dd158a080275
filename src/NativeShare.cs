/*
 * Opens the Android share sheet for one image file through JNI calls. The file path is turned into
 * a content URI by a content provider class and put into a send intent as PNG data and stream,
 * with read permission granted. A chooser is then started from the current Unity activity.
 * Instances come from a lazily created singleton.
 */
using UnityEngine;

public class NativeShare
{
    static NativeShare _instance = null;
    public static NativeShare Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NativeShare();
            }

            return _instance;
        }
    }

    public void Share(params string[] _filePath)
    {
        // Only the first path is shared.
        AndroidShare24(_filePath[0]);
    }

    private static int GetAndroidSDKVersion()
    {
        using (AndroidJavaClass buildVersionClass = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return buildVersionClass.GetStatic<int>("SDK_INT");
        }
    }

    private static void AndroidShare24(string _filePath)
    {
        // Every Java reference is wrapped in using so it is released when its block ends. A
        // content URI is used because newer Android releases reject plain file URIs passed to
        // other apps, and the authority string must match the provider declared for the app.
        using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", new object[1] { _filePath }))
        using (AndroidJavaClass UnitySSContentProvider = new AndroidJavaClass("com.yasirkula.unity.UnitySSContentProvider"))
        using (AndroidJavaObject uri = UnitySSContentProvider.CallStatic<AndroidJavaObject>("getUriForFile",
    new object[3]{currentActivity,
                     "com.valvatec.ClickChronicles.fileprovider",
                     fileObject}))

        using (AndroidJavaClass Intent = new AndroidJavaClass("android.content.Intent"))
        using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", new object[0]))
        using (intent.Call<AndroidJavaObject>("setAction", new object[1] { Intent.GetStatic<string>("ACTION_SEND") }))
        {
            // The intent builder calls return the intent itself. Those returned references are
            // disposed here, while the original intent stays usable.
            using (intent.Call<AndroidJavaObject>("setDataAndType", new object[2] { uri, "image/png" }))
            {
                using (intent.Call<AndroidJavaObject>("putExtra", new object[2] { Intent.GetStatic<string>("EXTRA_SUBJECT"), "Click Chronicles" }))
                {
                    using (intent.Call<AndroidJavaObject>("putExtra", new object[2] { Intent.GetStatic<string>("EXTRA_TEXT"), "Click Chronicles" }))
                    {
                        using (intent.Call<AndroidJavaObject>("putExtra", new object[2] { Intent.GetStatic<string>("EXTRA_STREAM"), uri }))
                        {
                            // setFlags replaces any existing flags, and this flag lets the
                            // receiving app read the URI.
                            using (intent.Call<AndroidJavaObject>("setFlags", new object[1] { Intent.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION") }))
                            {
                                // createChooser wraps the intent so the user picks the target app.
                                using (AndroidJavaObject chooser = Intent.CallStatic<AndroidJavaObject>("createChooser", new object[2] { intent, "Share" }))
                                {
                                    currentActivity.Call("startActivity", new object[1] { chooser });
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
