/*
 * Static logging helpers over Unity's Debug log, with each message prefixed by a local timestamp.
 * The Conditional attributes remove calls to t/tt unless tracelogging is defined, d/dt unless
 * tracelogging or debuglogging is defined, and w/wt unless one of those or warnlogging is defined.
 * Calls to e/et are always kept. The two-letter variants throttle output per sender, and each
 * level keeps its own dictionary of last output times.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SLog : MonoBehaviour
{
    /// <summary>
    /// Keyed by sender; an entry is added for each new sender and never removed.
    /// </summary>
    static Dictionary<string, float> lastTraceTimes = new Dictionary<string, float>();
    static Dictionary<string, float> lastDebugTimes = new Dictionary<string, float>();
    static Dictionary<string, float> lastWarnTimes = new Dictionary<string, float>();
    static Dictionary<string, float> lastErrorTimes = new Dictionary<string, float>();

    /// <summary>
    /// Local wall-clock time to a ten-thousandth of a second, used as the prefix of every line.
    /// </summary>
    public static string LogTime
    {
        get { return DateTime.Now.ToString("yyyyMMdd HH:mm:ss.ffff"); }
    }

    [System.Diagnostics.Conditional("tracelogging")]
    public static void t(string message)
    {
        Debug.Log("T:" + LogTime + ": " + message);
    }

    [System.Diagnostics.Conditional("tracelogging")]
    public static void tt(string sender, string message, float minDelay = 1.0f)
    {
        // A null sender cannot be a dictionary key, so it is reported as an error instead of being
        // logged.
        if (sender == null)
        {
            e("SLog::tt - called with null sender and message '" + message + "'.");
            return;
        }
        // A sender prints when it has no entry yet or when more than minDelay real seconds have
        // passed since its last printed message. With minDelay 1.0 and a print at 10.0, a call at
        // 10.5 is dropped and one at 11.2 prints. Dropped calls leave the stored time unchanged.
        if (!lastTraceTimes.ContainsKey(sender) || Time.realtimeSinceStartup - lastTraceTimes[sender] > minDelay)
        {
            Debug.Log("T:" + LogTime + ": " + sender + " - " + message);
            lastTraceTimes[sender] = Time.realtimeSinceStartup;
        }
    }

    [System.Diagnostics.Conditional("tracelogging")]
    [System.Diagnostics.Conditional("debuglogging")]
    public static void d(string message)
    {
        Debug.Log(LogTime + ": " + message);
    }

    [System.Diagnostics.Conditional("tracelogging")]
    [System.Diagnostics.Conditional("debuglogging")]
    public static void dt(string sender, string message, float minDelay = 1.0f)
    {
        if (sender == null)
        {
            e("SLog::dt - called with null sender and message '" + message + "'.");
            return;
        }
        if (!lastDebugTimes.ContainsKey(sender) || Time.realtimeSinceStartup - lastDebugTimes[sender] > minDelay)
        {
            Debug.Log(LogTime + ": " + sender + " - " + message);
            lastDebugTimes[sender] = Time.realtimeSinceStartup;
        }
    }

    [System.Diagnostics.Conditional("tracelogging")]
    [System.Diagnostics.Conditional("warnlogging")]
    [System.Diagnostics.Conditional("debuglogging")]
    public static void w(string message)
    {
        Debug.LogWarning(LogTime + ": " + message);
    }

    [System.Diagnostics.Conditional("tracelogging")]
    [System.Diagnostics.Conditional("debuglogging")]
    [System.Diagnostics.Conditional("warnlogging")]
    public static void wt(string sender, string message, float minDelay = 1.0f)
    {
        if (sender == null)
        {
            e("SLog::wt - called with null sender and message '" + message + "'.");
            return;
        }
        if (!lastWarnTimes.ContainsKey(sender) || Time.realtimeSinceStartup - lastWarnTimes[sender] > minDelay)
        {
            Debug.LogWarning(LogTime + ": " + sender + " - " + message);
            lastWarnTimes[sender] = Time.realtimeSinceStartup;
        }
    }

    public static void e(string message)
    {
        Debug.LogError(LogTime + ": " + message);
    }

    public static void et(string sender, string message, float minDelay = 1.0f)
    {
        if (sender == null)
        {
            e("SLog::et - called with null sender and message '" + message + "'.");
            return;
        }
        if (!lastErrorTimes.ContainsKey(sender) || Time.realtimeSinceStartup - lastErrorTimes[sender] > minDelay)
        {
            Debug.LogError(LogTime + ": " + sender + " - " + message);
            lastErrorTimes[sender] = Time.realtimeSinceStartup;
        }

    }
}
