// Stand-in for the game's backend (deploy/auth/realm servers): the in-memory state every handler reads and changes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace BackendStandIn
{
    /// <summary>One build of the client that versions.info lists: platform, version, download url.</summary>
    public class BuildInfo
    {
        public string pf;
        public string build;
        public string url;
    }

    /// <summary>
    /// All the backend knows, read from the data folder at Start and changed by the requests.
    /// Partial: each area of the backend adds its own part in its own file (commands run under
    /// lock (State)). This part: the deploy (data/deploy.json), the content tables
    /// (data/tables/&lt;table&gt;.json), the static files (data/static) and the request log.
    /// </summary>
    public partial class ServerState
    {
        public readonly string DataFolder;
        public readonly string StaticFolder;

        /// <summary>The content version: the n of deploy/&lt;n&gt;/deploy_&lt;n&gt;_&lt;lang&gt;_&lt;bundle&gt;.amf3.</summary>
        public string Deploy;
        public List<BuildInfo> Builds = new List<BuildInfo>();

        /// <summary>The languages a package is served in; a text in the tables is a string or an object of these.</summary>
        public List<string> Languages = new List<string>();

        /// <summary>Content tables by name: an array of row objects, or one object (settings, texts).</summary>
        public Dictionary<string, JsonNode> Tables = new Dictionary<string, JsonNode>();

        /// <summary>Every request: "GET &lt;path&gt;" or "POST &lt;path&gt; &lt;cmd&gt;".</summary>
        public readonly List<string> Requests = new List<string>();

        public ServerState(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            StaticFolder = Path.Combine(DataFolder, "static") + Path.DirectorySeparatorChar;
            JsonNode deploy = JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "deploy.json")));
            Deploy = (string)deploy["deploy"];
            Languages = deploy["languages"].AsArray().Select(l => (string)l).ToList();
            foreach (JsonNode build in deploy["builds"].AsArray())
                Builds.Add(new BuildInfo { pf = (string)build["pf"], build = (string)build["build"], url = (string)build["url"] });
            foreach (string file in Directory.GetFiles(Path.Combine(DataFolder, "tables"), "*.json"))
                Tables[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(File.ReadAllText(file));
        }

        /// <summary>The rows of a table (none if it is missing or no array).</summary>
        public IEnumerable<JsonObject> Rows(string table)
        {
            return Tables.TryGetValue(table, out JsonNode node) && node is JsonArray rows ? rows.OfType<JsonObject>() : Enumerable.Empty<JsonObject>();
        }

        public void Note(string request)
        {
            lock (Requests)
                Requests.Add(request);
        }

        public int CountRequests(string request)
        {
            lock (Requests)
                return Requests.Count(r => r == request);
        }
    }
}
