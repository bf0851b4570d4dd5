// Stand-in for Unity's platform services: logging, application, prefs file, resources, device info, screen, audio listener.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    /// <summary>Writes to stdout and raises Application.logMessageReceivedThreaded.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception) =>
            Application.Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);

        static void Write(LogType type, object message) =>
            Application.Emit(message?.ToString() ?? "Null", type == LogType.Error ? new StackTrace(2, true).ToString() : "", type);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>Set by Quit, for the host.</summary>
        public static bool QuitRequested { get; private set; }

        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Unity's Application.version is read-only and comes from the project's player settings;
        /// here it is a settable value starting at 1.0.0.
        /// </summary>
        public static string version { get; set; } = "1.0.0";

        /// <summary>The folder of the PlayerPrefs file (created on demand).</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(PlayerPrefs.FilePath));
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void OpenURL(string url)
        {
            // Unity hands the URL to the platform's browser or handler; this stub only prints it
            // to stdout.
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Unity's Quit ends the player, but here it only sets the flag and writes PlayerPrefs,
            // and Step goes on running frames.
            QuitRequested = true;
            PlayerPrefs.Save();
        }

        internal static void Emit(string condition, string stackTrace, LogType type)
        {
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.WriteLine(prefix + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
            try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { Console.WriteLine("Log handler failed: " + e); }
        }

        internal static void ResetState()
        {
            QuitRequested = false;
        }
    }

    /// <summary>Kept in a JSON file (FilePath), loaded on first use and written by Save.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static string filePath = Path.Combine(Path.GetTempPath(), "game-client", "playerprefs.json");
        static Store store;

        /// <summary>Setting it makes the next access read the new file.</summary>
        public static string FilePath
        {
            get => filePath;
            set
            {
                filePath = value;
                store = null;
            }
        }

        static Store Data => store ??= File.Exists(filePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(filePath)) : new Store();

        public static int GetInt(string key, int defaultValue) => Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Data.Strings.Remove(key);
            Data.Ints[key] = value;
        }

        /// <summary>"" when absent.</summary>
        public static string GetString(string key) => Data.Strings.TryGetValue(key, out string v) ? v : "";

        public static void SetString(string key, string value)
        {
            Data.Ints.Remove(key);
            Data.Strings[key] = value ?? "";
        }

        public static void Save()
        {
            if (store == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllText(filePath, JsonSerializer.Serialize(store));
        }

        internal static void Forget() => store = null;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>A TextAsset read from Resources/&lt;path&gt;.* beside the program, or null.</summary>
        public static Object Load(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, path + ".*").OrderBy(f => f).FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllText(file));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Only stored: unlike in Unity, setting it has no effect on whether the screen dims or
        /// sleeps.
        /// </summary>
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        /// <summary>Defaults to a hash of this machine and user; settable so two clients can be two devices.</summary>
        public static string deviceUniqueIdentifier { get; set; } = Convert.ToHexString(
            MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();

        public static string deviceModel => RuntimeInformation.OSArchitecture + " PC";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// Unity reports installed RAM in megabytes; this reads the memory available to the .NET
        /// garbage collector, which can be lower, for example under a container limit.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public struct NetworkPlayer
    {
        internal NetworkPlayer(string address)
        {
            ipAddress = address;
            externalIP = address;
        }

        public string ipAddress { get; }
        /// <summary>Nothing outside is asked, so this is the local address too.</summary>
        public string externalIP { get; }
    }

    public static class Network
    {
        /// <summary>The first IPv4 address of an interface that is up, not loopback; else 127.0.0.1.</summary>
        public static NetworkPlayer player => new NetworkPlayer(NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(a => a.Address.ToString())
            .FirstOrDefault() ?? "127.0.0.1");
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1;
    }
}
