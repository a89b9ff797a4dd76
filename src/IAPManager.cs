using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Premium subscriptions through the store. A subscription is granted only when the store
/// confirms a purchase or reports one still owned.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    private class Subscription
    {
        public string productId;
        public int days;
        public double price;
        public string eventName;

        public Subscription(string productId, int days, double price, string eventName)
        {
            this.productId = productId;
            this.days = days;
            this.price = price;
            this.eventName = eventName;
        }
    }

    // Prices in USD, as shown in the purchase dialog.
    private static readonly Subscription[] subscriptions =
    {
        new Subscription("premium_week", 7, 4.99, "subscription_week"),
        new Subscription("premium_month", 30, 12.99, "subscription_month"),
        new Subscription("premium_year", 365, 49.99, "subscription_year")
    };

    private static IAPManager instance = null;

    private IStoreController storeController;
    private IExtensionProvider storeExtensions;
    private string pendingProductId;
    private bool restoreInProgress;
    private bool restoredAny;

    public static IAPManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        if (null != instance)
        {
            Debug.Log("Only one instance of IAPManager is allowed!");
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    void Start()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (Subscription subscription in subscriptions)
        {
            builder.AddProduct(subscription.productId, ProductType.Subscription);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuySubscriptionWeek()
    {
        buy(subscriptions[0]);
    }

    public void BuySubscriptionMonth()
    {
        buy(subscriptions[1]);
    }

    public void BuySubscriptionYear()
    {
        buy(subscriptions[2]);
    }

    public void RestorePurchases()
    {
        if (!isInitialized())
        {
            UtilsUnity.ShowMessageDialog("The store is not available, please try again later.");
            return;
        }

        IAppleExtensions appleExtensions = storeExtensions.GetExtension<IAppleExtensions>();
        if (null == appleExtensions)
        {
            UtilsUnity.ShowMessageDialog("No purchases to restore.");
            return;
        }

        restoreInProgress = true;
        restoredAny = false;
        appleExtensions.RestoreTransactions((bool success) =>
        {
            restoreInProgress = false;
            if (!success)
            {
                UtilsUnity.ShowMessageDialog("Restore failed, please try again later.");
            }
            else if (!restoredAny)
            {
                UtilsUnity.ShowMessageDialog("No purchases to restore.");
            }
        });
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        storeExtensions = extensions;
        DevDialog.GetInstance().AddTextLine("IAPManager initialized");

        // An ended subscription is renewed only if the store still reports it owned.
        if (UserData.GetInstance().NeedPurchaseRestore())
        {
            Subscription owned = null;
            foreach (Subscription subscription in subscriptions)
            {
                Product product = controller.products.WithID(subscription.productId);
                if (null != product && product.hasReceipt && (null == owned || subscription.days > owned.days))
                {
                    owned = subscription;
                }
            }

            if (null != owned)
            {
                UserData.GetInstance().OnSubscriptionPurchased(owned.days);
            }
            else
            {
                UserData.GetInstance().ResetSubscription();
            }
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAPManager: store initialization failed: " + error);
        DevDialog.GetInstance().AddTextLine("IAPManager: store initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        string productId = e.purchasedProduct.definition.id;
        Subscription subscription = Array.Find(subscriptions, s => s.productId == productId);
        if (null == subscription)
        {
            Debug.Log("IAPManager: unknown product " + productId);
            return PurchaseProcessingResult.Complete;
        }

        UserData.GetInstance().OnSubscriptionPurchased(subscription.days);
        if (productId == pendingProductId)
        {
            pendingProductId = null;
            EventsManager.GetInstance().OnProductPurchased(subscription.price, productId, subscription.eventName);
        }
        else if (restoreInProgress)
        {
            restoredAny = true;
        }

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        string productId = null != product ? product.definition.id : pendingProductId;
        pendingProductId = null;
        Debug.Log("IAPManager: purchase of " + productId + " failed: " + failureReason);
        DevDialog.GetInstance().AddTextLine("IAPManager: purchase of " + productId + " failed: " + failureReason);
        UtilsUnity.ShowMessageDialog("The purchase was not completed.");
    }

    private bool isInitialized()
    {
        return null != storeController && null != storeExtensions;
    }

    private void buy(Subscription subscription)
    {
        if (!isInitialized())
        {
            UtilsUnity.ShowMessageDialog("The store is not available, please try again later.");
            return;
        }

        pendingProductId = subscription.productId;
        storeController.InitiatePurchase(subscription.productId);
    }
}
