/*
 * Drives a summoned cat character that wanders along the x axis, sometimes digs up a random reward
 * and sometimes idles, repeating until it is sent home. GoKittyGo starts the first move and the
 * ProcessKitty coroutine, which runs one pass of move, dig and idle and then schedules the next
 * pass. Tween and animation callbacks clear the shared _kittyWaiting flag, and the coroutine polls
 * that flag to know when a step has finished. While the cat is active, Update keeps the reward
 * launcher at the cat's on-screen point so rewards fly out from the cat.
 */
using System;
using System.Collections.Generic;
using MEC;
using DG.Tweening;
using UnityEngine;

public class SummonCat : MonoBehaviour
{
    private SKAnimController SKAnim;
    private Transform TreasureLauncher;
    private float LastPox;
    private float DigChance;

    private bool KittyGoHome;
    private const float ResetPosX = -25f;
    private const float RangeLeftX = -18f;
    private const float RangeRightX = 12f;
    private bool _kittyWaiting;

    void Awake() => Init();

    private void Init()
    {
        this.SKAnim = this.GetComponent<SKAnimController>();
        this.TreasureLauncher = GameObject.Find("SummonCatLauncher").transform;
        this.TreasureLauncher.position = GeneralUtility.WorldToNGUIPoint(this.transform);
        this.KittyGoHome = true;
    }

    void Update()
    {
        // While the cat is home the launcher is left where Init placed it.
        if(this.KittyGoHome) return;
        this.TreasureLauncher.position = GeneralUtility.WorldToNGUIPoint(this.transform);
    }

    public void GoKittyGo(float _digChance)
    {
        this.KittyGoHome = false;
        this.DigChance = _digChance;
        this._kittyWaiting = true;
        // The first move starts here, so ProcessKitty(true) skips its move step and only waits for
        // this one.
        ProcessMove(RandomTarX, IsRun, ()=> this._kittyWaiting = false);
        Timing.RunCoroutine(ProcessKitty(true));
    }

    private IEnumerator<float> ProcessKitty(bool _isStart)
    {
        // On later passes the cat moves only when Range(0,100) returns 51 to 99, which is 49 of
        // the 100 values.
        if(!_isStart && IsMove)
        {
            this._kittyWaiting = true;
            ProcessMove(RandomTarX, IsRun, ()=> this._kittyWaiting = false);
        }
        while(this._kittyWaiting) yield return Timing.WaitForSeconds(0.2f);

        // No digging while the battle has StopAttack set.
        if(IsDig && !BattleManager.Instance.StopAttack)
        {
            this._kittyWaiting = true;
            ProcessDig(()=> this._kittyWaiting = false);
        }
        while(this._kittyWaiting) yield return Timing.WaitForSeconds(0.2f);

        if(IsIdle)
        {
            this.SKAnim.SetAnim(this.IsSit?"Sit":"Idle", true, 1f);
            yield return Timing.WaitForSeconds(this.IdleDuration);
        }
        // The home flag is checked only after a full pass, so going home waits for the current
        // move, dig or idle to finish. The final move passes no callback.
        if(this.KittyGoHome)
        {
            ProcessMove(ResetPosX, IsRun, null);
            yield break;
        }
        // Each pass starts a new coroutine and lets the current one end.
        Timing.RunCoroutine(ProcessKitty(false));
    }

    public void KittyNeedToGoHome()
    {
        this.KittyGoHome = true;
    }

    private void ProcessMove(float _tarX, bool _isRun, Action _onMoveFinished)
    {
        // Faces by flipping x scale: scale x is -1 when the target lies right of LastPox, which is
        // only updated when RandomTarX is read.
        this.transform.localScale = new Vector3((_tarX > this.LastPox)? -1 : 1, 1f, 1f);
        // Duration is seconds per unit times distance, so running from x -10 to 5 takes 0.1 × 15 =
        // 1.5 s and walking takes 3 s.
        this.transform.DOMoveX(_tarX, ((_isRun)? 0.1f : 0.2f) * Distance(_tarX)).SetEase(Ease.Linear).OnComplete(()=> {
            if(_onMoveFinished != null) _onMoveFinished();
        });
        this.SKAnim.SetAnim((_isRun)? "Run" : "Walk", true, 1f);
    }

    private void ProcessDig(Action _onDigFinished)
    {
        this.SKAnim.SetAnim("Dig", false, 1f, ()=> {
            SuperBigNum _tempAddCrystal;
            float _rand = UnityEngine.Random.Range(0f, 100f);
            // A roll under 20 gives Gold, over 40 gives Crystal, and 20 to 40 gives TalentPoint,
            // so about 20/20/60 percent.
            string _itemName = (_rand < 20f)? "Gold" : (_rand > 40f)? "Crystal" : "TalentPoint";
            switch(_itemName)
            {
                case "Gold":
                    {
                        BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, 0.8f, 5, this.TreasureLauncher, BattleManager.Instance.MoneyController.GoldPicTrans, ()=> {
                            PlayerSave.Instance.AddGold(1);
                        });
                    }
                    break;
                case "Crystal":
                    {
                        // The crystal amount is computed when the dig ends and captured for the
                        // callback that adds it after the fly animation.
                        _tempAddCrystal = FormulaUtility.MaximumCrystalGetPerSecKMBase * MainInfo.Instance.Parameter["shop_skill_crystal_get_parameter_100"] * 0.1f;
                        BattleManager.Instance.StartCurveAnim(BattleManager.Instance.ExpCrystalController.CrystalPic, 1, 10, this.TreasureLauncher, BattleManager.Instance.ExpCrystalController.CrystalRoot, ()=> {
                            var _newCrystal = PlayerSave.Instance.AddCrystal(_tempAddCrystal);
                            BattleManager.Instance.ExpCrystalController.UpdateCrystalLabel(_newCrystal.ToString());
                        });
                    }
                    break;
                case "TalentPoint":
                    {
                        BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.TalentFlyObj, 1.2f, 1, this.TreasureLauncher, BattleManager.Instance.MoneyController.TalentPointPicTrans, ()=> {
                            PlayerSave.Instance.AddTalentPoint(1);
                            BattleManager.Instance.MoneyController.ShowTalentPoint();
                        });
                    }
                    break;
            }
            // Signals the coroutine right after the reward animation is started, without waiting
            // for it to land.
            if(_onDigFinished != null) _onDigFinished();
        });
    }

    private float RandomTarX
    {
        get
        {
            this.LastPox = this.transform.position.x;
            // The int overload excludes the maximum, so targets are whole numbers from -18 to 12,
            // matching RangeLeftX and RangeRightX.
            return UnityEngine.Random.Range(-18, 13);
        }
    }

    private float Distance(float _nextPosX)
    {
        // Both points share the same y, so the result is just the x difference.
        Vector3 nextPos = new Vector3(_nextPosX, -3.17f);
        Vector3 lastPos = new Vector3(this.LastPox, -3.17f);
        return Vector3.Distance(nextPos, lastPos);
    }

    private bool IsMove
    {
        get { return (UnityEngine.Random.Range(0, 100) > 50); }
    }

    private bool IsRun
    {
        get { return (UnityEngine.Random.Range(0, 100) > 50); }
    }

    private bool IsDig
    {
        // Range(0,100) gives 0 to 99 and the check is inclusive, so DigChance 30 passes on 31
        // values, and 0 still passes on one.
        get { return (UnityEngine.Random.Range(0, 100) <= this.DigChance); }
    }

    private bool IsIdle
    {
        get { return (UnityEngine.Random.Range(0, 100) > 50); }
    }

    private bool IsSit
    {
        get { return (UnityEngine.Random.Range(0, 100) > 50); }
    }

    private float IdleDuration
    {
        get { return UnityEngine.Random.Range(2f, 5f); }
    }
}
