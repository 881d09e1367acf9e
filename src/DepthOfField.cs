/*
 * Fakes depth of field by splitting the scene between two cameras. The background camera renders
 * from near the background distance out to a far plane into a reduced-resolution temporary
 * texture, and the playground camera renders the range just in front of it. OnEnable orders the
 * cameras and sets their culling masks. LateUpdate resets the clip planes each frame and rebuilds
 * the background texture when the resolution changes. OnRenderImage blurs this object's camera
 * image with the background camera's BlurPostProcess, and the resolution and blur strength come
 * from ArtSettingManager's scene settings.
 */
using Magic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class DepthOfField : SingletonMagic<DepthOfField>
    {
        [Header("Main")]
        public Camera backgroundCamera;
        public Camera playgroundCamera;
        public LayerMask visibleLayer;
        public float zMargin = 1;
        [HideInInspector]
        public BlurPostProcess postprocessBackground;

        Vector2 res;

        const int divisionHD = 2;
        const int division4K = 4;
        const float farBackground = 5000;
        [HideInInspector]
        public bool is4k = false;

        Vector2 UpdateResolution()
        {
            // Example: a 1920x1080 playground camera with globalBlur 0.5 gives 960x540.
            if (playgroundCamera != null)
                return new Vector2(playgroundCamera.pixelWidth, playgroundCamera.pixelHeight) * ArtSettingManager.ArtsettingScene.globalBlur;
            else
                return new Vector2(Screen.width, Screen.height) * ArtSettingManager.ArtsettingScene.globalBlur;
        }

        void OnEnable()
        {
            // The background camera gets depth -10 and the playground camera -9, so the background
            // draws first; id only advances for an assigned camera.
            int id = -10;

            if (backgroundCamera)
            {
                postprocessBackground = backgroundCamera.GetComponent<BlurPostProcess>();
                if (postprocessBackground)
                {
                    postprocessBackground.enabled = true;
                }
                backgroundCamera.cullingMask = visibleLayer;
                backgroundCamera.depth = id++;
            }

            if (playgroundCamera != null)
            {
                playgroundCamera.depth = id++;
                playgroundCamera.cullingMask = visibleLayer;
            }
        }

        private void OnDisable()
        {
            ReleaseRenderTexture();
        }

        void ReleaseRenderTexture()
        {
            if (backgroundCamera && backgroundCamera.targetTexture)
            {
                // The texture came from GetTemporary in Initialize, so it goes back to the pool
                // before being unassigned.
                RenderTexture.ReleaseTemporary(backgroundCamera.targetTexture);
                backgroundCamera.targetTexture = null;
            }

        }
        void Initialize()
        {
            ReleaseRenderTexture();
            // A width above 2000 divides by 4, otherwise by 2: 3840x2160 and 1920x1080 both give
            // 960x540.
            if (is4k)
            {
                backgroundCamera.targetTexture = RenderTexture.GetTemporary(
                    (int)res.x / division4K,
                    (int)res.y / division4K, 0,
                    ArtSettingManager.RtFormatFloat
                );
            }
            else
            {
                backgroundCamera.targetTexture = RenderTexture.GetTemporary(
                    (int)res.x / divisionHD,
                    (int)res.y / divisionHD, 0,
                    ArtSettingManager.RtFormatFloat
                );
            }
        }
        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // globalBlur doubles as the blur factor: 1 gives a single pass at offset 0.05, and 0
            // gives 8 passes at offset 0.5.
            postprocessBackground.ApplyPostProcess(src, dest, ArtSettingManager.ArtsettingScene.globalBlur);
        }
        bool IsPipelineComponentOK()
        {
            Vector2 resCurrent = UpdateResolution();
            // Also fails when the texture is missing, for instance after OnDisable released it.
            // The new resolution and is4k are stored before Initialize rebuilds the texture.
            if (resCurrent.x != res.x || resCurrent.y != res.y || backgroundCamera.targetTexture == null)
            {
                res = resCurrent;
                is4k = res.x > 2000;
                return false;
            }
            return true;
        }
        void LateUpdate()
        {
            UpdateResolution();
            backgroundCamera.fieldOfView = playgroundCamera.fieldOfView;

            ArtSettingScene artSetting = ArtSettingManager.ArtsettingScene;
            // The background near plane sits zMargin in front of the background distance, measured
            // from this object's Z: distance 10, z -10 and margin 1 give 19. blurAll pulls it to
            // 1.01, so nearly everything is drawn by the blurred camera.
            backgroundCamera.nearClipPlane = artSetting.blurAll ?
                1.01f : artSetting.backgroundDistance - transform.position.z - zMargin;
            backgroundCamera.farClipPlane = farBackground;

            playgroundCamera.nearClipPlane = 1;
            // The playground far plane ends zMargin past the background near plane, so the two
            // ranges overlap by zMargin (19 to 20 in the example); with blurAll the playground
            // covers only 1 to 1.01.
            playgroundCamera.farClipPlane = artSetting.blurAll ? 1.01f : backgroundCamera.nearClipPlane + zMargin;

            if (!IsPipelineComponentOK())
            {
                Initialize();
            }
        }
    }
}
