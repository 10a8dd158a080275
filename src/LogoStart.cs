/*
 * Loads the next scene in the background but holds its activation until ActualChangeScene is
 * called, polling a flag in an MEC coroutine. Start can begin that load at once when
 * LoadSceneImmediately is set. Escape quits the application. ChangeScene must run before
 * ActualChangeScene, because it sets the flag back to waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using MEC;

public class LogoStart : MonoBehaviour
{
    [SerializeField]
    bool LoadSceneImmediately;
    [SerializeField]
    string NextSceneName = "MainSignIn";
    
    bool _waiting = false;

    // Use this for initialization
    public void Start()
    {
       

        if (LoadSceneImmediately)
        {
            ChangeScene();
        }
        
    }

    public void ChangeScene()
    {
        Timing.RunCoroutine(LateChangeScene());
    }

    IEnumerator<float> LateChangeScene()
    {
        _waiting = true;
        AsyncOperation _async = SceneManager.LoadSceneAsync(NextSceneName);
        // Keeps the loaded scene from replacing the current one until this is set back to true.
        _async.allowSceneActivation = false;
        while (_waiting)
        {
            // Polls every 0.2 seconds, so activation can lag ActualChangeScene by up to that long.
            yield return Timing.WaitForSeconds(0.2f);
        }
        _async.allowSceneActivation = true;
    }

    public void ActualChangeScene()
    {
        _waiting = false;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
