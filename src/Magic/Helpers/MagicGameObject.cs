using UnityEngine;
using Object = UnityEngine.Object;

namespace Magic.Helpers
{
    public static class MagicGameObject
    {
        /// <summary>
        /// Destroy in play mode, DestroyImmediate in edit mode (where Destroy is not allowed).
        /// </summary>
        public static void Destroy(Object obj, bool allowDestroyingAssets)
        {
            if (Application.isPlaying)
                Object.Destroy(obj);
            else
                Object.DestroyImmediate(obj, allowDestroyingAssets);
        }

        /// <summary>
        /// Sets transform.localScale while its children keep their world position and size: each
        /// child's local position and scale are multiplied by old scale / new scale per axis (an
        /// axis going to or from 0 is left as it is). Sizes stay exact for children not rotated
        /// relative to the transform, or when the scale changes uniformly.
        /// </summary>
        public static void SetLocalTransformWithoutAffectingChildrens(Transform transform, Vector3 scale)
        {
            Vector3 oldScale = transform.localScale;
            var ratio = new Vector3(Ratio(oldScale.x, scale.x), Ratio(oldScale.y, scale.y), Ratio(oldScale.z, scale.z));

            transform.localScale = scale;

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                child.localPosition = Vector3.Scale(child.localPosition, ratio);
                child.localScale = Vector3.Scale(child.localScale, ratio);
            }
        }

        private static float Ratio(float oldValue, float newValue)
        {
            return oldValue == 0f || newValue == 0f ? 1f : oldValue / newValue;
        }
    }
}
