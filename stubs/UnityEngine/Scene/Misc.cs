// Part of the plain Unity stand-in: stands in for the small types of UnityEngine.Playables, UnityEngine.Events
// and UnityEngine.Assertions (src only names these namespaces).
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    // As in Unity, a failed assertion is logged unless raiseExceptions is set.
    public static class Assert
    {
        public static bool raiseExceptions = false;

        public static void IsTrue(bool condition, string message = null)
        {
            if (condition) return;
            var e = new AssertionException("Assertion failure. Value was False", message);
            if (raiseExceptions) throw e;
            Debug.LogException(e);
        }

        public static void IsFalse(bool condition, string message = null) => IsTrue(!condition, message);
    }
}
