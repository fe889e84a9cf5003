namespace TelnoFen.Infrastructure
{
    public static class VersionUtil
    {
        /// <summary>
        /// True when the current version is not older than build. Versions are dotted numbers
        /// compared part by part; a missing part counts as 0, so "1.2" equals "1.2.0".
        /// </summary>
        public static bool Compare(string current, string build)
        {
            string[] a = current.Trim().Split('.');
            string[] b = build.Trim().Split('.');
            for (int i = 0; i < a.Length || i < b.Length; ++i)
            {
                int x = i < a.Length ? int.Parse(a[i]) : 0;
                int y = i < b.Length ? int.Parse(b[i]) : 0;
                if (x != y)
                {
                    return x > y;
                }
            }
            return true;
        }
    }
}
