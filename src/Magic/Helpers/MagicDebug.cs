/*
 * Passes an error message on unchanged to Unity's Debug.LogError.
 */
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicDebug
    {
        public static void DebugLogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
