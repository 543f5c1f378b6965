// Stand-in for the news CMS: serves items/<collection> and assets/<key> from a data folder, applying the query's filter and deep filter.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace NewsCms
{
    /// <summary>
    /// An HTTP server on 127.0.0.1: items/X answers data/X.json (a list, or one object for a singleton)
    /// as {"data": ...} with the items that pass "filter" and their related rows that pass "deep";
    /// assets/K answers the file data/assets/K. Dispose stops it.
    /// </summary>
    public sealed class NewsServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;

        private NewsServer(string dataFolder)
        {
            _dataFolder = dataFolder;
        }

        public static NewsServer Start(int port, string dataFolder)
        {
            NewsServer server = new NewsServer(dataFolder);
            server._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server._listener.Start();
            Task.Run(server.Serve);
            return server;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Respond(context);
            }
        }

        private void Respond(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/');
            string name = Path.GetFileName(path);
            bool isAsset = path.StartsWith("assets/");
            string file = isAsset ? Path.Combine(_dataFolder, "assets", name) : Path.Combine(_dataFolder, name + ".json");
            byte[] body;
            try
            {
                if (!path.StartsWith("items/") && !isAsset || !File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    body = Error("Route doesn't exist.");
                }
                else if (isAsset)
                {
                    context.Response.ContentType = name.EndsWith(".png") ? "image/png" : "application/octet-stream";
                    body = File.ReadAllBytes(file);
                }
                else
                {
                    context.Response.ContentType = "application/json";
                    body = Encoding.UTF8.GetBytes(Items(JToken.Parse(File.ReadAllText(file), new JsonLoadSettings { CommentHandling = CommentHandling.Ignore }), context.Request.QueryString).ToString());
                }
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                body = Error(e.Message);
            }
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        private static byte[] Error(string message)
        {
            return Encoding.UTF8.GetBytes(new JObject { ["errors"] = new JArray(new JObject { ["message"] = message }) }.ToString());
        }

        private static JObject Items(JToken stored, NameValueCollection query)
        {
            JToken filter = JToken.Parse(query["filter"] ?? "{}");
            JObject deep = JObject.Parse(query["deep"] ?? "{}");
            JToken Shape(JToken item)
            {
                foreach (JProperty relation in deep.Properties())
                {
                    if (item[relation.Name] is JArray rows && relation.Value["_filter"] is JObject rowFilter)
                    {
                        foreach (JToken row in rows.Where(r => !Matches(r, rowFilter)).ToList())
                        {
                            row.Remove();
                        }
                    }
                }
                return item;
            }
            JToken data = stored is JArray list
                ? new JArray(list.Where(item => Matches(item, filter)).Select(Shape))
                : Matches(stored, filter) ? Shape(stored) : JValue.CreateNull();
            return new JObject { ["data"] = data };
        }

        /// <summary>
        /// The filter rules the client sends: _and, _or, _eq, _in, _null, and field names; a field
        /// holding a list of related rows passes when one of its rows does.
        /// </summary>
        private static bool Matches(JToken value, JToken filter)
        {
            foreach (JProperty rule in ((JObject)filter).Properties())
            {
                JToken arg = rule.Value;
                bool passes = rule.Name switch
                {
                    "_and" => arg.All(f => Matches(value, f)),
                    "_or" => arg.Any(f => Matches(value, f)),
                    "_eq" => JToken.DeepEquals(value, arg),
                    "_in" => arg.Any(a => JToken.DeepEquals(value, a)),
                    "_null" => (value == null || value.Type == JTokenType.Null) == (bool)arg,
                    _ when rule.Name.StartsWith("_") => throw new NotSupportedException("Unknown filter operator " + rule.Name),
                    _ => (value as JObject)?[rule.Name] is JArray rows && arg["_null"] == null
                        ? rows.Any(row => Matches(row, arg))
                        : Matches((value as JObject)?[rule.Name], arg),
                };
                if (!passes)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
