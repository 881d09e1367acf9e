/*
 * Runs a grid-based 2D fluid simulation on the GPU and draws it on quads parented to this object,
 * sized from the main camera's view. OnEnable picks features by quality, builds hidden capture
 * cameras, render textures and materials, then hooks OnPreRenderFluid2D and OnPostRenderFluid2D
 * onto the render pipeline's frame events; OnDisable tears all of this down and unhooks them. Each
 * frame SynchornizeSimulationWithCamera mixes the camera captures into dye buffers, advects, clips
 * and shifts them to match motion, then ComputeSimulation advects velocity, adds forces and runs
 * the pressure projection. Every GPU pass reads slot 0 of a two-texture buffer, writes slot 1 and
 * swaps, so slot 0 always holds the newest state.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Magic.Visual.Fluid {

public class Fluid2D:MonoBehaviour {

    private static Fluid2D _instance;

    /// <summary>
    /// Returns the cached instance. While it is null every access repeats the scene search, and
    /// since nothing else assigns _instance, a destroyed instance (which Unity compares equal to
    /// null) also triggers a new search.
    /// </summary>
    public static Fluid2D singleton {
        get {
            if( _instance == null ) {
                FindInstanceInScene();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Holds the quality, resolutions, masks, shaders and tuning values used throughout; OnEnable
    /// reads it at once, so it must be assigned before the component is enabled.
    /// </summary>
    public Fluid2D_Data data;

    /// <summary>
    /// Every buffer uses half-float ARGB, so stored values may be negative or exceed 1, as signed
    /// velocity and pressure need.
    /// </summary>
    private static RenderTextureFormat renderTextureFormat = RenderTextureFormat.ARGBHalf;
    /// <summary>
    /// Property names become IDs once, so the many Set calls per frame skip string lookups.
    /// </summary>
    private static readonly int MainTex                  = Shader.PropertyToID( "_MainTex" );
    private static readonly int Clipping                 = Shader.PropertyToID( "_AlphaClipping" );
    private static readonly int Blend                    = Shader.PropertyToID( "_Blend" );
    private static readonly int TopTex                   = Shader.PropertyToID( "_TopTex" );
    private static readonly int BlendRgb                 = Shader.PropertyToID( "_BlendRGB" );
    private static readonly int BlendAlpha               = Shader.PropertyToID( "_BlendAlpha" );
    private static readonly int VelocityTex              = Shader.PropertyToID( "_VelocityTex" );
    private static readonly int NoiseTex                 = Shader.PropertyToID( "_NoiseTex" );
    private static readonly int Intensity                = Shader.PropertyToID( "_Intensity" );
    private static readonly int T                        = Shader.PropertyToID( "_T" );
    private static readonly int HalfIntensity            = Shader.PropertyToID( "_HalfIntensity" );
    private static readonly int XYoffset                 = Shader.PropertyToID( "_XYoffset" );
    private static readonly int Scale                    = Shader.PropertyToID( "_Scale" );
    private static readonly int Dt                       = Shader.PropertyToID( "_Dt" );
    private static readonly int Invresolution            = Shader.PropertyToID( "_Invresolution" );
    private static readonly int Target                   = Shader.PropertyToID( "_Target" );
    private static readonly int Velocity                 = Shader.PropertyToID( "_Velocity" );
    private static readonly int HalfRdx                  = Shader.PropertyToID( "_HalfRDX" );
    private static readonly int Divergence                 = Shader.PropertyToID( "_Divergence" );
    private static readonly int Alpha                    = Shader.PropertyToID( "_Alpha" );
    private static readonly int Pressure                 = Shader.PropertyToID( "_Pressure" );
    private static readonly int Dye                      = Shader.PropertyToID( "_Dye" );
    private static readonly int Color                    = Shader.PropertyToID( "_Color" );

    /// <summary>
    /// An exponent, not a size: OnEnable overwrites it from the data, and the grid height is 2 to
    /// this power.
    /// </summary>
    private int simulationResolution = 7;
        
    /// <summary>
    /// Feature switches set only by the quality switch in OnEnable; setup, every frame and teardown
    /// branch on them, so they must stay fixed while enabled.
    /// </summary>
    private bool  groundEraser;
    private bool  frontLayerEnable;
    // aka Bottom+Above fluid layers
    private bool  addLayerEnable;
    /// <summary>
    /// Scale passed to the per-frame shift pass; 1 means no zoom this step.
    /// </summary>
    private float zoom = 1;

    private Camera       cameraToFollow;
    private GameObject   simulationScreen;
    private Transform    screenTrans;
    private Camera       colliderCamera;
    private Camera       texture_Add_Camera;
    private Camera       texture_Blend_Camera;
    private Camera       velocityCamera;
    private Transform    colliderCameraTrans;
    private Transform    texture_Blend_CameraTrans;
    private Transform texture_Add_CameraTrans;
    private Transform    velocityCameraTrans;
    /// <summary>
    /// Camera motion this step in texture units: x as a fraction of the screen width, y of its
    /// height.
    /// </summary>
    private Vector2  move;
    private Transform  thisTrans;

    private Material Rendering_Blend_Mat;
    private Material Rendering_Add_Mat;
    private Material Rendering_FrontBlend_Mat;
    private Material AdvectMat;
    private Material DivergenceMat;
    private Material PressureSolveMat;
    private Material PressureGradientSubtractMat;
    private Material UpdateDyeMat;
    private Material velocityClippingMat;
    private Material AlphaClippingMat;
    private Material Add2TexturesMat;
    private Material AddVelocityNoiseMat;
    private Material Blend2TextureMat;
    private Material RGBAOffsetScaleXYMat;
    private Material ApplyGlobalForceMat;
    private Material ClearMat;
    private Material BlurMat;

    /// <summary>
    /// Each array is a ping-pong pair of two textures of the same size.
    /// </summary>
    private RenderTexture[] velocityBufferRT;
    private RenderTexture[] pressureBufferRT;
    private RenderTexture   divergenceRT;
    private RenderTexture[] rendering_Blend_Rt;
    private RenderTexture[] rendering_FrontBlend_Rt;
    private RenderTexture[] rendering_Add_Rt;
    private RenderTexture[] simulNoise_RT;
    private RenderTexture   colliderRT;
    private RenderTexture   texture_Blend_RT;
    private RenderTexture   texture_Add_RT;
    private RenderTexture   velocityRT;

    private int     simulationSizeWidth;
    private int     simulationSizeHeight;
    private int     renderingSizeHeight;
    private int     renderingSizeWidth;
    /// <summary>
    /// Reciprocal grid spacing from the simulation size, handed to the advection, divergence,
    /// pressure and gradient shaders.
    /// </summary>
    private Vector2 _invResolution;
    private float   _RDX;

    // follower vars
    private Vector3 lastPosition;
    private Vector3 currentPosition;
    /// <summary>
    /// World height of the simulation screen, recomputed every frame; the quad is scaled to
    /// yScreen*2 by yScreen.
    /// </summary>
    private float   yScreen    = 0;
    private float   dt         = 0;
    private float   near       = 0;
    private float   far        = 0;

    // FindInstanceInScene() is a controversial choice.
    // It's intended to simulate the Singleton Design Pattern, even with the removal of
    // primary scripts from the scene.
    // Don't copy it as it detects the first instance it founds in scene.
    // Can take a lot of performance if many instances of Fluid2D detected in scene.
    private static void FindInstanceInScene() {
        _instance = FindObjectOfType(typeof(Fluid2D)) as Fluid2D;
    }

    /// <summary>
    /// Slot 0 is the newest dye after the last swap. Returns null before setup and after OnDisable,
    /// because DestroyBuffer sets the array to null.
    /// </summary>
    public RenderTexture GetFluid_Blend_Tex() {
        if (rendering_Blend_Rt != null && rendering_Blend_Rt.Length > 0) {
            return rendering_Blend_Rt[0];
        }

        return null;
    }

    /// <summary>
    /// Returns null whenever the front layer is off, whatever the buffer holds.
    /// </summary>
    private RenderTexture GetFluid_FrontBlend_Tex() {
        if ( !frontLayerEnable ) {
            return null;
        }
        
        if (rendering_FrontBlend_Rt != null && rendering_FrontBlend_Rt.Length > 0) {
            return rendering_FrontBlend_Rt[0];
        }

        return null;
    }

    private RenderTexture GetFluid_Add_Tex() {
        if (rendering_Add_Rt != null && rendering_Add_Rt.Length > 0) {
            return rendering_Add_Rt[0];
        }

        return null;
    }

    /// <summary>
    /// Per-frame scratch values; each is written before it is read within the same frame.
    /// </summary>
    private Vector3 currentScreenPos;
    private Vector3 delta;
    private float iYScreen2;

    /// <summary>
    /// Order matters: the cameras must exist before SetupSimulation assigns their target textures,
    /// and SetupSimulation must run before the quads are given Rendering_Blend_Mat and the other
    /// materials it creates. An unknown quality value throws before any object is made.
    /// </summary>
    public void OnEnable() {
        thisTrans       = GetComponent<Transform>();
        cameraToFollow  = Camera.main;
        // The first step measures the move and zoom from the view as it is now.
        lastPosition    = thisTrans.position;
        lastFov         = cameraToFollow.fieldOfView;

        // Example: simulationRenderingResolution 8 and simulationSubstract 1 give a 512x256 grid
        // at ultra and high and 256x128 at medium and low, while the rendering buffers stay sized
        // from 8 in every case.
        switch (data.quality) {
            case Fluid2D_Data.eQuality.ultra:
                simulationResolution    = data.simulationRenderingResolution;
                groundEraser            = true;
                frontLayerEnable        = true;
                addLayerEnable          = true;
                break;
            case Fluid2D_Data.eQuality.high:
                simulationResolution    = data.simulationRenderingResolution;
                groundEraser            = true;
                frontLayerEnable        = true;
                addLayerEnable          = false;
                break;
            case Fluid2D_Data.eQuality.medium:
                simulationResolution    = data.simulationRenderingResolution - data.simulationSubstract;
                groundEraser            = true;
                frontLayerEnable        = false;
                addLayerEnable          = false;
                break;
            case Fluid2D_Data.eQuality.low:
                simulationResolution    = data.simulationRenderingResolution - data.simulationSubstract;
                groundEraser            = false;
                frontLayerEnable        = false;
                addLayerEnable          = false;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        // HideAndDontSave keeps the screen out of the hierarchy and out of saved scenes, so
        // OnDisable has to destroy it explicitly.
        simulationScreen              = new GameObject( "_SimulationScreen" ) {hideFlags = HideFlags.HideAndDontSave};
        screenTrans                   = simulationScreen.transform;
        screenTrans.SetParent( thisTrans, false );
        // World z starts at 0; OnPostRenderFluid2D moves it to data.simulationZPos every frame.
        screenTrans.position          = new Vector3(screenTrans.position.x,screenTrans.position.y,0);
        simulationScreen.layer        = data.screenMask;
        
        // Simulation Cameras
        GameObject simulationCameraGO = null;
        // simulation "back" layer
        if ( addLayerEnable ) {
            // This object only holds the add layer's display quad; it sits 0.01 below the front
            // quad's local z so the two quads never share a depth.
            simulationCameraGO            = new GameObject( "_Add" );
            simulationCameraGO.transform.SetParent( screenTrans, false );
            simulationCameraGO.transform.localPosition = new Vector3(0, 0, data.simulationFrontZpos - 0.01f);
            simulationCameraGO.layer      = data.screenMask;
        }

        // simulation "front" layer
        GameObject frontSimulationCameraGO = null;
        if ( frontLayerEnable ) {
            frontSimulationCameraGO = new GameObject( "_FrontBlend" );
            frontSimulationCameraGO.transform.SetParent( screenTrans, false );
            frontSimulationCameraGO.transform.localPosition = new Vector3(0, 0, data.simulationFrontZpos);
            frontSimulationCameraGO.layer = data.screenMask;
        }

        GameObject go = null;

        // Ground Camera
        if( groundEraser ) {
            // Capture cameras are children of this object and render in depth order: collider at
            // -13, blend and add at -12, velocity at -11.
            go                    = new GameObject( "_ColliderCam" );
            colliderCameraTrans   = go.transform;
            colliderCamera        = SetCameraGo( go );
            SetSimulationCameraPerspective( colliderCamera, -13, data.colliderMask, data.rendererIDForAllCamera,new Color(0f,0f,0f,0f) );
            go.hideFlags          = HideFlags.HideInHierarchy;
        }

        // Ink Camera
        go                              = new GameObject( "_Texture_Blend_Cam" );
        texture_Blend_CameraTrans       = go.transform;
        texture_Blend_Camera            = SetCameraGo( go );
        var mask = data.texture_Blend_Mask;
        if ( addLayerEnable is false ) {
            mask = mask | 1 << 27;
        }
        SetSimulationCameraPerspective( texture_Blend_Camera, -12, mask, data.rendererIDForAllCamera,data.clearBlendCameraColor );
        // HDR is switched back on after SetSimulationCameraPerspective turned it off, so the blend
        // capture can keep values above 1.
        texture_Blend_Camera.allowHDR   = true;

        if ( addLayerEnable ) {
            // Color Camera
            var cameraGo = new GameObject( "_Texture_Add_Cam" );
            texture_Add_CameraTrans      = cameraGo.transform;
            texture_Add_Camera           = SetCameraGo( cameraGo );
            SetSimulationCameraPerspective( texture_Add_Camera, -12, data.texture_Add_Mask, data.rendererIDForAllCamera,new Color(0f,0f,0f,0f));
            // ---------------
            var customClearFlag = cameraGo.AddComponent<CustomClearFlag>();
            customClearFlag.GetTexture += GetFluid_Add_Tex;
            texture_Add_Camera.allowHDR = false;
            cameraGo.hideFlags          = HideFlags.HideInHierarchy;
        }

        go                          = new GameObject( "_VelocityCam" );
        velocityCameraTrans         = go.transform;
        velocityCamera              = SetCameraGo( go );
        SetSimulationCameraPerspective( velocityCamera, -11, data.velocityMask, data.rendererIDForAllCamera,new Color(0f,0f,0f,0f));
        go.hideFlags                = HideFlags.HideInHierarchy;

        // Width is always twice the height: simulationResolution 7 gives a 256x128 grid.
        simulationSizeHeight        = (int) Mathf.Pow( 2, simulationResolution );
        simulationSizeWidth         = (int) Mathf.Pow( 2, simulationResolution + 1 );

        // Rendering sizes ignore the quality reduction: exponent 7 gives 256x128 here, before the
        // x4 applied in CreateRenderTextures.
        renderingSizeHeight         = (int) Mathf.Pow( 2, data.simulationRenderingResolution );
        renderingSizeWidth          = (int) Mathf.Pow( 2, data.simulationRenderingResolution + 1 );
        
        SetupSimulation();

        // Create Render Plane of the simulation
        var meshRdr = simulationScreen.AddComponent<MeshRenderer>();
        meshRdr.material = Rendering_Blend_Mat;

        var meshFltr             = simulationScreen.AddComponent<MeshFilter>();
        // _buildQuad makes a new mesh for each quad; OnDisable destroys those meshes through the
        // screen's MeshFilters.
        meshFltr.sharedMesh      = _buildQuad();

        // This fetches [0] for the first frame; each step's swaps change which texture is newest,
        // so OnPreRenderFluid2D fetches it again after them, for the add and front quads too.
        Rendering_Blend_Mat.mainTexture = GetFluid_Blend_Tex();

        // simulationCameraGO exists only when addLayerEnable is true, so both checks agree.
        if ( addLayerEnable && simulationCameraGO is not null ) {
            var meshRdr2             = simulationCameraGO.AddComponent<MeshRenderer>();
            meshRdr2.material        = Rendering_Add_Mat;

            var meshFltr2            = simulationCameraGO.AddComponent<MeshFilter>();
            meshFltr2.sharedMesh     = _buildQuad();

            Rendering_Add_Mat.mainTexture = GetFluid_Add_Tex();
            simulationCameraGO.layer      = data.screenMask;
        }

        if ( frontSimulationCameraGO is not null ) {
            var frontMeshRdr             = frontSimulationCameraGO.AddComponent<MeshRenderer>();
            frontMeshRdr.material        = Rendering_FrontBlend_Mat;

            var frontMeshFltr            = frontSimulationCameraGO.AddComponent<MeshFilter>();
            frontMeshFltr.sharedMesh     = _buildQuad();
            
            Rendering_FrontBlend_Mat.mainTexture = GetFluid_FrontBlend_Tex();
            frontSimulationCameraGO.layer      = data.screenMask;
        }

        // beginFrameRendering fires before any camera renders, so each step reads the capture
        // textures the cameras filled on the previous frame.
        RenderPipelineManager.beginFrameRendering += OnPreRenderFluid2D;
        RenderPipelineManager.endFrameRendering += OnPostRenderFluid2D;
    }

    /// <summary>
    /// Textures and materials go first; DestroyRenderTextures still uses the cameras to clear their
    /// targets, so the camera objects are destroyed after it.
    /// </summary>
    public void OnDisable() {
        DestroyRenderTextures();
        _destroyMaterials();

        // destroy the quads' meshes: the screen's and those of its add and front layers
        foreach ( var meshFilter in simulationScreen.GetComponentsInChildren<MeshFilter>( true ) ) {
            DestroyImmediate( meshFilter.sharedMesh );
        }
        // Destroying the screen also removes the add and front quad objects parented to it.
        DestroyImmediate( screenTrans.gameObject );

        if ( groundEraser ) {
            DestroyImmediate( colliderCameraTrans.gameObject );
        }

        DestroyImmediate( texture_Blend_CameraTrans.gameObject );

        // The Transform converts to false when the add camera was never created.
        if ( texture_Add_CameraTrans ) {
            DestroyImmediate( texture_Add_CameraTrans.gameObject );
        }

        DestroyImmediate( velocityCameraTrans.gameObject );

        RenderPipelineManager.beginFrameRendering -= OnPreRenderFluid2D;
        RenderPipelineManager.endFrameRendering -= OnPostRenderFluid2D;
    }

    /// <summary>
    /// Parents without keeping world position, so the local positions set every frame are relative
    /// to this object.
    /// </summary>
    private Camera SetCameraGo( GameObject go ) {
        go.transform.SetParent( transform, false );
        var cam = go.AddComponent<Camera>();
        go.AddComponent<CameraTransparencyMode>();

        return cam;
    }

    private float currentFov;
    private float lastFov;

    /// <summary>
    /// Static helper: the depth sets render order and the solid clear color wipes each capture
    /// before it renders. SetRenderer picks the renderer by its index in the URP asset. HDR and
    /// MSAA are off; callers may turn HDR back on.
    /// </summary>
    private static void SetSimulationCameraPerspective( Camera cam, int depth, LayerMask cullingMask, int renderPathID, Color clearColor ) {
        var cameraData = cam.gameObject.AddComponent<UniversalAdditionalCameraData>();
        if ( cameraData ) {
            cameraData.renderShadows = false;
            cameraData.SetRenderer( renderPathID );
        }
        cam.depth                  = depth;
        cam.cullingMask            = cullingMask;
        cam.backgroundColor        = clearColor;
        cam.clearFlags             = CameraClearFlags.SolidColor;
        cam.useOcclusionCulling    = false;
        cam.allowHDR               = false;
        cam.allowMSAA              = false;
    }
    
    public void OnPreRenderFluid2D( ScriptableRenderContext context, Camera[] cameras )
    {
        // Skipping when deltaTime is 0 also keeps dt from being 0 in every advection and fade
        // pass.
        if ( Time.deltaTime == 0 ) {
            return;
        }

        // With camera z -10, simulationMargin 1.2 and groundCameraTweaking 0, the capture cameras
        // sit at local z -2 (-12 + 10).
        var distanceFromCamera      = cameraToFollow.transform.position.z;
        var localFrustrumExtraDepth = new Vector3(0,0,distanceFromCamera * data.simulationMargin - distanceFromCamera + data.groundCameraTweaking);
        
        currentFov = cameraToFollow.fieldOfView;

        texture_Blend_CameraTrans.localPosition = localFrustrumExtraDepth;
        if ( texture_Add_CameraTrans ) {
            texture_Add_CameraTrans.localPosition = localFrustrumExtraDepth;
        }
        velocityCameraTrans.localPosition = localFrustrumExtraDepth;

        if ( groundEraser ) {
            colliderCameraTrans.localPosition = localFrustrumExtraDepth;
            colliderCamera.fieldOfView        = currentFov;
        }

        texture_Blend_Camera.fieldOfView = currentFov;
        if ( texture_Add_Camera ) {
            texture_Add_Camera.fieldOfView = currentFov;
        }

        velocityCamera.fieldOfView = currentFov;

        // Same example: near = 12 + nearColliderDepthOffset and far = 12 + simulationDepth +
        // farColliderDepthOffset; the collider camera's range starts simulationDepth closer than
        // the others.
        near = -distanceFromCamera * data.simulationMargin + data.nearColliderDepthOffset;
        far  = -distanceFromCamera * data.simulationMargin + data.simulationDepth + data.farColliderDepthOffset;

        if ( groundEraser ) {
            colliderCamera.nearClipPlane = near - data.simulationDepth;
            colliderCamera.farClipPlane  = far;
        }

        velocityCamera.nearClipPlane = near;
        velocityCamera.farClipPlane  = far;

        texture_Blend_Camera.nearClipPlane = near;
        texture_Blend_Camera.farClipPlane  = far;

        if ( texture_Add_Camera ) {
            texture_Add_Camera.nearClipPlane = near;
            texture_Add_Camera.farClipPlane  = far;
        }

        // Handle the camera z position to scale Screen.With/Height to match the camera frustrum width/height at the center of the screen
        // Formula: half cam height = cam.z * tan( cam.FOV / 2 ) * 2
        //    it's like opposite/adjacent -> cathetus/catheteMagnitude -> camera height to half cam height
        yScreen                              = -cameraToFollow.transform.position.z * Mathf.Tan( Mathf.Deg2Rad * ( cameraToFollow.fieldOfView * 0.5f ) ) * 2f * data.simulationMargin;

        // Every advection and fade step derives from dt, so simulationSpeed scales simulated time
        // uniformly.
        dt                                              = Time.deltaTime * data.simulationSpeed;
        
        // Synchronizing first means captures, clipping and the camera shift are applied before
        // ComputeSimulation advects and projects velocity.
        SynchornizeSimulationWithCamera();
        ComputeSimulation();

        Rendering_Blend_Mat.mainTexture = GetFluid_Blend_Tex();
        if ( addLayerEnable ) {
            Rendering_Add_Mat.mainTexture = GetFluid_Add_Tex();
        }
        if ( frontLayerEnable ) {
            Rendering_FrontBlend_Mat.mainTexture = GetFluid_FrontBlend_Tex();
        }
    }

    /// <summary>
    /// Runs after the frame has rendered, so the z and scale set here take effect from the next
    /// frame; world x and y are kept as they are.
    /// </summary>
    public void OnPostRenderFluid2D( ScriptableRenderContext context, Camera[] cameras ) {
        currentScreenPos                      = screenTrans.position;
        screenTrans.position            = new Vector3( currentScreenPos.x, currentScreenPos.y, data.simulationZPos );
        // A unit quad scaled 2*yScreen by yScreen matches the 2:1 shape of the simulation
        // textures.
        screenTrans.localScale          = new Vector3(yScreen*2,yScreen,1);
    }

    /// <summary>
    /// Motion is taken from this object's own position, not the followed camera, and divided by the
    /// screen size; the width is 2*yScreen, hence the extra 0.5 on x. Example: yScreen 10 and a
    /// move of 2 on x give delta.x 0.1, a tenth of the width.
    /// </summary>
    private void SynchornizeSimulationWithCamera() {
        // follow direction
        currentPosition = thisTrans.position;

        delta           = currentPosition - lastPosition;
        iYScreen2       = 1f / yScreen;
        delta.x         = delta.x * iYScreen2 * 0.5f;
        delta.y         = delta.y * iYScreen2;
        var deltaFov = currentFov - lastFov;
        // Depth and field-of-view changes both become zoom: with yScreen 10, moving 1 unit in z
        // gives delta.z 0.1 and zoom 0.9, while widening the view by 1 degree gives delta.z -0.2
        // and zoom 1.2.
        delta.z = delta.z*iYScreen2 - deltaFov*iYScreen2*2f;

        // Assigning the Vector3 to a Vector2 drops z; depth motion reaches the shift pass only
        // through zoom.
        move            = delta;
        zoom            = 1f-delta.z;
        
        lastPosition    = currentPosition;
        lastFov         = currentFov;

        // Fluid rendering
        if ( data.velocityNoiseIntensity > 0f && data.velocityNoise ) {
            AddVelocityNoise();
        } else {
            Graphics.Blit( velocityBufferRT[0], simulNoise_RT[0] );
        }

        // The blend capture is mixed in before advection, so new ink moves on the same step it
        // appears.
        Blend2Texture( ref rendering_Blend_Rt, texture_Blend_Camera.targetTexture, data.textureBlendRGBIntensity, data.textureAlphaIntensity );
        // Dye is advected by simulNoise_RT, not velocityBufferRT; that buffer is refreshed from
        // velocity each frame, with the noise added when the noise step runs.
        Advect( ref rendering_Blend_Rt, ref simulNoise_RT, dt );

        if ( texture_Add_Camera ) {
            Blend2Texture( ref rendering_Add_Rt, texture_Add_Camera.targetTexture, data.textureAddRGBIntensity, 1f );
            Advect( ref rendering_Add_Rt, ref simulNoise_RT, dt * 1.2f );
        }
        
        // The front buffer exists only when frontLayerEnable is set, so this test matches that
        // flag.
        if ( rendering_FrontBlend_Rt is not null ) {
            Blend2Texture( ref rendering_FrontBlend_Rt, texture_Blend_Camera.targetTexture, data.textureBlendRGBIntensity*1.1f, data.textureAlphaIntensityFront );
            Advect( ref rendering_FrontBlend_Rt, ref simulNoise_RT, dt*data.dtFrontMul );
        }
        // Clipping

        if ( groundEraser ) {
            // rendering_Add_Rt is allocated in every quality, so it can be clipped with the add
            // layer off. Collider clipping uses erasingPower while the screen mask below uses full
            // strength 1; velocity is clipped by the same textures.
            AlphaClipping( ref rendering_Blend_Rt, colliderCamera.targetTexture, data.erasingPower );
            AlphaClipping( ref rendering_Add_Rt, colliderCamera.targetTexture, data.erasingPower );
            VelocityClipping( ref velocityBufferRT, colliderCamera.targetTexture );
        }

        if ( data.screenMaskTexture ) {
            AlphaClipping( ref rendering_Blend_Rt, data.screenMaskTexture, 1 );
            AlphaClipping( ref rendering_Add_Rt, data.screenMaskTexture, 1 );
            VelocityClipping( ref velocityBufferRT, data.screenMaskTexture );
        }

        // move slide layer
        RGBAOffsetScaleXY( ref rendering_Blend_Rt, zoom, move );

        // The shift runs last, moving the already clipped dye and velocity by this step's motion.
        if ( texture_Add_Camera ) {
            RGBAOffsetScaleXY( ref rendering_Add_Rt, zoom, move );
        }

        RGBAOffsetScaleXY( ref velocityBufferRT, zoom, move );
        
        if ( rendering_FrontBlend_Rt is not null ) {
            RGBAOffsetScaleXY( ref rendering_FrontBlend_Rt, zoom, move );
        }
    }

    
    /// <summary>
    /// With a 256x128 grid, _RDX is 1/256 and _invResolution is (1/256, 1/128). Textures are
    /// cleared before the cameras are pointed at them.
    /// </summary>
    private void SetupSimulation() {
        _RDX            = 1f / ( simulationSizeWidth * 1f );
        _invResolution  = new Vector2( 1f / ( simulationSizeWidth * 1f ), 1f / ( simulationSizeHeight * 1f ) );
        CreateRenderTextures();
        ResetRenderTextures();
        CreateMaterials();

        if ( groundEraser ) {
            colliderCamera.targetTexture = colliderRT;
        }

        texture_Blend_Camera.targetTexture = texture_Blend_RT;

        if ( texture_Add_Camera ) {
            texture_Add_Camera.targetTexture = texture_Add_RT;
            texture_Add_Camera.GetComponent<CustomClearFlag>().clearMat = ClearMat;
        }

        velocityCamera.targetTexture = velocityRT;
    }

    private void ComputeSimulation() {
        // advect velocity
        Advect( ref velocityBufferRT, ref velocityBufferRT, dt );

        // forces
        Add2Textures( ref velocityBufferRT, velocityCamera.targetTexture );
        // Velocity has been advected by itself and given the velocity capture as force;
        // divergence, pressure iterations and gradient subtraction then make it close to
        // divergence-free before the dye fades.
        ComputeDivergence();
        SolvePressure();
        SubtractPressureGradient();
        UpdateDye( rendering_Blend_Rt, data.fadingBlendColor, dt * data.fadingBlendSpeed );

        if ( addLayerEnable ) {
            UpdateDye( rendering_Add_Rt, data.fadingAddColor, dt * data.fadingAddSpeed );
        }

        if ( frontLayerEnable is true ) {
            // The front layer fades at half the blend layer's speed, with the same color.
            UpdateDye( rendering_FrontBlend_Rt, data.fadingBlendColor, dt * data.fadingBlendSpeed *.5f );            
        }
    }

    // Rendering
    private void AlphaClipping( ref RenderTexture[] rtBuffer, Texture alpha, float blend ) {
        // Shared pass shape: read slot 0, draw slot 1 through the material, swap. Blit gets a null
        // source because the material already holds its inputs; the swap reorders the caller's
        // array, so the result is slot 0 afterwards.
        AlphaClippingMat.SetTexture( MainTex, rtBuffer[0] );
        AlphaClippingMat.SetTexture( Clipping, alpha );
        AlphaClippingMat.SetFloat( Blend, blend );
        Graphics.Blit( null, rtBuffer[1], AlphaClippingMat );
        SwapBuffer( rtBuffer );
    }

    private void VelocityClipping( ref RenderTexture[] rtBuffer, Texture alpha ) {
        //Velocity.Clipping
        velocityClippingMat.SetTexture( MainTex, rtBuffer[0] );
        velocityClippingMat.SetTexture( Clipping, alpha );
        Graphics.Blit( null, rtBuffer[1], velocityClippingMat );
        SwapBuffer( rtBuffer );
    }

    private void Blend2Texture( ref RenderTexture[] rtBuffer, Texture aboveTexture, float blendRGB, float blendAlpha ) {
        //Blend.2Textures
        Blend2TextureMat.SetTexture( MainTex, rtBuffer[0] );
        // Called for the blend, add and front layers with different intensities; the add layer
        // always passes 1 for alpha.
        Blend2TextureMat.SetTexture( TopTex, aboveTexture );
        Blend2TextureMat.SetFloat( BlendRgb, blendRGB );
        Blend2TextureMat.SetFloat( BlendAlpha, blendAlpha );
        Graphics.Blit( null, rtBuffer[1], Blend2TextureMat );
        SwapBuffer( rtBuffer );
    }

    private void Add2Textures( ref RenderTexture[] rtBuffer, Texture aboveTextureR ) {
        //Add.2Textures
        Add2TexturesMat.SetTexture( MainTex, rtBuffer[0] );
        // ComputeSimulation uses this to add the velocity camera's capture into the advected
        // velocity.
        Add2TexturesMat.SetTexture( TopTex, aboveTextureR );
        Graphics.Blit( null, rtBuffer[1], Add2TexturesMat );
        SwapBuffer( rtBuffer );
    }

    // this do not rely on a provided texture ( textureside )
    // base on the current Velocity buffer * noise to add the noise on it

    private void AddVelocityNoise() {
        // Velocity is copied first, so the noise pass writes into simulNoise_RT and
        // velocityBufferRT itself receives no noise; the noisy field ends in simulNoise_RT slot 0.
        Graphics.Blit( velocityBufferRT[0], simulNoise_RT[0] );
        AddVelocityNoiseMat.SetTexture( VelocityTex, simulNoise_RT[0] );
        AddVelocityNoiseMat.SetTexture( NoiseTex, data.velocityNoise );
        AddVelocityNoiseMat.SetFloat( Intensity, data.velocityNoiseIntensity );
        AddVelocityNoiseMat.SetFloat( HalfIntensity, data.velocityNoiseIntensity * .5f );
        // Time.time times the scroll speed gives the shader an ever-growing offset, so the noise
        // moves even while nothing else changes.
        AddVelocityNoiseMat.SetFloat( T, Time.time * data.scrollNoiseSpeed );
        Graphics.Blit( null, simulNoise_RT[1], AddVelocityNoiseMat );
        SwapBuffer( simulNoise_RT );
    }

    private void RGBAOffsetScaleXY( ref RenderTexture[] bufferRT, float scale, Vector2 offset ) {
        RGBAOffsetScaleXYMat.SetTexture( MainTex, bufferRT[0] );
        // Zero motion passes (0.5, 0.5); a move of (0.1, 0) passes (0.6, 0.5).
        RGBAOffsetScaleXYMat.SetVector( XYoffset, offset + new Vector2( 0.5f, 0.5f ) );
        RGBAOffsetScaleXYMat.SetFloat( Scale, scale );
        Graphics.Blit( null, bufferRT[1], RGBAOffsetScaleXYMat );
        SwapBuffer( bufferRT );
    }

    /// <summary>
    /// Target and velocity may be the same array, as in ComputeSimulation; both are read from slot
    /// 0 and only slot 1 is written, so the pass never reads and writes one texture.
    /// </summary>
    private void Advect( ref RenderTexture[] targetBuffer_, ref RenderTexture[] velocityBuffer, float dt_ ) {
        AdvectMat.SetFloat( Dt, dt_ );
        AdvectMat.SetVector( Invresolution, _invResolution );
        AdvectMat.SetTexture( Target, targetBuffer_[0] );
        AdvectMat.SetTexture( Velocity, velocityBuffer[0] );
        Graphics.Blit( null, targetBuffer_[1], AdvectMat );
        SwapBuffer( targetBuffer_ );
    }

    private void ComputeDivergence() {
        DivergenceMat.SetTexture( Velocity, velocityBufferRT[0] );
        DivergenceMat.SetFloat( HalfRdx, 0.5f * _RDX );
        DivergenceMat.SetVector( Invresolution, _invResolution );
        // A single texture, no swap; SolvePressure reads it next.
        Graphics.Blit( null, divergenceRT, DivergenceMat );
    }

    private void SolvePressure() {
        PressureSolveMat.SetTexture( Divergence, divergenceRT );
        // Minus the squared grid width: -65536 for a 256-wide grid.
        PressureSolveMat.SetFloat( Alpha, -( simulationSizeWidth * simulationSizeWidth ) );
        PressureSolveMat.SetVector( Invresolution, _invResolution );

        // Pressure is never cleared between frames, so each solve starts from the last frame's
        // result; with zero iterations the gradient pass uses that old pressure unchanged.
        for( int i = 0; i < data.SolverIterations; i++ ) {
            PressureSolveMat.SetTexture( Pressure, pressureBufferRT[0] );
            Graphics.Blit( null, pressureBufferRT[1], PressureSolveMat );
            SwapBuffer( pressureBufferRT );
        }
    }

    private void SubtractPressureGradient() {
        PressureGradientSubtractMat.SetTexture( Pressure, pressureBufferRT[0] );
        PressureGradientSubtractMat.SetTexture( Velocity, velocityBufferRT[0] );
        PressureGradientSubtractMat.SetFloat( HalfRdx, 0.5f * _RDX );
        PressureGradientSubtractMat.SetVector( Invresolution, _invResolution );
        // Velocity minus the pressure gradient is written to slot 1 and swapped, so the projected
        // field becomes slot 0.
        Graphics.Blit( null, velocityBufferRT[1], PressureGradientSubtractMat );
        SwapBuffer( velocityBufferRT );
    }

    private void UpdateDye( RenderTexture[] bufferRt, Color fadingColor, float dt_ ) {
        // Returns early without a dye material. bufferRt is not passed by ref, yet SwapBuffer
        // still reorders the caller's array because arrays are references.
        if( UpdateDyeMat == null ) {
            return;
        }

        UpdateDyeMat.SetFloat( Dt, dt_ );
        UpdateDyeMat.SetTexture( Dye, bufferRt[0] );
        UpdateDyeMat.SetColor( Color, fadingColor );
        Graphics.Blit( null, bufferRt[1], UpdateDyeMat );
        SwapBuffer( bufferRt );
    }

    /// <summary>
    /// With a 256x128 grid and rendering exponent 7: velocity buffers and velocity capture 512x256,
    /// pressure and divergence 256x128, dye, noise, collider and captures 1024x512. The front
    /// buffer uses the simulation size, equal to the rendering size in the qualities that enable
    /// it.
    /// </summary>
    private void CreateRenderTextures() {
        CreateBuffer( ref velocityBufferRT, simulationSizeWidth * 2, simulationSizeHeight * 2 );
        CreateBuffer( ref pressureBufferRT, simulationSizeWidth, simulationSizeHeight );
        CreateBuffer( ref divergenceRT, simulationSizeWidth, simulationSizeHeight );
        CreateBuffer( ref rendering_Blend_Rt, renderingSizeWidth*4, renderingSizeHeight*4 );
        CreateBuffer( ref rendering_Add_Rt, renderingSizeWidth* 4, renderingSizeHeight * 4 );
        CreateBuffer( ref simulNoise_RT, renderingSizeWidth * 4, renderingSizeHeight * 4 );
        
        if ( frontLayerEnable ) {
            CreateBuffer( ref rendering_FrontBlend_Rt, simulationSizeWidth*4, simulationSizeHeight*4 );
        }

        if( groundEraser ) {
            CreateBuffer( ref colliderRT, renderingSizeWidth*4, renderingSizeHeight*4 );
        }

        CreateBuffer( ref texture_Blend_RT, renderingSizeWidth*4, renderingSizeHeight*4 );
        CreateBuffer( ref texture_Add_RT, renderingSizeWidth * 4, renderingSizeHeight * 4 );
        CreateBuffer( ref velocityRT, simulationSizeWidth*2, simulationSizeHeight*2);
    }

    /// <summary>
    /// Runs once from SetupSimulation, so the first frame reads defined values instead of whatever
    /// a freshly created RenderTexture holds.
    /// </summary>
    private void ResetRenderTextures() {
        ResetBuffer( ref velocityBufferRT );
        ResetBuffer( ref pressureBufferRT );
        ResetBuffer( ref divergenceRT );
        
        ResetBuffer( ref rendering_Blend_Rt );
        ResetBuffer( ref rendering_Add_Rt );
        ResetBuffer( ref simulNoise_RT );
        if ( frontLayerEnable && rendering_FrontBlend_Rt is not null ) {
            ResetBuffer( ref rendering_FrontBlend_Rt );
        }
        
        if( groundEraser ) {
            ResetBuffer( ref colliderRT );
        }
        
        ResetBuffer( ref texture_Blend_RT );
        ResetBuffer( ref texture_Add_RT );
        ResetBuffer( ref velocityRT );
    }

    /// <summary>
    /// Cameras are detached from their targets before those textures are destroyed. DestroyBuffer
    /// nulls each field, which is what makes the getters return null afterwards.
    /// </summary>
    private void DestroyRenderTextures() {
        DestroyBuffer( ref velocityBufferRT );
        DestroyBuffer( ref pressureBufferRT );
        DestroyBuffer( ref divergenceRT );
        DestroyBuffer( ref rendering_Blend_Rt );
        DestroyBuffer( ref rendering_Add_Rt );
        DestroyBuffer( ref simulNoise_RT );
        
        if ( frontLayerEnable && rendering_FrontBlend_Rt is not null ) {
            DestroyBuffer( ref rendering_FrontBlend_Rt );
        }
        
        if( groundEraser ) {
            colliderCamera.targetTexture = null;
        }

        texture_Blend_Camera.targetTexture = null;
        if ( texture_Add_Camera ) {
            texture_Add_Camera.targetTexture = null;
        }

        velocityCamera.targetTexture = null;

        if( groundEraser ) {
            DestroyBuffer( ref colliderRT );
        }

        DestroyBuffer( ref texture_Blend_RT );
        DestroyBuffer( ref texture_Add_RT );
        DestroyBuffer( ref velocityRT );
    }

    // _Set up
    private void CreateMaterials() {
        // CreateMaterial builds only when the field is null; Unity reports destroyed materials as
        // null, so a later enable gets fresh ones. The front material's Alpha is set only here.
        if ( frontLayerEnable ) {
            CreateMaterial( ref Rendering_FrontBlend_Mat, data.Rendering_Blend_Shader );
            Rendering_FrontBlend_Mat.SetFloat(Alpha,data.frontRenderingAlpha);
        }

        if ( addLayerEnable ) {
            CreateMaterial( ref Rendering_Add_Mat, data.Rendering_Add_Shader );
            CreateMaterial( ref Rendering_Blend_Mat, data.Rendering_Blend_Shader );
        } else {
            CreateMaterial( ref Rendering_Blend_Mat, data.Rendering_Blend_Shader );
        }
        
        CreateMaterial( ref AdvectMat, data.AdvectShader );
        CreateMaterial( ref DivergenceMat, data.DivergenceShader );
        CreateMaterial( ref PressureSolveMat, data.PressureSolveShader );
        CreateMaterial( ref PressureGradientSubtractMat, data.PressureGradientSubstractShader );
        CreateMaterial( ref UpdateDyeMat, data.UpdateDyeShader );
        CreateMaterial( ref velocityClippingMat, data.velocityClippingShader );
        CreateMaterial( ref AlphaClippingMat, data.AlphaClippingShader );
        CreateMaterial( ref Add2TexturesMat, data.Add2TexturesShader );
        CreateMaterial( ref Blend2TextureMat, data.Blend2TextureShader );
        CreateMaterial( ref RGBAOffsetScaleXYMat, data.RGBAOffsetScaleXYShader );
        CreateMaterial( ref ClearMat, data.clearShader );
        CreateMaterial( ref BlurMat, data.blurShader );
        CreateMaterial( ref AddVelocityNoiseMat, data.AddVelocityNoiseShader );
    }

    private void _destroyMaterials() {
        // DestroyMaterial checks for null itself, so fields never given a material pass through
        // without effect.
        DestroyMaterial( ref Rendering_Blend_Mat );

        if ( Rendering_FrontBlend_Mat != null ) {
            DestroyMaterial( ref Rendering_FrontBlend_Mat );
        }

        if ( Rendering_Add_Mat ) {
            DestroyMaterial( ref Rendering_Add_Mat );
        }
        
        DestroyMaterial( ref AdvectMat );
        DestroyMaterial( ref DivergenceMat );
        DestroyMaterial( ref PressureSolveMat );
        DestroyMaterial( ref PressureGradientSubtractMat );
        DestroyMaterial( ref UpdateDyeMat );
        DestroyMaterial( ref velocityClippingMat );
        DestroyMaterial( ref AlphaClippingMat );
        DestroyMaterial( ref Add2TexturesMat );
        DestroyMaterial( ref Blend2TextureMat );
        DestroyMaterial( ref RGBAOffsetScaleXYMat );
        DestroyMaterial( ref ApplyGlobalForceMat );
        DestroyMaterial( ref ClearMat );
        DestroyMaterial( ref BlurMat );
        DestroyMaterial( ref AddVelocityNoiseMat );
    }

    private static void CreateBuffer( ref RenderTexture[] rt_, int bufferWidth_, int bufferHeight_ ) {
        // Create allocates each texture on the GPU at once, with no depth buffer; Clamp makes
        // lookups past the border repeat the edge texel during advection and shifting.
        rt_ = new RenderTexture[ 2 ];
        rt_[ 0 ] = new RenderTexture( bufferWidth_, bufferHeight_, 0, renderTextureFormat )
            { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
        rt_[ 0 ].Create();
        rt_[ 1 ] = new RenderTexture( bufferWidth_, bufferHeight_, 0, renderTextureFormat )
            { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
        rt_[ 1 ].Create();
    }

    private static void CreateBuffer( ref RenderTexture rt_, int bufferWidth_, int bufferHeight_ ) {
        rt_ = new RenderTexture( bufferWidth_, bufferHeight_, 0, renderTextureFormat )
            { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
        rt_.Create();
    }

    private void ResetBuffer( ref RenderTexture[] rt_ ) {
        // Clears color only, to black with alpha 1, then unbinds the target.
        Graphics.SetRenderTarget( rt_[ 0 ] );
        GL.Clear( false, true, UnityEngine.Color.black );
        Graphics.SetRenderTarget( null );

        Graphics.SetRenderTarget( rt_[ 1 ] );
        GL.Clear( false, true, UnityEngine.Color.black );
        Graphics.SetRenderTarget( null );
    }

    private void ResetBuffer( ref RenderTexture rt_ ) {
        Graphics.SetRenderTarget( rt_ );
        GL.Clear( false, true, UnityEngine.Color.black );
        Graphics.SetRenderTarget( null );
    }

    private static void DestroyBuffer( ref RenderTexture[] buffer_ ) {
        // Null or empty input is ignored and the caller's field is nulled after destruction, so a
        // second call does nothing.
        if( buffer_ == null || buffer_.Length == 0 ) {
            return;
        }

        for( var i = 0; i < buffer_.Length; i++ ) {
            DestroyImmediate( buffer_[ i ] );
        }
        buffer_ = null;
    }

    private static void DestroyBuffer( ref RenderTexture buffer_ ) {
        if( buffer_ == null ) {
            return;
        }

        DestroyImmediate( buffer_ );
        buffer_ = null;
    }

    private static void SwapBuffer( RenderTexture[] buffer_ ) {
        // Swaps in place: the array object stays the same, only which texture sits in slot 0
        // changes.
        var temp = buffer_[ 0 ];
        buffer_[ 0 ] = buffer_[ 1 ];
        buffer_[ 1 ] = temp;
    }

    private static void CreateMaterial( ref Material mat_, Shader shader_ ) {
        if( mat_ == null ) {
            mat_ = new Material( shader_ );
        }
    }

    private static void DestroyMaterial( ref Material mat_ ) {
        if( mat_ == null ) {
            return;
        }

        // The field still references the destroyed material, but Unity's null check reports it as
        // null, which CreateMaterial sees on the next enable.
        DestroyImmediate( mat_ );
    }

    private static Mesh _buildQuad() {
        var m = new Mesh();
        // Unit quad centred on the origin from -0.5 to 0.5, with UV (0,0) at its bottom-left
        // corner so texture axes follow the quad's axes.
        m.vertices  = new[] { new Vector3( -0.5f, -0.5f, 0 ), new Vector3( 0.5f, -0.5f, 0 ), new Vector3( -0.5f, 0.5f, 0 ), new Vector3( 0.5f, 0.5f, 0 ) };
        m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        m.uv        = new[] { new Vector2( 0, 0 ), new Vector2( 1, 0 ), new Vector2( 0, 1 ), new Vector2( 1, 1 ) };
        return m;
    }

    #region inspector

    /// <summary>
    /// Setting hideFlags to None also drops the DontSave part of the screen's HideAndDontSave. The
    /// collider camera is touched only under groundEraser, the only case in which it exists.
    /// </summary>
    [ContextMenu( "UnHide Simulation Components" )]
    private void UnHideSimulationGO() {
        if( simulationScreen != null ) {
            simulationScreen.hideFlags = HideFlags.None;
        }

        if( velocityCameraTrans != null ) {
            velocityCameraTrans.gameObject.hideFlags = HideFlags.None;
        }

        if( texture_Blend_CameraTrans != null ) {
            texture_Blend_CameraTrans.gameObject.hideFlags = HideFlags.None;
        }

        if ( texture_Add_CameraTrans != null ) {
            texture_Add_CameraTrans.gameObject.hideFlags = HideFlags.None;
        }

        if( groundEraser ) {
            colliderCameraTrans.gameObject.hideFlags = HideFlags.None;
        }
    }

    #endregion
}

}
