using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: applies the settings, loads the scene and runs 30 frames a second, reading one
/// user's act per line from standard input (see Commands).
/// </summary>
public static class Program
{
    public const float FRAME = 1f / 30;

    public static int Main(string[] args)
    {
        Settings.Apply(args);
        Scene.Load();

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var commands = new Commands(Console.Out);
        // Commands are taken once the scene has run its first frame, and not while the loading
        // overlay covers the screen.
        Frame();
        while (!Application.QuitRequested)
        {
            var started = DateTime.UtcNow;
            bool loading = PanelLoading.GetInstance() != null && PanelLoading.GetInstance().gameObject.activeInHierarchy;
            if (!loading && lines.TryTake(out var line))
            {
                if (!commands.Run(line, Frame)) break;
            }
            else if (!loading && lines.IsCompleted)
            {
                break;
            }
            Frame();
            var rest = TimeSpan.FromSeconds(FRAME) - (DateTime.UtcNow - started);
            if (rest > TimeSpan.Zero) Thread.Sleep(rest);
        }
        return 0;
    }

    static void Frame()
    {
        EngineLoop.Step(FRAME);
    }
}

/// <summary>
/// Settings from the command line (--name value) or the environment (GAME_NAME). The defaults point
/// at this machine.
/// </summary>
public static class Settings
{
    public static void Apply(string[] args)
    {
        HostInfo.HOST = Get(args, "host", "127.0.0.1");
        HostInfo.HOST_V6 = Get(args, "host6", "::1");
        HostInfo.PORT = int.Parse(Get(args, "port", "6010"));
        HostInfo.LIST_URL = Get(args, "list-url", "http://127.0.0.1:6011/list-ip");
        string device = Get(args, "device", null);
        if (device != null) SystemInfo.deviceUniqueIdentifier = device;
        string prefs = Get(args, "prefs", null);
        if (prefs != null) PlayerPrefs.FilePath = prefs;
        Logger.DEBUG = Get(args, "debug", "false") == "true";
    }

    static string Get(string[] args, string name, string fallback)
    {
        int i = Array.IndexOf(args, "--" + name);
        if (i >= 0 && i + 1 < args.Length) return args[i + 1];
        return Environment.GetEnvironmentVariable("GAME_" + name.Replace('-', '_').ToUpperInvariant()) ?? fallback;
    }
}
