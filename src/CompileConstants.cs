/// <summary>
/// Build settings of this build: the standalone desktop player.
/// </summary>
public static class CompileConstants
{
    public const bool EDITOR = false;
    public const bool MOBILE = false;
    public const bool ANDROID = false;

    /// <summary>
    /// Platform name sent as "pf" and looked up in the deploy server's versions.info.
    /// </summary>
    public const string PLATFORM = "standalone";

    /// <summary>
    /// Bundle type in the content package name, deploy_{n}_{lang}_{BUNDLE_TYPE}.amf3.
    /// </summary>
    public const string BUNDLE_TYPE = "hd";
}
