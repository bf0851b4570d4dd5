/*
 * Forwards messages, errors, warnings and exceptions to Unity's Debug log methods; none of them
 * reads the DEBUG flag.
 */
using UnityEngine;
using System;

public static class Logger {

    public static bool DEBUG = false;

    public static void Log(object msg)
    {
        Debug.Log(msg);
    }

    public static void Error(object msg)
    {
        Debug.LogError(msg);
    }

    public static void Warn(object msg)
    {
        Debug.LogWarning(msg);
    }

    public static void LogException(Exception ex)
    {
        Debug.LogException(ex);
    }
}
