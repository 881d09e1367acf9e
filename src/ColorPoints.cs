/*
 * Stores one Color per polyline point, with all behaviour inherited from DataPoints.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class ColorPoints : DataPoints<Color>
    {
    }
}
