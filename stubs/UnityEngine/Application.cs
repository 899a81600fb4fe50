// Stand-in for the Unity engine: Application, Debug, SystemInfo and the settings the game reads.
// Environment: SPELER_DATAMAP (persistentDataPath), SPELER_VERSIE (version), SPELER_TAAL=en (English).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage { Dutch = 6, English = 10, Unknown = 42 }

    public static class Application
    {
        static string _data;

        /// <summary>
        /// Fixed to LinuxPlayer whatever the host system, unlike Unity, which reports the platform
        /// it actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        /// <summary>
        /// Without SPELER_VERSIE this is a fixed "1.0.0", unlike Unity, which gives the version set
        /// for the build.
        /// </summary>
        public static string version => Environment.GetEnvironmentVariable("SPELER_VERSIE") ?? "1.0.0";
        /// <summary>
        /// Gives only English or Dutch, unlike Unity, which reports the operating system's own
        /// language.
        /// </summary>
        public static SystemLanguage systemLanguage => Environment.GetEnvironmentVariable("SPELER_TAAL") == "en" ? SystemLanguage.English : SystemLanguage.Dutch;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        // The player's data folder beside its executable, as on a Linux build.
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "VeltaVan_Data");

        public static string persistentDataPath
        {
            get
            {
                if (_data == null)
                {
                    _data = Environment.GetEnvironmentVariable("SPELER_DATAMAP");
                    if (string.IsNullOrEmpty(_data))
                        _data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "VeltaVan", "VeltaVan");
                    Directory.CreateDirectory(_data);
                }
                return _data;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                string map = Path.Combine(persistentDataPath, "Cache");
                Directory.CreateDirectory(map);
                return map;
            }
        }

        // Ends the loop; the engine writes PlayerPrefs on the way out.
        public static void Quit()
        {
            PlayerPrefs.Save();
            Speellus.Gestopt = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed values, unlike Unity, which reads these from the real machine.
        /// </summary>
        public static string deviceModel => "PC";
        public static string deviceName => "linux-pc";
        public static string graphicsDeviceName => "Null Device";
        public static int processorCount => 4;
        public static int systemMemorySize => 8192;
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;
    }

    public static class ScalableBufferManager
    {
        public static float widthScaleFactor { get; private set; } = 1f;
        public static float heightScaleFactor { get; private set; } = 1f;

        public static void ResizeBuffers(float widthScale, float heightScale)
        {
            widthScaleFactor = Mathf.Clamp01(widthScale);
            heightScaleFactor = Mathf.Clamp01(heightScale);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
}
