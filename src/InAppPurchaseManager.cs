/*
 * Drives in-app purchases through the native billing plugin: it loads the store's product list,
 * buys or restores items, and turns finished transactions into in-game rewards, popups, saved
 * flags and analytics. A purchase or restore called before the product list arrives is parked in
 * one pending slot. A product request with a loading popup is then started, and the product
 * callback replays the parked action once prices are in. Billing events are handled only while the
 * component is enabled, because OnEnable and OnDisable add and remove the three handlers.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;
using UnityEngine.Analytics;
using VoxelBusters.NativePlugins;

public class InAppPurchaseManager : MonoBehaviour
{
    /// <summary>
    /// Gem amounts paid out per gem pack: index i is granted for gempack(i+1) in
    /// OnDidFinishTransaction, e.g. gempack3 gives gemPacks[2] = 480 gems, and the same number is
    /// shown in the success popup.
    /// </summary>
    public static int[] gemPacks = { 30, 200, 480, 1200, 3750, 9000 };
    public static int[] coinPacks = { 500, 5000, 50000 };

    /// <summary>
    /// Set once a product list arrives without error; until then BuyItem and RestorePurchases defer
    /// themselves through productIdToBuyAfterRetrieveProducts.
    /// </summary>
    private bool billingProductsRetrieved;
    private bool fetchingBillingProducts;

    /// <summary>
    /// Holds one pending product suffix, or the marker "restore", to run after the product list
    /// arrives; a newer deferred call overwrites an older one.
    /// </summary>
    private string productIdToBuyAfterRetrieveProducts;

    private static InAppPurchaseManager instance;
    /// <summary>
    /// Returns the instance set in Awake, or searches the scene if Awake has not run yet or the
    /// stored object was destroyed.
    /// </summary>
    public static InAppPurchaseManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<InAppPurchaseManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Deactivating the object also runs OnDisable, which unsubscribes the billing handlers, so
    /// results that arrive while it is disabled are not processed here.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        this.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Remembers whether the current product request was started with a loading popup, so the
    /// callback knows whether to show a failure popup or run a deferred action.
    /// </summary>
    private bool showLoadingRequestingBillingProducts = false;
    /// <summary>
    /// Prepended to the short ids passed to BuyItem to form the store identifier; the transaction
    /// handlers match full identifiers that carry this same prefix.
    /// </summary>
    private string productIdentifiedPrefix = "com.fennotix.hoppiatale.";

    /// <summary>
    /// Starts a request only when no list has been retrieved and no request is marked in flight;
    /// otherwise the call does nothing, not even show the loading popup. The products asked for
    /// come from the plugin's billing settings.
    /// </summary>
    public void RequestBillingProducts(bool showLoading = false)
    {
        if (!billingProductsRetrieved && !fetchingBillingProducts)
        {
            showLoadingRequestingBillingProducts = showLoading;
            if (showLoading)
            {
                ScreenPopup.Instance.ShowPopupLoading("Message", "RetrievingStoreInfo");
            }
            NPBinding.Billing.RequestForBillingProducts(NPSettings.Billing.Products);
        }
    }
    void OnEnable()
    {
        Billing.DidFinishRequestForBillingProductsEvent += OnDidFinishProductsRequest;
        Billing.DidFinishProductPurchaseEvent += OnDidFinishTransaction;
        Billing.DidFinishRestoringPurchasesEvent += OnDidFinishRestoringPurchases;
    }
    void OnDisable()
    {
        Billing.DidFinishRequestForBillingProductsEvent -= OnDidFinishProductsRequest;
        Billing.DidFinishProductPurchaseEvent -= OnDidFinishTransaction;
        Billing.DidFinishRestoringPurchasesEvent -= OnDidFinishRestoringPurchases;
    }

    /// <summary>
    /// A non-null error leaves billingProductsRetrieved false, so the next BuyItem or
    /// RestorePurchases asks again; the failure popup appears only when the request showed a
    /// loading popup.
    /// </summary>
    private void OnDidFinishProductsRequest(BillingProduct[] _regProductsList, string _error)
    {
        if (_error != null)
        {
            if (showLoadingRequestingBillingProducts)
            {
                ScreenPopup.Instance.ShowPopupOk("Message", "FailToRetrieveStoreInfo");
            }
        }
        else
        {
            billingProductsRetrieved = true;
            // Prices go to the shop screen and the workshop unlock screen; if the workshop product
            // is missing from the list, that screen gets an empty price string.
            ScreenManager.Instance.screenShop.SetInAppPurchasePrices(_regProductsList);
            BillingProduct billingProductWorkshop = Array.Find(_regProductsList, x => x.ProductIdentifier == productIdentifiedPrefix + "workshop");
            ScreenManager.Instance.screenUnlockWorkshop.SetInAppPurchasePrice(billingProductWorkshop != null ? billingProductWorkshop.LocalizedPrice : string.Empty);
            // The deferred action is replayed only for requests started with a loading popup,
            // which is how BuyItem and RestorePurchases start theirs. billingProductsRetrieved is
            // already true at this point, so the replayed call goes straight to the store instead
            // of deferring again.
            if (showLoadingRequestingBillingProducts)
            {
                ScreenPopup.Instance.Hide();
                if (productIdToBuyAfterRetrieveProducts != string.Empty)
                {
                    if (productIdToBuyAfterRetrieveProducts == "restore")
                    {
                        RestorePurchases();
                    }
                    else
                    {
                        BuyItem(productIdToBuyAfterRetrieveProducts);
                    }
                    // Cleared after the replay so the same action is not started again by a later
                    // product request.
                    productIdToBuyAfterRetrieveProducts = string.Empty;
                }
            }
        }
        fetchingBillingProducts = false;
    }

    /// <summary>
    /// productId is the part after the prefix, e.g. "workshop" becomes the full workshop
    /// identifier. If the store reports the product as already owned, a restore runs instead of a
    /// new purchase, so owned items are re-granted through OnDidFinishRestoringPurchases.
    /// </summary>
    public void BuyItem(string productId)
    {
        if (!billingProductsRetrieved)
        {
            productIdToBuyAfterRetrieveProducts = productId;
            RequestBillingProducts(true);
            print("Products not retrieved yet. Trying to retrieve now");
            return;
        }

        if (NPBinding.Billing.IsProductPurchased(NPBinding.Billing.GetStoreProduct(productIdentifiedPrefix + productId)))
        {
            RestorePurchases();
        }
        else
        {
            NPBinding.Billing.BuyProduct(NPBinding.Billing.GetStoreProduct(productIdentifiedPrefix + productId));
        }
    }

    /// <summary>
    /// Uses the "restore" marker as the pending action when products are not loaded yet;
    /// OnDidFinishProductsRequest calls back here once they are.
    /// </summary>
    public void RestorePurchases()
    {
        if (!billingProductsRetrieved)
        {
            productIdToBuyAfterRetrieveProducts = "restore";
            RequestBillingProducts(true);
            print("Products not retrieved yet. Trying to retrieve now");
            return;
        }
        NPBinding.Billing.RestorePurchases();
    }

    /// <summary>
    /// Rewards are granted only when verification is SUCCESS and the state is PURCHASED. A FAILED
    /// verification plays a fail sound and shows an error; any other combination, or a null
    /// transaction, is ignored.
    /// </summary>
    private void OnDidFinishTransaction(BillingTransaction _transaction)
    {
        if (_transaction != null)
        {
            if (_transaction.VerificationState == eBillingTransactionVerificationState.SUCCESS)
            {
                if (_transaction.TransactionState == eBillingTransactionState.PURCHASED)
                {
                    // Initial value only; every offer case reassigns offer from
                    // ShopOffersSystem.offers at the index for its product before reading
                    // quantities.
                    ShopOffersSystem.Offer offer = ShopOffersSystem.offers[0];
                    switch (_transaction.ProductIdentifier)
                    {
                        case "com.fennotix.hoppiatale.gempack1":
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(gemPacks[0]);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { gemPacks[0].ToString() });
                            break;
                        case "com.fennotix.hoppiatale.gempack2":
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(gemPacks[1]);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { gemPacks[1].ToString() });
                            break;
                        case "com.fennotix.hoppiatale.gempack3":
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(gemPacks[2]);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { gemPacks[2].ToString() });
                            break;
                        case "com.fennotix.hoppiatale.gempack4":
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(gemPacks[3]);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { gemPacks[3].ToString() });
                            break;
                        case "com.fennotix.hoppiatale.gempack5":
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(gemPacks[4]);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { gemPacks[4].ToString() });
                            break;
                        case "com.fennotix.hoppiatale.gempack6":
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(gemPacks[5]);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { gemPacks[5].ToString() });
                            break;
                        // The starter pack pays out offers[0] coins and gems, ends the welcome
                        // pack in the save data and hides the first offer card in the shop.
                        case "com.fennotix.hoppiatale.starterpack":
                            offer = ShopOffersSystem.offers[0];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(offer.qtyCoins);
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyCoinAndGemSuccess", new string[] { offer.qtyCoins.ToString(), offer.qtyGems.ToString() });
                            SaveManager.Instance.SetWelcomePackEnd();
                            ScreenManager.Instance.screenShop.offers[0].gameObject.SetActive(false);
                            break;
                        // Special offers 1 and 2 also add avatar 3 and 4 respectively and save the
                        // avatar list right away.
                        case "com.fennotix.hoppiatale.specialoffer1":
                            offer = ShopOffersSystem.offers[1];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemAndSkinSuccess", new string[] { offer.qtyGems.ToString() });
                            PlayerAvatarManager.Instance.AddAvatar(3);
                            PlayerAvatarManager.Instance.SaveAvatars();
                            break;
                        case "com.fennotix.hoppiatale.specialoffer2":
                            offer = ShopOffersSystem.offers[2];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            PlayerAvatarManager.Instance.AddAvatar(4);
                            PlayerAvatarManager.Instance.SaveAvatars();
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemAndSkinSuccess", new string[] { offer.qtyGems.ToString() });
                            break;
                        case "com.fennotix.hoppiatale.specialoffer3":
                            offer = ShopOffersSystem.offers[3];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { offer.qtyGems.ToString() });
                            break;
                        case "com.fennotix.hoppiatale.specialoffer4":
                            offer = ShopOffersSystem.offers[4];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(offer.qtyCoins);
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyCoinAndGemSuccess", new string[] { offer.qtyCoins.ToString(), offer.qtyGems.ToString() });
                            break;
                        case "com.fennotix.hoppiatale.specialoffer5":
                            offer = ShopOffersSystem.offers[5];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(offer.qtyCoins);
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyCoinAndGemSuccess", new string[] { offer.qtyCoins.ToString(), offer.qtyGems.ToString() });
                            break;
                        case "com.fennotix.hoppiatale.specialoffer6":
                            offer = ShopOffersSystem.offers[6];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(offer.qtyCoins);
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyCoinAndGemSuccess", new string[] { offer.qtyCoins.ToString(), offer.qtyGems.ToString() });
                            break;
                        case "com.fennotix.hoppiatale.specialoffer7":
                            offer = ShopOffersSystem.offers[7];
                            ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(offer.qtyGems);
                            ScreenPopup.Instance.ShowPopupOk("Message", "BuyGemSuccess", new string[] { offer.qtyGems.ToString() });
                            break;
                        // Sets the saved flag and refreshes the three workshop screens;
                        // OnDidFinishRestoringPurchases repeats these steps without the popup.
                        case "com.fennotix.hoppiatale.workshop":
                            SaveManager.Instance.WorkshopUnlocked = true;
                            ScreenManager.Instance.screenWorkshopCreateMode.OnUnlockWorkshop();
                            ScreenManager.Instance.screenUnlockWorkshop.OnUnlockWorkshop();
                            ScreenManager.Instance.screenWorkshop.RefreshBadges();
                            ScreenPopup.Instance.ShowPopupOk("Message", "PurchaseSuccessfulWorkshop");
                            break;
                        // Sets the saved flag with no popup or animation.
                        case "com.fennotix.hoppiatale.infinityenergy":
                            SaveManager.Instance.InfinityEnergy = true;
                            break;
                    }
                    // Runs for every verified purchase, including identifiers that no case
                    // matches: the player is marked as paying and ads are turned off.
                    SaveManager.Instance.PayingUser = true;
                    AdsManager.Instance.adsDisabled = true;
                    // Price and currency come from the store product looked up by the
                    // transaction's identifier and are sent with the receipt data to
                    // Analytics.Transaction.
                    BillingProduct product = NPBinding.Billing.GetStoreProduct(_transaction.ProductIdentifier);
                    Analytics.Transaction(_transaction.ProductIdentifier, (decimal)product.Price, product.CurrencyCode, _transaction.RawPurchaseData, _transaction.TransactionReceipt);
                }
            }
            else if (_transaction.VerificationState == eBillingTransactionVerificationState.FAILED)
            {
                MasterAudio.PlaySoundAndForget("ui_fail");
                ScreenPopup.Instance.ShowPopupOk("Message", "InAppPurchaseError");
            }
        }
    }

    /// <summary>
    /// Only the workshop and infinity energy products are re-applied from a restore; other
    /// identifiers, and null or unverified entries, are skipped. The popup depends only on the
    /// array length, so a non-empty array shows PurchasesRestored even when every entry was
    /// skipped.
    /// </summary>
    private void OnDidFinishRestoringPurchases(BillingTransaction[] _transactions, string _error)
    {
        Debug.Log(string.Format("Received restore purchases response. Error = {0}.", _error.GetPrintableString()));
        if (_transactions != null)
        {
            Debug.Log(string.Format("Count of transaction information received = {0}.", _transactions.Length));
            foreach (BillingTransaction _eachTransaction in _transactions)
            {
                if (_eachTransaction == null || _eachTransaction.VerificationState != eBillingTransactionVerificationState.SUCCESS)
                {
                    continue;
                }
                switch (_eachTransaction.ProductIdentifier)
                {
                    case "com.fennotix.hoppiatale.workshop":
                        SaveManager.Instance.WorkshopUnlocked = true;
                        ScreenManager.Instance.screenWorkshopCreateMode.OnUnlockWorkshop();
                        ScreenManager.Instance.screenUnlockWorkshop.OnUnlockWorkshop();
                        ScreenManager.Instance.screenWorkshop.RefreshBadges();
                        break;
                    case "com.fennotix.hoppiatale.infinityenergy":
                        SaveManager.Instance.InfinityEnergy = true;
                        break;
                }
            }
            if (_transactions.Length > 0)
            {
                ScreenPopup.Instance.ShowPopupOk("Message", "PurchasesRestored");
            }
            else
            {
                ScreenPopup.Instance.ShowPopupOk("Message", "NoPurchasesToRestore");
            }
        }
        else
        {
            ScreenPopup.Instance.ShowPopupOk("Message", "NoPurchasesToRestore");
        }
    }
}
