/*
 * Checks fog blending across art-setting zones, the global LUT written into a volume profile's
 * colour lookups, depth-of-field camera, target and blur setup, and two managers that size render
 * targets from the screen and publish them as global shader textures. The constructor calls
 * Host.Reset and sets a 1920 x 1080 window; several tests change the resolution, and Dispose sets
 * it back for the next test. Values are read back through Shader globals, materials, cameras and
 * render textures after Host.Frame calls.
 */
using System;
using System.Reflection;
using Magic.Visual;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Tests
{
    public class PostProcessTests : IDisposable
    {
        public PostProcessTests() { Host.Reset(); Screen.SetResolution(1920, 1080, false); }

        public void Dispose() => Screen.SetResolution(1920, 1080, false);

        static GlobalFogData Fog(float scale, float ratio, float tuning)
        {
            // Each fog asset gets its own 1024 x 32 LUT texture along with the scale, offset ratio
            // and offset tuning.
            var data = ScriptableObject.CreateInstance<GlobalFogData>();
            (data.fogScale, data.fogOffsetRatio, data.fogOffsetRatioTuning, data.LUT) = (scale, ratio, tuning, new Texture2D(1024, 32));
            return data;
        }

        static ArtsettingZone Zone(GlobalFogData data, string intensity)
        {
            var zone = new GameObject().AddComponent<ArtsettingZone>();
            // intensity is written through JsonUtility onto the zone's serialized fields, the
            // value being inserted as raw JSON text, so "0.5" becomes the number 0.5.
            JsonUtility.FromJsonOverwrite("{\"intensity\":" + intensity + "}", zone);
            zone.globalFogData = data;
            return zone;
        }

        static Camera Cam(int depth = 0, string tag = "Untagged")
        {
            // New camera with the given tag and depth; a "MainCamera" tag makes it Camera.main for
            // the managers tested below.
            var cam = new GameObject { tag = tag }.AddComponent<Camera>();
            cam.depth = depth;
            return cam;
        }

        [Fact]
        public void J21_GlobalFogSetting_BlendsZonesInSequenceSkippingEmptyOnes()
        {
            var fog = new GameObject().AddComponent<GlobalFogSetting>();
            fog.Initialize(Fog(0.01f, 0.2f, 0f));
            Zone(Fog(0.03f, 0.6f, 0.04f), "0.5");
            var last = Fog(0.05f, 1f, -0.04f);
            var lastZone = Zone(last, "0.5");
            // The third zone has no fog data and the fourth has intensity 0; the expected values
            // are the blend of the base and the first two zones only.
            Zone(null, "1");
            Zone(Fog(0.09f, 0f, 0f), "0");
            Host.Frames(2);
            // lerp(lerp(.01, .03, .5), .05, .5); offset lerp(lerp(.2, .6), 1) - lerp(lerp(0, .04), -.04)
            Assert.Equal(0.035f, Shader.GetGlobalFloat("fogScale"), 5);
            Assert.Equal(0.71f, Shader.GetGlobalFloat("FogOffset"), 5);
            // The blend material holds the last contributing zone's LUT_RT as texture B, blended
            // by that zone's intensity 0.5.
            Assert.Same(last.LUT_RT, TextureForge.blend2TexturesMat.GetTexture("_TextureB"));
            Assert.Equal(0.5f, TextureForge.blend2TexturesMat.GetFloat("_BlendAmount"));
            // With the last zone disabled only the first zone blends in: lerp(0.01, 0.03, 0.5) =
            // 0.02.
            lastZone.enabled = false;
            Host.Frame();
            Assert.Equal(0.02f, Shader.GetGlobalFloat("fogScale"), 5);
        }

        [Fact]
        public void J22_GlobalPostprocess_PutsGlobalLutInEachColorLookup()
        {
            var go = new GameObject();
            var post = go.AddComponent<GlobalPostprocess>();
            post.globalVolume = go.AddComponent<Volume>();
            var profile = post.globalVolume.profile;
            // A plain VolumeComponent sits before the two ColorLookups; each lookup must get the
            // global LUT with its override switched on.
            profile.Add<VolumeComponent>();
            var lookups = new[] { profile.Add<ColorLookup>(), profile.Add<ColorLookup>() };
            post.AssignGlobalLut(true);
            var lut = FogParams.Instance.GLOBAL_LUT;
            Assert.All(lookups, l => Assert.True(l.texture.value == lut && l.texture.overrideState));
            // Compare is true for the global LUT and false for another render texture of the same
            // size.
            Assert.True(post.Compare(lut));
            Assert.False(post.Compare(new RenderTexture(1024, 32, 0)));
        }

        [Fact]
        public void J23_DepthOfField_SizesBackgroundTargetClipsAndBlursOnRender()
        {
            var scene = new GameObject().AddComponent<ArtSettingScene>();
            scene.backgroundDistance = 30;
            var play = Cam();
            var bgGo = new GameObject();
            // Inactive while the cameras are assigned, so DepthOfField sees them from its first
            // activation.
            bgGo.SetActive(false);
            bgGo.transform.position = new Vector3(0, 0, -10);
            var bg = bgGo.AddComponent<Camera>();
            bgGo.AddComponent<BlurPostProcess>().blurShader = Shader.Find("Blur");
            var dof = bgGo.AddComponent<DepthOfField>();
            (dof.backgroundCamera, dof.playgroundCamera) = (bg, play);
            bgGo.SetActive(true);

            var fg = Cam(1);
            fg.targetTexture = new RenderTexture(64, 64, 0);
            var pass = fg.gameObject.AddComponent<DepthOfFieldForegroundPass>();
            // DepthOfFieldForegroundPass is expected to bring a BlurPostProcess with it; the
            // chained assignment gives both that blur and the pass's blitRGBAlphaReset the same
            // shader.
            fg.GetComponent<BlurPostProcess>().blurShader = pass.blitRGBAlphaReset = Shader.Find("Blur");
            pass.copyResultToCamera = Cam();
            pass.copyResultToCamera.targetTexture = new RenderTexture(64, 64, 0);
            Host.Frame();

            var blur = dof.postprocessBackground;
            // Background depth -10 and playground depth -9; the target is 960 x 540, half of 1920
            // x 1080.
            Assert.Equal((-10f, -9f), (bg.depth, play.depth));
            Assert.Equal((960, 540), (bg.targetTexture.width, bg.targetTexture.height));
            // The playground far plane of 40 and the background near plane of 39 overlap by one
            // unit.
            Assert.Equal((39f, 5000f, 1f, 40f), (bg.nearClipPlane, bg.farClipPlane, play.nearClipPlane, play.farClipPlane));
            Assert.Equal((1, 0.05f), (blur.iterationBlur, MathF.Round(blur.offset, 5)));
            Assert.Equal(CameraClearFlags.Nothing, fg.clearFlags);
            Assert.Same(pass.copyResultToCamera.targetTexture, RenderTexture.active);

            // At 2560 x 1440 with blurAll the target is 640 x 360, a quarter of each side, and
            // both planes become 1.01.
            Screen.SetResolution(2560, 1440, false);
            scene.blurAll = true;
            Host.Frame();
            Assert.Equal((640, 360), (bg.targetTexture.width, bg.targetTexture.height));
            Assert.Equal((1.01f, 1.01f), (bg.nearClipPlane, play.farClipPlane));

            // globalBlur 0 raises iterations from 1 to 8 and the offset from 0.05 to 0.5.
            scene.globalBlur = 0;
            Host.Frame();
            Assert.Equal((8, 0.5f), (blur.iterationBlur, MathF.Round(blur.offset, 5)));
        }

        [Fact]
        public void J24_RenderTargetManager_PublishesScreenDividedTargetUnderItsName()
        {
            var main = Cam(0, "MainCamera");
            var go = new GameObject();
            // Inactive while the texture name, mul and bias are set.
            go.SetActive(false);
            var manager = go.AddComponent<RenderTargetManager>();
            (manager.globalTextureName, manager.mul, manager.bias) = ("MyLighting", 2, 3);
            go.SetActive(true);
            Host.Frame();
            var rt = manager.renderTexture;
            // 192 x 108 is one tenth of each side of 1920 x 1080. The same texture is the manager
            // camera's target and the global "MyLighting", while mul and bias show up as
            // LightingSize and LightingPos.
            Assert.Equal((192, 108), (rt.width, rt.height));
            Assert.Same(rt, go.GetComponent<Camera>().targetTexture);
            Assert.Same(rt, Shader.GetGlobalTexture("MyLighting"));
            Assert.Equal((2f, 3f), (Shader.GetGlobalFloat("LightingSize"), Shader.GetGlobalFloat("LightingPos")));

            // A resolution change destroys the old target and makes a new one, 128 x 72, again one
            // tenth of each side.
            Screen.SetResolution(1280, 720, false);
            Host.Frame();
            Assert.True(rt == null);
            Assert.Equal((128, 72), (manager.renderTexture.width, manager.renderTexture.height));
            // Without an enabled main camera the manager drops its target and leaves its camera
            // without one.
            main.enabled = false;
            Host.Frame();
            Assert.True(manager.renderTexture == null && go.GetComponent<Camera>().targetTexture == null);
            // Disabled, it builds no target; enabled again, it does.
            (main.enabled, manager.enabled) = (true, false);
            Host.Frame();
            Assert.True(manager.renderTexture == null);
            manager.enabled = true;
            Host.Frame();
            Assert.Equal(128, manager.renderTexture.width);
        }

        [Fact]
        public void J25_VelocityTextureManager_ShiftsAndScalesWithCameraAndScreen()
        {
            Cam(0, "MainCamera");
            var go = new GameObject();
            go.SetActive(false);
            go.transform.position = new Vector3(0, 0, -10);
            var velocity = go.AddComponent<VelocityTextureManager>();
            velocity.globalTextureName = "MyVelocity";
            go.SetActive(true);
            Host.Frame();
            var published = Shader.GetGlobalTexture("MyVelocity");
            Assert.Equal((192, 108), (published.width, published.height));

            go.transform.position = new Vector3(1, 2, -10);
            go.GetComponent<Camera>().fieldOfView = 61;
            Host.Frame();
            // The offset/scale material is a private field, read by reflection.
            var mat = (Material)typeof(VelocityTextureManager)
                .GetField("RGBAOffsetScaleXYMat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(velocity);
            // iy is the expected factor from the camera's 10-unit distance and the tangent used
            // here; offset and scale are checked to 4 and 3 decimals.
            float iy = 1f / (10f * Mathf.Tan(0.008726646f) * 2f);
            var offset = mat.GetVector("_XYoffset");
            Assert.Equal(0.5f + 0.5f * iy * 0.02f, offset.x, 4);
            Assert.Equal(0.5f + 2f * iy * 0.02f, offset.y, 4);
            Assert.Equal(1f + 2f * iy, mat.GetFloat("_Scale"), 3);

            Screen.SetResolution(1280, 720, false);
            Host.Frame();
            published = Shader.GetGlobalTexture("MyVelocity");
            Assert.Equal((128, 72), (published.width, published.height));
            velocity.enabled = false;
            // Disabling and enabling again must still publish a texture on the next frame.
            velocity.enabled = true;
            Host.Frame();
            Assert.True(Shader.GetGlobalTexture("MyVelocity") != null); // simulated again once re-enabled
        }
    }
}
