/*
 * Partner detail dialog. Init loads the kind-2 character and NPC rows from DataManager_Super.
 * SetInfo uses FormVal[0] as an index into both lists to set the name, load and place the
 * partner's Spine skeleton, and count the zones of the partner's instance. Showing and hiding fade
 * the form and copy the tween alpha onto the partner skeleton, with IsShow blocking overlapping
 * transitions.
 */
using MEC;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class Msg_PartnerLevelUI : BaseForm
{
    [SerializeField]
    UILabel Name,
            Limit1Num,
            Limit2Num;
    [SerializeField]
    GameObject PartnerCH,
               CheckBtn;
    [SerializeField]
    UILabel[] LabelArray;

    /// <summary>
    /// CharacterData and NpcData are indexed with the same FormVal[0] value, so the row at a given
    /// position in each list is treated as the same partner.
    /// </summary>
    List<baseCharacter> CharacterData;
    List<baseNpc> NpcData;

    /// <summary>
    /// Reads instance_id from the character row at FormVal[0]; this only works after Init has
    /// filled CharacterData.
    /// </summary>
    public int GetPartnerInstanceID
    {
        get
        {
            return CharacterData[(int)FormVal[0]].instance_id;
        }
    }
    public int GetPartnerIdx { get { return (int)FormVal[0]; } }

    [HideInInspector]
    baseInstance _instance;

    private void Start()
    {
        Timing.RunCoroutine(Init());
    }

    private IEnumerator<float> Init()
    {
        IsInit = false;
        while (UIManager.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        while (!UIManager.Instance.IsInit)
        {
            yield return Timing.WaitForSeconds(0.2f);
        }
        CharacterData = DataManager_Super.Instance.GetGameDataGroupByKey<baseCharacter>("kind", 2);
        NpcData = DataManager_Super.Instance.GetGameDataGroupByKey<baseNpc>("kind", 2);
        PartnerCH.SetActive(false);
        IsInit = true;
        gameObject.SetActive(false);
    }

    public override void Appear()
    {
        if (IsShow)
        {
            return;
        }
        Timing.RunCoroutine(CheckToAppear());
    }

    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;
        gameObject.SetActive(true);
        SetLang();
        GetComponent<TweenAlpha>().PlayForward();
        Spine.Skeleton skeleton = PartnerCH.GetComponent<SkeletonAnimation>().skeleton;
        PartnerCH.SetActive(true);
        PartnerCH.GetComponent<SKAnimController>().SetAnim("Idle",true,1f);
        UIManager.Instance.ScreenBlurEffect.SetActive(true);
        // Copies the tween alpha onto the partner skeleton every 0.02 s until the tween component
        // disables itself, then snaps it to 1.
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            skeleton.a = GetComponent<TweenAlpha>().value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        skeleton.a = 1f;
        IsShow = false;
    }

    public override void DisAppear()
    {
        if (IsShow)
        {
            return;
        }
        Timing.RunCoroutine(CheckToDisAppear());
    }

    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;
        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        GetComponent<TweenAlpha>().PlayReverse();
        Spine.Skeleton skeleton = PartnerCH.GetComponent<SkeletonAnimation>().skeleton;
        while (GetComponent<TweenAlpha>().isActiveAndEnabled)
        {
            skeleton.a = GetComponent<TweenAlpha>().value;
            yield return Timing.WaitForSeconds(0.02f);
        }
        skeleton.a = 0f;
        PartnerCH.SetActive(false);
        gameObject.SetActive(false);
        IsShow = false;
    }
    public override void SetLang()
    {
        LabelArray[0].text = MainInfo.GetLang("ui_010005");
        LabelArray[1].text = MainInfo.GetLang("ui_010002");
        LabelArray[2].text = MainInfo.GetLang("common_000012");
        SetInfo();
    }

    public override void SetInfo()
    {
        int idx = (int)FormVal[0];
        // name[3] is the key passed to GetLang for the display name.
        Name.text = MainInfo.GetLang(NpcData[idx].name[3]);
        {
            // With skeleton[0] as A and skeleton[1] as B, the asset loaded is
            // SpineModules/Hero/A/B_SkeletonData; skeleton[2] is passed on to SetSkeleton.
            SkeletonDataAsset skeletonData = Resources.Load<SkeletonDataAsset>("SpineModules/Hero/" + NpcData[idx].skeleton[0] + "/" + NpcData[idx].skeleton[1] + "_SkeletonData");
            PartnerCH.GetComponent<SKAnimController>().SetSkeleton(skeletonData, NpcData[idx].skeleton[2], 5);
            PartnerCH.GetComponent<SKAnimController>().SetAnim("Idle",true,1f);
            {
                // The skeleton is placed at the spine_x and spine_y offsets from the matching
                // character row.
                PartnerCH.transform.localPosition = new Vector3(CharacterData[idx].spine_x, CharacterData[idx].spine_y);
                _instance = DataManager_Super.Instance.GetGameDataByID<baseInstance>(GetPartnerInstanceID);
                // Limit1Num shows how many zone rows are grouped under the zone_id of this
                // partner's instance.
                Limit1Num.text = DataManager_Super.Instance.GetGameDataGroupByID<baseInstanceZone>(_instance.zone_id).Count.ToString();
            }
        }
    }

    /// <summary>
    /// The confirm button only closes the form.
    /// </summary>
    public void Btn()
    {
        UIManager.Instance.CloseForm();
    }
}
