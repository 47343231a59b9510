/*
 * Passes the game's messages straight to Unity's Debug.Log, Debug.LogError and Debug.Assert,
 * adding nothing to them.
 */
using UnityEngine;

namespace Core.Debugging
{
    /// <summary>
    /// The game's messages, to Unity's log.
    /// </summary>
    public static class Debugger
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void Error(string message)
        {
            Debug.LogError(message);
        }

        public static void Assert(bool condition, string message)
        {
            // Unity logs the message only when the condition is false.
            Debug.Assert(condition, message);
        }
    }
}
