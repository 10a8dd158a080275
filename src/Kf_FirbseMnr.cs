/*
 * Drives a serial code input box: typing is forced to upper case. Submitting by enter or by the
 * first child's button checks that the code is non-empty, that the player isn't a guest and that
 * the code is twelve characters long. It then clears the field and, once the network is confirmed,
 * passes the code to MainManager's serial check. Every outcome message is shown in the tip label
 * on the third child.
 */
using UnityEngine;
using System;

public sealed class Kf_FirbseMnr : MonoBehaviour
{
    #region

    [Serializable]
    public struct SimpNum
    {
        [SerializeField]
        int MinUnit;

        [SerializeField]
        float Value;

        /// <summary>
        /// Builds a new SuperBigNum from the serialized value and unit each time it is read.
        /// </summary>
        public SuperBigNum bigNum
        {
            get
            {
                return new SuperBigNum(this.Value, this.MinUnit);
            }
        }
    }
    
    #endregion

    /// <summary>
    /// Static so ClearTip can reset it without an instance; selecting the input also clears it.
    /// </summary>
    private static UILabel TipLabel;

    private UIInput UIInpu;

    void Start()
    {
        this.UIInpu = this.GetComponent<UIInput>();
        this.UIInpu.defaultText = MainInfo.GetLang("msg_000067");
        EventDelegate ev = new EventDelegate(this.Submit);

        TipLabel = this.transform.GetChild(2).GetComponent<UILabel>();

        this.UIInpu.SetSelectEvent(() => { TipLabel.text = string.Empty;  }); 

        this.UIInpu.onSubmit.Add(ev);
        this.UIInpu.onChange.Add(new EventDelegate(() => { this.UIInpu.value = this.UIInpu.value.ToUpper(); }));

        this.transform.GetChild(0).gameObject.AddComponent<KFBtn>().onClick = this.Submit;
    }

    public static void ClearTip()
    {
        if (TipLabel != null)
        { TipLabel.text = string.Empty; }
    }

    private void Submit()
    {
        Action<string> Ev = (string _str) =>
        {
            TipLabel.text = _str;
            this.UIInpu.isSelected = false;
        };

        string _value = this.UIInpu.value.ToUpper(); 

        if (string.IsNullOrEmpty(_value) == true)
        {
            ClearTip();
            return;
        }

        if (MainManager.IsGuest == true)
        {
            Ev(MainInfo.GetLang("msg_000071"));
            return;
        }

        if (_value.Length != 12)
        {
            Ev(MainInfo.GetLang("msg_000050"));
            return;
        }

        this.UIInpu.value = string.Empty;

        MainManager.Instance.CheckIntenetConnection(() =>
        {
            MainManager.Instance.KF_CheckSerialNumber(_value, Ev);
        }, () =>
        {
            Ev(MainInfo.GetLang("msg_000036"));
        });
    }
}
