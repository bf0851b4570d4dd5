using System;

using SimpleJSON;

public class JsonHelper
{
    public class JsonKeyNotFoundExecption : SystemException
    {
        public JsonKeyNotFoundExecption(string msg)
            : base(msg)
        {
        }
    }

    /// <summary>
    /// Relies on SimpleJSON's indexer result comparing equal to null when the key is absent.
    /// </summary>
    public static bool HasKey(JSONNode obj, string key)
    {
        return obj[key] != null;
    }

    public static string GetString(JSONNode obj, string key)
    {
        // Value, AsInt and AsBool come from SimpleJSON's node conversions, not from a check in
        // this class.
        return obj[key].Value;
    }

    public static int GetInt(JSONNode obj, string key)
	{
		return obj[key].AsInt;
    }

    public static bool GetBool(JSONNode obj, string key)
    {
        return obj[key].AsBool;
    }
}
