/*
 * Stores one bool per polyline point, with all behaviour inherited from DataPoints.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class BoolPoints : DataPoints<bool>
    {
    }
}
