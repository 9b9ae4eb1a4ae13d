// Stand-in for Unity's Application, Resources, GUI, WWW/WWWForm and AndroidJavaClass. The
// settings it reads are environment variables (see README): GAME_DATA_DIR, GAME_ASSETS_DIR,
// GAME_HOSTS, LANG, GAME_VK_USER.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>False, as in a player build; only a test's own call sets it.</summary>
        public static bool isEditor { get; set; }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        /// <summary>Where the game keeps its saves: GAME_DATA_DIR, else "data" in the working folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                path = string.IsNullOrEmpty(path) ? Path.Combine(Environment.CurrentDirectory, "data") : path;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The game's Assets folder: GAME_ASSETS_DIR, else the one copied beside the program.</summary>
        public static string dataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Assets") : path;
            }
        }

        /// <summary>Russian when the environment's language (LANG) is Russian, else English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var lang = Environment.GetEnvironmentVariable("LANG") ?? string.Empty;
                return lang.StartsWith("ru", StringComparison.OrdinalIgnoreCase) ? SystemLanguage.Russian : SystemLanguage.English;
            }
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }
    }

    public sealed class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Reads the game's Resources folder. A missing sound or picture is a blank placeholder;
    /// a missing text is null.</summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(TextAsset));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(AudioClip)) return new AudioClip { name = Path.GetFileName(path) };
            if (typeof(Texture).IsAssignableFrom(type)) return new Texture2D(1, 1) { name = Path.GetFileName(path) };
            var folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(folder)) return null;
            var file = Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
        }
    }

    /// <summary>Immediate-mode GUI. Nothing is drawn; a host presses a button by its text with
    /// Press, and the next OnGUI pass that draws that button gets true once.</summary>
    public static class GUI
    {
        static readonly HashSet<string> presses = new HashSet<string>();
        static readonly List<string> drawing = new List<string>();

        /// <summary>The texts of the labels, boxes and buttons of the last OnGUI pass.</summary>
        public static string[] drawn { get; private set; } = new string[0];

        public static void Press(string text)
        {
            presses.Add(text);
        }

        internal static void BeginFrame()
        {
            drawing.Clear();
        }

        internal static void EndFrame()
        {
            drawn = drawing.ToArray();
            presses.Clear();
        }

        public static void Label(Rect position, string text)
        {
            drawing.Add(text);
        }

        public static void Box(Rect position, string text)
        {
            drawing.Add(text);
        }

        public static bool Button(Rect position, string text)
        {
            drawing.Add(text);
            return presses.Remove(text);
        }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    /// <summary>HTTP request. Only hosts that GAME_HOSTS maps to this machine
    /// ("host=127.0.0.1:port;...") are reached, over plain HTTP; any other host answers at once
    /// with an error. The request completes before the constructor returns.</summary>
    public sealed class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly byte[] body;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            var target = MapToThisMachine(url);
            if (target == null)
            {
                error = "Could not resolve host: " + new Uri(url).Host;
                body = new byte[0];
                return;
            }
            try
            {
                var response = form == null
                    ? client.GetAsync(target).Result
                    : client.PostAsync(target, new FormUrlEncodedContent(form.fields)).Result;
                body = response.Content.ReadAsByteArrayAsync().Result;
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
                body = new byte[0];
            }
        }

        static string MapToThisMachine(string url)
        {
            var uri = new Uri(url);
            foreach (var entry in (Environment.GetEnvironmentVariable("GAME_HOSTS") ?? string.Empty).Split(';', ','))
            {
                var pair = entry.Split('=');
                if (pair.Length == 2 && pair[0].Trim() == uri.Host)
                    return "http://" + pair[1].Trim() + uri.PathAndQuery;
            }
            return null;
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public byte[] bytes { get { return body; } }
        public string text { get { return Encoding.UTF8.GetString(body); } }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(100, 100);
                t.LoadImage(body);
                return t;
            }
        }
    }

    /// <summary>The Android side of the game's Java plug-in. Its sign-in to VK signs in the user
    /// that GAME_VK_USER names ("id:First Last") with an access token "vk-token/id/First Last",
    /// from which the server stand-in learns the player's profile, and reports back with a
    /// message to the "ServiceController" object, as the Java code does through UnitySendMessage.</summary>
    public sealed class AndroidJavaClass
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            CallStatic<string>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (methodName != "authorizeVK")
            {
                Debug.Log(className + "." + methodName + " is not available off the device");
                return default(T);
            }
            var receiver = GameObject.Find("ServiceController");
            var user = Environment.GetEnvironmentVariable("GAME_VK_USER");
            if (receiver == null) return default(T);
            if (string.IsNullOrEmpty(user) || !user.Contains(":"))
                receiver.SendMessage("OnVKAuthorizationFailed", "no VK user is signed in on this device");
            else
                receiver.SendMessage("OnVKAuthorized", user.Split(':')[0] + ":vk-token/" + user.Replace(':', '/'));
            return default(T);
        }
    }
}
