/*
 * Copies Vector2 and ushort arrays into new Vector3 and int arrays, element by element; a null
 * array gives null.
 */
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicUtility
    {
        public static Vector3[] toVector3Array(Vector2[] array)
        {
            if (array == null) return null;

            var result = new Vector3[array.Length];
            for (int i = 0; i < array.Length; i++)
                result[i] = array[i];
            return result;
        }

        public static int[] ToInt(ushort[] array)
        {
            if (array == null) return null;

            var result = new int[array.Length];
            for (int i = 0; i < array.Length; i++)
                result[i] = array[i];
            return result;
        }
    }
}
