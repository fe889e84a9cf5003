using System;
using System.Collections.Generic;

namespace TelnoFen.Utils
{
    /// <summary>
    /// Reads Unity-style options "-key value" (a key with no value gets ""). Keys come back
    /// without the dash; "--key" is not an option of this kind and is skipped.
    /// </summary>
    public static class CommandLineArgumentsConductor
    {
        /// <summary>The command line read; the process's own unless a host sets another.</summary>
        public static string[] commandLine = Environment.GetCommandLineArgs();

        public static Dictionary<string, string> GetArguments()
        {
            var arguments = new Dictionary<string, string>();
            for (int i = 0; i < commandLine.Length; i++)
            {
                if (!IsKey(commandLine[i]))
                    continue;
                bool hasValue = i + 1 < commandLine.Length && !IsKey(commandLine[i + 1]);
                arguments[commandLine[i].Substring(1)] = hasValue ? commandLine[++i] : string.Empty;
            }
            return arguments;
        }

        static bool IsKey(string argument)
        {
            return argument.Length > 1 && argument[0] == '-' && argument[1] != '-' && !char.IsDigit(argument[1]);
        }
    }
}
