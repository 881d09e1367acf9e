/*
 * Checks the 2D fluid pieces: Fluid2D's helper cameras, textures and quads at each quality and its
 * per-frame step, Fluid2DObject's layer changes and copies, FluidVelocityModifier's vertex
 * colours, the velocity material updaters and forces, and the render-texture components. Tests
 * step play-mode frames through Host and read private state by reflection through Field. Every
 * Unity log entry of type Exception is collected for the life of the test instance, and several
 * tests end by asserting none arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Magic.Visual;
using Magic.Visual.Fluid;
using UnityEngine;
using Xunit;
using Q = Magic.Visual.Fluid.Fluid2D_Data.eQuality;

namespace Tests
{
    public class FluidTests : IDisposable
    {
        /// <summary>
        /// Holds each logged exception's message and stack trace, so a failing assertion shows
        /// them.
        /// </summary>
        readonly List<string> exceptions = new List<string>();

        public FluidTests()
        {
            Host.Reset();
            // Subscribed per instance and unsubscribed in Dispose, which xUnit calls after each
            // test, so handlers from earlier tests do not pile up.
            Application.logMessageReceived += OnLog;
        }

        public void Dispose() => Application.logMessageReceived -= OnLog;

        void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception) exceptions.Add(message + stackTrace);
        }

        static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        static void Near(Vector4 expected, Vector4 actual)
        {
            for (var i = 0; i < 4; i++) Assert.Equal(expected[i], actual[i], 4);
        }

        [Fact]
        public void J27_Fluid2D_HelperCamerasPerQuality_FrameStep_CleanedUpOnDisable()
        {
            Host.EnterPlayMode();
            var main = new GameObject("Main") { tag = "MainCamera" };
            main.AddComponent<Camera>();
            main.transform.position = new Vector3(0, 0, -10);
            var data = Resources.Load<Fluid2D_Data>("Fluid/TestFluid2D");
            // Each expected camera string lists name, depth and culling mask per child camera, in
            // GetComponentsInChildren order.
            const string collider = "_ColliderCam-13:4096 ", velocity = " _VelocityCam-11:67108864";
            var expected = new Dictionary<Q, string>
            {
                [Q.medium] = collider + "_Texture_Blend_Cam-12:134225920" + velocity,
                [Q.low] = "_Texture_Blend_Cam-12:134225920" + velocity,
                [Q.high] = collider + "_Texture_Blend_Cam-12:134225920" + velocity,
                [Q.ultra] = collider + "_Texture_Blend_Cam-12:8192 _Texture_Add_Cam-12:134217728" + velocity,
            };
            GameObject go = null;
            Fluid2D fluid = null;
            // The checks after the loop rely on entries coming back in insertion order, which
            // leaves the ultra object in go and fluid.
            foreach (var (quality, cameras) in expected)
            {
                // Each pass destroys the previous object, so only one fluid and its cameras exist
                // at a time.
                if (go) UnityEngine.Object.DestroyImmediate(go);
                // The quality is set on the data asset before the object is enabled, and the
                // cameras are counted right after enabling.
                data.quality = quality;
                go = Inactive("Fluid");
                fluid = go.AddComponent<Fluid2D>();
                fluid.data = data;
                go.SetActive(true);
                var cams = go.GetComponentsInChildren<Camera>();
                Assert.Equal(cameras, string.Join(" ", cams.Select(c => $"{c.name}{c.depth}:{c.cullingMask}")));
                Assert.All(cams, c => Assert.Equal(TransparencySortMode.Orthographic, c.transparencySortMode));
                Assert.All(cams, c => Assert.False(c.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().renderShadows));
                // Quads under the screen: front at ultra/high, add at ultra.
                Assert.Equal(quality == Q.ultra ? 2 : quality == Q.high ? 1 : 0, go.transform.Find("_SimulationScreen").childCount);
                // The velocity target is twice as wide as tall, with 256 or 128 rows depending on
                // quality, while the blend texture is 1024×512 at every quality.
                var grid = quality <= Q.high ? 256 : 128;
                var vel = cams.Last().targetTexture;
                Assert.Equal((grid * 2, grid), (vel.width, vel.height));
                Assert.Equal((1024, 512), (fluid.GetFluid_Blend_Tex().width, fluid.GetFluid_Blend_Tex().height));
            }

            Host.Frame(0.02f);
            var camsUltra = go.GetComponentsInChildren<Camera>();
            // At ultra the first camera is the collider camera, and it alone gets the nearer clip
            // of 11.5.
            Assert.Equal((11.5f, 15f), (camsUltra[0].nearClipPlane, camsUltra[0].farClipPlane));
            Assert.All(camsUltra.Skip(1), c => Assert.Equal((12.5f, 15f), (c.nearClipPlane, c.farClipPlane)));
            Assert.All(camsUltra, c => Assert.Equal(-2f, c.transform.localPosition.z, 4));
            // The add camera clears with the fluid's clear material, drawing the current add layer.
            Assert.Contains(Field<RenderTexture[]>(fluid, "rendering_Add_Rt"), t => t == camsUltra[2].GetComponent<CustomClearFlag>().clearMat.GetTexture("_MainTex"));
            var advect = Field<Material>(fluid, "AdvectMat");
            // Compared to 5 places; _Invresolution is the reciprocal of a 256×128 grid.
            Assert.Equal(0.04f, advect.GetFloat("_Dt"), 5);
            Near(new Vector4(1f / 256, 1f / 128, 0, 0), advect.GetVector("_Invresolution"));
            // 2 × 10 × tan 30° is the height the main camera sees at 10 units with Unity's default
            // 60° field of view, enlarged by 1.2. The screen is twice as wide, and its z of 5 goes
            // in the fourth slot so one Near call checks everything.
            var yScreen = 10f * Mathf.Tan(30f * Mathf.Deg2Rad) * 2f * 1.2f;
            var screen = go.transform.Find("_SimulationScreen");
            Near(new Vector4(yScreen * 2, yScreen, 1, 5), new Vector4(screen.localScale.x, screen.localScale.y, 1, screen.position.z));
            // Each quad shows its layer's newest buffer after the frame's swaps.
            foreach (var (quad, layer) in new[] { (screen, "Blend"), (screen.Find("_Add"), "Add"), (screen.Find("_FrontBlend"), "FrontBlend") })
                Assert.Same(Field<RenderTexture[]>(fluid, $"rendering_{layer}_Rt")[0], quad.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);

            // Disabling the component, not the object, removes the child cameras and quads and
            // destroys the textures and materials, which then compare equal to null.
            fluid.enabled = false;
            Host.Frame(0.02f);
            Assert.Equal(0, go.transform.childCount);
            Assert.True(fluid.GetFluid_Blend_Tex() == null && advect == null);

            // Re-enabled at low, the destroyed front layer is gone and no longer stepped.
            data.quality = Q.low;
            // Re-enabling reads the quality again, so the low setup is built without a front
            // layer.
            fluid.enabled = true;
            Host.Frame(0.02f);
            Assert.Null(Field<RenderTexture[]>(fluid, "rendering_FrontBlend_Rt"));

            // Switching the whole object off destroys the screen quads' meshes too.
            var quadMeshes = go.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).ToList();
            Assert.NotEmpty(quadMeshes);
            go.SetActive(false);
            Assert.All(quadMeshes, m => Assert.True(m == null));
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }

        [Fact]
        public void J27_Fluid2D_ZeroDeltaTimeSkipsTheStep()
        {
            Host.EnterPlayMode();
            new GameObject("Main") { tag = "MainCamera" }.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
            var go = Inactive("Fluid");
            var fluid = go.AddComponent<Fluid2D>();
            fluid.data = Resources.Load<Fluid2D_Data>("Fluid/TestFluid2D");
            go.SetActive(true);
            // On a zero-delta frame _Dt is never set, and the first helper camera keeps Unity's
            // default near clip of 0.3 because no step has moved it.
            Host.Frame(0f);
            Assert.False(Field<Material>(fluid, "AdvectMat").HasProperty("_Dt"));
            Assert.Equal(0.3f, go.GetComponentInChildren<Camera>().nearClipPlane);
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }

        [Fact]
        public void J28_Fluid2DObject_RenderersToLayer13_VelocityCopiesOnLayer26()
        {
            Host.EnterPlayMode();
            var go = new GameObject("Ink");
            var sprite = go.AddComponent<SpriteRenderer>();
            sprite.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            sprite.flipY = true;
            var child = new GameObject("Child");
            child.transform.SetParent(go.transform, false);
            var mat = new Material(Shader.Find("Ink"));
            child.AddComponent<MeshRenderer>().sharedMaterial = mat;
            var mesh = new Mesh();
            child.AddComponent<MeshFilter>().sharedMesh = mesh;
            // Only Ink gets a constant force; Plain has neither a sprite nor a force set.
            go.AddComponent<Fluid2DObject>().addConstantForce = new Vector2(0, 1);
            var plain = new GameObject("Plain");
            plain.AddComponent<SpriteRenderer>();
            plain.AddComponent<Fluid2DObject>();
            Host.Frame();

            // Every renderer's object goes to layer 13, the child included.
            Assert.Equal((13, 13, 13), (go.layer, child.layer, plain.layer));
            var spriteCopy = go.transform.Find("Ink_Fluid2D");
            var copy = spriteCopy.GetComponent<SpriteRenderer>();
            // The copy is a child named after the root plus _Fluid2D, on layer 26, 0.1 further
            // along z, and keeps the sprite and flips.
            Assert.Equal((26, 0.1f), (spriteCopy.gameObject.layer, spriteCopy.localPosition.z));
            Assert.True(copy.sprite == sprite.sprite && copy.flipY && !copy.flipX);
            // The mesh child gets its own copy, also named Ink_Fluid2D, sharing the original
            // material and mesh rather than cloning them.
            var meshCopy = child.transform.Find("Ink_Fluid2D");
            Assert.Equal(26, meshCopy.gameObject.layer);
            Assert.Same(mat, meshCopy.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Same(mesh, meshCopy.GetComponent<MeshFilter>().sharedMesh);
            // Plain gets no copy.
            Assert.Equal(0, plain.transform.childCount);
        }

        [Fact]
        public void J29_FluidVelocityModifier_WritesForcesIntoBuiltMesh_DynamicReappliesAfterMove()
        {
            var go = Inactive("Source");
            go.AddComponent<TextureGridMeshBuilder>().textureReference = new Texture2D(2, 2);
            var modifier = go.AddComponent<FluidVelocityModifier>();
            modifier.linear = 2;
            modifier.dynamic = 1;
            go.transform.rotation = Quaternion.Euler(0, 0, 90);
            go.transform.position = new Vector3(3, 4, 0);
            go.SetActive(true);
            // Built before play mode, so these first colours come from Build alone.
            go.GetComponent<VisualBuilder>().Build();
            Color[] Colors() => go.GetComponent<MeshFilter>().sharedMesh.colors;
            // end (0, 10) turned 90 degrees, times linear 2.
            Assert.All(Colors(), c => Near(new Vector4(-20, 0, 0, 1), new Vector4(c.r, c.g, c.b, c.a)));
            // A parented builder shows its mesh on the parent, where the modifier then sits.
            var parent = new GameObject("Ink");
            parent.AddComponent<FluidVelocityModifier>().linear = 2;
            var child = new GameObject("Child");
            child.transform.SetParent(parent.transform);
            child.AddComponent<TextureGridMeshBuilder>().textureReference = new Texture2D(2, 2);
            child.GetComponent<VisualBuilder>().Build();
            // The parent is not rotated, so (0, 10) × 2 = (0, 20).
            Assert.All(parent.GetComponent<MeshFilter>().sharedMesh.colors, c => Near(new Vector4(0, 20, 0, 1), new Vector4(c.r, c.g, c.b, c.a)));

            Host.EnterPlayMode();
            Host.Frame();
            Assert.All(Colors(), c => Near(new Vector4(-20, 0, 0, 1), new Vector4(c.r, c.g, c.b, c.a)));
            go.transform.position = new Vector3(4, 4, 0);
            Host.Frame();
            // A 1-unit move along x with dynamic 1 adds (1, 0): -20 + 1 = -19. The next frame,
            // with no move, returns to -20.
            Assert.All(Colors(), c => Near(new Vector4(-19, 0, 0, 1), new Vector4(c.r, c.g, c.b, c.a)));
            Host.Frame();
            Assert.All(Colors(), c => Near(new Vector4(-20, 0, 0, 1), new Vector4(c.r, c.g, c.b, c.a)));
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }

        [Fact]
        public void J29_FluidVelocityModifier_SteadySpinKeepsItsSwirl()
        {
            var go = Inactive("Spinner");
            go.AddComponent<TextureGridMeshBuilder>().textureReference = new Texture2D(2, 2);
            // Only dynamicRotation is set, so any colour comes from turning the object.
            go.AddComponent<FluidVelocityModifier>().dynamicRotation = 0.01f;
            go.SetActive(true);
            go.GetComponent<VisualBuilder>().Build();
            Host.EnterPlayMode();
            Host.Frame();
            go.transform.rotation = Quaternion.Euler(0, 0, 120);
            Host.Frame();
            // Mesh.colors returns a copy, so this snapshot keeps the result of the turn from 0 to
            // 120 while the mesh is rewritten.
            var colors = go.GetComponent<MeshFilter>().sharedMesh.colors;
            Assert.Contains(colors, c => c.r != 0);
            // The same turn of 120 degrees on the other half of the circle swirls the same way.
            go.transform.rotation = Quaternion.Euler(0, 0, 240);
            Host.Frame();
            // Pairs are compared in r and g, with the summed difference kept under 1e-3.
            Assert.All(colors.Zip(go.GetComponent<MeshFilter>().sharedMesh.colors), c => Assert.True(Mathf.Abs(c.First.r - c.Second.r) + Mathf.Abs(c.First.g - c.Second.g) < 1e-3f));
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }

        /// <summary>
        /// Components are assigned while the object is inactive, so the updater has them when it is
        /// enabled.
        /// </summary>
        static VelocityMaterialUpdater Updater(Material shared, params VelocityComponent[] parts)
        {
            var go = Inactive("Velocity");
            go.AddComponent<MeshRenderer>().sharedMaterial = shared;
            var updater = go.AddComponent<VelocityMaterialUpdater>();
            updater.velocityComponents = parts;
            go.SetActive(true);
            return updater;
        }

        /// <summary>
        /// Reads the renderer's current sharedMaterial; since the shared input never receives
        /// _velocityParams, each updater writes to a material of its own.
        /// </summary>
        static Vector4 Params(Component c) => c.GetComponent<Renderer>().sharedMaterial.GetVector("_velocityParams");

        [Fact]
        public void J30_VelocityMaterialUpdater_SumsForcesRelativeToRotation_TorqueSigns()
        {
            Host.EnterPlayMode();
            var shared = new Material(Shader.Find("Velocity"));
            var body = new GameObject("Body").AddComponent<Rigidbody2D>();
            body.velocity = new Vector2(3, 0);
            var summed = Updater(shared, new CustomForce(new Vector2(1, 2)), new RigidbodyForce(body) { intensity = 2 });
            summed.isRelative = true;
            summed.transform.rotation = Quaternion.Euler(0, 0, 90);
            // Four updaters with a zero custom force, so only the torque shows in their
            // parameters.
            var four = Enumerable.Range(0, 4).Select(_ => Updater(shared, new CustomForce(Vector2.zero))).ToArray();
            var go = Inactive("Torque");
            var torque = go.AddComponent<TorqueVelocity>();
            torque.velocityMaterialUpdater = four;
            torque.torque = 2;
            torque.multiplier = 3;
            go.SetActive(true);
            Host.Frames(2);

            // (1, 2) + (3, 0) * 2 = (7, 2), turned 90 degrees.
            Near(new Vector4(-2, 7, 0, 0), Params(summed));
            // Each vector has length 6 (torque 2 × multiplier 3) and turns a quarter turn from one
            // updater to the next.
            Near(new Vector4(-6, 0, 0, 0), Params(four[0]));
            Near(new Vector4(0, 6, 0, 0), Params(four[1]));
            Near(new Vector4(6, 0, 0, 0), Params(four[2]));
            Near(new Vector4(0, -6, 0, 0), Params(four[3]));
            Assert.False(shared.HasProperty("_velocityParams"));
        }

        [Fact]
        public void J30_TransformForce_OpposesTheMove_OverflowReplacesLongSteps()
        {
            Host.EnterPlayMode();
            var updater = Updater(new Material(Shader.Find("Velocity")), new transformForce { overflowVelocity = new Vector3(0, 5, 0) });
            Host.Frame();
            Near(new Vector4(0, 0, 0, 0), Params(updater));
            updater.transform.position = new Vector3(0.5f, 0, 0);
            Host.Frame();
            // A 0.5 move gives the opposite, -0.5; the next 2-unit move is replaced by the
            // overflow (0, 5).
            Near(new Vector4(-0.5f, 0, 0, 0), Params(updater));
            updater.transform.position = new Vector3(2.5f, 0, 0);
            Host.Frame();
            Near(new Vector4(0, 5, 0, 0), Params(updater));
        }

        [Fact]
        public void J31_RTComponents_TakeCameraTexturesWhenTheCamerasRender()
        {
            Host.EnterPlayMode();
            var shader = Shader.Find("Blit");
            var source = new GameObject("Source").AddComponent<Camera>();
            source.targetTexture = new RenderTexture(64, 32, 0);
            var bgGo = Inactive("Background");
            // Chained assignment: bgTarget is the new render texture, not the camera.
            var bgTarget = bgGo.AddComponent<Camera>().targetTexture = new RenderTexture(32, 32, 0);
            var background = bgGo.AddComponent<BackgroundFromRT>();
            background.shader = shader;
            background.cameraBackground = source;
            bgGo.SetActive(true);
            var fgGo = Inactive("Foreground");
            fgGo.AddComponent<Camera>().targetTexture = new RenderTexture(16, 16, 0);
            var foreground = fgGo.AddComponent<ForegroundFromRT>();
            foreground.shader = shader;
            foreground.targetRenderSource = source;
            fgGo.SetActive(true);
            var clearCam = new GameObject("Clear").AddComponent<Camera>();
            clearCam.depth = 5;
            clearCam.targetTexture = new RenderTexture(8, 8, 0);
            var clear = clearCam.gameObject.AddComponent<CustomClearFlag>();
            clear.clearMat = new Material(shader);
            var fluidTex = new RenderTexture(4, 4, 0);
            // The clear flag asks this delegate for the texture it draws.
            clear.GetTexture = () => fluidTex;
            // The clear camera has depth 5, above the others' default of 0, and Unity renders
            // lower depths first, so its target ends up active.
            Host.Frame();

            Assert.Same(source.targetTexture, Field<Material>(background, "clearMat").GetTexture("_MainTex"));
            Assert.True(bgTarget.IsCreated()); // drawn into its own camera's target
            var fgMat = Field<Material>(foreground, "mat");
            Assert.Same(source.targetTexture, fgMat.GetTexture("_TextureB"));
            // _TextureA is 16 wide, the size of the foreground camera's own target.
            Assert.Equal(16, fgMat.GetTexture("_TextureA").width);
            Assert.Same(fluidTex, clear.clearMat.GetTexture("_MainTex"));
            Assert.Same(clearCam.targetTexture, RenderTexture.active);
            // Disabling the background component destroys its clear material.
            background.enabled = false;
            Assert.True(Field<Material>(background, "clearMat") == null);
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }
    }
}
