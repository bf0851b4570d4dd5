/*
 * Caches one BaasUserData per username and updates NicknameUtil whenever an entry is stored.
 * Profiles arrive from login through AddEntry, from batch fetches and from single fetches.
 * UpdateUserProfile updates an existing object in place and raises OnProfileChange. Cached answers
 * reach callbacks one frame later, and fetched ones arrive from the network callback.
 * UpdateGameStat and UpdateUserGold change the cached data locally, and OnGoldChange reports old
 * and new gold only for the logged-in user.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;
using System.Collections;

public static class ProfileCaches
{
    private static Dictionary<string, BaasUserData> profiles = new Dictionary<string, BaasUserData>(128);

    public static Action<BaasUserData> OnProfileChange;
    public static Action<long,long> OnGoldChange;

    /// <summary>
    /// FetchUserProfiles sets this while a batch request is in flight.
    /// </summary>
    private static bool loadingData;
    public static bool IsLoadingData()
    {
        return loadingData;
    }

    public static void ClearCache()
    {
        profiles.Clear();
    }

    public static void ClearCallback()
    {
        OnProfileChange = null;
        OnGoldChange = null;
    }

    /// <summary>
    /// An existing instance is reused through SetData, so references held elsewhere see the new
    /// values. Either path updates the nickname map and fires OnProfileChange. Null data or a
    /// missing user name returns null and changes nothing.
    /// </summary>
    public static BaasUserData UpdateUserProfile(JSONNode data)
    {
        if (data == null)
            return null;
        string username = data["user"].AsObject["name"];
        if (string.IsNullOrEmpty(username))
            return null;
        if (profiles.ContainsKey(username))
        {
            var user = profiles[username];
            user.SetData(data);
            NicknameUtil.UpdateNickname(user.Username, user.Nickname);
        }
        else
        {
            BaasUserData profile = new BaasUserData(data);
            profiles[username] = profile;
            NicknameUtil.UpdateNickname(profile.Username, profile.Nickname);
        }

        if (OnProfileChange != null)
        {
            OnProfileChange(profiles[username]);
        }
        return profiles[username];
    }

    /// <summary>
    /// Replaces any cached instance and raises no OnProfileChange.
    /// </summary>
    public static void AddEntry(BaasUserData data)
    {
        NicknameUtil.UpdateNickname(data.Username, data.Nickname);
        profiles[data.Username] = data;
    }

    public static void RemoveEntry(string username)
    {
        profiles.Remove(username);
    }

    /// <summary>
    /// A null or empty name counts as missing, and an empty array returns true.
    /// </summary>
    public static bool HasAllData(JSONArray usernames)
    {
        for (int i = 0; i < usernames.Count; i++)
        {
            string username = usernames[i];
            if (string.IsNullOrEmpty(username) || !profiles.ContainsKey(username))
            {
                return false;
            }
        }
        return true;
    }

    public static void FetchUserProfiles(JSONArray usernames)
    {
        loadingData = true;
        // Removes cached names in place, swapping in the last element as
        // NicknameUtil.LoadNicknamesData does, so the caller's array is changed and reordered.
        for (int i = 0; i < usernames.Count; i++)
        {
            string username = usernames[i];
            if (!string.IsNullOrEmpty(username) && profiles.ContainsKey(username))
            {
                usernames[i] = usernames[usernames.Count - 1];
                usernames.Remove(usernames.Count - 1);
                i--;
            }
        }

        if (usernames.Count > 0)
        {
            // loadingData stays true until this callback runs, and a failed request clears it as
            // well.
            NetworkService.GetInstance().UsernamesToProfiles(usernames, (err,code,res) => {
                if (err || res == null || res.Count <= 0)
                {
                    loadingData = false;
                    return;
                } 

                for (int i = 0, size = res.Count; i < size; i++)
                {
                    UpdateUserProfile(res[i].AsObject);
                }
                loadingData = false;
            });
        }
        else
            loadingData = false;
    }

    public static void GetUserProfile(string username, Action<BaasUserData> cb = null, bool useCache = true)
    {
        if (string.IsNullOrEmpty(username))
        {
            if (cb != null)
                Root.RootStartCoroutine(processCb(cb, null));
        }
        else if (useCache && profiles.ContainsKey(username))
        {
            if (cb != null)
                Root.RootStartCoroutine(processCb(cb, profiles[username]));
        }
        else
        {
            // The callback answers from the cache after UpdateUserProfile runs. Null data changes
            // nothing, so cb gets any entry already cached (possibly an older one when useCache is
            // false), and null otherwise.
            NetworkService.GetInstance().GetProfile(username, (err, code, data) =>
            {
                UpdateUserProfile(data);
                if (profiles.ContainsKey(username))
                {
                    if (cb != null)
                        cb(profiles[username]);
                }
                else if (cb != null)
                    cb(null);
            });
        }
    }

    /// <summary>
    /// Waits one frame so that a cached answer reaches the callback after the caller has returned.
    /// </summary>
    static IEnumerator processCb(Action<BaasUserData> cb, BaasUserData res)
    {
        yield return 0;
        cb(res);
    }

    public static BaasUserData GetUserProfileSync(string username)
    {
        if (string.IsNullOrEmpty(username))
            return null;
        if (profiles.ContainsKey(username))
        {
            return profiles[username];
        }
        return null;
    }

    public static void GetMyProfile(Action<BaasUserData> cb)
    {
        GetUserProfile(NetworkService.GetInstance().Username, cb);
    }

    public static void UpdateGameStat(string username, GameId gameId, GameResult result)
    {
        // Goes through GetUserProfile, so an uncached user is fetched first and the stat is
        // applied to the fetched copy. Nothing happens when no profile is obtained. Any result
        // other than WIN or DRAW counts as a loss. Only the scores are recalculated, and no
        // OnProfileChange is raised.
        GetUserProfile(username, (user) =>
        {
            if (user != null)
            {
                switch (gameId)
                {
                    case GameId.CHESS:
                        if (result == GameResult.WIN)
                            user.ChessWin++;
                        else if (result == GameResult.DRAW)
                            user.ChessDraw++;
                        else
                            user.ChessLose++;
                        break;
                    case GameId.CHINESE_CHESS:
                        if (result == GameResult.WIN)
                            user.ChineseChessWin++;
                        else if (result == GameResult.DRAW)
                            user.ChineseChessDraw++;
                        else
                            user.ChineseChessLose++;
                        break;
                    case GameId.MYSTERIOUS_CHESS:
                        if (result == GameResult.WIN)
                            user.MysteryChessWin++;
                        else if (result == GameResult.DRAW)
                            user.MysteryChessDraw++;
                        else
                            user.MysteryChessLose++;
                        break;
                    case GameId.CARO:
                        if (result == GameResult.WIN)
                            user.CaroWin++;
                        else if (result == GameResult.DRAW)
                            user.CaroDraw++;
                        else
                            user.CaroLose++;
                        break;
                }
                user.RecalculateScore();
            }});
    }

    public static void UpdateUserGold(string username, long gold)
    {
        if (string.IsNullOrEmpty(username))
            return;
        if (profiles.ContainsKey(username))
        {
            // OnGoldChange fires before the assignment, with old then new gold, so a change from
            // 100 to 250 calls OnGoldChange(100, 250).
            if(OnGoldChange != null && username.Equals(NetworkService.GetInstance().Username))
                OnGoldChange(profiles[username].Gold, gold);
            profiles[username].Gold = gold;
            if (OnProfileChange != null)
            {
                OnProfileChange(profiles[username]);
            }
        }
        else
        {
            // For an uncached user the passed gold is not applied; the fetched profile supplies
            // its own value.
            GetUserProfile(username, (user) =>
            {
                if(user != null && OnProfileChange != null)
                    OnProfileChange(user);
            });
        }
    }
}
