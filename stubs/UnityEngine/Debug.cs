// Stand-in for UnityEngine.Debug (headless): logs go to the console; exceptions are also kept in Host.Errors.
using System;

namespace UnityEngine;

public class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

    public static void LogException(Exception exception)
    {
        lock (Host.Errors) Host.Errors.Add(exception);
        Console.Error.WriteLine(exception);
    }
}
