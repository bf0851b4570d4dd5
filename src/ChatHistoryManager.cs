/*
 * Caches chat messages per group name in a static map of JSON arrays, and fetches from the network
 * service when a group has no usable history. A group first created by a live message starts with
 * a null placeholder at index 0. GetChatHistory treats that placeholder as a sign that the server
 * history is still missing, so it refetches and replaces the array. OnGetMessage inserts live
 * messages in time order, skips a repeat of a recent message with the same time and sender, and
 * trims from the front to keep at most MAX_NUMBER_OF_MESSAGES.
 */
using UnityEngine;
using System;
using SimpleJSON;
using System.Collections.Generic;

public static class ChatHistoryManager {

    public const int MAX_NUMBER_OF_MESSAGES = 128;

    private const string LOBBY_NAME = "_chatLobby_";

    private static Dictionary<string, JSONArray> historyMap = new Dictionary<string, JSONArray>();

    public static void ClearCache()
    {
        historyMap.Clear();
    }

    public static void SetChatHistory(string groupName, JSONArray arr)
    {
        historyMap[groupName] = arr;
    }

    public static void GetChatHistory(string groupName, Action<JSONArray> chatHistoryCb)
    {
        // History counts as missing when the group has no entry, has an empty array or has the
        // placeholder first. A cached answer reaches the callback synchronously, a fetched one
        // from the network callback, and the callback gets null on error.
        if (!historyMap.ContainsKey(groupName) || historyMap[groupName].Count == 0 || historyMap[groupName][0] == null)
        {
            NetworkService.GetInstance().GetGroupMessageHistory(groupName, (err, code, arr) => {
                if (!err && arr != null)
                {
                    historyMap[groupName] = arr;
                    chatHistoryCb(arr);
                } else
                    chatHistoryCb(null);
            });
        }
        else
            chatHistoryCb(historyMap[groupName]);

    }

    public static JSONNode GetLastMessageFrom(string groupName)
    {
        if (historyMap.ContainsKey(groupName)) {
            JSONArray messages = historyMap[groupName];
            if (messages.Count > 0)
            {
                // The returned object is the cached one, so the groupName key added below stays in
                // the cache.
                var lastMessage = messages[messages.Count - 1].AsObject;
                if (!lastMessage.HasKey("groupName"))
                {
                    lastMessage["groupName"] = groupName;
                }
                return lastMessage;
            }
        }
        return null;
    }

    public static bool OnGetMessage(JSONNode message)
    {
        if (message != null && message.HasKey("groupName"))
        {
            string groupName = message["groupName"];
            if (!historyMap.ContainsKey(groupName))
            {
                historyMap[groupName] = new JSONArray();
                historyMap[groupName].Add(null);
                historyMap[groupName].Add(message);
                return true;
            } else if(!isLastMessageDuplicate(historyMap[groupName], message)) {
                JSONArray arr = historyMap[groupName];
                // A message without a time sorts as the newest.
                long time = message.HasKey("time") ? long.Parse(message["time"]) : long.MaxValue;
                bool added = false;
                // The scan runs from newest to oldest and inserts after the first entry with a
                // strictly earlier time. For times [placeholder, 10, 20, 30], a new 25 goes in at
                // index 3, and a new 20 goes before the existing 20.
                for (int i = arr.Count - 1; i >= 0; i--)
                {
                    // The null placeholder is read as an object without "time", which reads as
                    // MinValue and stops the scan.
                    var currentJson = arr[i] == null ? new JSONClass() : arr[i].AsObject;
                    long curTime = currentJson.HasKey("time") ? long.Parse(currentJson["time"]) : long.MinValue;
                    if (curTime < time)
                    {
                        arr.InsertAt(i + 1, message);
                        added = true;
                        break;
                    }
                }
                // This is reached only when no entry has an earlier time.
                if (!added)
                    arr.Add(message);

                if (arr.Count > MAX_NUMBER_OF_MESSAGES)
                {
                    // Trimming removes the oldest entries from the front, the placeholder
                    // included; an array of 130 entries loses 2.
                    int removeRangeCount = arr.Count - MAX_NUMBER_OF_MESSAGES;
                    arr.RemoveRange(0, removeRangeCount);
                }
                return true;
            }
        }
        return false;
    }

    private static bool isLastMessageDuplicate(JSONArray arr, JSONNode message)
    {
        // Walks back from the newest entry and reports a duplicate when both time and sender
        // match. It stops at the placeholder, or after passing an entry older than the message.
        // Entries without a time read as 0 here, not MinValue.
        int i = arr.Count;
        long messageTime = message.HasKey("time") ? long.Parse(message["time"]) : long.MaxValue;
        while (i > 0)
        {
            if (arr[i - 1] == null)
                break;
            var jsonObj = arr[i - 1].AsObject;
            long curTime = jsonObj.HasKey("time") ? long.Parse(jsonObj["time"]) : 0;
            if (messageTime == curTime && jsonObj.HasKey("sender") && ((string)jsonObj["sender"]).Equals((string)message["sender"]))
            {
                return true;
            }
            i--;
            if (curTime < messageTime)
                break;
        }
        return false;
    }
}
