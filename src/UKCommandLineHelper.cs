using System;

/// <summary>
/// Reads flags and values from a command line as given by Environment.GetCommandLineArgs().
/// Names are matched exactly, with their dashes, e.g. "--no-pd" or "-bot". A value is the
/// argument after its name ("-user alice") or follows an equals sign ("-user=alice").
/// </summary>
public static class UKCommandLineHelper
{
    /// <summary>
    /// True when name appears as an argument on its own or with "=value".
    /// </summary>
    public static bool HasParameter(string[] args, string name)
    {
        if (args == null)
        {
            return false;
        }
        foreach (var arg in args)
        {
            if (arg == name || (arg != null && arg.StartsWith(name + "=", StringComparison.Ordinal)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The value given for name, or defaultValue when name is missing or is the last argument with
    /// nothing after it. The first occurrence wins.
    /// </summary>
    public static string GetParameterValue(string[] args, string name, string defaultValue)
    {
        if (args == null)
        {
            return defaultValue;
        }
        for (int i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            if (arg == null)
            {
                continue;
            }
            if (arg == name)
            {
                return i + 1 < args.Length ? args[i + 1] : defaultValue;
            }
            if (arg.StartsWith(name + "=", StringComparison.Ordinal))
            {
                return arg.Substring(name.Length + 1);
            }
        }
        return defaultValue;
    }
}
