// Stand-in for the Unity player: boots the first scene (one Executer), runs frames and carries out a person's commands.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using MagicCraft.GameStates;
using MagicCraft.GUI;
using TelnoFen.Utils;
using UnityEngine;

namespace PlayerStandIn
{
    /// <summary>
    /// The player's part, driven in-process by Program and the tests: Start boots the scene,
    /// Execute carries out one command line and returns what a person reads. Frames are 1/60 s
    /// of game time; Paced also holds them to the clock, else they run as fast as they can with a
    /// 1 ms pause each for the network threads. Waits (wait, and click/type/submit looking for
    /// their target) are limited in real seconds.
    /// </summary>
    public class PlayerDriver
    {
        public const string Commands = "click <text>, drag <slot> <slot|out>, type <input> <text>, submit <input>, key <KeyCode>, hold <KeyCode>, release <KeyCode>, mouse <0|1> down|up, axis <name> <value>, frames <n>, wait <text>, screen, scene, quit";

        public bool Paced;
        public double WaitSeconds = 30;
        public double FindSeconds = 5;
        public bool Done => quit_ || Host.QuitRequested;

        readonly Stopwatch clock_ = Stopwatch.StartNew();
        double nextFrame_;
        int errors_;
        bool quit_;

        /// <summary>
        /// A fresh engine and game (the game's singletons dropped), the command line handed to the
        /// game's CommandLineArgumentsConductor, the mouse at the middle of the screen, and the
        /// first scene: one GameObject holding Executer (its Start runs on the first frame).
        /// </summary>
        public static PlayerDriver Start(string resourcesFolder, string runFolder, string[] commandLine)
        {
            Host.Boot(resourcesFolder, runFolder);
            SingletonManager.Dispose();
            Host.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            CommandLineArgumentsConductor.commandLine = commandLine;
            new GameObject("Executer").AddComponent<Executer>();
            return new PlayerDriver();
        }

        public void Frame()
        {
            Host.Frame();
            if (!Paced)
            {
                Thread.Sleep(1);
                return;
            }
            double now = clock_.Elapsed.TotalSeconds;
            nextFrame_ = Math.Max(nextFrame_ + Host.FrameTime, now - 0.25);
            if (nextFrame_ > now)
                Thread.Sleep(TimeSpan.FromSeconds(nextFrame_ - now));
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n && !Done; i++)
                Frame();
        }

        /// <summary>Frames until the condition holds (checked before each frame) or the seconds run out.</summary>
        public bool RunUntil(Func<bool> condition, double seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds || Done)
                    return false;
                Frame();
            }
            return true;
        }

        /// <summary>One command line; returns the text to print ("" for a blank line or a # comment; " #" ends a command).</summary>
        public string Execute(string line)
        {
            line = (line ?? "").Trim();
            int comment = line.IndexOf(" #");
            if (comment > 0)
                line = line.Substring(0, comment).Trim();
            if (line.Length == 0 || line[0] == '#')
                return "";
            int space = line.IndexOf(' ');
            string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string result;
            try
            {
                result = Run(command, rest);
            }
            catch (Exception e)
            {
                result = "error: " + e.Message;
            }
            var text = new StringBuilder(result);
            lock (Host.Errors)
            {
                for (; errors_ < Host.Errors.Count; errors_++)
                    text.Append("\ngame error: ").Append(Host.Errors[errors_].GetType().Name).Append(": ").Append(Host.Errors[errors_].Message);
            }
            return text.ToString();
        }

        string Run(string command, string rest)
        {
            switch (command)
            {
                case "click":
                    return Click(rest);
                case "drag":
                    return Drag(rest);
                case "type":
                case "submit":
                    return InputCommand(command, rest);
                case "key":
                case "hold":
                case "release":
                    KeyCode key;
                    if (!Enum.TryParse(rest, true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
                        return "unknown key: " + rest;
                    if (command == "key")
                        Host.PressKey(key);
                    else
                        Host.SetKey(key, command == "hold");
                    Frames(command == "key" ? 2 : 1);
                    return "ok";
                case "mouse":
                    string[] mouse = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (mouse.Length != 2 || (mouse[0] != "0" && mouse[0] != "1") || (mouse[1] != "down" && mouse[1] != "up"))
                        return "usage: mouse <0|1> down|up";
                    Host.SetMouseButton(mouse[0][0] - '0', mouse[1] == "down");
                    Frame();
                    return "ok";
                case "axis":
                    int last = rest.LastIndexOf(' ');
                    float value;
                    if (last < 0 || !float.TryParse(rest.Substring(last + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        return "usage: axis <name> <value>";
                    Host.SetAxis(rest.Substring(0, last).Trim(), value);
                    return "ok";
                case "frames":
                    int n;
                    if (!int.TryParse(rest, out n) || n < 0)
                        return "usage: frames <n>";
                    Frames(n);
                    return "ok";
                case "wait":
                    if (rest.Length == 0)
                        return "usage: wait <text>";
                    return RunUntil(() => ScreenReader.ShowsLabel(rest), WaitSeconds) ? "ok" : "timeout: no label shows \"" + rest + "\" after " + WaitSeconds + " s";
                case "screen":
                    return ScreenReader.Screen();
                case "scene":
                    return ScreenReader.Scene();
                case "quit":
                    Host.Quit();
                    quit_ = true;
                    return "ok";
                default:
                    return "unknown command: " + command + " (commands: " + Commands + ")";
            }
        }

        string Click(string text)
        {
            if (text.Length == 0)
                return "usage: click <text>";
            Component target = null;
            bool disabled = false;
            RunUntil(() => (target = ScreenReader.FindClickable(text, out disabled)) != null && !disabled, FindSeconds);
            if (target == null)
                return "not found: " + text;
            if (disabled)
                return "disabled: " + text;
            target.SendMessage("OnClick");
            Frame();
            return "ok";
        }

        /// <summary>
        /// As NGUI does for a person's drag: OnDragStart to the slot view dragged, then OnDrop
        /// (with it) to the slot view it is let go on, or, for "out", to the window's drop surface.
        /// </summary>
        string Drag(string rest)
        {
            string[] names = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length != 2)
                return "usage: drag <slot> <slot|out>";
            Component from = null, to = null;
            Func<string, Component> find = name => name == "out" ? ScreenReader.All<DropSurfaceUI>().FirstOrDefault(d => d.gameObject.activeInHierarchy) : ScreenReader.FindSlot(name);
            RunUntil(() => (from = ScreenReader.FindSlot(names[0])) != null && (to = find(names[1])) != null, FindSeconds);
            if (from == null || to == null)
                return "not found: " + (from == null ? names[0] : names[1] == "out" ? "a drop surface" : names[1]);
            from.SendMessage("OnDragStart");
            to.SendMessage("OnDrop", from.gameObject);
            Frame();
            return "ok";
        }

        string InputCommand(string command, string rest)
        {
            string name = rest, text = "";
            if (rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0)
            {
                name = rest.Substring(1, rest.IndexOf('"', 1) - 1);
                text = rest.Substring(name.Length + 2).TrimStart();
            }
            else if (rest.IndexOf(' ') > 0)
            {
                name = rest.Substring(0, rest.IndexOf(' '));
                text = rest.Substring(name.Length + 1).TrimStart();
            }
            if (name.Length == 0)
                return "usage: " + (command == "type" ? "type <input> <text>" : "submit <input>");
            UIInput input = null;
            RunUntil(() => (input = ScreenReader.FindInput(name)) != null, FindSeconds);
            if (input == null)
                return "not found: " + name;
            if (command == "type")
                input.value = text;
            else
                input.Submit();
            Frame();
            return "ok";
        }
    }
}
