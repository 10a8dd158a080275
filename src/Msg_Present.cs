/*
 * Shows a one-off paid offer tied to store product 4, fading it in and out over a blurred screen.
 * Start registers a store connection callback and runs an init coroutine that waits for the UI
 * manager, wires the buy button and hides the form. Each time the form appears, SetLang re-runs
 * the connection callback, so the price label and button sprite match the store's current state. A
 * purchase goes through IAPManager.Buy, and its completion calls the static ConfirmPerchase, which
 * grants the rewards, sets the saved flags and closes the form.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.Purchasing;

public class Msg_Present : BaseForm
{
    [SerializeField] private TweenAlpha TweenA;
    [SerializeField] private UILabel[] description;
    [SerializeField] private GameObject buyButton;
    [SerializeField] private UILabel priceLbl;

    private static System.Action crr;
    private static System.Action crs;

    private void Start()
    {
        // Registered first so that a store connection finishing later, for example after
        // BuyPresent asks for a reconnect, refreshes the price label and button sprite.
        IAPManager.Instance.AddConnectionCallback(ConnectCallback);
        Timing.RunCoroutine(Init());


    }

    /// <summary>
    /// Polls every 0.2 s until UIManager exists and reports IsInit, and only then wires the buy
    /// button and hides the form, so the object must start active for Start to run.
    /// </summary>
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
        IsInit = true;
        buyButton.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => BuyPresent()));
        this.gameObject.SetActive(false);
    }


    public override void Appear()
    {
        // IsShow acts as a busy flag for the whole fade, so a call made while a fade is still
        // running is ignored rather than queued.
        if (IsShow) return;
        Timing.RunCoroutine(CheckToAppear());
    }

    private IEnumerator<float> CheckToAppear()
    {
        IsShow = true;

        this.gameObject.SetActive(true);
        SetLang();

        TweenA.PlayForward();
        UIManager.Instance.ScreenBlurEffect.SetActive(true);

        // Polls until the tween component stops being active and enabled, which marks the end of
        // the fade; only then may another Appear or DisAppear start.
        while (TweenA.isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }

        IsShow = false;
    }

    public override void DisAppear()
    {
        if (IsShow) return;
        Timing.RunCoroutine(CheckToDisAppear());
    }

    private IEnumerator<float> CheckToDisAppear()
    {
        IsShow = true;

        UIManager.Instance.ScreenBlurEffect.SetActive(false);
        TweenA.PlayReverse();

        while (TweenA.isActiveAndEnabled)
        {
            yield return Timing.WaitForSeconds(0.02f);
        }
        this.gameObject.SetActive(false);

        IsShow = false;
    }

	public override void SetLang()
	{
        // Passes the current initialization state so the offer reflects the store every time it is
        // shown, not only when the connection event fires.
        ConnectCallback(IAPManager.Instance.IsInitialized);
        description[0].text = MainInfo.GetLang("msg_000039");
        description[1].text = MainInfo.GetLang("msg_000040");
        description[2].text = MainInfo.GetLang("msg_000055");
        description[3].text = MainInfo.GetLang("common_001002");
        description[4].text = MainInfo.GetLang("msg_000041");
    }

    private void ConnectCallback(bool _success)
    {
        // On success the localized price of product 4 is shown and the button gets the supported
        // sprite; on failure the price is hidden and the not-supported sprite is used.
        if (_success)
        {
            ProductMetadata product = IAPManager.Instance.GetProductInfo(4);
            priceLbl.gameObject.SetActive(true);
            priceLbl.text = string.Format("{0:C}", product.localizedPriceString);
            buyButton.GetComponent<UISprite>().spriteName = "Btn_Support";
        }
        else
        {
            priceLbl.gameObject.SetActive(false);
            buyButton.GetComponent<UISprite>().spriteName = "Btn_NotSupport";

        }
    }

    public void BuyPresent()
    {

        if (IAPManager.Instance.IsInitialized)
        {
            IAPManager.Instance.Buy(4, () => { ConfirmPerchase(); });
        }
        else
        {
            // The store is not ready, so instead of buying, the label shows a loading text and a
            // reconnect is requested; the registered connection callback replaces the text once
            // the store answers.
            priceLbl.gameObject.SetActive(true);
            priceLbl.text = string.Format("Loading...");
            IAPManager.Instance.ConnectStoreCheck();
        }
    }

    public static void ConfirmPerchase()
    {
        // If either saved flag is already set, the buyer only gets skin 1 unlocked on every
        // partner, and both flags are forced true; the method then returns with no gold and
        // without closing the form.
        if (PlayerSave.Instance.Info.GetPresent || PlayerSave.Instance.Info.AvoidAd)
        {
            PlayerSave.Instance.Info.GetPresent = PlayerSave.Instance.Info.AvoidAd = true;

            for (int j = 0; j < PlayerSave.Instance.Info.partnerInfo.Count; j++)
            {
                if (!PlayerSave.Instance.Info.partnerInfo[j].skinUnlock[1])
                    PlayerSave.Instance.Info.partnerInfo[j].skinUnlock[1] = true;
            }
            return;
        }
        else
        {
            for (int i = 0; i < PlayerSave.Instance.Info.partnerInfo.Count; i++)
            {
                // A partner whose skin 1 is already unlocked is paid in gold instead, and each
                // callback of that animation adds 300 / 10 = 30 gold.
                if (!PlayerSave.Instance.Info.partnerInfo[i].skinUnlock[1])
                    PlayerSave.Instance.Info.partnerInfo[i].skinUnlock[1] = true;
                else
                {
                    int _golds = 300;


                    BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, .8f, 10, BattleManager.Instance.ExpCrystalController.EnemyCreateRoot, BattleManager.Instance.MoneyController.GoldPicTrans, () => {
                        PlayerSave.Instance.AddGold(_golds / 10);
                    });
                }
            }


            // This separate animation runs once per purchase, whatever the partners' skins, and
            // each of its callbacks adds 100 gold.
            BattleManager.Instance.StartCurveAnim(BattleManager.Instance.MoneyController.GoldPicTrans.gameObject, .8f, 40, BattleManager.Instance.MoneyController.transform, BattleManager.Instance.MoneyController.GoldPicTrans, () => {
                PlayerSave.Instance.AddGold(100);
            });

            // Both flags are set after the rewards, so a later call takes the first branch and
            // grants no more gold.
            PlayerSave.Instance.Info.AvoidAd = PlayerSave.Instance.Info.GetPresent = true;
        }

        UIManager.Instance.CloseForm();
    }
}
