/*
 * Shows ranked player lists per game and period, caching each fetched JSON array by game and mode
 * until the panel is hidden. Each Get* method sets the title and calls LoadLeaderboard.
 * LoadLeaderboard renders from the cache or requests the list, and always requests the player's
 * own rank and score. loadData fills pooled LeaderboardItem views, reusing objects from earlier
 * loads, with profile data that the fetch callback puts into ProfileCaches.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Leaderboard : MonoBehaviour
{
    public UILabel TitleLb;
    public UILabel MyScoreLb;
    public UILabel MyRankLb;
    public UIScrollView ScrollView;
    public UIGrid Grid;
    public GameObject LeaderboardItemPrefab;
    public SideMenu LeaderboadSideMenu;
    /// <summary>
    /// Next pool slot to fill; after the increment it is also the rank passed to SetData.
    /// </summary>
    int currentIndex = 0;
    /// <summary>
    /// Fetched rows per game and mode; Hide empties it, so reopening the panel fetches again.
    /// </summary>
    Dictionary<GameId, Dictionary<LeaderboardMode, JSONArray>> caches = new Dictionary<GameId, Dictionary<LeaderboardMode, JSONArray>>();
    /// <summary>
    /// Every item view created so far; items are deactivated between loads, never destroyed.
    /// </summary>
    List<LeaderboardItem> createdItem = new List<LeaderboardItem>();

    public void Show()
    {
        gameObject.SetActive(true);
        GetTopGold();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        ClearCache();
    }

    public void ClearCache()
    {
        caches.Clear();
    }

    /// <summary>
    /// Hides every pooled item and rewinds currentIndex so the next load reuses them from the
    /// first.
    /// </summary>
    public void ClearList()
    {
        currentIndex = 0;
        for (int i = 0, n = createdItem.Count; i < n; i++)
        {
            createdItem[i].gameObject.SetActive(false);
        }
    }

    public void GetTopTournament()
    {
        TitleLb.text = Localization.Get("top_tournament");
        LoadLeaderboard(GameId.ALL, LeaderboardMode.TOURNAMENT);
    }

    public void GetTopGold()
    {
        TitleLb.text = Localization.Get("top_gold");
        LoadLeaderboard(GameId.ALL, LeaderboardMode.ALL);
    }

    public void GetTopGoldMonth()
    {
        TitleLb.text = Localization.Get("top_gold_month");
        LoadLeaderboard(GameId.ALL, LeaderboardMode.MONTH);
    }

    public void GetTopGoldWeek()
    {
        TitleLb.text = Localization.Get("top_gold_week");
        LoadLeaderboard(GameId.ALL, LeaderboardMode.WEEK);
    }

    public void GetTopChess()
    {
        TitleLb.text = Localization.Get("top_chess");
        LoadLeaderboard(GameId.CHESS, LeaderboardMode.ALL);
    }

    public void GetTopChessMonth()
    {
        TitleLb.text = Localization.Get("top_chess_month");
        LoadLeaderboard(GameId.CHESS, LeaderboardMode.MONTH);
    }

    public void GetTopChessWeek()
    {
        TitleLb.text = Localization.Get("top_chess_week");
        LoadLeaderboard(GameId.CHESS, LeaderboardMode.WEEK);
    }

    public void GetTopCChess()
    {
        TitleLb.text = Localization.Get("top_chinese_chess");
        LoadLeaderboard(GameId.CHINESE_CHESS, LeaderboardMode.ALL);
    }

    public void GetTopCChessMonth()
    {
        TitleLb.text = Localization.Get("top_chinese_chess_month");
        LoadLeaderboard(GameId.CHINESE_CHESS, LeaderboardMode.MONTH);
    }

    public void GetTopCChessWeek()
    {
        TitleLb.text = Localization.Get("top_chinese_chess_week");
        LoadLeaderboard(GameId.CHINESE_CHESS, LeaderboardMode.WEEK);
    }

    public void GetTopMChess()
    {
        TitleLb.text = Localization.Get("top_mysterious_chess");
        LoadLeaderboard(GameId.MYSTERIOUS_CHESS, LeaderboardMode.ALL);
    }

    public void GetTopMChessMonth()
    {
        TitleLb.text = Localization.Get("top_mysterious_chess_month");
        LoadLeaderboard(GameId.MYSTERIOUS_CHESS, LeaderboardMode.MONTH);
    }

    public void GetTopMChessWeek()
    {
        TitleLb.text = Localization.Get("top_mysterious_chess_week");
        LoadLeaderboard(GameId.MYSTERIOUS_CHESS, LeaderboardMode.WEEK);
    }

    public void GetTopCaro()
    {
        TitleLb.text = Localization.Get("top_caro");
        LoadLeaderboard(GameId.CARO, LeaderboardMode.ALL);
    }

    public void GetTopCaroMonth()
    {
        TitleLb.text = Localization.Get("top_caro_month");
        LoadLeaderboard(GameId.CARO, LeaderboardMode.MONTH);
    }

    public void GetTopCaroWeek()
    {
        TitleLb.text = Localization.Get("top_caro_week");
        LoadLeaderboard(GameId.CARO, LeaderboardMode.WEEK);
    }

    /// <summary>
    /// Returns the pooled item at index, reactivated, or adds a new child of Grid when the pool is
    /// too short. Callers pass consecutive indices, so a new item always lands at that index.
    /// </summary>
    LeaderboardItem obtainItem(int index)
    {
        if (index < createdItem.Count)
        {
            LeaderboardItem lbi = createdItem[index];
            lbi.gameObject.SetActive(true);
            return lbi;
        }

        GameObject go = NGUITools.AddChild(Grid.gameObject, LeaderboardItemPrefab);
        LeaderboardItem item = go.GetComponent<LeaderboardItem>();
        createdItem.Add(item);
        return item;
    }

    public void LoadLeaderboard(GameId gameId, LeaderboardMode mode)
    {
        // A cached array renders without showing Loading or fetching the list again.
        if (caches.ContainsKey(gameId) && caches[gameId].ContainsKey(mode))
        {
            Root.RootStartCoroutine(loadData(gameId, caches[gameId][mode]));
        } else
        {
            PanelLoading.GetInstance().Show();
            NetworkService.GetInstance().GetLeaderboard(gameId, mode, (err, code, data) =>
            {
                if (!err)
                {
                    // The render starts before the profiles below are cached, but loadData waits
                    // one frame before reading ProfileCaches, so this loop finishes first.
                    Root.RootStartCoroutine(loadData(gameId, data));

                    if (!caches.ContainsKey(gameId))
                    {
                        caches[gameId] = new Dictionary<LeaderboardMode, JSONArray>();
                    }
                    caches[gameId][mode] = data;

                    for (int i = 0; i < data.Count; i++)
                    {
                        ProfileCaches.UpdateUserProfile(data[i]);
                    }
                }
                PanelLoading.GetInstance().Hide();
            });
        }

        // Rank and score are requested on every load, cached or not; the server reports a missing
        // entry as the string null.
        NetworkService.GetInstance().GetRank(gameId, mode, (err, data) =>
        {
            if (err || data["data"].Value.Equals("null"))
            {
                MyRankLb.text = Localization.Get("my_rank_no_data");
            } else
            {
                // The server's rank is zero-based, so 0 is shown as 1.
                MyRankLb.text = string.Format(Localization.Get("my_rank_data"), data["data"].AsInt + 1);
            }
        });

        NetworkService.GetInstance().GetScore(gameId, mode, (err, data) =>
        {
            if (err || data["data"].Value.Equals("null"))
            {
                MyScoreLb.text = Localization.Get("my_score_no_data");
            } else
            {
                MyScoreLb.text = string.Format(Localization.Get("my_score_data"), data["data"].AsInt);
            }
        });
    }

    /// <summary>
    /// Rows whose user has no cached profile are skipped without using a slot, so shown ranks stay
    /// consecutive: rows A, B (uncached) and C render A as 1 and C as 2. A second frame wait lets
    /// the new items exist before Grid.Reposition and ResetPosition lay them out.
    /// </summary>
    IEnumerator loadData(GameId gameId, JSONArray data)
    {
        ClearList();
        yield return 0;
        for (int i = 0, n = data.Count; i < n; i++)
        {
            JSONClass item = data[i].AsObject;
            string username = item["user"].AsObject["name"];
            string value = item["value"];
            bool online = item["isOnline"].AsInt != 0;

            BaasUserData u = ProfileCaches.GetUserProfileSync(username);
            if (u != null)
            {
                LeaderboardItem lbi = obtainItem(currentIndex++);
                lbi.SetData(currentIndex, gameId, u.AvatarId, u.Username, u.Nickname, u.Nationality, value, online);
            }
        }

        yield return 0;
        Grid.Reposition();
        ScrollView.ResetPosition();
    }

    /// <summary>
    /// Escape closes the side menu and the panel, which also empties the cache.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            LeaderboadSideMenu.Hide();
            Hide();
        }
    }

    public void HelpClick()
    {
        DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("help_leaderboard"), "Ok", null);
    }
}
