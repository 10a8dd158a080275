/*
 * Shows a pooled floating hit number. newHit sets the text, depth and normal or critical style,
 * restarts the alpha tween, and starts a MEC coroutine. The coroutine moves the label along a
 * Bézier curve through mvVecs until the curve parameter nears Durantion, then hides the label and
 * returns it to the pool. nwTmr holds progress, isRunning stops a second coroutine from starting,
 * and isCri remembers the style last applied.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class hitLabel : MonoBehaviour
{
    [SerializeField]
    UILabel label;

    bool isCri;

    [SerializeField]
    float Durantion = 1;

    TweenAlpha _TAlpha;

    bool isRunning = false;
    /// <summary>
    /// nwTmr is the curve parameter t, advanced by mvTmr once per frame; it is not seconds.
    /// </summary>
    float nwTmr = 0;

    [SerializeField]
    float mvTmr = 0;

    [SerializeField]
    Vector3[] mvVecs = null;

    [SerializeField]
    Transform thsTran;

    [SerializeField]
    bool trPoint;

    void Awake()
    {
        _TAlpha = GetComponent<TweenAlpha>();
    }

    public void initOnly()
    {
        ObjectPoolManager.DestroyPooled(gameObject);
    }

    public void newHit(string _st, bool _cri)
    {
        gameObject.SetActive(true);
        nwTmr = 0;

        label.text = _st;

        // Critical labels draw at depth 20, above the 18 used for normal hits.
        label.depth = _cri == false ? 18 : 20;
        thsTran.localPosition = mvVecs[0];

        _TAlpha.ResetToBeginning();
        _TAlpha.PlayForward();

        // The x value is drawn within ±15 of the stored value and written back, so each hit
        // offsets from the previous hit's point rather than from a fixed base.
        mvVecs[2] = new Vector3(Random.Range(mvVecs[2].x - 15, mvVecs[2].x + 15), 0, 0);
        // The style is rebuilt only when the critical flag changes. isCri starts false, so the
        // first normal hit keeps the prefab's style.
        if (_cri != isCri)
        {
            chnriColor(_cri);
        }
        else
        {
            label.alpha = 1;
        }

        // While a coroutine is running, a new hit only resets nwTmr, so the running chain restarts
        // the path from the beginning.
        if (isRunning == false)
        {
            isRunning = true;
            Timing.RunCoroutine(mvCoro(), Segment.FixedUpdate);
        }
        else
        {
            isRunning = true;
        }
    }

    void chnriColor(bool _cri)
    {
        if (_cri == true)
        {
            label.effectColor = new Color(255.0f / 255, 255.0f / 255, 0);
            label.color = new Color(186.0f / 255, 0, 255.0f / 255, 1);
            label.fontSize = 40;
        }
        else
        {
            label.effectColor = new Color(79.0f / 255, 31.0f / 255, 31.0f / 255);
            label.color = new Color(255.0f / 255, 255.0f / 255, 255.0f / 255, 1);
            label.fontSize = 30;
        }
        isCri = _cri;
    }

    public void t_DownDepth()
    {
        label.depth = label.depth - 1;
    }
    /// <summary>
    /// Each run waits one frame, advances one step, then starts a fresh copy of itself instead of
    /// looping. The copies start without the FixedUpdate segment that the first run used.
    /// </summary>
    private IEnumerator<float> mvCoro()
    {
        yield return Timing.WaitForOneFrame;

        // The step runs only if it keeps t below Durantion, so t never reaches it. With Durantion
        // 1, the label never lands exactly on the curve's end point.
        if (nwTmr + mvTmr < Durantion)
        {
            nwTmr += mvTmr;

            Vector3 mVec0 = belReVec(mvVecs[0], mvVecs[1], nwTmr);
            Vector3 mVec1 = belReVec(mvVecs[1], mvVecs[2], nwTmr);

            // With trPoint set, the path is a quadratic curve through mvVecs[0..2]. Otherwise it
            // is a cubic curve through all four points, built by repeated interpolation.
            if (trPoint == false)
            {
                Vector3 _mv2 = belReVec(mvVecs[2], mvVecs[3], nwTmr);
                Vector3 _mv0 = belReVec(mVec0, mVec1, nwTmr);
                Vector3 _mv1 = belReVec(mVec1, _mv2, nwTmr);

                thsTran.localPosition = belReVec(_mv0, _mv1, nwTmr);
            }
            else
            {
                thsTran.localPosition = belReVec(mVec0, mVec1, nwTmr);
            }


            thsTran.localScale = Vector3.one;

            Timing.RunCoroutine(mvCoro());
        }
        else
        {
            isRunning = false;
            label.alpha = 0;

            gameObject.SetActive(false);
            ObjectPoolManager.DestroyPooled(gameObject);
        }
    }

    /// <summary>
    /// Linearly interpolates x and y only, and z is always 0. For example, (0,0) to (10,20) at t
    /// 0.25 gives (2.5,5,0).
    /// </summary>
    public static Vector3 belReVec(Vector3 _vecFrom, Vector3 _vecTo, float _t)
    {
        return new Vector3(
            _vecFrom.x + _t * (_vecTo.x - _vecFrom.x),
            _vecFrom.y + _t * (_vecTo.y - _vecFrom.y)
            );
    }

}
