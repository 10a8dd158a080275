/*
 * Builds a side panel of summon cards, one per character of kind 3 plus an extra card for the tutu
 * partner, and keeps each card's lock look, skill levels and new-item prompt in step with the
 * player save. Init waits for the data manager, then clones SummonPrefab for each card and fills
 * the lists Summons, CharacterData and Prompts so that index i means the same summon in each. The
 * tutu prompt sits at index CharacterData.Count. SetInfo relies on those lists, so it only works
 * after Init has run. SetPrompt stores every prompt flag in the main cache and tells SideManager
 * when no prompt is left on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class SideSummon : BaseForm {
    [SerializeField]
    private GameObject SummonPrefab;
    private List<UISprite> Summons;
    private List<baseCharacter> CharacterData;
    private List<baseSkill> SkillData;
    private List<GameObject> Prompts;
    /// <summary>
    /// Holds the indices of prompts currently shown. Showing adds an entry and hiding removes one,
    /// so the side prompt is cleared only when this list empties.
    /// </summary>
    private List<int> PromptsOn = new List<int>();
    [SerializeField]
    private UILabel[] LabelArray;
    
    private UISprite TutuObj;

    private void Start()
    {
        Timing.RunCoroutine(Init());
    }
    private IEnumerator<float> Init()
    {
        // Cleared here so that SetPrompt ignores calls made without its init flag until the cards
        // exist.
        IsInit = false;
        // Polls every 0.2 seconds, first for the manager to exist and then for its data to finish
        // loading.
        while (DataManager_Super.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        while (!DataManager_Super.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }


        CharacterData = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", 3);

        SkillData = DataManager_Super.Instance.GetGameData<baseSkill>();
        baseSkill tempbaseSkill = new baseSkill();
        Summons = new List<UISprite>();
        GameObject Obj = null;

        Prompts = new List<GameObject>();

        for (int i = 0; i < CharacterData.Count; i++)
        {
            Obj = GameObject.Instantiate(SummonPrefab) as GameObject;
            Obj.SetActive(true);
            // Clones become siblings of the template and are spaced 130 units apart on x from its
            // position, so index 2 sits at template x + 260.
            Obj.transform.parent = this.SummonPrefab.transform.parent;
            Obj.transform.localScale = Vector3.one;
            // The two-digit suffix is what SummonInfoBtn parses back into an index.
            Obj.transform.name = "Summon" + i.ToString("D2");

            Obj.transform.localPosition = new Vector3(this.SummonPrefab.transform.localPosition.x + i * 130, this.SummonPrefab.transform.localPosition.y);
            UISprite SummonIcon = Obj.GetComponent<UISprite>();

            // Starts with the _2 sprite, which is the one SetInfo uses for a locked summon.
            SummonIcon.spriteName = CharacterData[i].ui_pic + "_2";


            for (int j = 0; j < CharacterData[i].skill_id.Length; j++)
            {
                // Each skill id is looked up in the full skill table, and its icon fills the
                // children Skill1, Skill2 and so on, in order.
                tempbaseSkill = this.SkillData.Find(delegate (baseSkill X) { return X.id == CharacterData[i].skill_id[j]; });
                Obj.transform.Find("Skill" + (j + 1)).GetComponent<UISprite>().spriteName = tempbaseSkill.icon_sprite;
                
            }
            Prompts.Add(Obj.transform.Find("NewItemPrompt").gameObject);
            // Cache keys are 1-based, so summon 0 reads SummonPrompt_1.
            bool _shw = MainManager.Instance.MainCacheData.GetBool(string.Format("SummonPrompt_{0}", i + 1));
            // Passing true gets past the IsInit check, which is still false at this point.
            SetPrompt(i, _shw, true);

            Summons.Add(SummonIcon);
        }

        // The tutu card takes the slot after the last character, both on screen and in Prompts.
        int _tutuid = CharacterData.Count;
        Obj = GameObject.Instantiate(SummonPrefab) as GameObject;
        Obj.SetActive(true);
        Obj.transform.parent = SummonPrefab.transform.parent;
        Obj.transform.localScale = Vector3.one;

        Obj.transform.localPosition = new Vector3(this.SummonPrefab.transform.localPosition.x + _tutuid * 130, this.SummonPrefab.transform.localPosition.y);
        TutuObj = Obj.GetComponent<UISprite>();

        Transform _cpa = Obj.transform;
        // The tutu card has no skill icons, and the prefab's event triggers are swapped for a new
        // click handler.
        Destroy(_cpa.Find("Skill1").gameObject);
        Destroy(_cpa.Find("Skill2").gameObject);

        Transform _cpb = _cpa.Find("SummonInfoBtn");
        Transform _cpc = _cpa.Find("Lock").Find("LockIcon");

        Destroy(_cpb.GetComponent<UIEventTrigger>());
        Destroy(_cpc.GetComponent<UIEventTrigger>());

        // Both the info button and the lock icon open the info form with -1 and clear the tutu
        // prompt if it is showing.
        _cpb.gameObject.AddComponent<KFBtn>().onClick = _cpc.gameObject.AddComponent<KFBtn>().onClick = delegate
        {
            UIManager.Instance.AppearForm(FormType.SummonInfoUI, AppearType.OnlyAppear, -1);
            if (this.Prompts[CharacterData.Count].activeSelf)
            {
                SetPrompt(CharacterData.Count, false);
            }
        };

        Prompts.Add(Obj.transform.Find("NewItemPrompt").gameObject);
        bool _has = MainManager.Instance.MainCacheData.GetBool(string.Format("SummonPrompt_{0}", CharacterData.Count + 1));
        SetPrompt(CharacterData.Count, _has, true);

        IsInit = true;
        // The form hides itself once it is built.
        gameObject.SetActive(false);
        yield break;
    }

    public override void SetLang()
    {
        LabelArray[0].text = MainInfo.GetLang("common_002003");
        SetInfo();
    }

    public override void SetUpdataVal()
    {
        SetInfo();
    }

    public override void SetInfo()
    {
        // summonInfo is read by the same index as Summons, so the save must hold at least as many
        // entries as there are character cards.
        for (int i = 0; i < Summons.Count; i++)
        {
            if (PlayerSave.Instance.Info.summonInfo[i].isLock)
            {
                UISprite temp = Summons[i].GetComponent<UISprite>();
                baseCharacter tempData = CharacterData[i];
                temp.spriteName = tempData.ui_pic + "_2";
                Summons[i].transform.Find("Lock").gameObject.SetActive(true);
                for (int j = 0; j < CharacterData[i].skill_id.Length; j++)
                {
                    Summons[i].transform.Find("Skill" + (j + 1)).gameObject.SetActive(false);
                }
            }
            else
            {
                UISprite temp = Summons[i].GetComponent<UISprite>();
                baseCharacter tempData = CharacterData[i];
                temp.spriteName = tempData.ui_pic;
                Summons[i].transform.Find("Lock").gameObject.SetActive(false);
                for (int j = 0; j < CharacterData[i].skill_id.Length; j++)
                {
                    Summons[i].transform.Find("Skill" + (j + 1)).gameObject.SetActive(true);
                    // Each skill label shows the localized prefix followed by the saved level for
                    // that skill slot.
                    Summons[i].transform.Find("Skill" + (j + 1)).GetComponentInChildren<UILabel>().text = MainInfo.GetLang("common_000029")+PlayerSave.Instance.Info.summonInfo[i].skillLv[j].ToString();
                }
            }
        }

        // The tutu card only switches its sprite and lock and has no skill labels.
        if (Kf_TutuMnr.HasTutu)
        {
            TutuObj.spriteName = "UI_Partner_09";
            TutuObj.transform.Find("Lock").gameObject.SetActive(false);
        }
        else
        {
            TutuObj.spriteName = "UI_Partner_09_2";
            TutuObj.transform.Find("Lock").gameObject.SetActive(true);
        }
    }

    //MenuCallBack
    public void SummonInfoBtn(string btnName)
    {
        int idx = 0;
        // Button names come from Init as Summon plus two digits, so characters 6 and 7 give the
        // index; for example, Summon03 gives 3.
        idx = int.Parse(btnName.Substring(6, 2));
        UIManager.Instance.AppearForm(FormType.SummonInfoUI, AppearType.OnlyAppear, idx);
        if (Prompts[idx].activeSelf)
        {
            SetPrompt(idx, false);
        }
    }

    public void SetPrompt(int _idx, bool _active, bool _isinit = false)
    {
        // Ignored until Init has finished, unless the call comes from Init itself.
        if (!(_isinit || IsInit))
        {
            return;
        }
        Prompts[_idx].SetActive(_active);
        MainManager.Instance.MainCacheData.SetBool(string.Format("SummonPrompt_{0}", _idx + 1), _active);

        if (_active)
        {
            PromptsOn.Add(_idx);
        }
        else
        {
            // Removes one matching entry. When none are left, the side manager's prompt is
            // withdrawn.
            PromptsOn.Remove(_idx);
            if (PromptsOn.Count <= 0)
            {
                SideManager.Instance.UnsignPrompt(2);
            }
        }
    }


}
