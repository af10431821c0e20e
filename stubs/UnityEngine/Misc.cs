// Stand-in for the Unity engine: time, input, settings, resources, sound, web requests, scenes,
// analytics and the UI components, each holding its values as the game sets and reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
    }

    /// <summary>The host sets the mouse through Engine.Mouse; Down and Up last one step.</summary>
    public static class Input
    {
        static Vector3 position;
        static bool pressed, wasPressed, nowPressed;

        internal static void Set(Vector3 screen, bool press) { position = screen; pressed = press; }
        internal static void NextFrame() { wasPressed = nowPressed; nowPressed = pressed; }

        public static Vector3 mousePosition => position;
        public static bool GetMouseButton(int button) => button == 0 && nowPressed;
        public static bool GetMouseButtonDown(int button) => button == 0 && nowPressed && !wasPressed;
        public static bool GetMouseButtonUp(int button) => button == 0 && !nowPressed && wasPressed;
    }

    /// <summary>Kept in one file beside the build, as the engine keeps them on the device: read at first
    /// use and written on each change.</summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        static Dictionary<string, object> values_;

        // Each value is kept with its kind: i (int), f (float) or s (string).
        static Dictionary<string, object> values => values_ ??= !File.Exists(file) ? new Dictionary<string, object>() :
            JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)).ToDictionary(p => p.Key, p => p.Value[0] switch
            {
                'i' => int.Parse(p.Value[1..], CultureInfo.InvariantCulture),
                'f' => float.Parse(p.Value[1..], CultureInfo.InvariantCulture),
                _ => (object)p.Value[1..],
            });

        static void Set(string key, object value)
        {
            values[key] = value;
            Save();
        }

        static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values.ToDictionary(p => p.Key, p => p.Value switch
        {
            int i => "i" + i.ToString(CultureInfo.InvariantCulture),
            float f => "f" + f.ToString("R", CultureInfo.InvariantCulture),
            _ => "s" + p.Value,
        })));

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }
    }

    public class TextAsset : Object
    {
        public string text;
        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>Reads Assets/Resources/name.* beside the build.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset { name = path, text = File.ReadAllText(file) } as T;
        }
    }

    public enum SystemLanguage { Belarusian, English, Russian, Ukrainian, Unknown }

    public static class Application
    {
        /// <summary>Follows the current culture.</summary>
        public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "ru" => SystemLanguage.Russian,
            "en" => SystemLanguage.English,
            "uk" => SystemLanguage.Ukrainian,
            "be" => SystemLanguage.Belarusian,
            _ => SystemLanguage.Unknown,
        };
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>Reads file:// and http:// addresses in the background; isDone once it has the answer.</summary>
    public class WWW
    {
        readonly Task<byte[]> task;

        public WWW(string url)
        {
            task = Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    if (uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
                    using var client = new HttpClient();
                    return await client.GetByteArrayAsync(uri);
                }
                catch (Exception e)
                {
                    error = e.Message;
                    return new byte[0];
                }
            });
        }

        public bool isDone => task.IsCompleted;
        /// <summary>Why the download failed; null when it did not.</summary>
        public string error { get; private set; }
        public byte[] bytes => task.Result;
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        /// <summary>The picture; an empty texture when the answer is not one.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(0, 0);
                tex.LoadImage(bytes);
                return tex;
            }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays for its clip's length, or on until Stop when it loops.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend;
        public bool loop;
        float playedAt = -1;

        public void Play() => playedAt = clip != null ? Time.time : -1;
        public void Stop() => playedAt = -1;
        public bool isPlaying => playedAt >= 0 && (loop || Time.time - playedAt < clip.length / Math.Abs(pitch));
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene last loaded, for the host, which builds its objects.</summary>
        public static string loadedScene;

        /// <summary>At the end of the step, drops the objects not kept across loads.</summary>
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static List<string> events = new List<string>();

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var line = customEventName + ": " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            events.Add(line);
            Console.WriteLine("Analytics " + line);
        }
    }
}

namespace UnityEngine.Advertisements
{
    // Nothing of it is used; the namespace is enough for the game's using.
    internal static class Advertisement { }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class InputField : Behaviour
    {
        public string text = string.Empty;
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition = 1;
    }
}
