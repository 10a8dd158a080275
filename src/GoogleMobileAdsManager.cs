using UnityEngine;
using System;
using GoogleMobileAds.Api;
/// <summary>
/// 管理广告控制器
/// </summary>
public class GoogleMobileAdsManager : MonoBehaviour
{
	private static GoogleMobileAdsManager Instance;
    private bool IsMobileAdsPlatform;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }

        string appId = string.Empty;
#if UNITY_ANDROID
		appId = "YOUR_ADMOB_APP_ID";
#elif UNITY_IPHONE
		appId = "";
#else
		appId = "unexpected_platform";
#endif
        IsMobileAdsPlatform = !string.IsNullOrEmpty(appId);
    //如果是Android或iOS设备那么进行_AdManager的初始化工作
    if (IsMobileAdsPlatform && adManager == null)
        {
            adManager = new AdManager();
        }
    }

    private void Start()
    {
        PreLoadAd();
    }


    private enum AdStatus
    {
        Loading, LoadFail, Close
    }

    private AdStatus status;

    static AdManager adManager;

    private Action<string> FailLoadAds;

    private Action<bool> AdsCompleteEvent;

    private void Update()
    {
        switch (status)
        {
            case AdStatus.LoadFail:
                {
                    if (FailLoadAds != null)
                        FailLoadAds(null);/*Target is Disconnect*/
                    PreLoadAd();
                    break;
                }
            case AdStatus.Close:
                {
                    if (AdsCompleteEvent != null)
                        AdsCompleteEvent(adManager.IsCompelete);
                    PreLoadAd();
                    break;
                }
        }
    }

    /// <summary>
    /// 调用广告器(成功回调,失败回调)
    /// </summary>
    public static void ShowAd(Action<bool> Complete_method = null, Action<string> Failed_method = null)
    {
        if (!Instance)
        {
            if (Failed_method != null)
                Failed_method("Ads Manager Instance Doesn't Set.");
            return;
        }
        if (!Instance.IsMobileAdsPlatform)
        {
			if (Failed_method != null)
				Failed_method("It Is Not Android Or iOS Platform.");
			return;
		}
        Instance.AdsCompleteEvent = Complete_method;
        Instance.FailLoadAds = Failed_method;
        Instance.ShowRewardbasedAd();
    }
    /// <summary>
    /// 展示激励广告
    /// </summary>
	private void ShowRewardbasedAd()
    {
        status = AdStatus.Loading;
        enabled = true;
        adManager.Show();
    }

    /// <summary>
    /// 预加载广告
    /// </summary>
    private void PreLoadAd()
    {
        adManager.PreLoadAd();
        status = AdStatus.Loading;
        enabled = false;
    }

    //广告管理器内部类
    private sealed class AdManager
	{
		public RewardBasedVideoAd rewardBasedVideo;
		public bool IsCompelete;

		public bool IsPreLoad;
        public bool PreLoadSuccessful;//指示预加载是否成功

        public AdManager()
		{
			string appId = string.Empty;
#if UNITY_ANDROID
			appId = "YOUR_ADMOB_APP_ID";
#elif UNITY_IPHONE
			appId = "";
#else
			appId = "unexpected_platform";
#endif
			MobileAds.SetiOSAppPauseOnBackground(true);
			MobileAds.Initialize(appId);

			// Get singleton reward based video ad reference.
			this.rewardBasedVideo = RewardBasedVideoAd.Instance;

            //事件绑定
            rewardBasedVideo.OnAdStarted += HandleAdStarted;
            rewardBasedVideo.OnAdRewarded += HandleAdRewarded;
            rewardBasedVideo.OnAdLoaded += HandleAdLoaded;
            rewardBasedVideo.OnAdFailedToLoad += HandleAdFailedToLoad;
            rewardBasedVideo.OnAdClosed += HandleAdClosed;

        }

        //开始处理事件
        void HandleAdStarted(object _ob, EventArgs _e)
        {
            IsCompelete = false;
        }

        //広告完成事件
        void HandleAdRewarded(object _ob, Reward _e)
        {
            IsCompelete = true;
        }

        //开始处理事件
        void HandleAdLoaded(object _ob, EventArgs _e)
        {
            //预加载会加载但是不能立刻显示，所以当预加载状态开启后要记录预加载成功的结果
            if (IsPreLoad)
            {
                PreLoadSuccessful = true;
            }
            else
            {
                this.rewardBasedVideo.Show();
            }

        }

        //开始处理事件
        void HandleAdFailedToLoad(object _ob, EventArgs _e)
        {
            if (IsPreLoad)
            {
                IsPreLoad = PreLoadSuccessful = false;
            }
            else
            {
                Instance.status = AdStatus.LoadFail;
            }

        }

        //开始处理事件
        void HandleAdClosed(object _ob, EventArgs _e)
        {
            Instance.status = AdStatus.Close;
        }

        //开始处理事件
        void HandleAdLeftApplication(object _ob, EventArgs _e)
        {
            IsCompelete = false;
        }

        /// <summary>
        /// 开始展示广告ID
        /// </summary>
        public void Show()
        {
            if (IsPreLoad && PreLoadSuccessful)
            {
                IsPreLoad = false;
                this.rewardBasedVideo.Show();
            }
            else
            {
                string adUnitId = string.Empty;
#if UNITY_ANDROID
                adUnitId = "YOUR_REWARDED_AD_UNIT_ID";
#elif UNITY_IPHONE
				adUnitId = "";
#else
				adUnitId = "unexpected_platform";
#endif
                IsPreLoad = false;
                this.rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), adUnitId);
            }
        }
        /// <summary>
        /// 预加载(不展示)
        /// </summary>
        public void PreLoadAd()
        {
            if (IsPreLoad)
                return;
            string adUnitId = string.Empty;
            #if UNITY_ANDROID
            adUnitId = "YOUR_REWARDED_AD_UNIT_ID";
            #elif UNITY_IPHONE
			adUnitId = "";
            #else
            adUnitId = "unexpected_platform";
            #endif
            IsPreLoad = true;
            this.rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), adUnitId);
        }
        /// <summary>
        /// 返回视频状态
        /// </summary>
        public bool Loaded()
		{
            return (!IsPreLoad || !PreLoadSuccessful) ? this.rewardBasedVideo.IsLoaded() : true;
		}
	}
}
