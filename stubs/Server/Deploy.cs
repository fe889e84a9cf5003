// Stand-in for the game's backend (deploy/auth/realm servers): versions.info and the AMF3 content package.
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Interlace.Amf;

namespace BackendStandIn
{
    /// <summary>
    /// The deploy server. versions.info: the builds and the deploy number as JSON ("{base}" in a
    /// build url becomes the backend's url). deploy/&lt;n&gt;/deploy_&lt;n&gt;_&lt;lang&gt;_&lt;bundle&gt;.amf3: one
    /// AMF3 array whose associative part maps each table name to its table, texts in lang; 404 for
    /// another n or a language not served.
    /// </summary>
    public static class Deploy
    {
        static readonly Regex packageName_ = new Regex(@"^deploy/([^/]+)/deploy_\1_([a-z]+)_([A-Za-z0-9]+)\.amf3$");

        [Route("versions.info")]
        static void VersionsInfo(Backend backend, HttpListenerContext context, string path)
        {
            var info = new JsonObject();
            lock (backend.State)
            {
                var builds = new JsonArray();
                foreach (BuildInfo b in backend.State.Builds)
                    builds.Add(new JsonObject { ["pf"] = b.pf, ["build"] = b.build, ["url"] = b.url?.Replace("{base}", backend.Url) });
                info["builds"] = builds;
                info["deploy"] = backend.State.Deploy;
            }
            Backend.Respond(context, 200, Encoding.UTF8.GetBytes(info.ToJsonString()), "application/json");
        }

        [Route("deploy/")]
        static void Package(Backend backend, HttpListenerContext context, string path)
        {
            Match match = packageName_.Match(path);
            byte[] package = null;
            lock (backend.State)
            {
                if (match.Success && match.Groups[1].Value == backend.State.Deploy && backend.State.Languages.Contains(match.Groups[2].Value))
                    package = Encode(backend.State, match.Groups[2].Value);
            }
            if (package == null)
                Backend.NotFound(context, path);
            else
                Backend.Respond(context, 200, package, "application/x-amf");
        }

        public static byte[] Encode(ServerState state, string lang)
        {
            var root = new AmfArray();
            foreach (var table in state.Tables)
                root.AssociativeElements[table.Key] = ToAmf(table.Value, state, lang);
            return AmfWriter.Serialize(root);
        }

        /// <summary>
        /// Arrays become dense AMF arrays, objects anonymous AMF objects (an object of languages
        /// only is a text: its lang member), whole numbers integers (doubles when out of range).
        /// </summary>
        public static object ToAmf(JsonNode node, ServerState state, string lang)
        {
            if (node is JsonArray array)
            {
                var amf = new AmfArray();
                foreach (JsonNode element in array)
                    amf.DenseElements.Add(ToAmf(element, state, lang));
                return amf;
            }
            if (node is JsonObject obj)
            {
                if (obj.Count > 0 && obj.All(p => state.Languages.Contains(p.Key)))
                    return (string)(obj[lang] ?? obj.First().Value);
                var amf = new AmfObject();
                foreach (var pair in obj)
                    amf.Properties[pair.Key] = ToAmf(pair.Value, state, lang);
                return amf;
            }
            if (node == null)
                return null;
            var value = node.AsValue();
            switch (value.GetValueKind())
            {
                case JsonValueKind.String:
                    return (string)value;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return (bool)value;
                default:
                    if (value.TryGetValue(out long whole))
                        return whole;
                    return (double)value;
            }
        }
    }
}
