/*
 * Wraps Unity IAP for four consumable gold packs and one non-consumable present, and acts as the
 * store listener that receives initialization and purchase results. Start builds the five-slot
 * callback table and calls Init. ConnectStoreCheck can try again later by checking the network
 * first and then calling Init, while listeners registered through AddConnectionCallback hear
 * whether the store came up. Buy checks the network and store readiness, stores the caller's
 * callback under the product index and starts the purchase; ProcessPurchase later fires that
 * callback and, for gold, confirms the purchase half a second later. The controller and extension
 * provider are static, so every instance shares one store connection.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;

public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static IAPManager Instance;
    /// <summary>
    /// Raised when the present is delivered outside the battle scene; after Awake nothing here
    /// clears it, so whoever reads the flag must reset it.
    /// </summary>
    public bool HasRestoreEvent;

    /// <summary>
    /// Static and filled only by OnInitialized; IsInitialized treats both being set as the ready
    /// state.
    /// </summary>
    private static IStoreController MStoreController;
    private static IExtensionProvider MExtentionProvider;

    /// <summary>
    /// GetProductID maps the gold products to indices 0 to 3 and the present to 4; the same index
    /// selects the slot in BuyEventCallback.
    /// </summary>
    public const string Buy300Gold = "com.valvatec.clickchronicles.300gold";
    public const string Buy945Gold = "com.valvatec.clickchronicles.945gold";
    public const string Buy1650Gold = "com.valvatec.clickchronicles.1650gold";
    public const string Buy3600Gold = "com.valvatec.clickchronicles.3600gold";

    public const string BuyPresent01 = "com.valvatec.clickchronicles.present01";

    /// <summary>
    /// One callback per product index 0 to 4, created in Start; each Buy of a product overwrites
    /// its slot, and nothing here clears it.
    /// </summary>
    private Action[] BuyEventCallback;

    void Awake()
    {
        Instance = this;
        HasRestoreEvent = false;
        this.WaitReceive = false;
    }

    void Start()
    {
        // Must exist before Buy stores a callback or ProcessPurchase reads one.
        this.BuyEventCallback = new Action[5];
        this.Init();
    }

    /// <summary>
    /// Blocks overlapping Buy calls; set when a purchase starts, and cleared after three seconds by
    /// DeleyCheck or at once when the product is unavailable.
    /// </summary>
    private bool WaitReceive;
    /// <summary>
    /// Keeps ConnectStoreCheck from starting a second connection attempt; cleared by either
    /// initialization result or by a failed network check.
    /// </summary>
    private bool isIniting = false;

    #region

    public void Init()
    {
        // Returns early once connected, so repeated calls do not initialize the store a second
        // time.
        if (this.IsInitialized == true) { return; }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(Buy300Gold, ProductType.Consumable);
        builder.AddProduct(Buy945Gold, ProductType.Consumable);
        builder.AddProduct(Buy1650Gold, ProductType.Consumable);
        builder.AddProduct(Buy3600Gold, ProductType.Consumable);

        builder.AddProduct(BuyPresent01, ProductType.NonConsumable);

        // Asynchronous: the result arrives later through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized
    {
        get { return MStoreController != null && MExtentionProvider != null; }
    }

    #endregion

    public void Buy(int _id, Action _callback)
    {
        // The first lambda runs when the network check succeeds, the second when it fails.
        MainManager.Instance.CheckIntenetConnection(() =>
        {
            #region

            if (this.IsInitialized == false)
            {
                Debug.Log("::IAPManager:: --> 'Buy product' failed due to the following issue: Not initialized.");
                MainManager.Instance.KFPop("::IAPManager:: --> 'Buy product' failed due to the following issue: Not initialized.", () => { return; });
                return;
            }

            // A second tap within three seconds of starting a purchase is dropped without any
            // message.
            if (this.WaitReceive == true) { return; }

            this.WaitReceive = true;

            // _id must be 0 to 4; the same index later picks the callback slot.
            Product _product = MStoreController.products.WithID(this.GetProductID(_id));
            if (_product == null || _product.availableToPurchase == false)
            {
                this.WaitReceive = false;

                MainManager.Instance.KFPop("::IAPManager:: --> 'Buy product' failed due to the following issue: Not purchasing product, either is not found or is not available for purchase.", () => { return; });

                Debug.Log("::IAPManager:: --> 'Buy product' failed due to the following issue: Not purchasing product, either is not found or is not available for purchase.");
                return;
            }
            #endregion
            
            // Started before the purchase so the block lifts after three seconds whatever the
            // store answers; OnPurchaseFailed does not clear WaitReceive.
            this.StartCoroutine(this.DeleyCheck());

            this.BuyEventCallback[_id] = _callback;
            MStoreController.InitiatePurchase(_product);  // 실제로 상품을 구매하는 기능

            Debug.Log(string.Format("::IAPManager:: --> 'Purchasing product' asychronously: '{0}'", _product.definition.id)); 
        } , () =>
        {
            MainManager.Instance.KFPop(MainInfo.GetLang("msg_000018") + "IAPCNTFAIL1x01", () => { return; });
        });
    }

    public string GetProductID(int _idx)
    {
        if (this.IsInitialized == false)
        {
            Debug.Log("::IAPManager:: --> 'GetProductID' failed due to the following issue: Not initialized.");
            return null;
        }
       
        string _product = string.Empty;
        // An index outside 0 to 4 matches no case and leaves the empty string.
        switch (_idx)
        { 
            case 0:
                _product = Buy300Gold;
                break;

            case 1:
                _product = Buy945Gold;
                break;

            case 2:
                _product = Buy1650Gold;
                break;

            case 3:
                _product = Buy3600Gold;
                break;

            case 4:
                _product = BuyPresent01;
                break;
        }

        return _product;
    }

    /// <summary>
    /// Returns null both before initialization and for an index outside 0 to 4, since GetProductID
    /// then gives null or an empty string.
    /// </summary>
    public ProductMetadata GetProductInfo(int _idx)
    {
        string id = this.GetProductID(_idx);

        if (string.IsNullOrEmpty(id) == true)
        {
            Debug.Log("::IAPManager:: --> 'GetProductInfo' failed due to the following issue: Not initialized.");
            return null;
        }
        
        return MStoreController.products.WithID(id).metadata;
    }


    /// <summary>
    /// Called by the purchasing system once the store is ready; storing both objects is what makes
    /// IsInitialized true.
    /// </summary>
    public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
    {
        MStoreController = _controller;
        MExtentionProvider = _extensions;

        this.isIniting = false;

        Debug.Log("::IAPManager:: --> 'OnInitialized': Pass");

        if (StoreConnectionCallback != null)
        { StoreConnectionCallback(true); }
    }

    public void OnInitializeFailed(InitializationFailureReason _error)
    {
        this.isIniting = false;
        Debug.Log(string.Format("::IAPManager:: --> 'OnInitialized' failed due to the following issue: {0}", _error));

        if (StoreConnectionCallback != null)
        { StoreConnectionCallback(false); }
    }
    
    public void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason)
    {
        MainManager.Instance.KFPop(string.Format("::IAPManager:: --> 'OnPurchased' failed!! Product: '{0}', Issue: {1}", _product.definition.storeSpecificId, _reason), () => { return; });
        Debug.Log(string.Format("::IAPManager:: --> 'OnPurchased' failed!! Product: '{0}', Issue: {1}", _product.definition.storeSpecificId, _reason));
    }

    /// <summary>
    /// Gold packs fire the stored callback and return Pending, which leaves the transaction open
    /// until DeleyPurchase confirms it; the present and unknown products return Complete at once.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _args)
    {
        switch(_args.purchasedProduct.definition.id)

        #region
        {
            case Buy300Gold:
                Debug.Log(string.Format("::IAPManager:: --> 'ProcessPurchase' success! Product: '{0}'", Buy300Gold));

                // Null when no Buy for this product ran in this session; the callback is then
                // skipped, but the purchase is still confirmed.
                if (this.BuyEventCallback[0] != null)
                { this.BuyEventCallback[0](); }

                this.StartCoroutine(this.DeleyPurchase(_args.purchasedProduct));
                AnalyticsManager.instance.SendEvent(E_AnalyticsType.BuyGold, new Dictionary<string, object> { { "Buy Gold", _args.purchasedProduct.metadata.localizedTitle } });
                AnalyticsManager.instance.SendTransationInfo(E_AnalyticsType.BuyGold, _args.purchasedProduct);
                return PurchaseProcessingResult.Pending;

            case Buy945Gold:
                Debug.Log(string.Format("::IAPManager:: --> 'ProcessPurchase' success! Product: '{0}'", Buy945Gold));

                if (this.BuyEventCallback[1] != null)
                { this.BuyEventCallback[1](); }

                this.StartCoroutine(this.DeleyPurchase(_args.purchasedProduct));
                AnalyticsManager.instance.SendEvent(E_AnalyticsType.BuyGold, new Dictionary<string, object> { { "Buy Gold", _args.purchasedProduct.metadata.localizedTitle } });
                AnalyticsManager.instance.SendTransationInfo(E_AnalyticsType.BuyGold, _args.purchasedProduct);
                return PurchaseProcessingResult.Pending;

            case Buy1650Gold:
                Debug.Log(string.Format("::IAPManager:: --> 'ProcessPurchase' success! Product: '{0}'", Buy1650Gold));

                if (this.BuyEventCallback[2] != null)
                { this.BuyEventCallback[2](); }

                this.StartCoroutine(this.DeleyPurchase(_args.purchasedProduct));
                AnalyticsManager.instance.SendEvent(E_AnalyticsType.BuyGold, new Dictionary<string, object> { { "Buy Gold", _args.purchasedProduct.metadata.localizedTitle } });
                AnalyticsManager.instance.SendTransationInfo(E_AnalyticsType.BuyGold, _args.purchasedProduct);
                return PurchaseProcessingResult.Pending;

            case Buy3600Gold:
                Debug.Log(string.Format("::IAPManager:: --> 'ProcessPurchase' success! Product: '{0}'", Buy3600Gold));

                if (this.BuyEventCallback[3] != null)
                { this.BuyEventCallback[3](); }

                this.StartCoroutine(this.DeleyPurchase(_args.purchasedProduct));
                AnalyticsManager.instance.SendEvent(E_AnalyticsType.BuyGold, new Dictionary<string, object> { { "Buy Gold", _args.purchasedProduct.metadata.localizedTitle } });
                AnalyticsManager.instance.SendTransationInfo(E_AnalyticsType.BuyGold, _args.purchasedProduct);
                return PurchaseProcessingResult.Pending;

            case BuyPresent01:
                // The present is applied immediately only in the battle scene; elsewhere the flag
                // records it for later handling.
                if (MainManager.Instance.Scene == E_Scene.Battle)
                {
                    Msg_Present.ConfirmPerchase();

                    Debug.Log(string.Format("::IAPManager:: --> 'ProcessPurchase' success! Product: '{0}'", BuyPresent01));
                    AnalyticsManager.instance.SendEvent(E_AnalyticsType.BuyGold, new Dictionary<string, object> { { "Buy Gold", _args.purchasedProduct.metadata.localizedTitle } });
                    AnalyticsManager.instance.SendTransationInfo(E_AnalyticsType.BuyGold, _args.purchasedProduct);
                }
                else
                { 
                    Debug.Log(string.Format("::IAPManager:: --> HasRestoreEvent"));

                    this.HasRestoreEvent = true;
                }

                // Complete in both branches, so the store treats the present as delivered even
                // when only the flag was set.
                return PurchaseProcessingResult.Complete;

            default:
                MainManager.Instance.KFPop(string.Format("::IAPManager:: --> 'ProcessPurchase' failed due to the unrecognized product: '{0}'", _args.purchasedProduct.definition.id), () => { return; });
                Debug.Log(string.Format("::IAPManager:: --> 'ProcessPurchase' failed due to the unrecognized product: '{0}'", _args.purchasedProduct.definition.id));

                // Completed rather than left pending, so the store closes the transaction.
                return PurchaseProcessingResult.Complete;
        }
    }
            #endregion

    #region

    private IEnumerator DeleyCheck()
    {
        yield return new WaitForSeconds(3f);
        this.WaitReceive = false;
    }

    /// <summary>
    /// Confirms a pending gold purchase after half a second, closing the transaction that
    /// ProcessPurchase left open.
    /// </summary>
    private IEnumerator DeleyPurchase(Product _p)
    {
        yield return new WaitForSeconds(0.5f);
        MStoreController.ConfirmPendingPurchase(_p);
    }

    #endregion

    /// <summary>
    /// Invoked with true or false by each initialization result and by a failed network check in
    /// ConnectStore.
    /// </summary>
    public Action<bool> StoreConnectionCallback;

    public void AddConnectionCallback(Action<bool> _cob)
    {
        this.StoreConnectionCallback += _cob;
        // Calls the new listener right away with the current state, so a listener added after the
        // store is ready still hears true.
        _cob(this.IsInitialized);
    }

    public void ConnectStoreCheck()
    {
        if (this.isIniting == false)
        {
            this.StartCoroutine(this.ConnectStore());
        }
    }
    
    /// <summary>
    /// Polls every 0.2 seconds until the network check reports back, then either initializes the
    /// store or reports failure.
    /// </summary>
    private IEnumerator ConnectStore()
    {
        this.isIniting = true;
        WaitForSeconds _wt = new WaitForSeconds(0.2f);

        bool _checking = true;
        bool _sucess = false;
        MainManager.Instance.CheckIntenetConnection(() =>
        {
            _checking = false;
            _sucess = true;
        } , () =>
        {
            _checking = false;
            _sucess = false;
        });

        while (_checking)
        { yield return _wt; }

        // On success isIniting stays set until OnInitialized or OnInitializeFailed clears it.
        if (_sucess)
        { this.Init(); }
        else 
        {
            this.isIniting = false;
            
            if (StoreConnectionCallback != null)
            { StoreConnectionCallback(false); }
        }
    }
}
