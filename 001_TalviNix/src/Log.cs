/*
 * Static helpers that prefix a message with its channel in brackets and pass it with its args to
 * Unity's formatted console logging.
 */
using UnityEngine;

namespace TalviNix
{
  public static class Log
  {
    public static void Message(string channel, string message, params object[] args)
    {
      // Message("AI", "hp {0}", 5) logs "[AI] hp 5".
      Debug.LogFormat($"[{channel}] {message}", args);
    }

    public static void Warning(string channel, string message, params object[] args)
    {
      Debug.LogWarningFormat($"[{channel}] {message}", args);
    }

    public static void Error(string channel, string message, params object[] args)
    {
      Debug.LogErrorFormat($"[{channel}] {message}", args);
    }
  }
}
