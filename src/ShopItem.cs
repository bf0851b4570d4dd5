/*
 * Shows one shop entry, either a video-ad reward or an in-app gold purchase, and passes clicks on
 * to the parent Shop. After an ad click the title becomes a countdown and further clicks are
 * ignored until it ends.
 */
using System.Collections;
using UnityEngine;

public class ShopItem : MonoBehaviour
{
    /// <summary>
    /// 120000 ms is two minutes, counted down in 1000 ms steps, so 120 ticks.
    /// </summary>
    private const int ADS_VIEW_GAP = 120000;

    public Shop Parent;
    public UISprite Icon;
    public UILabel LbTitle;
    public UILabel LbValue;
    public UILabel LbBonus;

    private Coroutine adsCount;
    private int remainTime;

    public string Title
    {
        get;
        private set;
    }

    public string ProductId
    {
        get;
        private set;
    }

    public bool IsAds
    {
        get;
        private set;
    }

    public void OnItemClick()
    {
        // Clicks are ignored while a countdown runs; purchase items never start one, so their
        // clicks are always passed on.
        if (adsCount == null)
        {
            Parent.OnShopItemClick(this);
            if (IsAds)
            {
                adsCount = Root.RootStartCoroutine(adsCountDown());
            }
        }
    }

    public void SetData(bool isAds, string productId, string title, string bonus, int value)
    {
        IsAds = isAds;
        ProductId = productId;
        Title = LbTitle.text = title;
        LbBonus.text = bonus;
        LbValue.text = string.Format(Localization.Get("daily_mission_value_data"), value);
        if (isAds)
        {
            Icon.spriteName = "video_ads";
        }
        else
        {
            Icon.spriteName = "gold_icon";
        }
    }
    
    private IEnumerator adsCountDown()
    {
        remainTime = ADS_VIEW_GAP;
        // One tick a second until zero, so the title counts down to 00:00.
        while (remainTime > 0)
        {
            yield return new WaitForSeconds(1);
            remainTime -= 1000;
            LbTitle.text = NumberUtil.FormatTimeMsToMinute(remainTime);
        }
        // Restores the title stored by SetData and clears the handle so the next click is
        // accepted.
        LbTitle.text = Title;
        adsCount = null;
    }
}
