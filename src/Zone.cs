using System.Collections.Generic;
using UnityEngine;

namespace Magic.Visual
{
    /// <summary>
    /// Every enabled zone of type T is listed in zones, with an intensity from 0 to 1.
    /// </summary>
    public class Zone<T> : MonoBehaviour where T : Zone<T>
    {
        public static List<T> zones = new List<T>();

        [SerializeField, Range(0, 1)] private float intensity = 1;

        public float Intensity => intensity;

        public T This => (T)this;

        protected virtual void OnEnable()
        {
            if (!zones.Contains(This))
                zones.Add(This);
        }

        protected virtual void OnDisable()
        {
            zones.Remove(This);
        }
    }
}
