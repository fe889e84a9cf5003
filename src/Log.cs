using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Game log. Lines go to standard error (standard output stays free for the player's own output),
/// each with the seconds since Init and a level.
/// </summary>
public static class Log
{
    private static readonly Stopwatch clock_ = Stopwatch.StartNew();
    private static readonly Dictionary<string, Stopwatch> chronology_ = new Dictionary<string, Stopwatch>();

    public static void Init()
    {
        clock_.Restart();
        chronology_.Clear();
    }

    public static void Info(string format, params object[] args)
    {
        Write("INFO", format, args);
    }

    public static void Warning(string format, params object[] args)
    {
        Write("WARN", format, args);
    }

    public static void Error(string format, params object[] args)
    {
        Write("ERROR", format, args);
    }

    public static void Exception(Exception e)
    {
        Write("ERROR", e.ToString(), null);
    }

    /// <summary>
    /// Debug output: the values, separated by spaces.
    /// </summary>
    public static void Temp(params object[] args)
    {
        Write("TEMP", string.Join(" ", args), null);
    }

    public static void ChronologyStart(string name)
    {
        chronology_[name] = Stopwatch.StartNew();
        Write("INFO", "{0}: started", new object[] { name });
    }

    public static void ChronologyStop(string name)
    {
        Stopwatch watch;
        if (chronology_.Remove(name, out watch))
        {
            Write("INFO", "{0}: {1} ms", new object[] { name, watch.ElapsedMilliseconds });
        }
    }

    /// <summary>
    /// Without arguments the text is written as it is, so braces in it need no escaping.
    /// </summary>
    private static void Write(string level, string format, object[] args)
    {
        string text = args == null || args.Length == 0 ? format : string.Format(format, args);
        Console.Error.WriteLine("[{0,9:F3}] {1} {2}", clock_.Elapsed.TotalSeconds, level, text);
    }
}
