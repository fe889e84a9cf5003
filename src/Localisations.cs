using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts of the current language by key. Init picks the language from the system; the texts come
/// with the content package, which fills vocabulary. Get gives the key back when it has no text,
/// so a text that is passed to Get again comes back unchanged. The named members are the texts
/// of the keys of the same name.
/// </summary>
public static class Localisations
{
    public static string lang;
    public static Dictionary<string, string> vocabulary = new Dictionary<string, string>();

    public static string Enter { get { return Get(nameof(Enter)); } }
    public static string UI_Auth_Authorization { get { return Get(nameof(UI_Auth_Authorization)); } }
    public static string UI_Auth_Login { get { return Get(nameof(UI_Auth_Login)); } }
    public static string UI_Auth_LogoutConfirm { get { return Get(nameof(UI_Auth_LogoutConfirm)); } }
    public static string UI_Auth_Password { get { return Get(nameof(UI_Auth_Password)); } }
    public static string UI_Auth_Register { get { return Get(nameof(UI_Auth_Register)); } }
    public static string UI_Auth_RegisterNewUser { get { return Get(nameof(UI_Auth_RegisterNewUser)); } }
    public static string UI_Auth_Remember { get { return Get(nameof(UI_Auth_Remember)); } }
    public static string UI_Auth_ThanksForRegistration { get { return Get(nameof(UI_Auth_ThanksForRegistration)); } }
    public static string UI_Auth_TypeYourEmail { get { return Get(nameof(UI_Auth_TypeYourEmail)); } }
    public static string UI_Auth_TypeYourNickname { get { return Get(nameof(UI_Auth_TypeYourNickname)); } }
    public static string UI_Auth_TypeYourPassword { get { return Get(nameof(UI_Auth_TypeYourPassword)); } }

    public static void Init()
    {
        lang = Application.systemLanguage == SystemLanguage.Russian ? "ru" : "en";
        vocabulary = new Dictionary<string, string>();
    }

    public static string Get(string key)
    {
        string text;
        return key != null && vocabulary.TryGetValue(key, out text) ? text : key;
    }
}
