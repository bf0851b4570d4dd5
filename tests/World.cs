using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SimpleJSON;
using UnityEngine;
using Xunit;

// The engine stand-in, the scene and NetworkService are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in server on free ports and, on demand, the client's scene as the host builds it, with
/// frames stepped in real time.
/// </summary>
public class World : IDisposable
{
    public readonly GameServer.Server Server;
    public GroupController Game { get; private set; }
    private readonly System.Collections.Generic.List<NetworkService> others = new System.Collections.Generic.List<NetworkService>();

    private readonly string[] settings;

    public World(int maintenanceMs = 0)
    {
        Server = GameServer.Server.Start(0, 0, maintenanceMs);
        EngineLoop.Reset();
        NetworkService.GetInstance().Disconnect();
        ClearStatics();
        settings = new[] { "--port", "" + Server.Port, "--list-url", "http://127.0.0.1:" + Server.HttpPort + "/list-ip" };
        Settings.Apply(settings);
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");
        SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
    }

    static void ClearStatics()
    {
        Constants.CURRENT_IP = null;
        ProfileCaches.ClearCache();
        ProfileCaches.ClearCallback();
        NicknameUtil.ClearCache();
        ChatHistoryManager.ClearCache();
    }

    /// <summary>
    /// Loads the scene and runs it until the client is connected and shows the simple login.
    /// </summary>
    public World Start()
    {
        Scene.Load();
        Game = GroupController.GetInstance();
        Until(() => NetworkService.GetInstance().IsConnected() && !Game.Loading.gameObject.activeSelf);
        return this;
    }

    /// <summary>
    /// Starts as the host does, with the lines as its standard input, until they run out; returns
    /// what it printed.
    /// </summary>
    public string Host(params string[] lines)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        Console.SetOut(output);
        try { Program.Main(settings); }
        finally { Console.SetOut(console); }
        Game = GroupController.GetInstance();
        return output.ToString();
    }

    /// <summary>
    /// One host command, then the frame the host runs after it; returns what it printed.
    /// </summary>
    public string Command(string line)
    {
        var output = new StringWriter();
        new Commands(output).Run(line, Frame);
        Frame();
        return output.ToString();
    }

    /// <summary>
    /// Starts, logs in by device id and sets the first nickname.
    /// </summary>
    public World LogIn(string nickname = "player")
    {
        Start();
        Game.SimpleLoginGroup.StartGameClick();
        Until(() => Game.SimpleLoginGroup.NicknameGroup.activeInHierarchy);
        Game.SimpleLoginGroup.NicknameTf.value = nickname;
        Game.SimpleLoginGroup.OkNicknameClick();
        Until(() => Game.MainContentGroup.gameObject.activeSelf && !Game.Loading.gameObject.activeSelf);
        return this;
    }

    /// <summary>
    /// The client quits and starts again on the same device: its connection drops, the scene loads
    /// anew and logs in by itself (the saved login type).
    /// </summary>
    public void Restart()
    {
        NetworkService.GetInstance().Disconnect();
        EngineLoop.Reset();
        ClearStatics();
        Start();
    }

    public void Frame()
    {
        Thread.Sleep(5);
        EngineLoop.Step(Program.FRAME);
        foreach (var ns in others) ns.Update();
    }

    public void Run(float seconds)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed.TotalSeconds < seconds) Frame();
    }

    public void Until(Func<bool> done, float seconds = 10)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
            Frame();
        }
    }

    /// <summary>
    /// A second player: a plain client of its own, logged in, whose callbacks run each frame.
    /// </summary>
    public NetworkService Other(string username)
    {
        var ns = NetworkService.CreateInstance();
        others.Add(ns);
        bool? err = null;
        ns.ConnectToConnector((e, c) => err = e);
        Until(() => err != null);
        err = null;
        ns.SignUp(username, "pw", "", (e, c, d) => err = e);
        Until(() => err != null);
        Assert.False(err.Value);
        return ns;
    }

    public void Dispose()
    {
        NetworkService.GetInstance().OnDisconnected = null;
        NetworkService.GetInstance().Disconnect();
        EngineLoop.Reset();
        Server.Dispose();
        File.Delete(PlayerPrefs.FilePath);
    }
}
