/*
 * Holds a per-object fog toggle and depth gradient, baked into a 1D texture as wide as the fog
 * ramp render texture. The texture is built lazily on first read and rebuilt on every inspector
 * change, after which the art setting manager is told to refresh.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode()]
    public class FogSetting : MonoBehaviour
    {
        public bool enableFog = false;
        [ShowOnCondition("enableFog", false)]
        public Gradient fogZ;
        private Texture2D _fogGradientTexture2D;
        public Texture2D fogGradientTexture2D
        {
            get
            {
                // Built once here; later gradient edits reach it only through OnValidate.
                if (!_fogGradientTexture2D)
                {
                    _fogGradientTexture2D = TextureForge.GetTexture1DFromGradient(fogZ, FogParams.Instance.fogRampRt.width);
                }
                return _fogGradientTexture2D;
            }
        }
        private ArtSetting _artSetting;
        private ArtSetting artSetting
        {
            get
            {
                if (!_artSetting)
                {
                    _artSetting = GetComponent<ArtSetting>();
                }
                return _artSetting;
            }
        }
        private void OnValidate()
        {
            _fogGradientTexture2D = TextureForge.GetTexture1DFromGradient(fogZ, FogParams.Instance.fogRampRt.width);
            SingletonMagic<ArtSettingManager>.singleton.ForceUpdateArtsetting();
        }
    }
}
