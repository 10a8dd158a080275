/*
 * Flies pooled copies of a prefab from one transform to another along curved paths, each copy
 * bulging out in its own direction. The first call creates a shared host object with a UIPanel,
 * parented under a scene-specific UI root, and the static CurveAnim helper; later calls reuse
 * both. For each copy the helper picks a random control point around the source and waits a short
 * random delay. It then moves the copy step by step along a quadratic Bezier curve, shows it after
 * the first step and returns it to the pool at the end.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using System;

public class CurveAnimController : MonoBehaviour
{
    /// <summary>
    /// Both statics stay null until the first StartCurveAnim call. Because destroyed Unity objects
    /// compare equal to null, a host that was destroyed with its parent is rebuilt on the next
    /// call.
    /// </summary>
    static CurveAnimController controller;
    static CurveAnim curveAnim;

    static void InitController()
    {
        GameObject CurveAnimController = new GameObject("CurveAnimController");
        controller = CurveAnimController.AddComponent<CurveAnimController>();

        Transform scene_root = null;
        // In any other scene the host is left at the scene root.
        if (MainManager.Instance.Scene == E_Scene.Battle)
        {
            scene_root = GameObject.Find("PopUI Root").transform;
            controller.transform.SetParent(scene_root);
            controller.transform.localPosition = Vector3.zero;
            controller.transform.localScale = Vector3.one;
        }
        else if (MainManager.Instance.Scene == E_Scene.quanoRex)
        {
            scene_root = GameObject.Find("UI Root").transform;
            controller.transform.SetParent(scene_root);
            controller.transform.localPosition = Vector3.zero;
            controller.transform.localScale = Vector3.one;
        }

        controller.gameObject.layer = 5;
        UIPanel panel = CurveAnimController.AddComponent<UIPanel>();
        panel.depth = 35;
        
        curveAnim = new CurveAnim(controller.gameObject);
    }
    // Start curve animation
    public static void StartCurveAnim(GameObject _obj, float _scaleFactor, int _amount, Transform _from, Transform _to, Action _onFinished, Action _onAllComplete = null)
    {
        if (controller == null) { InitController(); }

        curveAnim.StartCurveAnim(_obj, _scaleFactor, _amount, _from, _to, _onFinished, _onAllComplete);
    }

    private class CurveAnim
    {
        Transform CurveAnim_Panel;
        Vector3 _curveOri;

        public CurveAnim(GameObject ctrl)
        {
            CurveAnim_Panel = ctrl.transform;
            controller = ctrl.GetComponent<CurveAnimController>();
            _curveOri = new Vector3(50, 0, 0);
        }

        public void StartCurveAnim(GameObject _obj, float _scaleFactor, int _amount, Transform _from, Transform _to, Action _onFinished, Action _onAllComplete)
        {
            for (int x = 0; x < _amount; x++)
            {
                // Instantiate and get it's script
                GameObject obj = ObjectPoolManager.CreatePooled(_obj, _curveOri, Quaternion.identity);
                // The copy stays inactive until the first step places it on the curve, so it never
                // appears at the panel origin.
                obj.SetActive(false);

                obj.transform.parent = CurveAnim_Panel;
                obj.GetComponent<UISprite>().ParentHasChanged();
                obj.transform.localScale = Vector3.one * _scaleFactor;
                obj.transform.localPosition = Vector3.zero;
                float radiusRange;
                // Larger bursts spread wider. Random.Range with int arguments returns an int and
                // excludes the upper bound, so the radius is 50 to 299, or 100 to 599.
                if (_amount <= 100)
                {
                    radiusRange = UnityEngine.Random.Range(50, 300);
                }
                else
                {
                    radiusRange = UnityEngine.Random.Range(100, 600);
                }
                // The circle is cut into _amount equal slices and copy x takes a random angle
                // inside slice x, so the copies fan out evenly. With _amount 4, copy 1 lands
                // between π/2 and π.
                float angle = UnityEngine.Random.Range(x * 2 * Mathf.PI / _amount, (x + 1) * 2 * Mathf.PI / _amount);
                float xv = radiusRange * Mathf.Cos(angle);
                float yv = radiusRange * Mathf.Sin(angle);

                Vector3[] _vecs =
                {
                    new Vector3 (0, 0, 0),
                    new Vector3 (xv, yv, 0),
                    new Vector3 (_to.localPosition.x, _to.localPosition.y, 0)
                };
                // The control point is offset in _from's local space and then mapped to world
                // space, so _from's rotation and scale shape the burst. The end point is _to's
                // world position with z dropped.
                Matrix4x4 _loMat = _from.localToWorldMatrix;   // get to world cocordinates
                _vecs = new Vector3[]
                {
                    _loMat.MultiplyPoint3x4(new Vector3(0, 0, 0)),
                    _loMat.MultiplyPoint3x4(new Vector3(_vecs[1].x, _vecs[1].y, 0)),
                    new Vector3(_to.position.x, _to.position.y, 0)
                };

                float _dlTValue;
                _dlTValue = UnityEngine.Random.Range(0, 0.2f);

                if (x == _amount - 1)
                {
                    // Only this last copy receives the combined delegate, because the earlier
                    // copies were started with the value from before the combine.
                    if (_onAllComplete != null) { _onFinished += _onAllComplete; }
                }
                Timing.RunCoroutine(b_delayExp(_dlTValue, 0, 0.005f, _vecs, obj.transform, _onFinished));
            }
        }

        IEnumerator<float> b_delayExp(float _delay, float _nT, float _dlT, Vector3[] _vecs, Transform _m, Action _onFinished)
        {
            yield return Timing.WaitForSeconds(_delay);
            // The movement itself runs in the FixedUpdate segment.
            Timing.RunCoroutine(b_expMoveCoo(_nT, _dlT, _vecs, _m, _onFinished), Segment.FixedUpdate);
        }

        /// <summary>
        /// Each call makes one step and then starts a new instance of itself with the updated _nT
        /// and _dlT instead of looping; those later instances run in the default segment. Starting
        /// from _nT 0 and a step of 0.005, the step grows to 0.015 and then to 0.025, and stays
        /// there until _nT passes 0.5 (0.04, 0.065, … 0.515). After that the step grows by 0.002
        /// each time up to about 0.1, so the copy speeds up toward the target.
        /// </summary>
        IEnumerator<float> b_expMoveCoo(float _nT, float _dlT, Vector3[] _vecs, Transform _m, Action _onFinished)
        {
            yield return Timing.WaitForOneFrame;

            // When the next step would reach 1, the copy is not moved again: the callback runs and
            // the object goes back to the pool.
            if (_nT + _dlT >= 1f)
            {
                _nT = 1;
                if (_onFinished != null)
                {
                    _onFinished();
                }
                ObjectPoolManager.DestroyPooled(_m.gameObject);
                yield break;
            }

            if (_nT < 0.5f)
            {
                if (_dlT < 0.02f)
                {
                    if (_nT + _dlT < 0.5f)
                    {
                        _dlT += 0.01f;
                    }
                    else
                    {
                        // This jump to exactly 0.5 happens only while the step is still below
                        // 0.02.
                        _dlT = 0f;
                        _nT = 0.5f;
                    }
                }
            }
            else
            {
                if (_dlT < 0.1f)
                {
                    _dlT += 0.002f;
                }
            }

            _nT += _dlT;

            // Two linear blends, followed by a blend of their results, give a quadratic Bezier
            // point. At t 0.5 the point is a quarter of the start, half of the control point and a
            // quarter of the end.
            Vector3 _a = belReVec(_vecs[0], _vecs[1], _nT);
            Vector3 _b = belReVec(_vecs[1], _vecs[2], _nT);
            _m.transform.position = belReVec(_a, _b, _nT);

            Timing.RunCoroutine(b_expMoveCoo(_nT, _dlT, _vecs, _m, _onFinished));

            if (!_m.gameObject.activeSelf)
            {
                _m.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Interpolates x and y only; the z of the result is always 0.
        /// </summary>
        Vector3 belReVec(Vector3 _vecFrom, Vector3 _vecTo, float _t)
        {
            return new Vector3(_vecFrom.x + (_t * (_vecTo.x - _vecFrom.x)), _vecFrom.y + (_t * (_vecTo.y - _vecFrom.y)));
        }
    }
}
