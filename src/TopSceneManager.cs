/*
 * Counts down once per second from 10, updating the label, and activates the web view object when
 * the count hits zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopSceneManager : MonoBehaviour
{
    public GameObject webview;
    public Text countDownText;

    private int countDown = 10;

	// Use this for initialization
	void Start()
    {
        InvokeRepeating("Show", 1.0f, 1.0f);
	}

    void Show()
    {
        countDown--;
        countDownText.text = "Show web view in " + countDown + "s";

        if(countDown == 0)
        {
            webview.SetActive(true);

            CancelInvoke();
        }
    }
}
