/*
 * Runs a button's click action while a static marker drops any nested click on another button.
 */
using UnityEngine;
using System;

public sealed class KFBtn : MonoBehaviour
{
    public static KFBtn current;
    public Action onClick;

    void OnClick()
    {
        if (current != null)
        { return; }

        current = this;
        this.onClick();
        current = null;
    }
}
