/*
 * xUnit checks for the animation components: each test builds GameObjects, fills their settings
 * through ScriptableObject data, enters play mode through Host and steps frames with a fixed
 * delta. It then compares transforms, shown sprites, rect sizes or material floats with values
 * worked out from the curves and timings set up. Where a component draws a random start value, the
 * test seeds Random, reads the same draw itself, then reseeds so that the component's draw matches
 * the expected value.
 */
using Magic.Visual;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// xUnit makes a new instance for each Fact, so this reset runs before every test and no
        /// objects or time carry over from another test.
        /// </summary>
        public AnimationTests() => Host.Reset();

        /// <summary>
        /// Passes when the Euclidean distance between the vectors is under eps; the default 1e-3
        /// absorbs float drift from stepped frames, and the message shows both vectors on failure.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual, float eps = 1e-3f) =>
            Assert.True((expected - actual).magnitude < eps, $"expected {expected}, got {actual}");

        /// <summary>
        /// A camera is what lets renderers count as visible here: the rotation test shows nothing
        /// turns until one exists.
        /// </summary>
        static Camera AddCamera() => new GameObject("cam").AddComponent<Camera>();

        /// <summary>
        /// The pivot is given as a fraction of the size; Sprite.Create stores it in pixels, so a
        /// 0.25 pivot on a 64-wide sprite becomes 16.
        /// </summary>
        static Sprite MakeSprite(int w, int h, Vector2 pivot, float ppu = 100f) =>
            Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), pivot, ppu);

        /// <summary>
        /// Creates the data asset, lets the lambda fill its fields and returns it, so each
        /// component's settings can be written inline.
        /// </summary>
        static T Data<T>(System.Action<T> set) where T : ScriptableObject
        {
            var d = ScriptableObject.CreateInstance<T>();
            set(d);
            return d;
        }

        [Fact]
        public void J32_AnimateMove_MovesTheDataTransformAlongCurvesFromOrigin()
        {
            var mover = new GameObject("mover");
            mover.transform.localPosition = new Vector3(1, 2, 3);
            var moved = new GameObject("moved");
            moved.transform.localPosition = new Vector3(9, 9, 4);
            mover.AddComponent<AnimateMove>().animationMoveData = Data<AnimateMoveData>(d =>
            {
                d.trans = moved.transform;
                d.x = AnimationCurve.Linear(0, 0, 100, 100);
                d.y = AnimationCurve.Linear(0, 0, 100, -50);
                d.amplitude = 2;
                d.speed = 0.5f;
            });
            // Seeding, drawing, then reseeding to 7 makes the component's own start draw equal the
            // value read into t.
            Random.InitState(7);
            // The frame part is 4 × 0.25 s × speed 0.5 = 0.5 of curve time added to the random
            // offset.
            float t = Random.value * 10f + 4 * 0.25f * 0.5f; // Start's random offset, then 4 frames
            Random.InitState(7);

            Host.EnterPlayMode();
            Host.Frames(4, 0.25f);

            // The x curve has slope 1 and amplitude 2, giving 2t; the y curve has slope −0.5,
            // giving −t; both are added to 9.
            Near(new Vector3(2 * t + 9, -t + 9, 4), moved.transform.localPosition); // from the moved transform's own origin and z
            // Only the transform named in the data moves; the component's own GameObject stays
            // where it was placed.
            Near(new Vector3(1, 2, 3), mover.transform.localPosition);
        }

        [Fact]
        public void J33_AnimateRotate_TurnsOnlyOnceVisible_CurveTimesAmplitudePlusInitialZ()
        {
            var go = new GameObject("rot");
            go.transform.localRotation = Quaternion.Euler(0, 0, 30);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<AnimateRotate>().animateRotateData = Data<AnimateRotateData>(d =>
            {
                d.z = AnimationCurve.Linear(0, 0, 1, 90);
                // The curve reaches 90 at time 1, so with amplitude 0.5 the added angle is 45 ×
                // curve time.
                d.amplitude = 0.5f;
                d.isRandomizeStart = false;
            });
            Host.EnterPlayMode();
            Host.Frames(2, 0.25f); // no camera: never visible
            Assert.Equal(30f, go.transform.localEulerAngles.z, 3);
            AddCamera();
            Host.Frame(0.25f); // becomes visible in this frame's render step, after Update
            // The frame in which it first becomes visible does not turn it yet.
            Assert.Equal(30f, go.transform.localEulerAngles.z, 3);

            Host.Frames(2, 0.25f); // curve time 0.5
            // 45 × 0.5 = 22.5 degrees on top of the initial 30.
            Assert.Equal(30f + 45f * 0.5f, go.transform.localEulerAngles.z, 3);
            Host.Frames(3, 0.25f); // 1.25 wraps to 0.25
            // 45 × 0.25 = 11.25 degrees on top of the initial 30, showing the curve loops rather
            // than clamps.
            Assert.Equal(30f + 45f * 0.25f, go.transform.localEulerAngles.z, 3);
        }

        static AnimateScale AddScale(string name, bool once, bool homothetic)
        {
            var go = new GameObject(name);
            // z is set to 5 so the checks can show that only x and y are animated.
            go.transform.localScale = new Vector3(1, 1, 5);
            var s = go.AddComponent<AnimateScale>();
            s.transform = go.transform;
            s.data = Data<AnimateScaleData>(d =>
            {
                d.once = once;
                d.homothetic = homothetic;
                d.x = AnimationCurve.Linear(0, 0, 1, 2);
                d.y = AnimationCurve.Linear(0, 0, 1, 4);
                // With amplitude 1.5 the x curve gives 3 × time and the y curve 6 × time.
                d.amplitude = 1.5f;
            });
            return s;
        }

        [Fact]
        public void J34_AnimateScale_OnceStopsAtOneAndDisables_HomotheticUsesX()
        {
            var once = AddScale("once", true, true);
            var loop = AddScale("loop", false, false);
            var random = AddScale("random", true, true);
            random.data.randomizeStart = true;
            random.data.speed = 0.1f;
            // Same seed, draw and reseed pattern, so r equals the random phase the component
            // picks.
            Random.InitState(3);
            float r = Random.value;
            Random.InitState(3);
            Host.EnterPlayMode();
            Near(new Vector3(0, 0, 5), once.transform.localScale); // OnEnable draws time 0

            Host.Frames(3, 0.25f);
            // 3 × 0.25 s = 0.75 of curve time; x gives 2 × 0.75 × 1.5 = 2.25, used for both axes
            // since it is homothetic.
            Near(new Vector3(2.25f, 2.25f, 5), once.transform.localScale);
            // Not homothetic, so y follows its own curve: 4 × 0.75 × 1.5 = 4.5.
            Near(new Vector3(2.25f, 4.5f, 5), loop.transform.localScale);
            Assert.True(once.enabled);
            // Curve time is r + 0.75 × 0.1, so each axis is 3 × (r + 0.075).
            Near(new Vector3(3 * r + 0.225f, 3 * r + 0.225f, 5), random.transform.localScale); // from a random phase, at its speed

            // Two 0.3 s frames take the time to 1.35, past the curve's end at 1.
            Host.Frames(2, 0.3f);
            // The one-shot stops at time 1: 2 × 1.5 = 3 on both axes, and the component then turns
            // itself off.
            Near(new Vector3(3, 3, 5), once.transform.localScale);
            Assert.False(once.enabled);
            Assert.True(loop.enabled);
        }

        [Fact]
        public void J35_AnimateSprite_StepsFramesEveryDuration_LoopsOrEndsAndDeactivates()
        {
            var frames = new[] { MakeSprite(4, 4, new Vector2(.5f, .5f)), MakeSprite(4, 4, new Vector2(.5f, .5f)), MakeSprite(4, 4, new Vector2(.5f, .5f)) };
            SpriteRenderer Add(string name, bool loop)
            {
                var go = new GameObject(name);
                var a = go.AddComponent<AnimateSprite>();
                a.spriteRenderer = go.GetComponent<SpriteRenderer>();
                a.data = Data<AnimateSpriteData>(d =>
                {
                    d.frames = frames;
                    // Each test frame is 0.05 s, shorter than this 0.0625 s frame duration.
                    d.frameDuration = 0.0625f;
                    d.isLoop = loop;
                    d.isRandomFrameStart = false;
                    d.desactivateObjectAfterAnimation = true;
                });
                return a.spriteRenderer;
            }
            var looping = Add("loop", true);
            var once = Add("once", false);
            AddCamera();
            Host.EnterPlayMode();
            Host.Frame(0.05f); // not visible yet during Update
            Assert.Null(looping.sprite);

            var seenLoop = new System.Collections.Generic.List<int>();
            var seenOnce = new System.Collections.Generic.List<int>();
            for (int i = 0; i < 4; i++)
            {
                Host.Frame(0.05f);
                seenLoop.Add(System.Array.IndexOf(frames, looping.sprite));
                // The one-shot deactivates its GameObject after the last sprite, so it is only
                // sampled while still active.
                if (once.gameObject.activeSelf) seenOnce.Add(System.Array.IndexOf(frames, once.sprite));
            }
            // The looping animation wraps from index 2 back to 0 on the fourth sampled frame.
            Assert.Equal(new[] { 0, 1, 2, 0 }, seenLoop);
            Assert.Equal(new[] { 0, 1, 2 }, seenOnce);
            Assert.False(once.gameObject.activeSelf);
        }

        [Fact]
        public void J35_AnimateSprite_PausesWhileHidden_UnscaledTimeAtTimeScaleZero_ReplaysWhenReenabled()
        {
            var frames = new[] { MakeSprite(4, 4, new Vector2(.5f, .5f)), MakeSprite(4, 4, new Vector2(.5f, .5f)), MakeSprite(4, 4, new Vector2(.5f, .5f)) };
            var go = new GameObject("s");
            var a = go.AddComponent<AnimateSprite>();
            var sr = a.spriteRenderer = go.GetComponent<SpriteRenderer>();
            a.data = Data<AnimateSpriteData>(d =>
            {
                d.frames = frames; d.frameDuration = 0.0625f; d.isLoop = false; d.isRandomFrameStart = false;
                d.useUnscaleTime = true; d.desactivateObjectAfterAnimation = true;
            });
            int Shown() => System.Array.IndexOf(frames, sr.sprite);
            AddCamera();
            Host.EnterPlayMode();
            // Set after entering play mode; with unscaled time on, the animation still advances at
            // time scale 0.
            Time.timeScale = 0;
            Host.Frames(2, 0.05f); // visible from the first render step on
            Assert.Equal(0, Shown());
            sr.enabled = false;
            Host.Frame(0.05f); // still visible in this Update, hidden by its render step
            // Visibility is judged after Update, so one more sprite step happens before the hide
            // takes effect.
            Assert.Equal(1, Shown());
            Host.Frames(3, 0.05f);
            // Hidden for three frames, it stays on index 1.
            Assert.Equal(1, Shown());
            sr.enabled = true;
            Host.Frames(2, 0.05f);
            // Once shown again it resumes from where it paused rather than restarting.
            Assert.Equal(2, Shown());
            Host.Frame(0.05f);
            // After the last sprite the one-shot deactivates its GameObject.
            Assert.False(go.activeSelf);

            go.SetActive(true); // a one-shot replays from its first frame
            Host.Frames(2, 0.05f);
            Assert.True(go.activeSelf);
            Assert.Equal(0, Shown());
        }

        [Fact]
        public void J36_AnimateSpriteUI_SetsNativeSizeAndPivotFromEachSprite()
        {
            var a = MakeSprite(64, 32, new Vector2(0.25f, 0.75f), 50);
            var b = MakeSprite(20, 40, new Vector2(0.5f, 0.1f));
            var go = new GameObject("ui");
            var ui = go.AddComponent<AnimateSpriteUI>();
            // The RectTransform and Image are read from the GameObject after only this component
            // was added, so the test expects them to be present already.
            ui.rectTransf = go.GetComponent<RectTransform>();
            ui.data = Data<AnimateSpriteData>(d => { d.frames = new[] { a, b }; d.frameDuration = 0.0625f; d.isRandomFrameStart = false; });
            var image = go.GetComponent<Image>();
            image.useSpriteMesh = true;
            Host.EnterPlayMode();

            Host.Frame(0.05f);
            Assert.Same(a, image.sprite);
            Assert.False(image.useSpriteMesh);
            // Sprite a has 50 pixels per unit, so the image factor is 50 / 100 = 0.5 and 64 × 32
            // becomes 128 × 64.
            Near(new Vector2(128, 64), ui.rectTransf.sizeDelta);
            // The pixel pivot (16, 24) divided by the 64 × 32 rect gives back (0.25, 0.75).
            Near(new Vector2(0.25f, 0.75f), ui.rectTransf.pivot);

            Host.Frame(0.05f);
            Assert.Same(b, image.sprite);
            // Sprite b has 100 pixels per unit, a factor of 1, so its size is kept.
            Near(new Vector2(20, 40), ui.rectTransf.sizeDelta);
            Near(new Vector2(0.5f, 0.1f), ui.rectTransf.pivot);
        }

        [Fact]
        public void J37_AnimateFlowMat_DrivesDistorsionAndAlphaFromTime_DisabledWithoutMeshRenderer()
        {
            var go = new GameObject("flow");
            go.AddComponent<MeshFilter>();
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Flow"));
            go.AddComponent<AnimateFlowMat>();
            // This one has no MeshRenderer, which the test expects to switch the component off.
            var bare = new GameObject("bare").AddComponent<AnimateFlowMat>();
            AddCamera();
            Host.EnterPlayMode();

            Host.Frames(2, 0.25f); // time 0.5 * 5 * 0.1 = 0.25 of the cycle
            var m = renderer.material;
            Assert.Equal(0.25f * 0.3f, m.GetFloat("_DistorsionA"), 4);
            // Distortion B runs half a cycle behind A: phase 0.25 gives 0.75, and later 0.875
            // gives 0.375.
            Assert.Equal(0.75f * 0.3f, m.GetFloat("_DistorsionB"), 4);
            Assert.Equal(0.5f, m.GetFloat("_AlphaAB"), 4);

            Host.Frames(5, 0.25f); // time 1.75: 0.875 of the cycle
            Assert.Equal(0.875f * 0.3f, m.GetFloat("_DistorsionA"), 4);
            Assert.Equal(0.375f * 0.3f, m.GetFloat("_DistorsionB"), 4);
            Assert.Equal(0.75f, m.GetFloat("_AlphaAB"), 4);
            // Checked at the end to show the component without a MeshRenderer stayed disabled
            // through play.
            Assert.False(bare.enabled);
        }

        static Transform AddBrownian(string name, bool body)
        {
            var go = new GameObject(name);
            // The rest position that the noise checks measure from.
            go.transform.position = new Vector3(1, 2, 3);
            // With a body, movement goes through the Rigidbody2D, which keeps z and turns only
            // about z.
            if (body) go.AddComponent<Rigidbody2D>();
            var b = go.AddComponent<BrownianMotion>();
            b.move = new BrownianMotion.PositionMoveParams
                { _enablePositionNoise = true, _positionFrequency = 1, _positionAmplitude = 0.5f, _positionScale = Vector3.one, _positionFractalLevel = 2 };
            b.rotate = new BrownianMotion.RotationMoveParams
                { _enableRotationNoise = true, _rotationFrequency = 1, _rotationAmplitude = 10, _rotationScale = Vector3.one, _rotationFractalLevel = 2 };
            // The fade-in time over which the noise ramps up from zero.
            b.timeInitScale = 0.1f;
            return go.transform;
        }

        [Fact]
        public void J38_BrownianMotion_NoiseWithinAmplitudeAfterFadeIn_BodyMovedInPlane()
        {
            var plain = AddBrownian("plain", false);
            var body = AddBrownian("body", true);
            // Its position noise is turned off below, so only the rotation noise acts, about a 30
            // degree rest.
            var turned = AddBrownian("turned", false); // rotation noise alone, on its rest rotation
            turned.GetComponent<BrownianMotion>().move._enablePositionNoise = false;
            turned.rotation = Quaternion.Euler(0, 0, 30);
            var rest = new Vector3(1, 2, 3);
            Random.InitState(1); // the noise clocks start at random points
            Host.EnterPlayMode();
            Host.Frame(0.02f); // one fixed step: the rest pose is captured, nothing moves
            foreach (var t in new[] { plain, body })
            {
                Near(rest, t.position, 1e-6f);
                // Both start with identity rotation, which must still hold after the first step.
                Assert.Equal(Quaternion.identity, t.rotation);
            }

            Host.Frame(0.02f); // the fade-in has barely begun
            Assert.True((plain.position - rest).magnitude < 0.1f);
            // Ten more 0.02 s frames bring the elapsed time to 0.24 s, past the 0.1 s fade-in.
            Host.Frames(10, 0.02f); // past the 0.1 s fade-in
            float moved = 0, tilt = 0;
            for (int i = 0; i < 50; i++)
            {
                Host.Frame(0.02f);
                var d = plain.position - rest;
                // Each axis stays within the 0.5 position amplitude around the rest position.
                Assert.True(Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y), Mathf.Abs(d.z)) <= 0.5f + 1e-5f, d.ToString());
                moved = Mathf.Max(moved, d.magnitude, (body.position - rest).magnitude);
                // Measures how far the plain object tilts away from a pure z rotation, which the
                // body never may.
                tilt = Mathf.Max(tilt, Quaternion.Angle(plain.rotation, Quaternion.Euler(0, 0, plain.eulerAngles.z)));
                Assert.Equal(3f, body.position.z); // the body moves in its plane and turns about z only
                Assert.Equal(0f, Quaternion.Angle(body.rotation, Quaternion.Euler(0, 0, body.eulerAngles.z)), 2);
            }
            // Both maxima being above zero proves the noise moved and tilted something, not just
            // stayed within bounds.
            Assert.True(moved > 0.05f && tilt > 0.1f);
            // Rotation noise of amplitude 10 keeps the turned object near its 30 degree rest.
            Assert.True(Quaternion.Angle(turned.rotation, Quaternion.Euler(0, 0, 30)) < 25f);
        }

        // A root parent, then bones A (at the origin), B and the end C that holds the IK2D.
        static IK2D Chain(Vector3 b, Vector3 c, Vector3 target, out Transform[] bones)
        {
            var root = new GameObject("root").transform;
            var A = new GameObject("A").transform;
            A.SetParent(root, false);
            var B = new GameObject("B").transform;
            B.SetParent(A, false);
            // B and C are placed by world position after parenting; with A at the origin the bone
            // lengths are |b| and |c − b|.
            B.position = b;
            var C = new GameObject("C").transform;
            C.SetParent(B, false);
            C.position = c;
            var ik = C.gameObject.AddComponent<IK2D>();
            ik.Target = new GameObject("target").transform;
            ik.Target.position = target;
            ik.start = A;
            bones = new[] { A, B, C };
            return ik;
        }

        [Fact]
        public void J39_IK2D_ReachesTarget_OutOfReachElasticOrRigid_PoleBendsMiddle()
        {
            // (0.6, 0.8) has length 1, so with C at (1.2, 1.6) both bones are 1 long and the chain
            // reaches 2.
            var bent = new Vector3(0.6f, 0.8f);
            Chain(bent, new Vector3(1.2f, 1.6f), new Vector3(0.3f, 1.5f), out var reach);
            // Bones of length 1 along x and a target 4 away, twice the chain's reach of 2.
            Chain(new Vector3(1, 0), new Vector3(2, 0), new Vector3(0, 4), out var elastic);
            Chain(new Vector3(1, 0), new Vector3(2, 0), new Vector3(0, 4), out var rigid).isElastic = false;
            Chain(new Vector3(1, 0), new Vector3(2, 0), new Vector3(0, 4), out var unstarted).start = null; // from the root bone
            // The target sits on C already, so this chain should stay as it is.
            Chain(bent, new Vector3(1.2f, 0), new Vector3(1.2f, 0), out var free);
            var poled = Chain(bent, new Vector3(1.2f, 0), new Vector3(1.2f, 0), out var bentDown);
            poled.Pole = new GameObject("pole").transform;
            // A pole below the chain should flip the middle joint to the lower side.
            poled.Pole.position = new Vector3(0.6f, -3);
            Host.EnterPlayMode();
            Host.Frame();

            // The target (0.3, 1.5) is about 1.53 from A, within reach, and bone lengths stay at
            // 1.
            Assert.True((reach[2].position - new Vector3(0.3f, 1.5f)).magnitude < 0.011f);
            Assert.Equal(1f, (reach[1].position - reach[0].position).magnitude, 3);
            Assert.Equal(1f, (reach[2].position - reach[1].position).magnitude, 3);
            // Elastic stretches each bone to 2 so the end lands on the target at (0, 4).
            Near(new Vector3(0, 2), elastic[1].position);
            Near(new Vector3(0, 2), unstarted[1].position);
            Near(new Vector3(0, 4), elastic[2].position);
            // Rigid keeps lengths 1 and just points the chain at the target, ending at (0, 2).
            Near(new Vector3(0, 1), rigid[1].position);
            Near(new Vector3(0, 2), rigid[2].position);
            Near(bent, free[1].position);
            // Mirrored by the pole: B goes from (0.6, 0.8) to (0.6, −0.8), still 1 from both A and
            // C.
            Near(new Vector3(0.6f, -0.8f), bentDown[1].position);
            Near(new Vector3(1.2f, 0), bentDown[2].position);
        }
    }
}
