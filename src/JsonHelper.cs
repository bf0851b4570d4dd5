/*
 * Adds extension methods on SimpleJSON nodes that read a key's value as string, int or bool
 * through the node's Value, AsInt and AsBool accessors. It also adds a key-presence check that
 * compares the indexed node with null.
 */
using System;

using SimpleJSON;

public static class JsonHelper
{
    public class JsonKeyNotFoundExecption : SystemException
    {
        public JsonKeyNotFoundExecption(string msg)
            : base(msg)
        {
        }
    }

    public static bool HasKey(this JSONNode obj, string key)
    {
        return obj[key] != null;
    }

    public static string GetString(this JSONNode obj, string key)
    {
        return obj[key].Value;
    }

    public static int GetInt(this JSONNode obj, string key)
	{
		return obj[key].AsInt;
    }

    public static bool GetBool(this JSONNode obj, string key)
    {
        return obj[key].AsBool;
    }
}
