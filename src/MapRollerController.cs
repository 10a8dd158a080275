/*
 * Drives a wheel of stage icons showing the current stage and the next four. Init lays out the
 * first five icons from saved miles or the instance index. Roll turns the wheel one 18-degree step
 * and reveals the icon five ahead, and SlashMapIcon plays a cut effect on the current icon.
 * BattleFinishing becomes true once certain boss icons are placed, and icons placed after that are
 * hidden.
 */
using DG.Tweening;
using MEC;
using UnityEngine;

public class MapRollerController : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve EaseCurve = new AnimationCurve();
    private Transform Roller;
    private CS_TweenPlayer SlashIconWidget;
    private UISprite[] StageIcons = new UISprite[0];
    private UISprite SlashIconUp;
    private UISprite SlashIconDown;
    private UILabel MilesText;

    /// <summary>
    /// Index into StageIcons of the current stage's icon. Roll advances it and wraps it to 0.
    /// </summary>
    private int CurIdx = 0;

    private bool BattleFinishing = false;

    private const string NormalStageIcon = "UI_Stage02_01";
    private const string BossStageIcon = "UI_Stage02_02";
    private const string GemStageIcon = "UI_Stage02_03";

    private void Awake()
    {

        Roller = GeneralUtility.GetTypeInChildren<Transform>(transform, "Roller");
        StageIcons = Roller.GetComponentsInChildren<UISprite>();

        SlashIconWidget = GeneralUtility.GetTypeInChildren<CS_TweenPlayer>(transform, "SlashIconWidget");
        SlashIconUp = GeneralUtility.GetTypeInChildren<UISprite>(SlashIconWidget.transform, "Up");
        SlashIconDown = GeneralUtility.GetTypeInChildren<UISprite>(SlashIconWidget.transform, "Down");
        MilesText = GeneralUtility.GetTypeInChildren<UILabel>(transform, "MilesText");

        CurIdx = 0;
        BattleFinishing = false;
    }

    public void Init(E_BattleType _type)
    {
        Roller.transform.eulerAngles = Vector3.zero;

        CurIdx = 0;
        BattleFinishing = false;

        bool _available = false;
        bool _isBoss = false;
        bool _isGem = false;

        float _ratio = 0;
        int _mapObjectIdx = 0;
        switch (_type)
        {
            case E_BattleType.MainLevel:
            case E_BattleType.Resume:

                // The fraction of miles times 10 gives the stage within a ten-stage segment. Miles
                // 3.6 gives 6, so icons 0 to 4 show stages 6 to 10, and icon 4 is a boss because
                // stages 0 and 10 are.
                _ratio = PlayerSave.Instance.Info.miles % 1 * 10;
                _mapObjectIdx = Mathf.RoundToInt(_ratio);

                for (int i = 0; i < StageIcons.Length; i++)
                {
                    StageIcons[i].transform.eulerAngles = Vector3.zero;

                    // Only five icons from CurIdx are shown; CurIdx was just reset, so these are
                    // icons 0 to 4.
                    _available = i >= CurIdx && i <= CurIdx + 4;

                    StageIcons[i].alpha = _available ? 1 : 0;

                    if (!_available) { continue; }

                    if (i == 0)
                    {
                        var _npc = BattleManager.Instance.Enemy.NpcInfo;
                        // Only the current stage is checked for a gem, by the present enemy's id.
                        _isGem = _npc.id == 130000;
                    }

                    else { _isGem = false; }

                    _isBoss = (_mapObjectIdx == 0 || _mapObjectIdx == 10);
                    StageIcons[i].spriteName = _isGem ? GemStageIcon : _isBoss ? BossStageIcon : NormalStageIcon;
                    _mapObjectIdx++;

                    if (BattleFinishing)
                    {
                        StageIcons[i].alpha = 0;
                    }
                    else
                    {
                        // E.g. miles 9.8 puts the boss at icon 2, and 9.8 % 10 > 9 sets the flag,
                        // so icons 3 and 4 stay hidden.
                        BattleFinishing = _isBoss && (i == 0 ? (PlayerSave.Instance.Info.miles != 0 && PlayerSave.Instance.Info.miles % 10 == 0) : PlayerSave.Instance.Info.miles % 10 > 9);
                    }
                }
                break;

            case E_BattleType.PartnerLevel:
            case E_BattleType.GemLevel:

                // Stages count from 1 here. With 5 stages and index 2, icons show stages 3, 4 and
                // 5; icon 2 is the boss, and icons 3 and 4 are hidden.
                _mapObjectIdx = BattleManager.Instance.CurInstanceIdx + 1;

                for (int i = 0; i < StageIcons.Length; i++)
                {
                    StageIcons[i].transform.eulerAngles = Vector3.zero;

                    _available = i >= CurIdx && i <= CurIdx + 4;

                    StageIcons[i].alpha = _available ? 1 : 0;

                    if (!_available) { continue; }

                    // Every shown icon takes the gem sprite when the current enemy's id is 130000.
                    _isGem = BattleManager.Instance.Enemy.NpcInfo.id == 130000;
                    _isBoss = _mapObjectIdx == BattleManager.Instance.CurInstanceZone.Count;
                    StageIcons[i].spriteName = _isGem ? GemStageIcon : _isBoss ? BossStageIcon : NormalStageIcon;
                    _mapObjectIdx++;

                    if (BattleFinishing)
                    {
                        StageIcons[i].alpha = 0;
                    }
                    else
                    {
                        BattleFinishing = _isBoss;
                    }

                }
                break;
        }

    }

    public void Roll(E_BattleType _type)
    {

        Vector3 _angle_old = Roller.eulerAngles;
        float _angle_x = 0;
        float _angle_y = 0;
        // The wheel turns -18 degrees per step. Twenty icons at 18 degrees make a full circle,
        // which matches the wrap at 20 below.
        float _angle_z = Mathf.RoundToInt(_angle_old.z - 18);
        Vector3 _angle_new = new Vector3(_angle_x, _angle_y, _angle_z);
        DOTween.To(() => Roller.eulerAngles, x => Roller.eulerAngles = x, _angle_new, 0.5f).SetEase(EaseCurve);


        bool _isBoss = false;
        bool _isGem = false;

        float _ratio = 0;
        _ratio = PlayerSave.Instance.Info.miles % 1 * 10;
        int _mapObjectIdx = _type == E_BattleType.MainLevel ? Mathf.RoundToInt(_ratio) : BattleManager.Instance.CurInstanceIdx + 1;
        for (int i = 0; i < StageIcons.Length; i++)
        {
            _angle_old = StageIcons[i].transform.eulerAngles;
            _angle_new = new Vector3(0, 0, Mathf.RoundToInt(_angle_old.z + 18));
            StageIcons[i].transform.DOLocalRotate(_angle_new, 0.5f, RotateMode.LocalAxisAdd).SetEase(EaseCurve);


            // The icon just passed is hidden.
            if (i == CurIdx)
            {
                StageIcons[i].alpha = 0;
                continue;
            }

            // The icon five ahead wraps around the 20-icon ring, e.g. CurIdx 17 reveals icon 2.
            int tmpIdx = CurIdx + 5;
            if (tmpIdx >= 20)
            {
                tmpIdx -= 20;
            }

            if (i == tmpIdx)
            {
                StageIcons[i].alpha = 1;
            }

            else { continue; }

            // The revealed icon stands for stage _mapObjectIdx + 4; in the main level with miles
            // 3.6 that is 10, a boss. In gem levels every revealed icon is a gem, and the boss is
            // the last instance stage.
            _isGem = _type == E_BattleType.GemLevel ? true : IsGem(_mapObjectIdx + 4);

            if (_isGem)
            {
                _isBoss = _type == E_BattleType.GemLevel && _mapObjectIdx + 4 == BattleManager.Instance.CurInstanceZone.Count;
                StageIcons[i].spriteName = GemStageIcon;
            }
            else
            {
                _isBoss = _mapObjectIdx + 4 == (_type == E_BattleType.MainLevel ? 10 : BattleManager.Instance.CurInstanceZone.Count);
                StageIcons[i].spriteName = _isBoss ? BossStageIcon : NormalStageIcon;

            }

            if (BattleFinishing)
            {
                StageIcons[i].alpha = 0;
            }
            else
            {
                BattleFinishing = _type == E_BattleType.MainLevel ? (_isBoss && PlayerSave.Instance.Info.miles % 10 > 9) : (_type == E_BattleType.GemLevel ? _isBoss : _isBoss);
            }


        }

        CurIdx++;

        if (CurIdx >= StageIcons.Length)
        {
            CurIdx = 0;
        }
        return;

    }


    public void UpdateMileText(E_BattleType _type)
    {
        string _curFormat = "{0}";
        string _bestFormat = "{1}";

        switch (_type)
        {
            case E_BattleType.MainLevel:
            case E_BattleType.Resume:
                MilesText.text = string.Format(_curFormat + " km", PlayerSave.Instance.Info.miles.ToString());
                break;

            case E_BattleType.PartnerLevel:
            case E_BattleType.GemLevel:
                // Two-digit padding applies only with ten or more stages: index 2 of 12 shows "03
                // / 12", and of 8 shows "3 / 8".
                _curFormat = BattleManager.Instance.CurInstanceZone.Count < 10 ? "{0}" : "{0:D2}";
                _bestFormat = BattleManager.Instance.CurInstanceZone.Count < 10 ? "{1}" : "{1:D2}";
                MilesText.text = string.Format(_curFormat + " / " + _bestFormat, BattleManager.Instance.CurInstanceIdx + 1, BattleManager.Instance.CurInstanceZone.Count);
                break;
        }

    }

    public void SlashMapIcon()
    {
        if (BattleManager.IsEscapeFromBoss)
        {
            return;
        }

        StageIcons[CurIdx].alpha = 0;

        // The slash halves use the icon's sprite name plus "_02" for the upper half and "_01" for
        // the lower.
        SlashIconUp.spriteName = StageIcons[CurIdx].spriteName + "_02";
        SlashIconDown.spriteName = StageIcons[CurIdx].spriteName + "_01";

        SlashIconWidget.ResetAll();
        SlashIconWidget.PlayForward();
    }

    private bool IsGem(int _idx)
    {
        // Indices of 10 and above fall in the next segment, e.g. 12 checks slot 2 against
        // NextGemIdx. The current segment also needs CurGemAvailable.
        if (_idx >= 10)
        {
            _idx -= 10;
            return BattleManager.Instance.NextHasGem && (_idx == BattleManager.Instance.NextGemIdx);
        }
        return BattleManager.Instance.CurHasGem && BattleManager.Instance.CurGemAvailable && (_idx == BattleManager.Instance.CurGemIdx);
    }
}
