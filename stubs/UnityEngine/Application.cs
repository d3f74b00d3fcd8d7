// Stand-in for Unity's engine (UnityEngine): Application, Screen, SystemInfo and Debug, answering as a desktop player
// unless a setting names a phone.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        // A desktop, unless the setting DEVICE_PLATFORM (an environment variable) names a phone's: Android or IPhonePlayer.
        public static RuntimePlatform platform => Enum.TryParse(Environment.GetEnvironmentVariable("DEVICE_PLATFORM"), out RuntimePlatform phone) ? phone
            : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// The working directory is used here; Unity gives a folder of the app's own that persists
        /// between runs.
        /// </summary>
        public static string persistentDataPath => Directory.GetCurrentDirectory();

        public static void LoadLevel(string name)
        {
            EngineLoop.LoadLevel(name);
        }

        public static void OpenURL(string url)
        {
            // Only logs the address; Unity's OpenURL opens it.
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void ExternalEval(string script)
        {
        }

        public static void Quit()
        {
            // Only logs; Unity's Quit closes the player.
            Debug.Log("Application.Quit()");
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static partial class Screen
    {
        public static int width => 1024;
        public static int height => 768;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public partial struct Resolution
    {
    }

    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static partial class SystemInfo
    {
        // A desktop, unless the setting DEVICE_MODEL (an environment variable) names a phone's model to try.
        public static string deviceModel => Environment.GetEnvironmentVariable("DEVICE_MODEL") ?? "Desktop";
        public static string graphicsDeviceName => "Stand-in Graphics";
        public static string processorType => "x86_64";

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            // Every format counts as supported here; Unity answers for the graphics hardware in
            // use.
            return true;
        }
    }

    public static partial class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
