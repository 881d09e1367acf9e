using UnityEngine;

namespace Magic
{
    /// <summary>
    /// Settings asset loaded from Resources under the class name, e.g. Resources/FogParams.
    /// </summary>
    public class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                // Loaded again when the cached asset was destroyed or never found.
                if (_instance == null)
                {
                    _instance = Resources.Load<T>(typeof(T).Name);
                }

                return _instance;
            }
        }
    }
}
