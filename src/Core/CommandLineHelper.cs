using System;

namespace CleanupToolbox.Core;

internal static class CommandLineHelper
{
    /// <summary>
    /// The program path in a startup command, with environment variables expanded: the text inside
    /// leading quotes, else everything up to ".exe" before the arguments, else the first token.
    /// Null when there is none.
    /// </summary>
    public static string ExtractExecutable(string command)
    {
        if (string.IsNullOrWhiteSpace(command)) return null;
        string text = Environment.ExpandEnvironmentVariables(command).Trim();

        if (text.StartsWith("\"", StringComparison.Ordinal))
        {
            int close = text.IndexOf('"', 1);
            string quoted = close < 0 ? text.Substring(1) : text.Substring(1, close - 1);
            return quoted.Length == 0 ? null : quoted;
        }

        int exe = text.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        while (exe >= 0)
        {
            int end = exe + ".exe".Length;
            if (end == text.Length || char.IsWhiteSpace(text[end])) return text.Substring(0, end);
            exe = text.IndexOf(".exe", end, StringComparison.OrdinalIgnoreCase);
        }

        int space = text.IndexOfAny(new[] { ' ', '\t' });
        return space < 0 ? text : text.Substring(0, space);
    }
}
