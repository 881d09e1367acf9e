/*
 * Renders the attached camera into a reduced-size half-float RenderTexture and publishes it as the
 * global shader texture named globalTextureName. Before each frame it compares the main camera's
 * pixel size with the stored screenRez, recreates the target when they differ, and pushes mul and
 * bias to the LightingSize and LightingPos globals. The target is created on enable and released
 * on disable, and none exists while screenRez is zero.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Magic.Visual
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class RenderTargetManager : SingletonMagic<RenderTargetManager>
    {
        public string globalTextureName = "Lighting2D";
        public string layerName = "Light";

        /// <summary>
        /// Divides each screen axis with integer division: a 1920x1080 main camera and 10 give a
        /// 192x108 target.
        /// </summary>
        public int renderingRezScreenDivision = 10;

        private static readonly int LightingSizeID = Shader.PropertyToID("LightingSize");
        private static readonly int LightingPosID = Shader.PropertyToID("LightingPos");
        private const RenderTextureFormat RT_FORMAT = RenderTextureFormat.ARGBHalf;
        public float mul;
        public float bias;
        [SerializeField] private Camera cam;
        public RenderTexture renderTexture;
        private Vector2Int screenRez;
 

        public override void Awake()
        {
            base.Awake();
            if (cam == null)
            {
                cam = GetComponent<Camera>();
            }
        }

        public void Start()
        {
            // Removing before adding keeps the handler registered once, as OnEnable has added it too.
            RenderPipelineManager.beginFrameRendering -= OnBeginFrameRendering;
            RenderPipelineManager.beginFrameRendering += OnBeginFrameRendering;
        }


        public void OnEnable()
        {
            RenderPipelineManager.beginFrameRendering += OnBeginFrameRendering;
            // On the first enable screenRez is still 0x0, so nothing is created here and the first
            // frame callback builds the target; a later re-enable reuses the stored size.
            CreateRenderTarget();
            cam.targetTexture = renderTexture;
        }

        public void OnDisable()
        {
            RenderPipelineManager.beginFrameRendering -= OnBeginFrameRendering;
            DestroyRenderTarget();
        }

        private void OnBeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
        {
            // The old target is released before any new one is made; a zero size, as when there is
            // no main camera, leaves none.
            if (CheckScreenRezChange())
            {
                DestroyRenderTarget();
                if (screenRez.x != 0 && screenRez.y != 0)
                {
                    CreateRenderTarget();
                }
            }

            Shader.SetGlobalFloat(LightingSizeID, mul);
            Shader.SetGlobalFloat(LightingPosID, bias);
        }


        /// <summary>
        /// Stores the new size and returns true when the main camera's pixel size differs; with no
        /// main camera the size counts as 0x0.
        /// </summary>
        private bool CheckScreenRezChange()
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
                return true;
            }

            return false;
        }

        private void CreateRenderTarget()
        {
            if (screenRez.x == 0 || screenRez.y == 0)
            {
                return;
            }

            // Depth bits 0 give a colour-only target, and DontSave keeps it out of saved scenes.
            renderTexture = new RenderTexture(screenRez.x / renderingRezScreenDivision,
                screenRez.y / renderingRezScreenDivision, 0, RT_FORMAT)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.DontSave
            };
            renderTexture.Create();
            cam.targetTexture = renderTexture;
            renderTexture.SetGlobalShaderProperty(globalTextureName);
        }


        private void DestroyRenderTarget()
        {
            if (renderTexture == null) return;
            // The camera is detached before the texture is released, so it does not keep pointing
            // at a freed target.
            cam.targetTexture = null;
            renderTexture.Release();
            DestroyImmediate(renderTexture);
        }
    }
}
