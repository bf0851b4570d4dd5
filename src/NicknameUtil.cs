/*
 * Keeps a two-way cache between usernames and nicknames, filled from profile updates and from
 * lookups through NetworkService. The async getters answer an empty or cached query one frame
 * later through a coroutine, and a cache miss through the network callback. The sync getters read
 * only the cache and return an empty string on a miss. UpdateNickname keeps both maps in step by
 * dropping the reverse entry of a replaced nickname.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System;
using System.Collections.Generic;

public static class NicknameUtil {

    private static Dictionary<string, string> UsernameToNickname = new Dictionary<string, string>();
    private static Dictionary<string, string> NicknameToUsername = new Dictionary<string, string>();
    /// <summary>
    /// This one flag is shared by all lookups, so whichever request answers first clears it.
    /// </summary>
    public static bool GettingResult = false;

    public static void ClearCache()
    {
        UsernameToNickname.Clear();
        NicknameToUsername.Clear();
    }

    public static void UpdateNickname(string username, string nickname)
    {
        // Setting the same pair again changes nothing. Replacing a nickname removes its reverse
        // entry, so the old nickname no longer resolves. A nickname already mapped to another
        // username is repointed to this one.
        string oldNickname = UsernameToNickname.ContainsKey(username) ? UsernameToNickname[username] : null;
        if(oldNickname != null)
        {
            if (oldNickname.Equals(nickname))
                return;
            if (NicknameToUsername.ContainsKey(oldNickname))
                NicknameToUsername.Remove(oldNickname);
        }
        UsernameToNickname[username] = nickname;
        NicknameToUsername[nickname] = username;
    }


    public static void GetNickname(string username, Action<string> cb)
    {
        if (string.IsNullOrEmpty(username))
        {
            Root.RootStartCoroutine(processCb(cb, string.Empty));
        }
        else if (UsernameToNickname.ContainsKey(username))
        {
            Root.RootStartCoroutine(processCb(cb, UsernameToNickname[username]));
        }
        else
        {
            var usernames = new JSONArray();
            usernames.Add(username);
            GettingResult = true;
            NetworkService.GetInstance().UsernamesToNicknames(usernames, (err, code, res) => {
                GettingResult = false;
                // A failure answers with an empty string here, whereas GetUsername answers with
                // null.
                if (err || res == null || res.Count <= 0)
                    cb(string.Empty);
                else
                {
                    string nickname = res[0];
                    UpdateNickname(username, nickname);
                    cb(nickname);
                }
            });
        }
    }

    /// <summary>
    /// Reads only the cache and never sends a request.
    /// </summary>
    public static string GetNickname(string username)
    {
        if (string.IsNullOrEmpty(username))
        {
            return string.Empty;
        }
        else if (UsernameToNickname.ContainsKey(username))
            return UsernameToNickname[username];
        else return string.Empty;
    }

    public static void GetUsername(string nickname, Action<string> cb)
    {
        if (string.IsNullOrEmpty(nickname))
        {
            Root.RootStartCoroutine(processCb(cb, string.Empty));
        }
        else if (NicknameToUsername.ContainsKey(nickname))
        {
            Root.RootStartCoroutine(processCb(cb, NicknameToUsername[nickname]));
        }
        else
        {
            var nicknames = new JSONArray();
            nicknames.Add(nickname);
            GettingResult = true;
            NetworkService.GetInstance().NicknamesToUsernames(nicknames, (err, code, res) => {
                GettingResult = false;
                if (err || res == null || res.Count <= 0)
                    cb(null);
                else
                {
                    string username = res[0];
                    // A resolved name is cached in both directions, so a later sync GetUsername or
                    // GetNickname finds it.
                    UpdateNickname(username, nickname);
                    cb(username);
                }
            });
        }
    }

    public static string GetUsername(string nickname)
    {
        if (string.IsNullOrEmpty(nickname))
        {
            return string.Empty;
        }
        else if (NicknameToUsername.ContainsKey(nickname))
            return NicknameToUsername[nickname];
        else
            return string.Empty;
    }

    /// <summary>
    /// Waiting one frame means a cached or empty answer reaches the callback after the caller has
    /// returned, just as a network answer does.
    /// </summary>
    private static IEnumerator processCb(Action<string> cb, string res)
    {
        yield return 0;
        cb(res);
    }

    public static bool HasDataForUsername(string username)
    {
        if (string.IsNullOrEmpty(username))
            return false;
        return UsernameToNickname.ContainsKey(username);
    }

    public static void LoadNicknamesData(JSONArray usernames)
    {
        // Drops names that are already cached by moving the last element into their slot and
        // removing the last one, and i-- rechecks the moved element. For example, [a, b, c] with a
        // cached becomes [c, b]. This changes and reorders the caller's array, while empty names
        // stay in it and are sent.
        for (int i = 0; i < usernames.Count; i++)
        {
            string username = usernames[i];
            if (!string.IsNullOrEmpty(username) && UsernameToNickname.ContainsKey(username))
            {
                usernames[i] = usernames[usernames.Count - 1];
                usernames.Remove(usernames.Count - 1);
                i--;
            }
        }

        if (usernames.Count > 0)
        {
            GettingResult = true;
            NetworkService.GetInstance().UsernamesToNicknames(usernames, (err, code, res) => {
                GettingResult = false;
                if (err || res == null || res.Count <= 0)
                    return;
                // Answers are matched to names by index, so res[i] must belong to usernames[i].
                for (int i = 0, size = usernames.Count; i < size; i++)
                {
                    UpdateNickname(usernames[i], res[i]);
                }
            });
        }
    }

    public static bool IsLoadingData()
    {
        return GettingResult;
    }
}
