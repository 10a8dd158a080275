/*
 * Base class for UI panels: it holds init, busy and stacking-level state plus passed-in values,
 * with empty virtual hooks for subclasses such as AchieveUI to override.
 */
using UnityEngine;

public class BaseForm : MonoBehaviour
{
    //是否有初始化完成
    public bool IsInit = false;   
    //是否正在執行
    public bool IsShow = false;
    //介面疊加等級
    public int FormLevel;
    //直接傳入的資訊陣列 => ex: str, int, Object...
    public object[] FormVal;


    public virtual void Appear()
    { }

    public virtual void DisAppear()
    { }

    public virtual void SetLang()
    { }

    public virtual void SetInfo()
    { }

    public virtual void SetUpdataVal()
    { }
}
