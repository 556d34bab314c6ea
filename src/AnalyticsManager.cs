using UnityEngine;
using Firebase;
using Firebase.Analytics;
using System.Collections.Generic;

public class AnalyticsManager : MonoBehaviour 
{
    static bool canUseFirebaseAnalytics;	
    static bool logEnabled = false;
    public static bool blockLogAnalytics;

    public enum CurrencyName { Gems, Coins, RewardedVideo }
    public enum SpendCurrencyCategory { Clothes, Decoration, Characters, Accessories , Others }
    public enum SpendCurrencyItemName { WorkshopTicket, FullWorkshopTicket, OpenChest, FreeGem, OneEnergy, FullEnergy, ReviveCampaign , ReviveWorkshop , Skip , Coins , ReviveDungeon , OneAccessorySlot , TwoAccessorySlot , HouseUpgrade }

	static AnalyticsManager instance;

    public static AnalyticsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AnalyticsManager>();
            }

            return instance;
        }
    }

    void Awake()
    {
        instance = this;

        Invoke("DelayInitializeFirebase" , 1);        
    }

	void DelayInitializeFirebase()
	{
		#if UNITY_EDITOR || UNITY_EDITOR_OSX
		return;
		#endif

        if(SaveManager.Instance.AnalyticsBlocked || SaveManager.Instance.Gems >= 9999 || SaveManager.Instance.Coins >= 999999)
        {
            BlockAnalytics();
            return;
        }

        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            var dependencyStatus = task.Result;

            if (dependencyStatus == DependencyStatus.Available)
            {
                print("Can use firebase");

                canUseFirebaseAnalytics = true;

                FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
            }

            else
            {
                canUseFirebaseAnalytics = false;

                Debug.Log(string.Format(
                    "Could not resolve all Firebase dependencies: {0}",
                    dependencyStatus));
            }
        });
    }

    public static void BlockAnalytics()
    {
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(false);
        SaveManager.Instance.AnalyticsBlocked = true;
        blockLogAnalytics = true;

        print("Block Analytics");
    }

    public static void LogEventFirebase(string eventName)
	{        
        if(blockLogAnalytics)
        {
            return;
        }

        if(canUseFirebaseAnalytics)
		{

            if (logEnabled)
                Debug.Log("Log event firebase: " + eventName);

			FirebaseAnalytics.LogEvent(eventName);
		}
		
	}

    public static void LogEventFirebase(string eventName, params Parameter[] parameters)
    {
        if(blockLogAnalytics)
        {
            return;
        }

        if (canUseFirebaseAnalytics)
        {
            if (logEnabled)
                Debug.Log("Log event firebase: " + eventName);

            FirebaseAnalytics.LogEvent(eventName, parameters);
        }

    }

    // UNITY ANALYTICS

    public static void LogEventUnity(string eventName)
    {       
        if(blockLogAnalytics)
        {
            return;
        }

        if (logEnabled)
            Debug.Log("Log event unity: " + eventName);

        UnityEngine.Analytics.Analytics.CustomEvent(eventName);
    }

    public static void LogEventUnity(string eventName, Dictionary<string, object> parameters)
    {        
        if(blockLogAnalytics)
        {
            return;
        }

        if (logEnabled)
            Debug.Log("Log event unity: " + eventName);

        UnityEngine.Analytics.Analytics.CustomEvent(eventName, parameters);
    }

    public static void LogSpendVirtualCurrency(SpendCurrencyCategory category , SpendCurrencyItemName itemName , CurrencyName currencyName , int value)
    {        
        if(blockLogAnalytics)
        {
            return;
        }

        LogSpendVirtualCurrency(category , itemName.ToString() , currencyName , value);
    }

    public static void LogSpendVirtualCurrency(SpendCurrencyCategory category, string itemName, CurrencyName currencyName, int value)
    {        
        if(blockLogAnalytics)
        {
            return;
        }

        // Firebase
        LogEventFirebase(FirebaseAnalytics.EventSpendVirtualCurrency , new Parameter[]
            {
            new Parameter(FirebaseAnalytics.ParameterItemCategory , category.ToString()),
            new Parameter(FirebaseAnalytics.ParameterItemName , itemName.ToString()),
            new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName , currencyName.ToString()),
            new Parameter(FirebaseAnalytics.ParameterValue , (long)value)
            }
        );

        // Unity
        LogEventUnity("spend_virtual_currency", new Dictionary<string, object> {
            { "item_category" , category.ToString()},
            { "item_name" , itemName.ToString()},
            { "virtual_currency_name" , currencyName.ToString()},
            { "value" , value},

        });
    }

    public static void LogScreen(string screenName)
    {        
        if(blockLogAnalytics)
        {
            return;
        }

        screenName = screenName.Substring(0 , screenName.IndexOf('(') - 1);

        if (logEnabled)
            print("Log screen: " + screenName);		

        UnityEngine.Analytics.AnalyticsEvent.ScreenVisit(screenName);

        if(canUseFirebaseAnalytics)
        {
            FirebaseAnalytics.SetCurrentScreen(screenName, "GAME_UI");
        }
		
	}
}
