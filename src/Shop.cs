using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Advertisements;

public class Shop : MonoBehaviour
{
    public GameObject ShopItemPrefab;
    public UIGrid Grid;
    public UIScrollView ScrollView;

    public IAP_Extension.Purchaser IapPurchaser;

    private List<ShopItem> createdItem;
    private string currentAdsId;
    private bool enableTestMode = true;

    private string androidGameId = null;
    private string iosGameId = null;
    private string username = null;
    private string oid = null;

    private void Start()
    {
        ProfileCaches.OnGoldChange += OnPlayerGainMoney;

        if (IapPurchaser == null)
        {
            IapPurchaser = gameObject.GetComponent<IAP_Extension.Purchaser>();
        }
    }

    private void OnDestroy()
    {
        ProfileCaches.OnGoldChange -= OnPlayerGainMoney;
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            GroupController.GetInstance().MiniProfile.RecheckDailyMission();
        }
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if (createdItem == null)
        {
            createdItem = new List<ShopItem>();
            Root.RootStartCoroutine(buildItemList());
        }
    }

    private IEnumerator buildItemList()
    {
        var ads = ServerConfig.CurrentConfig.AdsReward;
        var keys1 = ads.Keys;
        foreach (var id in keys1)
        {
            var item = ads[id];
            var value = item["value"].AsInt;
            var title = (string)item["title"];
            var bonus = (string)item["bonus"];
            var platform = (string)item["platform"];
            if (!string.IsNullOrEmpty(platform) && !platform.Equals("google"))
            {
                continue;
            }
            // Create
            GameObject itemGo = NGUITools.AddChild(Grid.gameObject, ShopItemPrefab);
            ShopItem shopItem = itemGo.GetComponent<ShopItem>();
            shopItem.Parent = this;
            shopItem.SetData(true, id, title, bonus, value);
            createdItem.Add(shopItem);
        }
        Grid.Reposition();
        ScrollView.ResetPosition();

        yield return 0;

        var iapItem = ServerConfig.CurrentConfig.IapItems;
        var keys2 = iapItem.Keys;
        var productIds = new List<string>();
        foreach (var id in keys2)
        {
            var item = iapItem[id];
            var value = item["value"].AsInt;
            var title = (string)item["title"];
            var bonus = (string)item["bonus"];
            var platform = (string)item["platform"];
            if (!string.IsNullOrEmpty(platform) && !platform.Equals("google"))
            {
                continue;
            }
            // Create
            GameObject itemGo = NGUITools.AddChild(Grid.gameObject, ShopItemPrefab);
            ShopItem shopItem = itemGo.GetComponent<ShopItem>();
            shopItem.Parent = this;
            shopItem.SetData(false, id, title, bonus, value);
            createdItem.Add(shopItem);
            productIds.Add(id);
        }

        IapPurchaser.InitializePurchasing(productIds);

        yield return 0;

        Grid.Reposition();
        ScrollView.ResetPosition();
    }

    internal void OnShopItemClick(ShopItem item)
    {
        if (item.IsAds)
        {
            currentAdsId = item.ProductId;
            RunFreeGoldByAdsProcedure();
        }
        else
        {
            IapPurchaser.BuyConsumable(item.ProductId);
        }
    }

    public void OnPlayerGainMoney(long oldMoney, long newMoney)
    {
        if (gameObject.activeSelf && oldMoney != newMoney)
        {
            DialogManager.Instance.Dialog1Btn.Show("information", string.Format(Localization.Get("gain_new_money_data"), newMoney - oldMoney, oldMoney, newMoney), "Ok", null);
        }
    }

    public void Initialize()
    {
        if (IapPurchaser == null)
        {
            IapPurchaser = gameObject.GetComponent<IAP_Extension.Purchaser>();
        }
        if (ServerConfig.CurrentConfig == null || Advertisement.isInitialized)
        {
            return;
        }

        string id = null;
#if UNITY_ANDROID
        id = ServerConfig.CurrentConfig.UnityAds_Android_ID;
#elif UNITY_IOS
        id = ServerConfig.CurrentConfig.UnityAds_IOS_ID;
#else
        id = ServerConfig.CurrentConfig.UnityAds_Android_ID;
#endif

        if (string.IsNullOrEmpty(id))
        {
            Debug.LogError("Failed to initialize Unity Ads. Game ID is null or empty.");
        }
        else if (!Advertisement.isSupported)
        {
            Debug.LogWarning("Unable to initialize Unity Ads. Platform not supported.");
        }
        else if (Advertisement.isInitialized)
        {
            Debug.Log("Unity Ads is already initialized.");
        }
        else
        {
            Debug.Log(string.Format("Initialize Unity Ads using Game ID {0} with Test Mode {1}.", id, enableTestMode ? "enabled" : "disabled"));
            Advertisement.Initialize(id, enableTestMode);
        }
    }

    public void ShowVideoAds()
    {
        string placementId = "video";
        if (Advertisement.IsReady(placementId))
        {
            Advertisement.Show(placementId);
        }
    }

    public void RunFreeGoldByAdsProcedure()
    {
        username = NetworkService.GetInstance().Username;
        if (ServerConfig.CurrentConfig == null || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(currentAdsId))
        {
            return;
        }

        Advertisement.debugLevel = Advertisement.DebugLevel.Error;
        if (Advertisement.IsReady(ServerConfig.CurrentConfig.UnityAds_ZoneId))
        {
            NetworkService.GetInstance().TransactionStart((err, code, data) =>
            {
                if (err)
                {
                    if (code == 400)
                    {
                        DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("transaction_start_error_400"), "Ok", null);
                    }
                    else
                    {
                        DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("transaction_start_error"), "Ok", null);
                    }
                    return;
                }
                oid = (string)data["oid"];
                ShowOptions options = new ShowOptions { resultCallback = HandleShowResult };
                Advertisement.Show(ServerConfig.CurrentConfig.UnityAds_ZoneId, options);
            });
        }
        else
        {
            DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("transaction_start_error"), "Ok", null);
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                if (!string.IsNullOrEmpty(oid))
                {
                    NetworkService.GetInstance().AdsEnd(oid, currentAdsId, (err, code) =>
                    {
                        if (err)
                        {
                            DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("ads_end_error"), "Ok", null);
                            Debug.Log("Ads end error: " + code);
                        }
                        else
                        {
                            Debug.Log("Ads end success.");
                        }
                    });
                }
                break;
            case ShowResult.Skipped:
                Debug.LogWarning("Video was skipped.");
                break;
            case ShowResult.Failed:
                Debug.LogError("Video failed to show.");
                break;
        }
        oid = null;
    }

    public void HelpClick()
    {
        DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("help_shop"), "Ok", null);
    }
}
