/*
 * Keeps a decaying history of the velocity the attached camera renders and publishes it as the
 * global texture named globalTextureName. Each frame, once the main camera has a non-zero size, it
 * measures how this camera moved and changed field of view, shifts and scales the two-texture
 * history to match through RGBAOffsetScaleXY, and combines it with the new frame and
 * remanenceMultiply. A size change recreates the camera target and both history buffers at a tenth
 * of the main camera's resolution. Textures and material are created on enable and destroyed on
 * disable.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Rendering;

namespace Magic.Visual
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class VelocityTextureManager : SingletonMagic<VelocityTextureManager>
    {
        public Shader RGBAOffsetScaleXYShader;
        public string globalTextureName = "FluidVelocity";
        public string layerName = "Velocity";
        /// <summary>
        /// Applied once per frame, so its effect compounds across frames on the kept history.
        /// </summary>
        [Tooltip("0 to Disable")] public float remanenceMultiply = 0.05f;

        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int XYoffset = Shader.PropertyToID("_XYoffset");
        private static readonly int Scale = Shader.PropertyToID("_Scale");
        private RenderTexture renderTexture;
        /// <summary>
        /// Two-slot ping-pong buffer indexed by START and END; after each SwapBuffer, START holds
        /// the texture written last.
        /// </summary>
        private RenderTexture[] renderTextureBuffer;

        private float zoom = 1;


        private Camera cam;
        private Material RGBAOffsetScaleXYMat;


        private Vector3 currentPosition;
        private Vector3 lastPosition;

        private Vector3 delta;
        private Vector2 move;

        private float lastFov;
        private float currentFov;
        private float iYScreen2;
        private float yScreen;
        private Vector2Int screenRez;
        private const RenderTextureFormat RT_FORMAT = RenderTextureFormat.ARGBHalf;
        private const int START = 0;
        private const int END = 1;
        /// <summary>
        /// Scales the normalized camera move before it becomes the shader's UV offset.
        /// </summary>
        private const float SCALE_MOVE = 0.02f;

        public override void Awake()
        {
            base.Awake();
            cam = GetComponent<Camera>();
        }

        public void Start()
        {
            // Unsubscribing first stops the subscription made in OnEnable from being doubled.
            RenderPipelineManager.beginFrameRendering -= OnBeginFrameRendering;
            RenderPipelineManager.beginFrameRendering += OnBeginFrameRendering;
        }

        public void OnEnable()
        {
            RenderPipelineManager.beginFrameRendering += OnBeginFrameRendering;
            SetupRenderTextureAndMaterial();
        }

        public void OnDisable()
        {
            RenderPipelineManager.beginFrameRendering -= OnBeginFrameRendering;
            DestroyRenderTextures();
            // The material lives only from OnEnable to OnDisable and is rebuilt on the next
            // enable.
            DestroyImmediate(RGBAOffsetScaleXYMat);
        }

        private void OnBeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
        {
            // No buffers exist while the size is zero, so the whole frame's work is skipped.
            if (!CheckScreenRez())
            {
                return;
            }

            // yScreen grows linearly with distance along -z: with the camera at z = -10 it is 20 *
            // tan(0.008726646) ≈ 0.1745, and its inverse normalizes movement below.
            yScreen = -transform.position.z * Mathf.Tan(0.008726646f) * 2f;

            SynchornizeSimulationWithCamera();
            // Step order matters: the advected history is added to this frame's velocity, then
            // multiplied by remanenceMultiply, so each swap leaves the newest result in START for
            // the next frame and the global globalTextureName texture.
            renderTexture.AddTextures(renderTextureBuffer[START],
                renderTextureBuffer[END]);
            SwapBuffer(renderTextureBuffer);
            renderTextureBuffer[START].MultiplyTexture(renderTextureBuffer[END],
                remanenceMultiply);
            SwapBuffer(renderTextureBuffer);
            renderTextureBuffer[START].SetGlobalShaderProperty(globalTextureName);
        }


        private bool CheckScreenRez()
        {
            var mainCam = Camera.main;
            var newScreenRez = new Vector2Int();
            if (mainCam is not null)
            {
                newScreenRez = new Vector2Int(mainCam.pixelWidth, mainCam.pixelHeight);
            }

            if (screenRez.x != newScreenRez.x || screenRez.y != newScreenRez.y)
            {
                screenRez = newScreenRez;
                DestroyRenderTextures();
                CreateRenderTextures();
                cam.targetTexture = renderTexture;
            }

            // The first valid frame always recreates, since screenRez starts at 0x0.
            return screenRez.x != 0 && screenRez.y != 0;
        }

        private void SetupRenderTextureAndMaterial()
        {
            CreateRenderTextures();
            if (RGBAOffsetScaleXYShader == null)
            {
                // With no shader assigned, the hidden shader is found by name; Shader.Find only
                // finds shaders included in the build.
                RGBAOffsetScaleXYMat =
                    new Material(Shader.Find("Hidden/GPGPU/Fluid2D/RGBAOffsetScaleXY"));
            }
            else
            {
                RGBAOffsetScaleXYMat = new Material(RGBAOffsetScaleXYShader);
            }

            cam.targetTexture = renderTexture;
        }

        /// <summary>
        /// Turns camera motion since the last frame into screen-normalized offsets: x is scaled by
        /// half of 1/yScreen, y by all of it. With yScreen ≈ 0.1745, an x move of 0.01 gives 0.01 *
        /// 5.73 * 0.5 ≈ 0.0287, and after SCALE_MOVE an offset of about 0.00057.
        /// </summary>
        private void SynchornizeSimulationWithCamera()
        {
            // lastPosition and lastFov start at zero, so the first frame counts the whole position
            // and field of view as one move.
            currentPosition = transform.position;

            delta = currentPosition - lastPosition;

            iYScreen2 = 1f / yScreen;


            currentFov = cam.fieldOfView;


            delta.x *= iYScreen2 * 0.5f;
            delta.y *= iYScreen2;
            var dFov = currentFov - lastFov;
            // Depth moves and field-of-view changes both feed delta.z, the field of view at twice
            // the weight. With a z move of 0.01, no field-of-view change and yScreen ≈ 0.1745,
            // delta.z ≈ 0.0573 and zoom ≈ 0.943.
            delta.z = delta.z * iYScreen2 - dFov * iYScreen2 * 2f;
            move = delta;
            zoom = 1 - delta.z; /* getting zoom value */

            lastPosition = currentPosition;
            lastFov = currentFov;

            RGBAOffsetScaleXY(ref renderTextureBuffer, zoom, move * SCALE_MOVE);
        }

        private void RGBAOffsetScaleXY(ref RenderTexture[] bufferRT, float scale, Vector2 offset)
        {
            // The history enters the shader through _MainTex set here, not as the Blit source; the
            // offset is centred on (0.5, 0.5).
            RGBAOffsetScaleXYMat.SetTexture(MainTex, bufferRT[START]);
            RGBAOffsetScaleXYMat.SetVector(XYoffset, offset + new Vector2(0.5f, 0.5f));
            RGBAOffsetScaleXYMat.SetFloat(Scale, scale);

            Graphics.Blit(null, bufferRT[END], RGBAOffsetScaleXYMat);

            // After the swap, START holds the moved history that OnBeginFrameRendering combines
            // next.
            SwapBuffer(bufferRT);
        }

        private static void SwapBuffer(RenderTexture[] buffer_)
        {
            var tmp = buffer_[START];
            buffer_[START] = buffer_[END];
            buffer_[END] = tmp;
        }


        private void CreateRenderTextures()
        {
            if (screenRez.x == 0 || screenRez.y == 0)
            {
                return;
            }

            // Both history buffers and the camera target get a tenth of the main camera's size per
            // axis, truncated, so all three match.
            CreateBuffer(out renderTextureBuffer, screenRez.x / 10, screenRez.y / 10);
            CreateRenderTexture(out renderTexture, screenRez.x / 10, screenRez.y / 10);
        }

        private void CreateBuffer(out RenderTexture[] rt_, int bufferWidth_, int bufferHeight_)
        {
            rt_ = new RenderTexture[2];
            // Bilinear filtering smooths the offset and scale resampling, and Clamp keeps edges
            // from wrapping across the texture.
            rt_[START] = new RenderTexture(bufferWidth_, bufferHeight_, 0, RT_FORMAT)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontSave
            };
            rt_[START].Create();
            rt_[END] = new RenderTexture(bufferWidth_, bufferHeight_, 0, RT_FORMAT)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontSave
            };
            rt_[END].Create();
        }

        private static void CreateRenderTexture(out RenderTexture rt_, int bufferWidth_, int bufferHeight_)
        {
            rt_ = new RenderTexture(bufferWidth_, bufferHeight_, 0, RT_FORMAT)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontSave
            };
            rt_.Create();
        }

        private void DestroyRenderTextures()
        {
            // The camera target is cleared before the textures it may reference are freed.
            cam.targetTexture = null;
            DestroyRenderTextureBuffer(ref renderTextureBuffer);
            DestroyRenderTexture(ref renderTexture);
        }

        private static void DestroyRenderTextureBuffer(ref RenderTexture[] buffer)
        {
            // Null slots are skipped; the array itself is kept, still holding the destroyed
            // textures until CreateBuffer replaces it.
            if (buffer is {Length: > 0})
            {
                for (var i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i] == null) continue;
                    buffer[i].Release();
                    DestroyImmediate(buffer[i]);
                }
            }
        }

        private static void DestroyRenderTexture(ref RenderTexture rt)
        {
            // Unity's == null is also true for an already destroyed texture, so a second call does
            // nothing.
            if (rt == null)
            {
                return;
            }

            rt.Release();
            DestroyImmediate(rt);
        }
    }
}
