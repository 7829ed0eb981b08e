/*
 * Offers static Log and LogWarning calls; both bodies are empty.
 */
using UnityEngine;
public class DebugWrapper
{
    public static void Log(object o)
    {
    }
    public static void LogWarning(object o)
    {
    }
}
