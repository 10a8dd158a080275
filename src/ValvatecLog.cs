/*
 * Static logging methods shaped like UnityEngine's Debug family: plain, format, warning and error,
 * each with and without a context object. Every body is empty, so any call returns without output.
 */
using UnityEngine;

public sealed class ValvatecLog
{

    public static void Log(object _msg)
    {
    }

    /// <summary>
    /// Object here is UnityEngine.Object, brought in by the using directive, not System.Object.
    /// </summary>
    public static void Log(object _msg, Object _context)
    {
    }

    public static void LogFormat(string _format, params object[] _args)
    {
    }

    public static void LogFormat(Object _context, string _format, params object[] _args)
    {
    }

    public static void LogWarning(object _msg)
    {
    }

    public static void LogWarning(object _msg, Object _context)
    {
    }

    public static void LogWarningFormat(string _format, params object[] _args)
    {
    }

    public static void LogWarningFormat(Object _context, string _format, params object[] _args)
    {
    }

    public static void LogError(object _msg)
    {
    }

    public static void LogError(object _msg, Object _context)
    {
    }

    public static void LogErrorFormat(string _format, params object[] _args)
    {
    }

    public static void LogErrorFormat(Object _context, string _format, params object[] _args)
    {
    }
}
