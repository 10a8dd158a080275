/*
 * Keeps this clickable object over the "Hip" of the goblin balloon matching GoblinIndex,
 * recomputing its UI position each physics step. A click calls BattleManager.ApplyGoblin with that
 * index.
 */
using UnityEngine;

public class GoblinInputObj : MonoBehaviour
{
    //這個要用來決定並修改每個Input的按鈕與balloon
    //EX: 哥布林1就找哥布林1的按鈕跟balloon....依此類推

    [SerializeField]
    private int GoblinIndex;

    private Transform _goblinHipTrans;
    private void Start()
    {
        Transform _goblinBalloonTrans = GameObject.Find("GoblinWidget").transform.Find(string.Format("Goblin_{0}", GoblinIndex));
        _goblinHipTrans = GeneralUtility.GetTypeInChildren<Transform>(_goblinBalloonTrans, "Hip");
    }

    private void FixedUpdate()
    {
        // With no hip to follow, the component turns itself off.
        if (_goblinHipTrans == null)
        {
            enabled = false;
            return;
        }
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        transform.position = GeneralUtility.WorldToNGUIPoint(_goblinHipTrans);
    }

    private void OnClick()
    {
        BattleManager.Instance.ApplyGoblin(GoblinIndex);
    }

}
