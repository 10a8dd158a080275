/*
 * Fades this object's TweenAlpha in or out, and slides the TopBorder and DownBorder TweenPositions
 * between shown and hidden Y positions. Each public call starts an MEC coroutine that rewinds a
 * tween, sets its from/to and plays it forward. The borders are looked up only in Awake when
 * UseBorder is set, so SetBorder needs that flag. SetHideAll picks the farther hidden positions
 * for border tweens started afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;


/*
로딩 컨트롤러
- 모든 씬에서 필요하기 때문에 어웨이크에서 TweenAlpha 가져오고
- 보더 있는 씬에서는 보더도 같이 가져옴
- UseBorder로 구분
- 상단과 하단 보더에 대한 거기 때문에 상황에 따라 상단, 하단만 동작하게 추가 작성

*/

public class SceneLoading : MonoBehaviour
{
    private TweenAlpha _tween;

    [SerializeField]
    private bool UseBorder;
    private TweenPosition TopBorder;
    private TweenPosition DownBorder;

    [HideInInspector]
    Vector3 ShowPosTop = new Vector3(0f, 604f, 0f);
    Vector3 HidePosTop = new Vector3(0f, 698f, 0f);

    Vector3 ShowPosDown = new Vector3(0f, -608f, 0f);
    Vector3 HidePosDown = new Vector3(0f, -698f, 0f);

    Vector3 AllHideTop = new Vector3(0f, 768f, 0f);
    Vector3 AllHideDown = new Vector3(0f, -768f, 0f);

    /// <summary>
    /// Last state requested through SetActive; it starts true, so outside SignIn a first
    /// SetActive(true) does nothing.
    /// </summary>
    bool isForward = true;

    void Awake()
    {
        _tween = GetComponent<TweenAlpha>();
        
        if (UseBorder)
        {
            TopBorder = GameObject.Find("TopBorder").GetComponent<TweenPosition>();
            DownBorder = GameObject.Find("DownBorder").GetComponent<TweenPosition>();
        }
    }

    public void SetActive(bool _active)
    {
        // Repeated calls with the same state are ignored, except in the SignIn scene, where they
        // replay the fade.
        if (isForward == _active)
        {
            if (MainManager.Instance.Scene != E_Scene.SignIn)
            {
                return;
            }
        }
        isForward = _active;
        Timing.RunCoroutine(LateSetActive(_active));
    }

    IEnumerator<float> LateSetActive(bool _active)
    {
        bool foward = true;

        // Fade-out waits one second before starting; fade-in starts at once.
        if (_active == false)
        {
            yield return Timing.WaitForSeconds(1f);
        }        

        // Rewinds before changing the endpoints so PlayForward runs the whole new range.
        _tween.ResetToBeginning();
        // For example, _active true fades alpha 0 to 1 and false fades 1 to 0; both play forward
        // with swapped endpoints.
        if (_active == foward)
        {
            _tween.from = 0f;
            _tween.to = 1f;
        }
        else
        {
            _tween.from = 1f;
            _tween.to = 0f;
        }
        _tween.PlayForward();
    }

    [HideInInspector]
    bool _hideAll = false;
    public void SetHideAll(bool _enabled)
    {        
        _hideAll = _enabled;
    }
    

    public void SetBorder(bool _topActive)
    {
        Timing.RunCoroutine(LateSetBorder(_topActive));
    }

    /// <summary>
    /// Moves only the top border; the bottom border keeps its current tween.
    /// </summary>
    IEnumerator<float> LateSetBorder(bool _topActive)
    {
        bool forward = true;

        TopBorder.ResetToBeginning();     
        if (_topActive == forward)
        {
            // For example, with _hideAll set the top border slides from 768 to 604; otherwise it
            // slides from 698.
            TopBorder.from = _hideAll ? AllHideTop : HidePosTop;
            TopBorder.to = ShowPosTop;            
        }
        else
        {
            TopBorder.from = ShowPosTop;
            TopBorder.to = _hideAll ? AllHideTop : HidePosTop;                      
        }
        TopBorder.PlayForward();
        yield break;
    }


    public void SetBorder(bool _topActive, bool _downActive)
    {
        Timing.RunCoroutine(LateSetBorder(_topActive, _downActive));
    }

    /// <summary>
    /// Each border is set independently, so (true, false) shows the top while hiding the bottom to
    /// -698, or to -768 with _hideAll.
    /// </summary>
    IEnumerator<float> LateSetBorder(bool _topActive, bool _downActive)
    {
        bool forward = true;

        TopBorder.ResetToBeginning();
        DownBorder.ResetToBeginning();
        if (_topActive == forward)
        {
            TopBorder.from = _hideAll ? AllHideTop : HidePosTop;
            TopBorder.to = ShowPosTop;            
        }
        else
        {
            TopBorder.from = ShowPosTop;
            TopBorder.to = _hideAll ? AllHideTop : HidePosTop;            
        }
        if (_downActive == forward)
        {
            DownBorder.from = _hideAll ? AllHideDown : HidePosDown;
            DownBorder.to = ShowPosDown;            
        }
        else
        {
            DownBorder.from = ShowPosDown;
            DownBorder.to = _hideAll ? AllHideDown : HidePosDown;            
        }
        TopBorder.PlayForward();
        DownBorder.PlayForward();
        yield break;
    }
}
