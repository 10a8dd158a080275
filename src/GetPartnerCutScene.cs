/*
 * Shows a partner reveal. PlayCutScene pauses the fight and starts the fade, and when the tween
 * player finishes it calls ShowSK, which loads the partner's Spine skeleton. Taps are ignored for
 * 2 s, after which DisAppear reverses everything and resumes the fight.
 */
using UnityEngine;
using DG.Tweening;
using Spine.Unity;

public class GetPartnerCutScene : MonoBehaviour
{
    [HideInInspector]
    private CS_TweenPlayer TPlayer;

    [HideInInspector]
    private SKAnimController SKCtrl;

    [HideInInspector]
    private TweenAlpha TAlpha;

    [HideInInspector]
    private UISprite CharacterIcon;

    private int _partnerID;
    private bool _canTouch;
    public bool IsPlaying;

    private string[] _partnerPic = new string[0];

    private void Awake()
    {
        TPlayer = GetComponent<CS_TweenPlayer>();
        SKCtrl = GeneralUtility.GetTypeInChildren<SKAnimController>(transform, "PartnerCH");
        SKCtrl.gameObject.SetActive(false);
        TAlpha = GetComponent<TweenAlpha>();
        CharacterIcon = GeneralUtility.GetTypeInChildren<UISprite>(transform, "CharacterIcon");
    }

    public void PlayCutScene(int _characterID, string[] _pic)
    {

        IsPlaying = true;
        BattleManager.IsPauseFight = true;
        _canTouch = false;
        _partnerID = _characterID;
        _partnerPic = _pic;
        CharacterIcon.spriteName = MainInfo.Instance.GetPartnerTotemIconName(_partnerID);

        TAlpha.PlayReverse();
        // EventDelegate finds ShowSK by its name string, so renaming that method breaks the
        // reveal.
        TPlayer.PlayForward(new EventDelegate(this, "ShowSK"));

    }

    public void ShowSK()
    {

        // _pic needs at least three entries: folder, file prefix and skin. For example,
        // {"A","B","C"} loads SpineModules/CHPic/A/B_SkeletonData with skin C.
        string _skPath = "SpineModules/CHPic/" + _partnerPic[0] + "/" + _partnerPic[1] + "_SkeletonData";
        var _sk = Resources.Load<SkeletonDataAsset>(_skPath);

        SKCtrl.gameObject.SetActive(true);
        SKCtrl.SetSkeleton(_sk, _partnerPic[2], 5);
        SKCtrl.SetAnim("00_Idle", true);

        // Invoke finds DelayUnlock by name; until it runs, DisAppear returns early.
        Invoke("DelayUnlock", 2f);

    }

    public void DisAppear()
    {

        if (!_canTouch)
        { return; }

        TAlpha.ResetToBeginning();
        TAlpha.PlayForward();

        SKCtrl.gameObject.SetActive(false);
        TPlayer.PlayReverse();
        IsPlaying = false;
        BattleManager.IsPauseFight = false;
        BattleManager.Instance.AllHerosIdle();

        // A rating achievement value of zero or less opens the rate-us form 3 s later.
        if (PlayerSave.Instance.GetAchieveValue(AchieveEnum.Rating) <= SuperBigNum.Zero)
        {
            Invoke("ShowRating", 3f);
        }

    }

    private void DelayUnlock()
    {
        _canTouch = true;
    }

    private void ShowRating()
    {
        UIManager.Instance.AppearForm(FormType.Msg_RateUs, AppearType.CloseNowUI);
    }
}
