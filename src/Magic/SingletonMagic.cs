using UnityEngine;

namespace Magic
{
    /// <summary>
    /// One instance per scene: Awake registers it, and singleton finds it in the scene when none is
    /// registered yet (or the registered one was destroyed).
    /// </summary>
    public class SingletonMagic<T> : MonoBehaviour where T : SingletonMagic<T>
    {
        protected static T _instance;

        public static T singleton
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }

                return _instance;
            }
        }

        public virtual void Awake()
        {
            _instance = (T)this;
        }
    }
}
