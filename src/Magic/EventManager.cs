using System;
using System.Collections.Generic;

namespace Magic
{
    /// <summary>
    /// Listeners by event id; TriggerEvent calls every listener of that id with the given parameter.
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<int, Action<object>> listeners = new Dictionary<int, Action<object>>();

        public static void AddListener(int eventId, Action<object> listener)
        {
            listeners.TryGetValue(eventId, out var current);
            listeners[eventId] = current + listener;
        }

        public static void RemoveListener(int eventId, Action<object> listener)
        {
            if (!listeners.TryGetValue(eventId, out var current)) return;

            current -= listener;
            if (current == null)
                listeners.Remove(eventId);
            else
                listeners[eventId] = current;
        }

        public static void TriggerEvent(int eventId, object param = null)
        {
            // The delegate is a snapshot, so listeners may add or remove themselves while it runs.
            if (listeners.TryGetValue(eventId, out var current))
                current?.Invoke(param);
        }
    }
}
