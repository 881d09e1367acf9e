/*
 * A zone carrying a fog profile that GlobalFogSetting blends in by the zone's intensity.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class ArtsettingZone : Zone<ArtsettingZone>
    {
        public GlobalFogData globalFogData;
    }
}
