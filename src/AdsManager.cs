using UnityEngine;
using GoogleMobileAds.Api;
using DarkTonic.MasterAudio;
using System;

public class AdsManager : MonoBehaviour
{
    public enum RewardedVideoReward { Gems, OpenAnotherTimedChest, WorkshopTickets, ReviveWorkshop , ReviveCampaign , ReviveDungeon }

    string rewardAdUnitId = "YOUR_REWARDED_AD_UNIT_ID";
    string interstitialAdUnitId= "YOUR_INTERSTITIAL_AD_UNIT_ID";

    private RewardBasedVideoAd rewardBasedVideo;
    InterstitialAd interstitial;

    bool rewardBasedEventHandlersSet;
    bool interstitialEventHandlersSet;

    bool loadingRewardedVideo;
    bool loadingInterstitial;

    public RewardedVideoReward currentRewardedVideoReward;

    bool videoIsOpen;

    float timeShowedAd = -999; 

    public bool adsDisabled;

    int intervalToShowInterstitial = 120;

    static AdsManager instance;

    bool interstitialClosed;
    bool rewardedVideoClosed;
    bool rewardedVideoSuccess;

    int qtyTriesShowInterstitial;

    public static AdsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AdsManager>();
            }

            return instance;
        }
    }

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        #if UNITY_ANDROID
        string appId = "YOUR_ANDROID_ADMOB_APP_ID";
        #elif UNITY_IPHONE
        string appId = "YOUR_IOS_ADMOB_APP_ID";
        #else
        string appId = "unexpected_platform";
        #endif

        // Initialize the Google Mobile Ads SDK.
        MobileAds.Initialize(appId);

        RequestInterstitial();
        Invoke("RequestRewardedVideo" , 1);
    }

    void Awake()
    {
        instance = this;

        rewardBasedVideo = RewardBasedVideoAd.Instance;

        // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
        if (!rewardBasedEventHandlersSet)
        {
            rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
            rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
            rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;

            rewardBasedEventHandlersSet = true;
        }
    }

    public static bool OnBackPressed()
    {
        return instance.videoIsOpen;
    }

    void TimeoutLoadingVideo()
    {
        loadingRewardedVideo = false;
    }

    public void RequestRewardedVideo()
    {
        if(!loadingRewardedVideo)
        {
            Invoke("TimeoutLoadingVideo" , 3);

            loadingRewardedVideo = true;

            AdRequest request = new AdRequest.Builder().Build();

            this.rewardBasedVideo.LoadAd(request, rewardAdUnitId);

        }
    }

    public void TryShowRewardedVideo(RewardedVideoReward rewardType)
    {        
        if(HasRewardedVideo())
        {
            currentRewardedVideoReward = rewardType;

            MasterAudio.MuteEverything();
            rewardBasedVideo.Show();
        }

        else
        {
            RequestRewardedVideo();

            ScreenManager.Instance.screenLoading.TryLoadRewardedAd();
        }
    }

    public void ShowRewardedVideo()
    {
        this.rewardBasedVideo.Show();
    }

    public bool HasRewardedVideo()
    {
        return this.rewardBasedVideo.IsLoaded();
    }

    void TimeoutLoadingInterstitial()
    {
        loadingInterstitial = false;
    }

    public void RequestInterstitial()
    {
        if(adsDisabled || loadingInterstitial)
        {
            return;
        }

        if (interstitial != null)
        {
            interstitial.Destroy();
        }

        Invoke("TimeoutLoadingInterstitial" , 3);

        loadingInterstitial = true;

        interstitial = new InterstitialAd(interstitialAdUnitId);

        // Called when an ad request has successfully loaded.
        interstitial.OnAdLoaded += HandleOnAdLoaded;
        // Called when an ad request failed to load.
        interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        // Called when an ad is shown.
        interstitial.OnAdOpening += HandleOnAdOpened;
        // Called when the ad is closed.
        interstitial.OnAdClosed += HandleOnAdClosed;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        interstitial.LoadAd(request);
    }

    public void ShowInterstitial()
    {
        if(adsDisabled)
        {
            return;
        }

        if(TutorialManager.Instance.activeTutorial != TutorialManager.TutorialName.None && TutorialManager.Instance.activeTutorial <= TutorialManager.TutorialName.EndAccessories)
        {
            return;
        }

        if (HasInterstitial())
        {
            if (IsTimeToShowInterstitial())
            {
                MasterAudio.MuteEverything();
                interstitial.Show();
            }

            qtyTriesShowInterstitial++;
        }

        else
        {
            RequestInterstitial();
        }
    }

    private bool HasInterstitial()
    {
        return this.interstitial.IsLoaded();
    }

    void Update()
    {
        if(rewardedVideoSuccess)
        {
            // Reward de Gemas
            if (currentRewardedVideoReward == RewardedVideoReward.Gems)
            {
                ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(Rewards.qtyGemRewardedVideo , 1);

                ScreenPopup.Instance.ShowPopupOk("Message" , "EarnGemRewardedVideo", Rewards.qtyGemRewardedVideo.ToString());

                MasterAudio.PlaySoundAndForget("ui_reward");

                ShopOffersSystem.Instance.SetGetFreeGems();

                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.FreeGem, AnalyticsManager.CurrencyName.RewardedVideo, 1);
            }

            // Reward de Bau Comum Demorado
            else if (currentRewardedVideoReward == RewardedVideoReward.OpenAnotherTimedChest)
            {
                ScreenManager.Instance.screenTimedChest.OnConfirmOpenAnother();

                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.OpenChest, AnalyticsManager.CurrencyName.RewardedVideo, 1);
            }
            // Reward de Tickets do Balcao
            else if (currentRewardedVideoReward == RewardedVideoReward.WorkshopTickets)
            {
                ScreenManager.Instance.screenBuyWorkshopTicket.OnConfirmAddTicket();

                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.WorkshopTicket, AnalyticsManager.CurrencyName.RewardedVideo, 1);
            }
            // Reward de Revive Loja
            else if (currentRewardedVideoReward == RewardedVideoReward.ReviveWorkshop)
            {
                ScreenManager.Instance.screenReviveWorkshop.OnConfirmRevive(true);

                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.ReviveWorkshop, AnalyticsManager.CurrencyName.RewardedVideo, 1);
            }
            else if (currentRewardedVideoReward == RewardedVideoReward.ReviveCampaign)
            {
                ScreenManager.Instance.screenRevive.OnConfirmRevive();

                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.ReviveCampaign, AnalyticsManager.CurrencyName.RewardedVideo, 1);
            }

            else if (currentRewardedVideoReward == RewardedVideoReward.ReviveDungeon)
            {
                ScreenManager.Instance.screenReviveDungeon.OnConfirmRevive();

                AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Others, AnalyticsManager.SpendCurrencyItemName.ReviveDungeon, AnalyticsManager.CurrencyName.RewardedVideo, 1);
            }

            rewardedVideoSuccess = false;
        }        

        if(rewardedVideoClosed)
        {
            MasterAudio.UnmuteEverything();

            timeShowedAd = Time.time;
            rewardedVideoClosed = false;
            RequestRewardedVideo();
        }           

        if(interstitialClosed)
        {
            MasterAudio.UnmuteEverything();

            timeShowedAd = Time.time;
            interstitialClosed = false;
            RequestInterstitial();
        }
    }

    void HandleRewardBasedVideoOpened(object sender, System.EventArgs args)
    {
        videoIsOpen = true;
    }

    void HandleRewardBasedVideoClosed(object sender, System.EventArgs args)
    {
        videoIsOpen = false;

        rewardedVideoClosed = true;
    }

    void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        videoIsOpen = false;

        rewardedVideoClosed = true;
        rewardedVideoSuccess = true;
    }

    void HandleRewardBasedVideoLoaded(object sender, System.EventArgs args)
    {
        loadingRewardedVideo = false;
    }

    void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {        
        loadingRewardedVideo = false;

        Invoke("RequestRewardedVideo" , 6);
    }

    void HandleOnAdOpened(object sender, System.EventArgs args)
    {        
    }

    void HandleOnAdClosed(object sender, EventArgs args)
    {
        interstitialClosed = true;
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {        
        loadingInterstitial = false;
    }

    void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {                
        loadingInterstitial = false;

        Invoke("RequestInterstitial" , 6);
    }

    public bool IsTimeToShowInterstitial()
    {
        return Time.time > timeShowedAd + intervalToShowInterstitial && qtyTriesShowInterstitial%2==0;
    }
    
}
