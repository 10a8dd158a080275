/*
 * Runs the gold shop panel: a column of skill rows bought with gold, and in-app purchase buttons
 * that grant gold. Init waits for the data manager, publishes the static Instance before building
 * rows, because each SkillItem asks it for its description value, then labels the purchase buttons
 * and hides the form. SetUpdataVal redraws the purchase buttons through ConnectCallback, which
 * Start also registers with IAPManager, and relocalises the row texts. SkillItemBuy checks gold,
 * triggers the chosen skill through BattleManager and charges only when no guard returned early.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;
using UnityEngine.Purchasing;
using MEC;

public class SideShop : BaseForm
{
    /// <summary>
    /// Assigned at the start of Init; SkillItem constructors read it, so it must be set before any
    /// row is built.
    /// </summary>
    public static SideShop Instance;

    [SerializeField] private GameObject SkillPrefab;
    /// <summary>
    /// Price labels of the in-app gold buttons; label i's parent is button i, and that button's
    /// child Val shows the store price.
    /// </summary>
    [SerializeField] private UILabel[] ItemLabels;
    
    /// <summary>
    /// 所有商品
    /// </summary>
    private List<GameObject> GoldItem;
    /// <summary>
    /// One entry per gold shop record, at the same index as GoldShopData.
    /// </summary>
    private List<SkillItem> SkillItems;
    private List<baseGoldShop> GoldShopData;
    private List<baseSkill> SkillData;
    /// <summary>
    /// Named numeric parameters; iap_buy_gold_get_N holds the gold granted by purchase button N -
    /// 1.
    /// </summary>
    private List<baseParameterGold> ParameterGoldData;
    /// <summary>
    /// label 表
    /// </summary>
    [SerializeField] private UILabel[] LabelArray;
    /// <summary>
    /// Set while a crystal reward animation runs, so a second crystal purchase is refused until the
    /// first animation completes.
    /// </summary>
    [HideInInspector]
    private bool _waitEffect = false;
    
    /// <summary>
    /// Returns the first parameter with exactly that name, or null when none matches.
    /// </summary>
    public baseParameterGold GetParameterGoldData(string _key)
    {
        return ParameterGoldData.Find(x => x.parameterName.Equals(_key));
    }



    /// <summary>
    /// Binds one shop row's object to its shop and skill records and caches its child widgets. As a
    /// struct it is copied when read from the list, but the copies share the same widget
    /// references, so setting text through a copy still changes the row.
    /// </summary>
    private struct SkillItem
    {
        public baseGoldShop ItemInfo;
        public baseSkill SkillInfo;
        public GameObject Obj;
        public UISprite Icon;
        public UILabel Title;
        public UILabel Doc;
        public UILabel PriceText;
        public Transform ClickVFX;

        public SkillItem(GameObject _obj, baseGoldShop _itemInfo, baseSkill _skillInfo)
        {
            ItemInfo = _itemInfo;
            SkillInfo = _skillInfo;
            Obj = _obj;
            // The row needs children named Icon, Title, Doc and PriceText; if Click_UI_Gold_glow
            // is absent, Find leaves ClickVFX null.
            Icon = Obj.transform.Find("Icon").GetComponent<UISprite>();
            Icon.spriteName = _skillInfo.icon_sprite;
            Title = Obj.transform.Find("Title").GetComponent<UILabel>();
            Title.text = MainInfo.GetLang(_itemInfo.title);
            Doc = Obj.transform.Find("Doc").GetComponent<UILabel>();
            // The description template is filled with the value from GetItemInfo, which is why
            // SideShop.Instance must already be set.
            Doc.text = string.Format(MainInfo.GetLang(_itemInfo.content), SideShop.Instance.GetItemInfo(_skillInfo));
            PriceText = Obj.transform.Find("PriceText").GetComponent<UILabel>();
            PriceText.text = _itemInfo.price.ToString();
            ClickVFX = Obj.transform.Find("Click_UI_Gold_glow");
        }
        



    }

    void Start()
    {

        IAPManager.Instance.AddConnectionCallback(ConnectCallback);
        
        Timing.RunCoroutine(Init()); // 初始化
    }
    
    private IEnumerator<float> Init()
    {
        Instance = this;

        // Polls every 0.2 seconds until the data manager exists and reports its data as loaded.
        while (DataManager_Super.Instance == null)
        {
            yield return Timing.WaitForSeconds(0.2f); //等待DataManager
        }
        //等待資料
        while (DataManager_Super.Instance.IsInit == false)
        {
            yield return Timing.WaitForSeconds(0.2f); //等待DataManager
        }

        GoldShopData = DataManager_Super.Instance.GetGameData<baseGoldShop>();
        SkillData = DataManager_Super.Instance.GetGameData<baseSkill>();
        ParameterGoldData = DataManager_Super.Instance.GetGameData<baseParameterGold>();

        SkillItems = new List<SkillItem>();

        // 商品接資料
        int tempVal = -1;
        baseSkill tempbaseSkill = new baseSkill();
        for (int i = 0; i < GoldShopData.Count; i++)
        {
            GameObject Temp = null;
            Temp = Instantiate(SkillPrefab);
            Temp.SetActive(true);
            Temp.transform.parent = SkillPrefab.transform.parent;
            Temp.transform.localScale = Vector3.one;
            // Rows are named Skill plus a two-digit index, as in Skill04, which SkillItemBuy reads
            // back with Substring(5, 2); they stack downward 85 units apart from the template.
            Temp.name = "Skill" + i.ToString("D2"); //輸出商品編號
            Temp.transform.localPosition = new Vector3(SkillPrefab.transform.localPosition.x, SkillPrefab.transform.localPosition.y - i * 85);

            // 商品 描述之類的

            tempVal = GoldShopData[i].skill_id;
            // A shop record needs a skill record with its skill_id, because the row takes its icon
            // and description value from that skill.
            tempbaseSkill = SkillData.Find(X => X.id == tempVal); // 商品接爆炸技能(資料)

            SkillItems.Add(new SkillItem(Temp, GoldShopData[i], tempbaseSkill));
        }

        // 商品接價格 GoldItemDB

        GoldItem = new List<GameObject>();

        for (int i = 0; i < ItemLabels.Length; i++)
        {
            GameObject Obj = null;
            UILabel priceLabel = ItemLabels[i];
            Obj = ItemLabels[i].parent.gameObject;
            // Labels read Get followed by the gold parameter for button i + 1, so button 0 uses
            // iap_buy_gold_get_1.
            priceLabel.text = "Get " + ParameterGoldData.Find(X => X.parameterName == "iap_buy_gold_get_" + (i + 1).ToString()).parameter.ToString();
            // GoldItem keeps the buttons at the same index; ConfirmPerchase uses them as animation
            // start points.
            GoldItem.Add(Obj);
        }

        IsInit = true;
        gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// /更新語系
    /// </summary>
    public override void SetLang()
    {
        LabelArray[0].text = MainInfo.GetLang("common_002004");
        SetInfo();
    }

    /// <summary>
    /// 更新介面訊息
    /// </summary>
    public override void SetInfo()
    {
        //更新介面變動資訊
        SetUpdataVal();
    }

    /// <summary>
    /// 更新介面變動資訊
    /// </summary>
    public override void SetUpdataVal()
    {
        // 商品接資料
        int tempVal = -1;
        baseSkill tempbaseSkill = new baseSkill();
        // Purchase buttons follow the IAP manager's current initialised state on every update.
        ConnectCallback(IAPManager.Instance.IsInitialized);
        // Titles and descriptions are relocalised, and each description value is recomputed
        // through GetItemInfo.
        for (int i = 0; i < SkillItems.Count; i++)
        {
            tempVal = GoldShopData[i].skill_id;
            tempbaseSkill = SkillData.Find(X => X.id == tempVal); // 商品接爆炸技能(資料)
            SkillItem tempItem = SkillItems[i];
            tempItem.Title.text = MainInfo.GetLang(GoldShopData[i].title);
            SkillItems[i].Doc.text = string.Format(MainInfo.GetLang(GoldShopData[i].content),
                GetItemInfo(tempbaseSkill)); // 商品接爆炸技能資料
        }
    }

    /// <summary>
    /// True only when the saved miles value exactly equals one of the three listed values;
    /// SkillItemBuy refuses the instant kill then.
    /// </summary>
    private bool IsSpecificBoss =>
        (PlayerSave.Instance.Info.miles.Equals(500.0f) || 
         PlayerSave.Instance.Info.miles.Equals(800.0f) ||
         PlayerSave.Instance.Info.miles.Equals(1000.0f));

    /// <summary>
    /// 物品描述
    /// </summary>
    /// <param name="_skill"></param>
    /// <returns></returns>
    public string GetItemInfo(baseSkill _skill)
    {
        // Returns the number inserted into a skill's description: the raw skill value for the
        // auto-click and attack-pause skills, that value times the crystal base rate for the two
        // crystal skills, and an empty string for the other and unknown ids.
        string Val = string.Empty;
        // 看技能ID
        switch (_skill.id)
        {
            case 560001:// 自動點擊Miracle技持續30秒
            case 560002:// 自動點擊Miracle技持續180秒
                Val = _skill.skill_value_id.ToString();
                break;
            case 560003:// 30秒獲得魔晶
            case 560004:// 60秒獲得魔晶
                Val = (FormulaUtility.MaximumCrystalGetPerSecKMBase * _skill.skill_value_id).ToString();
                break;
            case 560005: // 秒殺最弱小怪
                break;
            case 560006:// 5秒怪物暫停攻擊
                Val = _skill.skill_value_id.ToString();
                break;
            case 560007:// 冷卻縮減
                break;
        }

        return Val;
    }
    /// <summary>
    /// 商品內購
    /// </summary>
    /// <param name="_btn"></param>
    public void GoldItemBuy(GameObject _btn)
    {
        if (IAPManager.Instance.IsInitialized)
        {
            // The product index is the single character at position 4 of the button name, so only
            // indices 0 to 9 can be addressed; gold is granted in the purchase callback.
            var idx = int.Parse(_btn.name.Substring(4, 1));
            IAPManager.Instance.Buy(idx, () =>
            {
                ConfirmPerchase(idx);
            });
            return;
        }

        // Without a store connection, the button's price field shows Loading... and a connection
        // check is requested; ConnectCallback later replaces or hides that field.
        var i = int.Parse(_btn.name.Substring(4, 1));
        var iapVal = ItemLabels[i].transform.parent.Find("Val").gameObject;
        iapVal.SetActive(true);
        iapVal.GetComponent<UILabel>().text = "Loading...";
        IAPManager.Instance.ConnectStoreCheck();
    }

    /// <summary>
    /// Grants the gold of purchase _idx in 10-gold steps: _get is divided by 10, so a parameter of
    /// 500 gives 50 animation runs, and the callback adds 10 gold; integer division drops any
    /// remainder, so 505 also gives 50.
    /// </summary>
    private void ConfirmPerchase(int _idx)
    {
        int _get = 0;
        var _times = 0;
        var _goldAmount = 10;
        _get = ParameterGoldData.Find(x => x.parameterName.Equals($"iap_buy_gold_get_{_idx + 1}")).parameter;
        _times = _get / _goldAmount;
        BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, 0.8f, _times,
            GoldItem[_idx].transform, BattleManager.Instance.MoneyController.GoldPicTrans, () =>
            {
                PlayerSave.Instance.AddGold(_goldAmount);
            });
        SetUpdataVal();
        MainManager.Instance.Cloud_SaveGameData(false);
    }

    /// <summary>
    /// 商品功能(新增技能)
    /// </summary>
    /// <param name="_btn"></param>
    public void SkillItemBuy(GameObject _btn)
    {
        // Row index from the button name, so Skill03 gives 3, matching GoldShopData order.
        var _idx = int.Parse(_btn.name.Substring(5, 2));
        int _cost;
        baseGoldShop pickShop = GoldShopData[_idx];
        _cost = pickShop.price;
        // Gold is only checked here and spent after the switch, so each case that returns early
        // leaves the balance untouched.
        if (PlayerSave.Instance.IsGoldEnough(_cost) == false)
        {
            BattleManager.Instance.MsgBarController.ShowMsgBar($"{MainInfo.GetLang("msg_000002")}！！");
            return;
        }
        
        baseGoldShop _shop = GoldShopData[_idx];
        switch (_shop.skill_id)
        {
            case 560001://啟動自動點三十秒
                BattleManager.Instance.StartAutoClick(MainInfo.Instance.Parameter["shop_skill_auto_click_30"]);

                break;
            case 560002://啟動自動點 180 秒
                BattleManager.Instance.StartAutoClick(MainInfo.Instance.Parameter["shop_skill_auto_click_180"]);
                break;
            case 560003://30秒獲得魔晶   MainInfo.Instance.Parameter["shop_skill_crystal_get_parameter_50"]
                // Only one crystal animation may run at a time; the flag is cleared by the
                // animation's completion callback.
                if(_waitEffect)
                {
                    return;
                }
                _waitEffect = true;
                // The amount per callback is the base rate times the _50 parameter divided by 30,
                // the same number as the flights requested.
                var _addCrystal50 = FormulaUtility.MaximumCrystalGetPerSecKMBase * MainInfo.Instance.Parameter["shop_skill_crystal_get_parameter_50"]*(1/30f);
                CurveAnimController.StartCurveAnim(BattleManager.Instance.ExpCrystalController.CrystalPic, 1, 30, _btn.transform,
                    BattleManager.Instance.ExpCrystalController.CrystalRoot, () =>
                    {
                        SuperBigNum tempAllCrystal50 = PlayerSave.Instance.AddCrystal(_addCrystal50);
                        BattleManager.Instance.ExpCrystalController.UpdateCrystalLabel(tempAllCrystal50.ToString());
                    }, () =>
                    {
                        _waitEffect = false;
                    });
                break;
            case 560004://60秒獲得魔晶
                if (_waitEffect)
                {
                    return;
                }
                _waitEffect = true;
                // Here the product with the _100 parameter is divided by 120, while 60 flights are
                // requested.
                var _addCrystal100 = FormulaUtility.MaximumCrystalGetPerSecKMBase * MainInfo.Instance.Parameter["shop_skill_crystal_get_parameter_100"] * (1 / 120f);
                CurveAnimController.StartCurveAnim(BattleManager.Instance.ExpCrystalController.CrystalPic, 1, 60, _btn.transform,
                    BattleManager.Instance.ExpCrystalController.CrystalRoot, () =>
                    {
                        SuperBigNum tempAllCrystal100 = PlayerSave.Instance.AddCrystal(_addCrystal100);
                        BattleManager.Instance.ExpCrystalController.UpdateCrystalLabel(tempAllCrystal100.ToString());
                    }, () =>
                    {
                        _waitEffect = false;
                    });
                break;
            case 560005:
                // 秒殺最弱小怪
                if (BattleManager.Instance.StopAttack)
                {
                    return;
                }

                // The instant kill is refused with a message at the listed miles values or while a
                // summon is launching, and silently while attacks are stopped or another shop
                // skill is running.
                if (IsSpecificBoss)
                {
                    BattleManager.Instance.MsgBarController.ShowMsgBar(MainInfo.GetLang("msg_000023"));
                    return;
                }

                if (BattleManager.Instance.Hero.SummonLaunching != E_SummonType.None)
                {
                    BattleManager.Instance.MsgBarController.ShowMsgBar(MainInfo.GetLang("msg_000030"));
                    return;
                }

                if (BattleManager.Instance.IsShopSkillPerforming)
                {
                    return;
                }

                // Each instant kill adds one to the weak-point kill achievement.
                BattleManager.Instance.StartDirectlyKill();
                // 累計弱點擊殺成就
                PlayerSave.Instance.addAchieve(AchieveEnum.WeakPointKill, new SuperBigNum(1, 0), false);
                break;
            case 560006:
                // 暫停怪物攻擊5秒
                if (BattleManager.Instance.StopAttack)
                {
                    return;
                }
                if (BattleManager.Instance.IsShopSkillPerforming)
                {
                    return;
                }
                BattleManager.Instance.StartShopBuff(5);

                break;
            case 560007:
                // 時間加速
                if (BattleManager.Instance.StopAttack)
                {
                    return;
                }
                if (BattleManager.Instance.IsShopSkillPerforming)
                {
                    return;
                }
                // Cooldown reduction is refused with a message when no summon is on cooldown.
                if (!BattleManager.Instance.SummonLaunchController.IsAnySummonCD)
                {
                    BattleManager.Instance.MsgBarController.ShowMsgBar(MainInfo.GetLang("msg_000024"));

                    return;
                }

                BattleManager.Instance.StartShopBuff(6);

                break;
            // This case has no guard, so it is charged on every purchase.
            case 560008: // 哥布林 ad buff
                BattleManager.Instance.RunGoblinBuff(GoblinReward.AdBuff_ComboMax, 30);
                break;
        }
        // Reached by each case that ends in break and by skill ids the switch does not list. Gold
        // is shown and charged, then five coins fly from the gold icon to the row's glow, whose
        // particle system plays in the animation callback.
        BattleManager.Instance.MoneyController.ShowGold();
        PlayerSave.Instance.UseGold(_cost);
        //金幣飛行特效
        BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, 0.8f, 5, BattleManager.Instance.MoneyController.GoldPicTrans,
            GoldTarget(_idx), () =>
            {
                GoldTarget(_idx).GetComponent<ParticleSystem>().Play();

            });
        //更新介面變動資訊
        SetUpdataVal();
    }

    /// <summary>
    /// Redraws each in-app button for the store state. When connected, the button shows the
    /// product's localised price and the BuyDiamonds sprite numbered i + 1 (Btn_BuyDiamonds_01 for
    /// button 0); otherwise it gets the GoldUseless sprite and the price field is hidden.
    /// </summary>
    private void ConnectCallback(bool _success)
    {
        for (var i = 0; i < ItemLabels.Length; i++)
        {
            var btn = ItemLabels[i].transform.parent;
            var inapVal = btn.Find("Val");
            if (_success)
            {
                var val = IAPManager.Instance.GetProductInfo(i);
                // The price is already a string, so the currency format item has no effect and the
                // store's text is shown as given.
                inapVal.GetComponent<UILabel>().text = string.Format("{0:C}", val.localizedPriceString);
                btn.GetComponent<UISprite>().spriteName = $"Btn_BuyDiamonds_{(i + 1).ToString($"D2")}";
            }
            else
            {
                btn.GetComponent<UISprite>().spriteName = $"Btn_GoldUseless_{(i + 1).ToString($"D2")}";
            }
            inapVal.gameObject.SetActive(_success);
        }
    }
    
    /// <summary>
    /// The caller plays a ParticleSystem on this transform, so each row's glow child needs one.
    /// </summary>
    public Transform GoldTarget(int _idx)
    {
        return SkillItems[_idx].ClickVFX;
    }
}
