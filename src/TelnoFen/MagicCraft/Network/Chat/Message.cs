/*
 * Holds one chat message read from an AMF object and renders it as an NGUI colour-tagged line.
 * ReadAMF fills the fields from server data, ToBBString formats time, linked name and text, and
 * CompareByTime orders messages. TestChatFiller builds random messages into a Channel and sorts
 * it.
 */
using Interlace.Amf;
using System;
using UnityEngine;

namespace TelnoFen.MagicCraft.Network.Chat
{
    public class Message
    {
        public static SessionManager sessionManager;

        public string persId = "0";
        public string persName = "NoName";
        public int persType;
        public string lang = "en";
        public int type;
        public string text = string.Empty;
        public long ts;

        public readonly string[] colors = new string[] { "FFFFFF", "FF7F00" };

        public Message()
        {
        }

        /// <summary>
        /// pers_name and lang pass through locals, so their defaults survive a missing key; the
        /// other fields are out arguments and take whatever TryGet assigns, even when the key is
        /// absent.
        /// </summary>
        public void ReadAMF(AmfObject amf)
        {
            AmfHelper.TryGet(amf, "pers_id", out persId);
            if (AmfHelper.TryGet(amf, "pers_name", out string name))
                persName = name;
            AmfHelper.TryGet(amf, "pers_type", out persType);
            if (AmfHelper.TryGet(amf, "lang", out string language))
                lang = language;
            AmfHelper.TryGet(amf, "type", out type);
            AmfHelper.TryGet(amf, "text", out text);
            if (amf.Properties.ContainsKey("ts"))
            {
                // Convert.ToInt64 accepts whichever numeric type the AMF decoder produced for ts.
                ts = Convert.ToInt64(amf.Properties["ts"]);
            }
        }

        public string ToBBString()
        {
            DateTime offset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ts is taken as seconds since the Unix epoch, e.g. 3600 becomes 01:00:00 UTC before
            // conversion to local time.
            DateTime d = offset.AddMilliseconds(ts * 1000).ToLocalTime();

            // The name colour comes from persType: 0 or 1 picks the first entry, 2 the second.
            return string.Format("[AFAFAF]{0}[-] [{4}][u][url={1}]{2}[/url][/u]: [-][AFAFAF]{3}[-]", d.ToString("HH:mm:ss"), persId, persName, text, colors[Math.Max(persType, 1) - 1]);
        }

        /// <summary>
        /// Comparison for List.Sort, ascending by timestamp.
        /// </summary>
        public static int CompareByTime(Message A, Message B)
        {
            return A.ts.CompareTo(B.ts);
        }
    }

    public class TestChatFiller
    {
        public static readonly string[] testNames = new string[] { "Pilgrim", "Quillon", "Brannock", "Veltmoor", "Ostrander" };
        public static readonly string[] testWords = new string[] { "i", "am", "are", "the", "is", "temp", "test", "sword", "block", "rock", "grass", "water", "air", "go", "walk", "hide", "drop", "hit", "pretty", "stupid", "normal", "something", "WORD" };

        public static string RandomHEXColor()
        {
            // Each channel is 0 to 255 as two hex digits, e.g. 255, 0, 16 gives "[FF0010]".
            return string.Format("[{0:X2}{1:X2}{2:X2}]", UnityEngine.Random.Range(0, 256), UnityEngine.Random.Range(0, 256), UnityEngine.Random.Range(0, 256));
        }
        public static void GenerateTestChat(Channel chan, int messageCount)
        {
            for (int c = 0; c < messageCount; c++)
            {
                int id = UnityEngine.Random.Range(0, testNames.Length);

                Message gen = new Message();
                gen.persId = id.ToString();
                gen.persName = testNames[id];
                gen.text = string.Empty;
                // The int Random.Range excludes its upper bound, so a message has 1 to 37 words:
                // tcount - 1 from the loop plus the final one, each followed by a space.
                int tcount = UnityEngine.Random.Range(1, 38);
                for (int i = 0; i < tcount - 1; i++)
                {
                    // About one word in five is wrapped in a random colour tag closed by [-].
                    if (UnityEngine.Random.value > 0.8f)
                        gen.text += RandomHEXColor() + testWords[UnityEngine.Random.Range(0, testWords.Length)] + "[-]";
                    else
                        gen.text += testWords[UnityEngine.Random.Range(0, testWords.Length)];
                    gen.text += " ";
                }

                gen.text += testWords[UnityEngine.Random.Range(0, testWords.Length)] + " ";
                // Spaces messages 100000 seconds apart so they sort in creation order.
                gen.ts = c * 100000;
                chan.AddMessage(gen);
            }
            chan.SortList();
        }
    }
}
