/*
 * Shows a skin picker for the hero or one partner and applies skin bonuses. Skin data comes from
 * two JSON text assets, one holding the partner entries and one the hero entry. Each entry lists
 * skins whose bonus is pushed into the battle buff system under a key per owner and skin. The
 * static InitSkil applies the bonuses of all unlocked skins; OpnSknLst builds the panel on first
 * use, reloads the list when the owner changes and shows a Spine preview. Taps on the thumbnails
 * preview other skins, BuySkin unlocks the shown skin for gold, and Clr or TnOff save the
 * previewed skin as current when it is unlocked.
 */
using UnityEngine;
using System;
using Spine.Unity;
using Spine;

public class Kf_SkinMnr : MonoBehaviour
{
    #region

    /// <summary>
    /// Holds each partner's skin list as a JSON string; GtDta parses it anew on every call.
    /// </summary>
    [Serializable]
    public sealed class PartnerSkinDta
    {
        [SerializeField]
        string[] UntSknDtas;

        public UntSknDta GtDta(int _id)
        {
            return JsonUtility.FromJson<UntSknDta>(this.UntSknDtas[_id]);
        }

        public void InitSkil()
        {
            for (int i = 0; i < this.UntSknDtas.Length; i++)
            {
                UntSknDta DtToSk = this.GtDta(i);
                // Partner index 2 drops its last skin until GetbuhoEventIdx reaches 19, which
                // matches the list OpnSknLst shows for owner 3.
                int _max = i == 2 == true && PlayerSave.Instance.GetbuhoEventIdx < 19 ? DtToSk.UntSknInfs.Length - 1 : DtToSk.UntSknInfs.Length;

                // Starts at 1, so the first skin never adds a bonus; the key uses the partner
                // index plus one, the same form Unlock builds from its owner id.
                for (int _j = 1; _j < _max; _j++)
                {
                    if (PlayerSave.Instance.IsPartnerSkinUnlocked(i, _j) == true)
                    {
                        DtToSk.UntSknInfs[_j].SetSkil(string.Format("UntSknSkil_{0}_{1}", i + 1, _j));
                    }
                }
            }
        }
    }

    [Serializable]
    public sealed class UntSknDta
    {
        [SerializeField]
        public UntSknInf[] UntSknInfs;

        public void InitSkil()
        {
            for (int i = 1; i < this.UntSknInfs.Length; i++)
            {
                if (PlayerSave.Instance.IsHeroSkinUnlocked(i) == true)
                { 
                    // Hero keys use owner 0, so they never collide with partner keys, which start
                    // at 1.
                    this.UntSknInfs[i].SetSkil(string.Format("UntSknSkil_{0}_{1}", 0, i));
                }
            }
        }

        public void Unlock(int _pid, int _skinid)
        {
            // _pid 0 is the hero and _pid n is partner n-1; the bonus is applied only if the save
            // already shows the skin unlocked, so callers must unlock first.
            if (_pid > 0 && PlayerSave.Instance.IsPartnerSkinUnlocked(_pid - 1, _skinid) == true
                || _pid == 0 && PlayerSave.Instance.IsHeroSkinUnlocked(_skinid) == true)
            {
                this.UntSknInfs[_skinid].SetSkil(string.Format("UntSknSkil_{0}_{1}", _pid, _skinid));
            }
        }
    }

    [Serializable]
    public sealed class UntSknInf
    {
        /// <summary>
        /// Index 0 is a language key for the title, 1 the thumbnail sprite, 2 the Spine skin name
        /// and 3 a language key for the description.
        /// </summary>
        [SerializeField]
        string[] str;

        [SerializeField]
        int skillType;

        [SerializeField]
        float param;

        public void SetSkil(string _key)
        {
            // Needs BattleManager.Instance to exist, so InitSkil and Unlock can only run once it
            // does.
            BattleManager.Instance.Buff.SetPlusValue((E_SkillType)this.skillType, _key, this.param);
        }

        public string Param
        {
            get
            {
                // Shown as a percentage figure: a param of 0.5 reads "50".
                return (this.param * 100).ToString();
            }
        }
        public string Title
        {
            get
            {
                return MainInfo.GetLang(this.str[0]);
            }
        }

        public string SpriteName
        {
            get
            {
                return this.str[1];
            }
        }

        public string SkinName
        {
            get
            {
                return this.str[2];
            }
        }

        public string Content
        {
            get
            {
                return MainInfo.GetLang(this.str[3]);
            }
        }
    }
    #endregion

    /// <summary>
    /// IsOne marks the first skin, which shows no bonus details; IsBuy blocks a second purchase
    /// until the unlock animation ends.
    /// </summary>
    private bool IsSet, IsHro, IsOne, IsOpn, IsBuy;
    /// <summary>
    /// PID starts at -1, so the first open always counts as a page change; CurID is 1-based, so its
    /// skin data sits at CurID - 1.
    /// </summary>
    private int PID = -1, CurID = 0, SkinCost = 300;

    private UIWidget Widget;

    private UISprite[] sprites;

    private UILabel[] labels;

    private Transform SelectHighlight;
    private GameObject BuySkinBtn;
    private GameObject LockIcon;

    private UntSknDta NwOpnDta;

    public static void InitSkil()
    {
        TextAsset StrList = Resources.Load<TextAsset>("KF/ParSknDta");
        PartnerSkinDta Strs = JsonUtility.FromJson<PartnerSkinDta>(StrList.text);
        Strs.InitSkil();
        Resources.UnloadAsset(StrList);

        StrList = Resources.Load<TextAsset>("KF/HroSknDta");
        UntSknDta HrSknData = JsonUtility.FromJson<UntSknDta>(StrList.text);
        HrSknData.InitSkil();
        Resources.UnloadAsset(StrList);
    }

    public SkeletonAnimation SkAnm;

    /// <summary>
    /// The child layout is fixed: 0 to 4 are thumbnails, 5 to 9 are labels, then come the
    /// highlight, the buy button and the lock icon.
    /// </summary>
    private void Set()
    {
        this.IsSet = true;
        this.Widget = this.transform.GetComponent<UIWidget>();
        this.Widget.alpha = 0;

        this.sprites = new UISprite[5];
        this.labels = new UILabel[5];

        Transform trn = this.transform;
        int y;
        GameObject gobj;

        for (y = 0; y < this.sprites.Length; y++)
        {
            gobj = trn.GetChild(y).gameObject;
            this.sprites[y] = gobj.GetComponent<UISprite>();

            // Copied into a local so each button keeps its own 1-based skin id; capturing y, which
            // is declared outside the loop, would hand every button 5.
            int _bid = y + 1;
            gobj.AddComponent<KFBtn>().onClick = () => { this.spritesTap(_bid); };
        }

        int x = 5;

        for (y = 0; y < this.labels.Length; y++)
        {
            this.labels[y] = trn.GetChild(x + y).GetComponent<UILabel>();
        }

        x += this.labels.Length;

        this.SelectHighlight = trn.GetChild(x);

        this.BuySkinBtn = trn.GetChild(x + 1).gameObject;
        this.BuySkinBtn.AddComponent<KFBtn>().onClick = this.BuySkin;
        this.BuySkinBtn.GetComponentInChildren<UILabel>().text = this.SkinCost.ToString();
       
        this.LockIcon = trn.GetChild(x + 2).gameObject;
    }

    private void ChkSave()
    { 
        // Saves the previewed skin only if it differs from the stored one and is unlocked; a
        // locked preview leaves the saved skin as it was.
        if (this.IsHro == true) // 히어로
        {
            if (PlayerSave.Instance.Info.curHeroSkin.Equals(this.CurID) == false 
                && PlayerSave.Instance.IsHeroSkinUnlocked(this.CurID - 1) == true)
            {
                PlayerSave.Instance.Info.curHeroSkin = this.CurID;

                // While a summon is launching the hero's visible skin is left alone, though the
                // save still changes.
                if (BattleManager.Instance.Hero.SummonLaunching == E_SummonType.None)
                {
                   BattleManager.Instance.Hero.ChangeSkin(this.CurID);
                }
            }
        }
        else //파트너
        {
            if (PlayerSave.Instance.Info.partnerInfo[this.PID - 1].curSkinIdx.Equals(this.CurID) == false
                 && PlayerSave.Instance.IsPartnerSkinUnlocked(this.PID - 1, this.CurID - 1) == true)
            {
                PlayerSave.Instance.Info.partnerInfo[this.PID - 1].curSkinIdx = this.CurID;
                BattleManager.Instance.PartnerList[this.PID - 1].ChangeSkin(this.CurID);
            }
        }
    }

    public void Clr(int _pid)
    { 
        // Does nothing until OpnSknLst has run, since ChkSave relies on the PID and CurID it sets.
        if (this.IsOpn == false) { return; }

        if (this.SkAnm != null)
        {
            // Destroying the preview makes the next OpnSknLst build a new one from the current
            // owner's skeleton.
            Destroy(this.SkAnm.gameObject);
        }

        this.gameObject.SetActive(false);
        this.ChkSave();
    }

    public void TnOff()
    {
        this.LockIcon.SetActive(false);

        this.ChkSave();
    }

    public UIWidget CloSknLst()
    {
        return this.Widget;
    }

    /// <summary>
    /// _npcskeleton holds the skeleton folder and file prefix; _uirefresh is the gold label that
    /// BuySkin updates.
    /// </summary>
    public UIWidget OpnSknLst(int _pid, ref string[] _npcskeleton, UILabel _uirefresh)
    {
        RefreshUI = _uirefresh;

        if (this.IsSet == false) { this.Set(); }

        this.IsHro = (_pid == 0);

        // Partner owners are 1-based: _pid 1 reads partnerInfo[0].
        int _curSkin = this.IsHro == true ? PlayerSave.Instance.Info.curHeroSkin : PlayerSave.Instance.Info.partnerInfo[_pid - 1].curSkinIdx;

        this.IsOne = _curSkin == 1;

        // Both flags compare against the previous open, so reopening the same owner with the same
        // saved skin skips the reload and the label refresh.
        bool _changeSkin = this.CurID != _curSkin;
        bool _changePage = this.PID != _pid;
        this.CurID = _curSkin;
        this.PID = _pid;

        if (_changePage == true)
        {
            TextAsset StrList;

            if (this.IsHro == true)
            {
                StrList = Resources.Load<TextAsset>("KF/HroSknDta");
                this.NwOpnDta = JsonUtility.FromJson<UntSknDta>(StrList.text);
            }
            else
            {
                StrList = Resources.Load<TextAsset>("KF/ParSknDta");
                this.NwOpnDta = JsonUtility.FromJson<PartnerSkinDta>(StrList.text).GtDta(_pid - 1);
            }
            Resources.UnloadAsset(StrList);

            // Owner 3 is partner index 2, whose last skin stays hidden until the event index
            // reaches 19; at most five entries are shown.
            int x = _pid == 3 ? (PlayerSave.Instance.GetbuhoEventIdx >= 19 == true ? this.NwOpnDta.UntSknInfs.Length : this.NwOpnDta.UntSknInfs.Length - 1) : this.NwOpnDta.UntSknInfs.Length;

            bool check = true;

            for (int i = 0; i < this.sprites.Length; i++)
            {
                // Once i reaches x, check stays false and every remaining thumbnail is hidden.
                check = check == true && i < x;

                if (check == true)
                {
                    this.sprites[i].spriteName = this.NwOpnDta.UntSknInfs[i].SpriteName;
                    // Centres the row on zero with 88 units between thumbnails: with three skins x
                    // is 3, so they sit at -88, 0 and 88.
                    this.sprites[i].transform.localPosition = new Vector3(-44 * (x - 1) + 88 * i, -81);
                    this.sprites[i].gameObject.SetActive(true);
                }
                else
                { this.sprites[i].gameObject.SetActive(false); }
            }
        }

        // The preview is built only when none exists; Clr destroys it, so each reopen after
        // closing builds one for the new owner.
        if (this.SkAnm == null)
        {
            SkeletonDataAsset _Skeld = Resources.Load<SkeletonDataAsset>(string.Format("{0}{1}/{2}_SkeletonData", "SpineModules/Hero/", _npcskeleton[0], _npcskeleton[1]));

            this.SkAnm = SkeletonAnimation.KF_NwSkaObj(_Skeld, this.NwOpnDta.UntSknInfs[this.CurID - 1].SkinName, 1);
            this.SkAnm.state.SetAnimation(0, "Idle", true);

            Resources.UnloadAsset(_Skeld);

            this.SkAnm.transform.parent = this.transform;
            // Owners 4 and 6 get their own offsets; all others sit at (0, 238).
            this.SkAnm.transform.localPosition = _pid == 4 ? new Vector3(0, 179) : (_pid == 6 ? new Vector3(-30f, 238f) : new Vector3(0, 238));
            this.SkAnm.transform.localScale = new Vector3(15, 15, 1);

            this.gameObject.SetActive(true);
        }
        else if (_changeSkin == true)
        {
            this.SkAnm.skeleton.SetSkin(this.NwOpnDta.UntSknInfs[this.CurID - 1].SkinName);
        }

        // CurID already equals _curSkin here; the assignment just passes it on to Lbl.
        if (_changePage == true || _changeSkin == true)
        { this.Lbl(this.CurID = _curSkin); }

        this.gameObject.SetActive(true);

        this.IsOpn = true;
        return this.Widget;
    }

    private void Lbl(int _curentID)
    {
        UntSknInf _curskinData = this.NwOpnDta.UntSknInfs[_curentID - 1];

        this.labels[0].text = _curskinData.Title;

        // Labels 1 to 4 are hidden for the first skin, which has no bonus to describe.
        for (int i = 1; i <= 4; i++)
        { this.labels[i].gameObject.SetActive(this.IsOne != true); }

        if (this.IsOne != true)
        {
            this.labels[1].text = _curskinData.Content;
            this.labels[2].text = _curskinData.Param;

            bool _hasSkin = this.IsHro == true ? PlayerSave.Instance.IsHeroSkinUnlocked(this.CurID - 1) : PlayerSave.Instance.IsPartnerSkinUnlocked(this.PID - 1, this.CurID - 1);
            // Hero skin 2 is special: while locked it gets a different acquisition text, and it
            // never shows the buy button.
            bool _isOreal = this.IsHro == true && this.CurID == 2;
           
            this.labels[4].text = MainInfo.GetLang(_isOreal == true && _hasSkin == false ? "msg_000045" : "msg_000046"); // 획득법 
          
            this.UpdateSkinLock(_hasSkin, _isOreal);
        }
        else
        {
            this.UpdateSkinLock(true);
        }
        
        this.SelectHighlight.position = this.sprites[_curentID - 1].transform.position;
    }

    private void spritesTap(int _bid)
    {
        // Tapping the skin already shown does nothing; other taps only change the preview, and
        // saving waits for ChkSave.
        if (_bid.Equals(this.CurID) == true) { return; }

        this.IsOne = _bid == 1;        
        this.SkAnm.skeleton.SetSkin(this.NwOpnDta.UntSknInfs[_bid - 1].SkinName);

        this.Lbl(this.CurID = _bid);
    }

    private void UpdateSkinLock(bool _unlocked, bool _isspl = false)
    {
        // Locked skins are tinted near black on the preview.
        this.SkAnm.skeleton.SetColor(_unlocked == false ? new Color(0.1f, 0.1f, 0.1f) : Color.white);

        this.LockIcon.SetActive(_unlocked == false);
        // The buy button appears only for a locked skin that is not the special one.
        this.BuySkinBtn.SetActive(_isspl == false ? _unlocked == false : false); // SPL skin 특수 처리
    }

    private UILabel RefreshUI;
    void BuySkin()
    {
        // With too little gold only a popup is shown and nothing is deducted.
        if (PlayerSave.Instance.IsGoldEnough(this.SkinCost) == false)
        {
            MainManager.Instance.KFPop(MainInfo.GetLang("msg_000002"), () => { return; });
            return;
        }

        // IsBuy stays set until the curve animation finishes, so taps during it are ignored.
        if (this.IsBuy == true) { return; }

        this.IsBuy = true;
        PlayerSave.Instance.UseGold(this.SkinCost);

        if (this.IsHro == true)
        { PlayerSave.Instance.UnlockHeroSkin(this.CurID - 1); }
        else
        { PlayerSave.Instance.UnlockPartnerSkin(this.PID - 1, this.CurID - 1); }

        // Must follow the save update, since Unlock applies the bonus only when the save reports
        // the skin unlocked; PID, not PID - 1, matches the key form InitSkil uses.
        this.NwOpnDta.Unlock(this.PID, this.CurID - 1);
        this.RefreshUI.text = PlayerSave.Instance.Info.gold.ToString();

        // The lock icon and buy button change only in the animation's completion callback.
        BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, 0.8f, 5, this.RefreshUI.transform, this.LockIcon.transform, () =>
        {
            this.IsBuy = false;
            this.UpdateSkinLock(true, false);
        });
    }
}
