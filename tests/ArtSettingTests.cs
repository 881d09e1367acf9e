/*
 * Checks how the art-setting manager blends default, area and direct settings into the main camera
 * and its effects, plus the shadow animators and TextureForge. Rig builds the play-mode scene,
 * keeping each object inactive until it is wired, and Sphere adds area settings. Each test then
 * moves the main camera, steps frames through Host and reads the results from the camera's
 * background colour, the static ArtsettingScene.globalBlur, the shadow material, the shake motion
 * and TextureForge's static materials. Writing globalBlur by hand between frames shows whether the
 * manager applied anything again. The constructor runs Host.Reset() before each test.
 */
using System.Reflection;
using Magic;
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ArtSettingTests
    {
        /// <summary>
        /// Rig sets these fields and the tests read them afterwards; a test that does not call Rig
        /// leaves them null.
        /// </summary>
        ArtSettingManager mgr;
        ArtSetting def;
        Camera main, play;
        BrownianMotion brown;
        AnimateShadow shadow;

        /// <summary>
        /// xUnit creates a new instance for every test, so this reset runs before each one.
        /// </summary>
        public ArtSettingTests() { Host.Reset(); }

        /// <summary>
        /// The object is returned inactive so components can be added and wired first; Unity runs
        /// their Awake and OnEnable only when the object is activated.
        /// </summary>
        static GameObject Off(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Compares to 4 decimal places, enough to absorb float error in blends such as 1 + 0.7 ×
        /// (0.1 − 1).
        /// </summary>
        static void Near(float expected, float actual) => Assert.Equal(expected, actual, 4);

        /// <summary>
        /// Alpha is left out; only r, g and b are compared.
        /// </summary>
        static void Near(Color expected, Color actual)
        {
            Near(expected.r, actual.r); Near(expected.g, actual.g); Near(expected.b, actual.b);
        }

        // The scene's rig, loaded in play mode: cameras, the manager with its default setting (black sky).
        void Rig(ArtSettingManager.eQualitySetting quality = ArtSettingManager.eQualitySetting.Full)
        {
            Host.EnterPlayMode();
            brown = new GameObject("Shake").AddComponent<BrownianMotion>();
            play = new GameObject("Playground").AddComponent<Camera>();
            // The background camera gets its blur shader and its link to the shake object while
            // inactive, then is switched on.
            var back = Off("Background");
            back.AddComponent<Camera>();
            back.AddComponent<BlurPostProcess>().blurShader = Shader.Find("Blur");
            back.AddComponent<BrownianMotionReference>().brownianMotion = brown;
            back.SetActive(true);
            // The main camera is tagged and placed at z = -10 before activation; spheres at z 1 to
            // 5 lie in front of it.
            var cam = Off("Main");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
            main = cam.AddComponent<Camera>();
            // Depth of field links both the background camera and the playground camera.
            var dof = cam.AddComponent<DepthOfField>();
            dof.backgroundCamera = back.GetComponent<Camera>();
            dof.playgroundCamera = play;
            cam.AddComponent<BlurPostProcess>();
            shadow = cam.AddComponent<AnimateShadow>();
            cam.SetActive(true);
            // Only the manager is added, yet ArtSetting and ArtSettingScene are then fetched from
            // the same object with GetComponent.
            var go = Off("ArtSettingManager");
            mgr = go.AddComponent<ArtSettingManager>();
            mgr.quality = quality;
            mgr.LUTRt = new RenderTexture(1024, 32, 0);
            mgr.LUTRtExposure = new RenderTexture(1024, 32, 0);
            def = go.GetComponent<ArtSetting>();
            // The default turns every effect on and has a black sky, the starting colour the blend
            // traces begin from.
            def.enableSkybox = def.enableBlur = def.enableShadow = def.enableCameraShake = true;
            def.skyColor = Color.black;
            go.GetComponent<ArtSettingScene>().defaultArtSetting = def;
            go.SetActive(true);
        }

        /// <summary>
        /// Builds an area setting with all four effects on. x picks the slot the camera must stand
        /// over, z sets the distance from the camera, and intensity is the fraction of the way the
        /// blend moves toward this setting.
        /// </summary>
        static ArtSetting Sphere(float x, float z, float intensity, Color sky, float blur, float shadow, float shake)
        {
            var go = Off("Sphere");
            var art = go.AddComponent<ArtSetting>();
            art.enableSkybox = art.enableBlur = art.enableShadow = art.enableCameraShake = true;
            art.skyColor = sky;
            art.blurMultiplier = blur;
            art.shadowIntensity = shadow;
            art.positionMoveParams._positionAmplitude = shake;
            var sphere = go.AddComponent<ArtSettingSphere>();
            sphere.artsetting = art;
            sphere.intensity = intensity;
            go.transform.position = new Vector3(x, 0, z);
            go.SetActive(true);
            return art;
        }

        /// <summary>
        /// Reads a private instance field by name through reflection; a wrong name makes GetField
        /// return null and the call throw.
        /// </summary>
        static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        [Fact]
        public void J17_ArtSettingManager_BlendsSpheresUnderCameraFarToNear()
        {
            Rig();
            def.exposure = 3;
            // Two spheres share x = 0: the one at z = 5 is farther from the camera than the one at
            // z = 1, so it is blended first.
            Sphere(0, 5, 0.5f, Color.red, 0.5f, 4, 2);
            Sphere(0, 1, 0.5f, Color.blue, 0.2f, 0, 6);
            // Alone at x = 1000, so a camera there blends only the default toward green.
            Sphere(1000, 0, 0.7f, Color.green, 0.1f, 9, 9);
            // Another sphere in the same slot is a change too: West -> East -> back to West.
            Sphere(2000, 0, 0.9f, Color.white, 0.3f, 0, 0);
            // The loop ends at x = 1000 after a visit to 2000, so the final state must come from
            // applying the x = 1000 slot again.
            foreach (var x in new[] { 1000, 1000, 2000, 1000 })
            {
                main.transform.position = new Vector3(x, 0, -10);
                Host.Frame();
            }
            // 0.7 of the way from black to green gives (0, 0.7, 0); the blur goes 1 + 0.7 × (0.1 −
            // 1) = 0.37.
            Near(new Color(0, 0.7f, 0), main.backgroundColor);
            Near(0.37f, ArtSettingManager.ArtsettingScene.globalBlur);
            main.transform.position = new Vector3(0, 0, -10);
            Host.Frame();
            // default 1 -> far (0.5 of the way to 0.5) -> near (0.5 of the way to 0.2)
            Near(new Color(0.25f, 0, 0.5f), main.backgroundColor);
            Near(0.475f, ArtSettingManager.ArtsettingScene.globalBlur);
            // Shadow and shake follow the same far-then-near chain, starting from the default's
            // values.
            Near(1.5f, shadow.shadowMat.GetFloat("_ShadowIntensity"));
            Near(3.5f, brown.move._positionAmplitude);
            Near(3f, TextureForge.multiplyTextureMat.GetFloat("_Multiply")); // exposure not enabled on the spheres
            Assert.True(brown.move._enablePositionNoise);
            Assert.True(play.gameObject.activeSelf);

            // Once each sphere's first update is consumed, only an inspector edit of a FogSetting
            // (OnValidate) forces the manager to reapply.
            Host.Frames(2);
            // Overwriting the static blur shows whether the manager writes it again: it stays 7
            // while nothing has changed.
            ArtSettingManager.ArtsettingScene.globalBlur = 7;
            Host.Frame();
            Assert.Equal(7f, ArtSettingManager.ArtsettingScene.globalBlur);
            // SendMessage calls OnValidate on the default's FogSetting, the way an inspector edit
            // would.
            def.GetComponent<FogSetting>().SendMessage("OnValidate");
            Host.Frame();
            Near(0.475f, ArtSettingManager.ArtsettingScene.globalBlur);
            // A base setting flagged for update is reapplied: 0.6 -> 0.55 -> 0.375.
            (def.blurMultiplier, def.callUpdate) = (0.6f, true);
            Host.Frame();
            Near(0.375f, ArtSettingManager.ArtsettingScene.globalBlur);

            // One area fewer, then a full setting nearer than another area (base at index 1):
            // each is applied once, then left alone.
            Sphere(3000, 5, 0.5f, Color.red, 0.5f, 4, 2);
            // With intensity 1 this setting replaces what lies behind it; it also enables exposure
            // and LUT.
            var full = Sphere(3000, 1, 1, Color.white, 0.4f, 0, 0);
            full.enableExposure = full.enableLUT = true;
            // At x = 1000 the default now starts from 0.6: 0.6 + 0.7 × (0.1 − 0.6) = 0.25. At x =
            // 3000, intensity 1 gives 0.4 outright.
            foreach (var (x, blur) in new[] { (1000, 0.25f), (3000, 0.4f) })
            {
                main.transform.position = new Vector3(x, 0, -10);
                Host.Frame();
                Near(blur, ArtSettingManager.ArtsettingScene.globalBlur);
                // Set to 7 after each check to prove the next frame leaves an unchanged slot
                // alone.
                ArtSettingManager.ArtsettingScene.globalBlur = 7;
                Host.Frame();
                Assert.Equal(7f, ArtSettingManager.ArtsettingScene.globalBlur);
            }
        }

        [Fact]
        public void J17_ArtSettingManager_QualityNothingTurnsEffectsOff()
        {
            // Even a sphere straight under the camera with intensity 1 must not tint the
            // background red at this quality.
            Rig(ArtSettingManager.eQualitySetting.Nothing);
            Sphere(0, 0, 1, Color.red, 0.5f, 4, 2);
            Host.Frame();
            // The effects are disabled, the playground camera's object is switched off and the
            // near clip plane ends at 1.
            Assert.False(main.GetComponent<DepthOfField>().enabled);
            Assert.False(main.GetComponent<BlurPostProcess>().enabled);
            Assert.False(play.gameObject.activeSelf);
            Assert.Equal(1f, main.nearClipPlane);
            Assert.NotEqual(Color.red, main.backgroundColor);
        }

        [Fact]
        public void J18_DirectArtSetting_OverlayFollowsCurveFadesOutAndIsRemoved()
        {
            Rig();
            var go = Off("Overlay");
            var art = go.AddComponent<ArtSetting>();
            art.enableSkybox = true;
            art.skyColor = Color.white;
            // A linear curve over duration 1 makes the sky's red equal to the elapsed fraction:
            // 0.25 after a 0.25 frame.
            art.blendCurve = AnimationCurve.Linear(0, 0, 1, 1);
            art.duration = 1;
            var direct = go.AddComponent<DirectArtSetting>();
            direct.directArtSetting = new[] { art };
            direct.autoPlay = direct.autoFadeOutOnDisable = true;
            go.SetActive(true);
            Host.Frame(0.25f);
            Near(0.25f, main.backgroundColor.r);
            Host.Frame(1f);
            Near(1f, main.backgroundColor.r); // held past its end until faded out
            // Disabling the object fades the setting out along the same time: 1 − 0.25 = 0.75,
            // then 0, at which point the entry leaves directArtsettings.
            go.SetActive(false);
            Host.Frame(0.25f);
            Near(0.75f, main.backgroundColor.r);
            Host.Frame(1f);
            Near(0f, main.backgroundColor.r);
            Assert.Empty(mgr.directArtsettings);

            direct.PlayArtsetting(0);
            Host.Frame(0.75f);
            mgr.FadeOutDirectArtSetting(art); // mid-play: goes back from the weight reached
            Host.Frame(0.25f);
            // Going back from the 0.75 reached by 0.25 gives 0.5.
            Near(0.5f, main.backgroundColor.r);
            // Removal drops the entry at once, with no fade, and the sky is black after one frame.
            mgr.RemoveEffectOfArtSetting(art);
            Host.Frame();
            Assert.Empty(mgr.directArtsettings);
            Near(0f, main.backgroundColor.r);

            // Unchanged layers are not reapplied until the scene-loaded event forces a rebuild.
            ArtSettingManager.ArtsettingScene.globalBlur = 7;
            Host.Frame();
            Assert.Equal(7f, ArtSettingManager.ArtsettingScene.globalBlur);
            // The event restores the default's blur of 1.
            EventManager.TriggerEvent((int)EventList.ALL_SCENE_LOADED);
            Host.Frame();
            Assert.Equal(1f, ArtSettingManager.ArtsettingScene.globalBlur);

            // autoPlay with an empty list plays the object's own setting from the first enable.
            var own = Off("Own");
            own.AddComponent<ArtSetting>();
            var auto = own.AddComponent<DirectArtSetting>();
            (auto.directArtSetting, auto.autoPlay) = (new ArtSetting[0], true);
            own.SetActive(true);
            // The single entry exists right after SetActive, with no frame stepped, and points at
            // the object's own ArtSetting.
            Assert.Same(own.GetComponent<ArtSetting>(), Assert.Single(mgr.directArtsettings).artsetting);
        }

        [Fact]
        public void J19_AnimateShadow_AnimatesMaterialAfterRenderScaledOrUnscaled()
        {
            Rig();
            mgr.shadowSpeed = 2;
            mgr.shadowDistorsion = 2;
            // Scroll speed accumulates scrollShadowSpeed × elapsed time: 1 × 1.5 = 1.5 and 2 × 1.5
            // = 3.
            def.scrollShadowSpeed = new Vector2(1, 2);
            Host.Frame(1.5f);
            var mat = shadow.shadowMat;
            Assert.Equal("Hidden/ShadowRendering", mat.shader.name);
            Near(0.6f, mat.GetFloat("_DistorsionA"));
            Near(1.6f, mat.GetFloat("_DistorsionB"));
            Near(0.4f, mat.GetFloat("_AlphaAB"));
            Near(1.5f, mat.GetFloat("_ScrollSpeedX"));
            Near(3f, mat.GetFloat("_ScrollSpeedY"));
            // After the frame, the shadow render texture is left as the active target.
            Assert.Same(mgr.ShadowRt, RenderTexture.active);
            // At half time scale a 1-second frame adds 1 × 0.5, so 1.5 becomes 2; with unscaled
            // time the next second adds the full 1, so 2 becomes 3.
            Time.timeScale = 0.5f;
            Host.Frame(1f);
            Near(2f, mat.GetFloat("_ScrollSpeedX"));
            mgr.SetAnimateShadowUnscaledTimeUse(true);
            Host.Frame(1f);
            Near(3f, mat.GetFloat("_ScrollSpeedX"));
            Near(0.4f, mat.GetFloat("_AlphaAB"));
        }

        [Fact]
        public void J20_AnimateShadowBasic_OffsetsUVByRealTimeAndSwapsData()
        {
            // No Rig here: the basic animator runs on its own object.
            Host.EnterPlayMode();
            var go = Off("Shadow");
            var basic = go.AddComponent<AnimateShadowBasic>();
            basic.shadowRenderingBasicShader = Shader.Find("ShadowBasic");
            go.SetActive(true);
            // With no data of its own, it takes the default data from
            // AnimateShadowSetting.Instance.
            Assert.Same(AnimateShadowSetting.Instance.defaultAnimateShadowData, basic.data);
            Host.Frame(0.3f);
            Near(0.3f, Field<Material>(basic, "shadowMat").GetFloat("_UVOffset"));
            var data = ScriptableObject.CreateInstance<AnimateShadowData>();
            data.shadowSpeed = 2;
            data.globalShadowScale = 3;
            basic.SetShadow(data);
            // SetShadow writes the global scale at once, before any frame.
            Assert.Equal(3f, Shader.GetGlobalFloat("GlobalShadowScale"));
            Host.Frame(0.1f);
            // The offset is total time × speed, not accumulated: after 0.3 + 0.1 seconds it is 0.4
            // × 2 = 0.8, not 0.3 + 0.1 × 2.
            Near(0.8f, Field<Material>(basic, "shadowMat").GetFloat("_UVOffset"));
            Assert.NotNull(Shader.GetGlobalTexture("_GlobalShadowTexture"));
        }

        [Fact]
        public void J26_TextureForge_BakesGradientsAndSetsBlendMaterials()
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            // Pixel i samples the gradient at i / 4, so the four reds are 0, 0.25, 0.5 and 0.75;
            // white at 1 is never reached.
            var tex = TextureForge.GetTexture1DFromGradient(g, 4);
            Assert.Equal(4, tex.width);
            for (var i = 0; i < 4; i++)
                Near(i * 0.25f, tex.GetPixel(i, 0).r);

            RenderTexture a = new RenderTexture(4, 1, 0), b = new RenderTexture(4, 1, 0), target = new RenderTexture(4, 1, 0);
            TextureForge.BlendTextures(a, b, 0.3f, target);
            var blend = TextureForge.blend2TexturesMat;
            Assert.Equal("Hidden/Blend2Textures", blend.shader.name);
            Assert.Same(a, blend.GetTexture("_TextureA"));
            Assert.Same(b, blend.GetTexture("_TextureB"));
            Near(0.3f, blend.GetFloat("_BlendAmount"));
            // Blending renders into the target and leaves it active.
            Assert.Same(target, RenderTexture.active);
            // One column per gradient, one row per step.
            var grid = TextureForge.GetTexture2DFromMutipleGradients(new[] { g, new Gradient(), g }, 4);
            Assert.Equal((3, 4), (grid.width, grid.height));
            // Column 2 holds the third gradient, g; row 2 of 4 samples it at 2 / 4 = 0.5.
            Near(0.5f, grid.GetPixel(2, 2).r);
            TextureForge.MultiplyTexture(a, target, 2);
            Near(2f, TextureForge.multiplyTextureMat.GetFloat("_Multiply"));
            Assert.Same(a, TextureForge.multiplyTextureMat.mainTexture);
        }
    }
}
