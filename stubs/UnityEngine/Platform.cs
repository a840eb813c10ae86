// Stand-in for Unity's platform services: PlayerPrefs (kept in PlayerPrefs.json in the working
// folder), pointer Input, Screen and Application. Setting the pointer, the screen size and the
// platform is the stand-in's own, for the host.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, string> values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FileName)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void DeleteAll() => Values.Clear();

        /// <summary>
        /// Writes every key to the file.
        /// </summary>
        public static void Save() => File.WriteAllText(FileName, JsonSerializer.Serialize(Values));
    }

    public static class Input
    {
        private static bool pressed;
        private static bool wasPressed;
        private static bool nextPressed;
        private static Vector3 nextPosition;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) => pressed && !wasPressed;

        public static bool GetMouseButton(int button) => pressed;

        public static bool GetMouseButtonUp(int button) => !pressed && wasPressed;

        /// <summary>
        /// The stand-in's own: the pointer's state from the next frame on, in screen pixels.
        /// </summary>
        public static void SetPointer(bool down, Vector3 position)
        {
            nextPressed = down;
            nextPosition = position;
        }

        internal static void NextFrame()
        {
            wasPressed = pressed;
            pressed = nextPressed;
            mousePosition = nextPosition;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable for the host, as the stand-in's own.
        /// </summary>
        public static int width { get; set; } = 720;

        public static int height { get; set; } = 1280;
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        /// <summary>
        /// Settable for the host, as the stand-in's own.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// The stand-in's own: every URL opened so far.
        /// </summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        public static void OpenURL(string url) => OpenedUrls.Add(url);
    }
}
