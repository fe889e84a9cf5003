namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// Server addresses. Options and overrides set only the base parts (host[:port], or a full
    /// http address) and ROOT; AUTH_URL and DEPLOY_URL are built from them when read.
    /// </summary>
    public static class ServerConfig
    {
        public static string AUTH_BASE_URL = "127.0.0.1:8040";
        public static string DEPLOY_BASE_URL = "127.0.0.1:8040";
        public static string ROOT = "";

        /// <summary>Where the auth commands are posted, e.g. http://127.0.0.1:8040/auth.</summary>
        public static string AUTH_URL { get { return GetRoot(AUTH_BASE_URL) + "auth"; } }

        /// <summary>Default hosting of the deploy files, e.g. http://127.0.0.1:8040/.</summary>
        public static string DEPLOY_URL { get { return GetRoot(DEPLOY_BASE_URL); } }

        static string GetRoot(string baseUrl)
        {
            string url = baseUrl.Contains("://") ? baseUrl : "http://" + baseUrl;
            return url.TrimEnd('/') + ROOT + "/";
        }
    }
}
