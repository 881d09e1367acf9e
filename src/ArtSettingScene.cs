/*
 * Holds scene-wide art parameters: the default art setting, background distance, shadow scale,
 * blur amount and the blur-everything switch.
 */
using Magic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class ArtSettingScene : SingletonMagic<ArtSettingScene>
    {
        public static ArtSettingScene activeArtsettingScene;
        public ArtSetting defaultArtSetting;
        public float backgroundDistance = 10, shadowScale = 1;
        [HideInInspector]
        public float globalBlur = 1f;
        public bool blurAll = false;

        public void Start()
        {
            // Registers itself as the active scene setting only when no ArtSettingManager sits on
            // the same object.
            if (!GetComponent<ArtSettingManager>())
            {
                activeArtsettingScene = this;
            }
        }
        static DepthOfField _depthOfFieldComp;

    }
}
