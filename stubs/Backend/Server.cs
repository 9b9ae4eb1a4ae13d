// Stand-in for the game's server. It takes the posted form (token hash, access token, save) at
// /api/<game>/<fb|vk>/post, keeps each player's latest save, and answers the game's Response:
// friends are the other players it keeps on that network (id, name and levels), betterSave is the
// kept save when it holds more levels than the posted one, vkProperties for a VK player. It learns
// a player's name from the posted access token ("fb-token/id/First Last", as the sign-in stand-ins
// issue them), standing in for the network's profile lookup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading;

namespace Backend
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, JsonObject> saves = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, string> names = new Dictionary<string, string>();

        public Server(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 5080;
            using (new Server(port))
            {
                Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                string answer;
                using (var reader = new StreamReader(context.Request.InputStream))
                    answer = Answer(context.Request.Url.AbsolutePath, reader.ReadToEnd());
                var bytes = System.Text.Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The reply to a post, or null for an unknown path or a form with no save.</summary>
        public string Answer(string path, string formBody)
        {
            var parts = path.Trim('/').Split('/');
            var form = formBody.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
            if (parts.Length != 4 || parts[0] != "api" || parts[3] != "post" || !form.ContainsKey("save")) return null;
            var network = parts[2];
            var idField = network == "vk" ? "vkPlayerId" : "fbPlayerId";
            var posted = JsonNode.Parse(form["save"]).AsObject();
            var id = (string)posted[idField];
            var token = (form.TryGetValue("clientAccessToken", out var accessToken) ? accessToken : string.Empty).Split('/');
            var response = new JsonObject();
            lock (saves)
            {
                var key = network + ":" + id;
                if (token.Length == 3 && token[0] == network + "-token")
                    names[network + ":" + token[1]] = token[2];
                saves.TryGetValue(key, out var kept);
                if (kept != null && Levels(kept) > Levels(posted))
                    response["betterSave"] = kept.DeepClone();
                else if (!string.IsNullOrEmpty(id))
                    saves[key] = kept = posted;
                var friends = new JsonArray();
                foreach (var pair in saves.Where(s => s.Key.StartsWith(network + ":") && s.Key != key && Levels(s.Value) > 0))
                    friends.Add(new JsonObject
                    {
                        [idField] = pair.Value[idField]?.DeepClone(),
                        ["vkPhotoUrl"] = network == "vk" ? PhotoUrl((string)pair.Value[idField]) : null,
                        ["name"] = names.GetValueOrDefault(pair.Key),
                        ["levels"] = pair.Value["levels"].DeepClone()
                    });
                response["friends"] = friends;
                if (network == "vk" && names.TryGetValue(key, out var name))
                {
                    var firstAndLast = name.Split(' ', 2);
                    response["vkProperties"] = new JsonObject
                    {
                        ["vkPhotoUrl"] = PhotoUrl(id),
                        ["vkFirstName"] = firstAndLast[0],
                        ["vkLastName"] = firstAndLast.Length > 1 ? firstAndLast[1] : string.Empty
                    };
                }
            }
            return response.ToJsonString();
        }

        /// <summary>A VK profile's photo address.</summary>
        static string PhotoUrl(string id)
        {
            return "https://photos.vk.example/" + id + ".jpg";
        }

        static int Levels(JsonObject save)
        {
            return save["levels"] is JsonObject levels ? levels.Count : 0;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
