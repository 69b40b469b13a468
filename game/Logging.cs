/*
 * The game's logger: BaseLogger writes each message whose level is on in currentLogLevels through
 * the engine's Debug log, GLogger is the short form the game code calls.
 */
using System;
using UnityEngine;

/// <summary>
/// Flags: levels combine by bitwise OR, and each method tests its own bit against currentLogLevels,
/// so INFO | ERROR (value 10) lets Info and Error through and drops Debug and Warning.
/// </summary>
[Flags]
public enum LogLevel
{
    NONE = 0,
    DEBUG = 1,
    INFO = 2,
    WARNING = 4,
    ERROR = 8,
    FATAL = 16,
}

public class BaseLogger
{
    /// <summary>
    /// The default (value 30) shows every level but DEBUG; setting NONE silences everything,
    /// including GLogger.Exception, which tests the FATAL bit.
    /// </summary>
    public static LogLevel currentLogLevels = LogLevel.INFO | LogLevel.WARNING | LogLevel.ERROR | LogLevel.FATAL;

    static string Format(string format, object[] args)
    {
        // With no arguments the text is returned unchanged, so a message that holds braces can be
        // logged without string.Format trying to read them as placeholders.
        return args == null || args.Length == 0 ? format : string.Format(format, args);
    }

    public static void Debug(string format, params object[] args)
    {
        if ((currentLogLevels & LogLevel.DEBUG) != 0) UnityEngine.Debug.Log("[DEBUG] " + Format(format, args));
    }

    public static void Info(string format, params object[] args)
    {
        if ((currentLogLevels & LogLevel.INFO) != 0) UnityEngine.Debug.Log("[INFO] " + Format(format, args));
    }

    public static void Warning(string format, params object[] args)
    {
        if ((currentLogLevels & LogLevel.WARNING) != 0) UnityEngine.Debug.LogWarning("[WARNING] " + Format(format, args));
    }

    public static void Error(string format, params object[] args)
    {
        if ((currentLogLevels & LogLevel.ERROR) != 0) UnityEngine.Debug.LogError("[ERROR] " + Format(format, args));
    }
}

public class GLogger : BaseLogger
{
    public static void Exception(Exception e)
    {
        if ((currentLogLevels & LogLevel.FATAL) != 0) UnityEngine.Debug.LogException(e);
    }

    public static void Assert(bool condition)
    {
        // This goes through Error, so a failed assert shows only while ERROR is on, and it logs
        // the current call stack rather than throwing.
        if (!condition) Error("Assert failed\n{0}", Environment.StackTrace);
    }
}
