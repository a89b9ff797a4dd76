using System.Collections.Generic;
using UnityEngine;

public class AppsFlyerManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; GetInstance returns null until then.
    /// </summary>
    private static AppsFlyerManager instance = null;
    public bool isInit = true;

    public static AppsFlyerManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        // A second copy destroys its own GameObject and returns, leaving the first instance in
        // place.
        if (null != instance)
        {
            Debug.Log("Only one instance of AppsFlyerManager is allowed!");
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    private bool tokenSent;

    void Start()
    {
        // With isInit false the SDK is never initialized, and every tracking method below returns
        // without sending.
        if (!isInit)
            return;
        
        Application.runInBackground = true;
        // Keeps this component alive across scene loads so the single instance persists.
        DontDestroyOnLoad(this);

        AppsFlyer.setIsDebug (true);

        AppsFlyer.setAppID ("YOUR_APP_ID");

        AppsFlyer.init ("YOUR_DEV_KEY");

        // Called only after the SDK is set up, and only when isInit is true.
        UserData.GetInstance().CheckAppsFlyerEvents();
    }

    // Update is called once per frame
    void Update()
    {
        if (!isInit)
            return;
    }

    public void OnProductPurchased(double price, string productId, string eventName)
    {
        if (!isInit)
            return;
        
        Dictionary<string, string> purchaseDict = new Dictionary<string, string>();
        purchaseDict.Add("af_currency", "USD");
        // InvariantCulture keeps a period as the decimal separator, so 4.99 stays "4.99" rather
        // than "4,99" under a German locale.
        purchaseDict.Add("af_revenue", price.ToString(System.Globalization.CultureInfo.InvariantCulture));
        purchaseDict.Add("af_quantity", "1");
        purchaseDict.Add("product_id", productId);
        purchaseDict.Add("event_name", eventName);
        // Every purchase is reported in USD with quantity 1, whatever price is passed.
        AppsFlyer.trackRichEvent("af_purchase", purchaseDict);

    }

    public void OnTutorialOpened(TutorialsManager.Type type)
    {
        if (!isInit)
            return;
        
        Dictionary<string, string> tutorialDict = new Dictionary<string, string>();
        tutorialDict.Add("tutorial", type.ToString());
        AppsFlyer.trackRichEvent("complete_tutorial", tutorialDict);

    }

    public void OnEvent(string name, string value)
    {
        if (!isInit)
            return;
        
        Dictionary<string, string> dict = new Dictionary<string, string>();
        // The event name doubles as the only parameter key, so OnEvent("level", "3") sends event
        // "level" with {level: "3"}.
        dict.Add(name, value);
        AppsFlyer.trackRichEvent(name, dict);
    }

}
