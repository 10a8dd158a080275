// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): a rewarded video loads at once and, when shown, plays to the end, rewards and closes.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Debug.Log("Mobile Ads: initialized for " + appId);

        public static void SetiOSAppPauseOnBackground(bool pause)
        {
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        bool loaded;

        /// <summary>Loaded at once; OnAdLoaded comes on the next frame.</summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            loaded = true;
            EngineHost.Post(() => OnAdLoaded?.Invoke(this, EventArgs.Empty));
        }

        public bool IsLoaded() => loaded;

        /// <summary>On the next frame the loaded video starts, rewards and closes; without one nothing happens.</summary>
        public void Show()
        {
            if (!loaded)
            {
                Debug.Log("Mobile Ads: no video loaded");
                return;
            }
            loaded = false;
            EngineHost.Post(() =>
            {
                Debug.Log("Mobile Ads: rewarded video played to the end");
                OnAdStarted?.Invoke(this, EventArgs.Empty);
                OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
