/*
 * Static helpers for UI code: decimal rounding, sprite creation, mapping world points into NGUI
 * camera space, child lookup by object name, reading fields by reflection, angle wrapping and
 * resizing NGUI grids to a wanted child count. The grid helpers work together: PrepareGridChildren
 * computes the gap and calls AddGridChild or DelGridChild, and each of those repositions the grid.
 */
using System;
using System.Reflection;
using UnityEngine;
using MEC;

public static class GeneralUtility 
{
    /// <summary>
    /// Rounds to d decimals. For f 3.14159 and d 2, 314.159 rounds to 314, and dividing by 100
    /// gives 3.14.
    /// </summary>
    public static float LimitFloat(float f, int d)
    {
        float d2 = Mathf.Pow(10, d);
        f = Mathf.Round(f * d2) / d2;
        return f;
    }

    // Create sprite with texture sepc for NGUI
    public static Sprite CreateSprite(Texture2D _tex, Vector2 _offV2 = default)
    {
        Sprite _sp = null;

        if (_tex)
        {
            var _temRect = new Rect(0, 0, _tex.width, _tex.height);

            // Only whether _offV2 is zero matters: zero puts the pivot in the centre, and any
            // other value puts it at the top-right corner.
            if (_offV2 == Vector2.zero)
            {
                _sp = Sprite.Create(_tex, _temRect, new Vector2(0.5f, 0.5f));
            }
            else
            {
                _sp = Sprite.Create(_tex, _temRect, new Vector2(1f, 1f));
            }
        }
        else
        {
            _sp = null;
        }

        return _sp;
    }

    // 轉換目標世界座標到NGUI 座標系
    public static Vector3 WorldToNGUIPoint(Transform _trans)
    {
        // The point is projected to screen space with the main camera and then unprojected with
        // the UI camera, after which z is fixed to 1.
        Vector3 _screenPos = Camera.main.WorldToScreenPoint(_trans.position);
        var _Camera = !UICamera.currentCamera ? Camera.main : UICamera.currentCamera;
        Vector3 _ngui_oldpos = _Camera.ScreenToWorldPoint(_screenPos);

        Vector3 _ngui_newpos = new Vector3(_ngui_oldpos.x, _ngui_oldpos.y, 1f);
        return _ngui_newpos;
    }

    // 轉換目標世界座標到NGUI 座標系
    public static Vector3 WorldToNGUIPointMainCam(Transform _trans)
    {
        Vector3 _screenPos = Camera.main.WorldToScreenPoint(_trans.position);
        // Same steps as WorldToNGUIPoint, but the UI camera is UICamera.mainCamera rather than the
        // camera handling the current event.
        var _Camera = !UICamera.mainCamera ? Camera.main : UICamera.mainCamera;
        Vector3 _ngui_oldpos = _Camera.ScreenToWorldPoint(_screenPos);

        Vector3 _ngui_newpos = new Vector3(_ngui_oldpos.x, _ngui_oldpos.y, 1f);
        return _ngui_newpos;
    }

    // Get script by type name
    public static T GetTypeInChildren<T>(this Transform _parent, string _name)
    {
        T _t = default(T);
        var _ts = _parent.GetComponentsInChildren<T>();

        foreach (T _c in _ts)
        {
            // Unity objects print as "name (Type)", so the text before " (" is the GameObject
            // name, and the match is by that name rather than by type. If nothing matches, default
            // is returned.
            string n = _c.ToString();
            n = n.Substring(0, n.IndexOf(" ("));
            if (n.Equals(_name))
            {
                _t = _c;
                break;
            }
        }

        return _t;
    }

    // for get private value
    public static object GetValueFromType<T>(this T _type, string _fieldName)
    {
        object retVal = null;
        // Looks up public and private instance fields.
        FieldInfo fieldInfo = _type.GetType().GetField(_fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // Null is returned both when no such field exists and when the field holds null.
        if (fieldInfo == null)
        {
            return retVal;
        }
        retVal = fieldInfo.GetValue(_type);
        return retVal;
    }

    // Clamp degree for NGUI
    public static float ClampRotDegree(float _value, float _limitation = 180f)
    {
        // Subtracts one full turn once, so 270 becomes -90; values at or below the limit pass
        // through unchanged.
        if (_value > _limitation)
        {
            _value -= 360f;
        }
        return _value;
    }

    // [Grid must in Clipping Mode, and have let Clipping Panel component and Draggble Panel component] use to expand grid containers
    public static void PrepareGridChildren(int _childCount, UIGrid _targetGrid, GameObject _obj)
    {
        // For a wanted count of 5 with 3 children, the gap is 2: all children are shown and two
        // are added. For 1 with 4 children, the gap is -3 and the first child is deleted three
        // times.
        int _gapNum = _childCount - _targetGrid.GetChildList().Count;

        if (_gapNum > 0)        // Expand
        {
            foreach (Transform _child in _targetGrid.GetChildList())
            {
                _child.gameObject.SetActive(true);
            }
            for (int x = 0; x < _gapNum; x++)
            {
                AddGridChild(_targetGrid, _obj);
            }
        }
        else if (_gapNum < 0)   // Reduce
        {
            _gapNum = Mathf.Abs(_gapNum);
            for (int x = 0; x < _gapNum; x++)
            {
                // Children are removed as a run from the front.
                DelGridChild(_targetGrid, 0);
            }
        }
        else
        {
            // With equal counts the first child is shown, which brings back a lone child that
            // DelGridChild hid.
            _targetGrid.GetChildList()[0].gameObject.SetActive(true);
        }
    }
    public static GameObject AddGridChild(UIGrid _grid, GameObject _obj)
    {
        GameObject rtn = _grid.gameObject.AddChild(_obj);
        // Copies the prefab's scale onto the new child.
        rtn.transform.localScale = _obj.transform.localScale;
        _grid.Reposition();
        return rtn;
    }
    public static void DelGridChild(UIGrid _grid, int _idx)
    {
        Transform[] _trans = _grid.GetChildList().ToArray();
        GameObject _obj = _trans[_idx].gameObject;
        // The last remaining child is hidden rather than destroyed, so the grid keeps one instance
        // to reuse.
        if (_trans.Length == 1)
        {
            _obj.SetActive(false);
        }
        else
        {
            NGUITools.Destroy(_obj);
        }
        _grid.Reposition();
    }
}
