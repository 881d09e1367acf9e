/*
 * Stores one float per polyline point, plus an optional range that ResetMinMaxValues sets to 0 to
 * 50.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class FloatPoints : DataPoints<float>
    {
        public float? minValue;
        public float? maxValue;

        public FloatPoints()
        {
            ResetMinMaxValues();
        }

        public void ResetMinMaxValues()
        {
            minValue = 0;
            maxValue = 50;
        }
    }
}
