/*
 * Blends visual "art settings" for the camera by layering zone settings and timed settings on top
 * of a base setting, then pushing the result to shadows, blur, exposure LUT, sky colour and camera
 * noise. Each LateUpdate casts a 2D ray at the screen centre against layer 11, collects the
 * ArtSettingSphere hits ordered by depth, and picks a base setting. It then lerps each layer's
 * values into the START slot of the paired arrays, staging each layer in the END slot first. Timed
 * "direct" settings from AddDirectArtSetting and FadeOutDirectArtSetting are blended after the
 * zones. A cached copy of the previous frame's layers lets unchanged frames skip the texture
 * blits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual {
  /// <summary>
  /// Runs in edit mode as well, so zone blending also happens outside play mode; the timed direct
  /// settings are only advanced and blended when Application.isPlaying.
  /// </summary>
  [ExecuteInEditMode]
  [RequireComponent(typeof(ArtSetting))]
  [RequireComponent(typeof(ArtSettingScene))]
  public class ArtSettingManager : SingletonMagic<ArtSettingManager> {
    #region Rendering Variables
    /// <summary>
    /// Shader property IDs are resolved once so the global shader calls in Awake do not hash the
    /// names again.
    /// </summary>
    private static readonly int ShadowRendering = Shader.PropertyToID("_ShadowRendering");
    private static readonly int GradientFogRendering = Shader.PropertyToID("_GradientFogRendering");
    private static readonly int StartFogZ = Shader.PropertyToID("_StartFogZ");
    #endregion

    #region Editor Setting

    /// <summary>
    /// When true, LateUpdate and the direct-setting methods return early unless quality is Full,
    /// EverythingButNotBloom or EverythingButNotBlur, and Start configures the cameras from
    /// quality.
    /// </summary>
    public bool useQualitySetting = true;
    public eQualitySetting quality = eQualitySetting.Full;

    #endregion
    #region Back Blur
    /// <summary>
    /// Each array below holds two entries indexed by START and END: START collects the running
    /// blend and END stages the setting being blended in.
    /// </summary>
    [Header("Global")]
    private float[] blurMultiplier;
    private bool[] blurAll;
    private int[] backBlurInteration;
    private float[] exposure;
    private Color[] skyColor;
    #endregion

    #region Shadow Setting
    [Header("Shadow")]
    public float shadowSpeed;
    public float shadowDistorsion;
    public Vector2 shadowScrollSpeed;
    /// <summary>
    /// The value passed to AnimateShadow is this times the active scene's shadowScale.
    /// </summary>
    public float shadowScale = 0.01f;

    private float[] shadowIntensity;
    private float[] shadowIntensityOffset;
    private Vector2[] scrollShadowSpeed;
    private Texture2D[] shadowGradient2D;
    private Texture2D[] fogGradient2D;
    #endregion

    #region Fog Setting
    [Header("Fog")]
    public float startFog = -45;
    public float endFog = 400;
    #endregion

    #region Lut Setting
    private Texture2D[] lut2D;
    /// <summary>
    /// LUTRt holds the blended LUT; LUTRtExposure receives that LUT multiplied by the blended
    /// exposure when a change is applied.
    /// </summary>
    public RenderTexture LUTRt;
    public RenderTexture LUTRtExposure;
    #endregion

    #region option
    private bool[] enableExposure;
    private bool[] enableLUT;
    private bool[] enableShadow;
    private bool[] enableSkybox;
    private bool[] enableFog;
    private bool[] enableBlur;
    private bool[] enableRandomMotion;

    private bool[] enableCameraShake;
    private BrownianMotion.PositionMoveParams[] positionMoveParams;
    private BrownianMotion.RotationMoveParams[] rotationMoveParams;
    private RaycastHit2D[] hits;
    /// <summary>
    /// Parallel to artsettings: entry i is the intensity of the zone that supplied artsettings[i]
    /// at the main camera's position.
    /// </summary>
    private List<float> blends;

    /// <summary>
    /// Cleared and refilled each LateUpdate with the zone settings under the screen centre, in hit
    /// order.
    /// </summary>
    [NonSerialized] public List<ArtSetting> artsettings;
    private List<ArtSettingSphere> artSettingSpheres;
    /// <summary>
    /// Previous frame's layers: slot 0 is the base setting, and slot k holds the zone layer at hit
    /// index base+k-1. Null forces a full rebuild on the next LateUpdate.
    /// </summary>
    private List<LayerArtsetting> lastArtsettingLayers;
    public List<DirectArtsettingData> directArtsettings;
    #endregion
    /// <summary>
    /// When false after the checks in LateUpdate, the texture blending and most of
    /// ApplyArtSettingToComponent are skipped for the frame.
    /// </summary>
    private bool artsettingLayerChanged;
    private static BrownianMotion _brownianMotion;
    private static GameObject _mainCamera;
    /// <summary>
    /// Lazily taken from the BrownianMotionReference component on the depth-of-field background
    /// camera and cached afterwards.
    /// </summary>
    public static BrownianMotion BrownianMotionReference {
      get {
        if (_brownianMotion == null)
          _brownianMotion =
            DepthOfFieldComponent.backgroundCamera.GetComponent<BrownianMotionReference>().brownianMotion;

        return _brownianMotion;
      }
      set => _brownianMotion = value;
    }
    public static GameObject MainCamera {
      // Returns the cached object, or else the first MainCamera-tagged object that also has a
      // DepthOfField component; if none has one, null is returned and the search runs again on the
      // next access.
      get {
        if (_mainCamera)
          return _mainCamera;
        var cameraObject = GameObject.FindGameObjectsWithTag("MainCamera");
        foreach (var item in cameraObject) {
          if (item.GetComponent<DepthOfField>() == null)
            continue;
          _mainCamera = item;
          break;
        }

        return _mainCamera;
      }
      set {
        if (value == null) {
          var cameraObject = GameObject.FindGameObjectsWithTag("MainCamera");
          foreach (var item in cameraObject) {
            if (item.GetComponent<DepthOfField>() == null)
              continue;
            _mainCamera = item;
            break;
          }
        }

        _mainCamera = value;
      }
    }
    public static Camera PlayGroundCamera {
      get {
        if (playGroundCamera == null)
          playGroundCamera = DepthOfFieldComponent.playgroundCamera;
        return playGroundCamera;
      }
    }
    private static Camera playGroundCamera;
    #region Components Reference
    /// <summary>
    /// The getter looks up the Camera on MainCamera again on every access while MainCamera exists,
    /// and otherwise returns the last stored value.
    /// </summary>
    public static Camera mainCameraComponent {
      private get {
        if (MainCamera)
          _mainCameraComponent = MainCamera.GetComponent<Camera>();
        return _mainCameraComponent;
      }
      set => _mainCameraComponent = value;
    }
    private static Camera _mainCameraComponent;
    private static BlurPostProcess backBlurComponent;
    private static BlurPostProcess BackBlurComponent {
      get {
        if (backBlurComponent == null)
          backBlurComponent = DepthOfFieldComponent.backgroundCamera.GetComponent<BlurPostProcess>();
        return backBlurComponent;
      }
      set => backBlurComponent = value;
    }
    private AnimateShadow _animateShadow;
    /// <summary>
    /// Fetched lazily from MainCamera; if MainCamera is null at that point the lookup throws.
    /// </summary>
    private AnimateShadow AnimateShadow {
      get {
        if (!_animateShadow)
          _animateShadow = MainCamera.GetComponent<AnimateShadow>();
        return _animateShadow;
      }
    }
    private static DepthOfField _depthofField;
    /// <summary>
    /// Resolved from MainCamera only once MainCamera exists; null before that.
    /// </summary>
    public static DepthOfField DepthOfFieldComponent {
      get {
        if (_depthofField == null && MainCamera != null)
          _depthofField = MainCamera.GetComponent<DepthOfField>();
        return _depthofField;
      }
    }
    public ArtSettingScene _artsettingSceneDefault;
    /// <summary>
    /// An active ArtSettingScene takes precedence; otherwise this singleton's own scene component
    /// is used. The setter only replaces the fallback.
    /// </summary>
    public static ArtSettingScene ArtsettingScene {
      get {
        if (ArtSettingScene.activeArtsettingScene != null)
          return ArtSettingScene.activeArtsettingScene;
        return singleton._artsettingSceneDefault;
      }
      set => singleton._artsettingSceneDefault = value;
    }
    public ArtSetting _artsettingDefault;
    /// <summary>
    /// The base setting used when no zone is both full and fully blended in.
    /// </summary>
    public ArtSetting CurrentDefaultArtSetting => ArtsettingScene.defaultArtSetting;
    #endregion

    public static RenderTextureFormat RtFormatFloat => RenderTextureFormat.ARGB32;
    public static RenderTextureFormat RtFormat => RenderTextureFormat.ARGB32;

    /// <summary>
    /// Slot indices into the paired arrays above.
    /// </summary>
    private const int START = 0;
    private const int END = 1;

    /// <summary>
    /// Layer mask selecting only physics layer 11, where the zone colliders are looked for.
    /// </summary>
    private const int layerArt = 1 << 11;
    #region renderTexture

    private RenderTexture shadowRt;
    /// <summary>
    /// 256x256 repeating texture created on first access and bound globally as _ShadowRendering in
    /// Awake.
    /// </summary>
    public RenderTexture ShadowRt {
      get {
        if (shadowRt == null) {
          shadowRt = new RenderTexture(256, 256, 0, RtFormatFloat) {
            wrapMode = TextureWrapMode.Repeat,
            name = "shadowRt"
          };
          shadowRt.Create();
          shadowRt.MarkRestoreExpected();
        }

        return shadowRt;
      }
    }

    private RenderTexture shadowRampRt;
    /// <summary>
    /// A 256x1 strip: the blended shadow gradient ramp, reset from the base setting and blended
    /// layer by layer.
    /// </summary>
    public RenderTexture ShadowRampRt {
      get {
        if (shadowRampRt == null) {
          shadowRampRt = new RenderTexture(256, 1, 0, RtFormatFloat) { name = "ShadowRampRt" };
          shadowRampRt.Create();
          shadowRampRt.MarkRestoreExpected();
        }

        return shadowRampRt;
      }
    }

    private RenderTexture fogRampRt;
    public RenderTexture FogRampRt {
      get {
        if (fogRampRt == null) {
          fogRampRt = new RenderTexture(256, 1, 0, RtFormat) { name = "fogRampRt" };
          fogRampRt.Create();
          fogRampRt.MarkRestoreExpected();
        }

        return fogRampRt;
      }
    }

    #endregion renderTexture

    #region direct update

    /// <summary>
    /// Queues a timed blend of artsetting that LateUpdate plays forward along its blendCurve over
    /// its duration. With isFadeInOut false the entry is kept after the end time until removed or
    /// faded out.
    /// </summary>
    public void AddDirectArtSetting(ArtSetting artsetting, bool isFadeInOut) {
      if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom &&
          quality != eQualitySetting.EverythingButNotBlur)
        return;
      if (!artsetting)
        return;

      var data = new DirectArtsettingData();
      {
        data.artsetting = artsetting;
        data.animationCurve = artsetting.blendCurve;
        data.startTime = Time.unscaledTime;
        data.endTime = data.startTime + artsetting.duration;
        // Precomputed reciprocal so LateUpdate maps elapsed time to curve time by multiplying:
        // duration 2 gives 0.5, so 1 s after start the curve is read at 0.5.
        data.durationInv = 1 / artsetting.duration;
        data.priority = artsetting.priority;
        data.isPlayingForward = true;
        data.isStopAtEndTime = isFadeInOut;
      }
      if (directArtsettings == null)
        directArtsettings = new List<DirectArtsettingData>();
      directArtsettings.Add(data);
      directArtsettings.OrderByDescendingCustom(t => t.priority);
    }

    /// <summary>
    /// Removes only the first queued entry for artsetting and clears the layer cache so the next
    /// LateUpdate rebuilds the blend from the base.
    /// </summary>
    public void RemoveEffectOfArtSetting(ArtSetting artsetting) {
      if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom &&
          quality != eQualitySetting.EverythingButNotBlur)
        return;
      var des = new DirectArtsettingData();
      foreach (var item in directArtsettings) {
        if (item.artsetting != artsetting)
          continue;
        des = item;
        break;
      }

      directArtsettings.Remove(des);
      ForceUpdateArtsetting();
    }

    /// <summary>
    /// Replaces every queued entry for artsetting with one that plays the curve backwards and is
    /// dropped at its end time.
    /// </summary>
    public void FadeOutDirectArtSetting(ArtSetting artsetting) {
      if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom &&
          quality != eQualitySetting.EverythingButNotBlur)
        return;
      var lists = new List<DirectArtsettingData>();
      foreach (var item in directArtsettings) {
        if (item.artsetting != artsetting)
          continue;
        lists.Add(item);
      }

      foreach (var item in lists) {
        var newdes = new DirectArtsettingData();
        var currentTime = Time.unscaledTime;
        newdes.artsetting = artsetting;
        newdes.animationCurve = artsetting.blendCurve;
        // Shifts the start so the reverse curve resumes where the forward one is now: start 10,
        // duration 2, fading at 11 gives start 10; reverse reads 1-(11-10)*0.5 = 0.5, the same as
        // forward.
        if (currentTime < item.endTime) {
          newdes.startTime = currentTime - (item.endTime - currentTime);
          newdes.endTime = newdes.startTime + item.artsetting.duration;
        }
        else {
          newdes.startTime = currentTime;
          newdes.endTime = newdes.startTime + item.artsetting.duration;
        }

        newdes.durationInv = item.durationInv;
        newdes.priority = artsetting.priority;
        newdes.isPlayingForward = false;
        newdes.isStopAtEndTime = true;
        // DirectArtsettingData is a struct, so the entry is replaced rather than edited in place;
        // iterating the separate lists copy keeps this modification legal.
        directArtsettings.Add(newdes);
        directArtsettings.Remove(item);
      }
    }

    #endregion


    /// <summary>
    /// Allocates all two-slot arrays before any LateUpdate indexes them with START and END, and
    /// binds the shadow and fog render textures as shader globals.
    /// </summary>
    public void Awake() {
      base.Awake();
      hits = new RaycastHit2D[10];
      blends = new List<float>();
      _artsettingSceneDefault = GetComponent<ArtSettingScene>();
      if (_artsettingSceneDefault != null) {
        _artsettingDefault = _artsettingSceneDefault.defaultArtSetting;
      }
      _instance = this;
      artsettings = new List<ArtSetting>();
      directArtsettings = new List<DirectArtsettingData>();
      blurMultiplier = new float[2];
      blurAll = new bool[2];
      backBlurInteration = new int[2];
      exposure = new float[2];
      skyColor = new Color[2];
      shadowIntensity = new float[2];
      shadowIntensityOffset = new float[2];
      scrollShadowSpeed = new Vector2[2];
      shadowGradient2D = new Texture2D[2];
      fogGradient2D = new Texture2D[2];
      lut2D = new Texture2D[2];
      // Accessing ShadowRt and FogRampRt here creates them on first use.
      Shader.SetGlobalTexture(ShadowRendering, ShadowRt);
      Shader.SetGlobalTexture(GradientFogRendering, FogRampRt);
      Shader.SetGlobalFloat(StartFogZ, 20);
      Shader.SetGlobalFloat("_IntensityFogZ", 0.005f);
      enableExposure = new bool[2];
      enableLUT = new bool[2];
      enableShadow = new bool[2];
      enableSkybox = new bool[2];
      enableBlur = new bool[2];
      enableRandomMotion = new bool[2];
      enableFog = new bool[2];
      enableCameraShake = new bool[2];
      positionMoveParams = new BrownianMotion.PositionMoveParams[2];
      // Noise stays enabled in both slots; BrownianCopyParams also forces it on whenever
      // parameters are copied.
      positionMoveParams[START] = new BrownianMotion.PositionMoveParams { _enablePositionNoise = true };
      positionMoveParams[END] = new BrownianMotion.PositionMoveParams { _enablePositionNoise = true };
      rotationMoveParams = new BrownianMotion.RotationMoveParams[2];
      rotationMoveParams[START] = new BrownianMotion.RotationMoveParams { _enableRotationNoise = true };
      rotationMoveParams[END] = new BrownianMotion.RotationMoveParams { _enableRotationNoise = true };
    }

    /// <summary>
    /// One cached layer for change detection: the setting and the blend weight it had.
    /// </summary>
    private class LayerArtsetting {
      public ArtSetting artsetting;
      public float blend;
    }

    /// <summary>
    /// Turns depth of field, the main camera's BlurPostProcess and the playground camera together
    /// on or off. When turning off, the main camera renders straight to the screen with a near clip
    /// of 1.
    /// </summary>
    private static void ActivateDoF(bool isActive) {
      if (DepthOfFieldComponent)
        DepthOfFieldComponent.enabled = isActive;

      if (MainCamera)
        MainCamera.GetComponent<BlurPostProcess>().enabled = isActive;

      if (DepthOfFieldComponent)
        DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(isActive);


      // The render-target reset below applies only when deactivating.
      if (isActive) return;

      if (!mainCameraComponent) return;
      mainCameraComponent.targetTexture = null;
      mainCameraComponent.nearClipPlane = 1f;
    }

    /// <summary>
    /// Configures cameras from quality when useQualitySetting is set, then initialises shadow
    /// animation and turns off Unity's built-in skybox and fog.
    /// </summary>
    public void Start() {
      if (useQualitySetting) {
        switch (quality) {
          // Returns before AnimateShadow initialisation and VisualSetting, so neither runs at this
          // level.
          case eQualitySetting.Nothing:
            ActivateDoF(false);
            return;
          case eQualitySetting.BlurOnly:
            ActivateDoF(true);
            if (mainCameraComponent != null) mainCameraComponent.enabled = true;
            break;
          // ActivateDoF(false) hides the playground camera, so it is switched back on here as the
          // only rendering camera, with far clip 800.
          case eQualitySetting.EverythingButNotBlur:
            ActivateDoF(false);
            if (mainCameraComponent != null) mainCameraComponent.enabled = false;
            DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(true);
            DepthOfFieldComponent.playgroundCamera.farClipPlane = 800f;
            break;
          case eQualitySetting.EverythingButNotBloom:
            ActivateDoF(true);
            if (mainCameraComponent != null) mainCameraComponent.enabled = true;
            DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(true);
            break;
          case eQualitySetting.Full:
            ActivateDoF(true);
            if (mainCameraComponent != null) mainCameraComponent.enabled = true;
            DepthOfFieldComponent.playgroundCamera.gameObject.SetActive(true);
            break;
          default:
            // Reached only for a value outside the declared enum members.
            throw new ArgumentOutOfRangeException();
        }
      }

      if (AnimateShadow)
        AnimateShadow.Initialize();


      VisualSetting();
    }

    /// <summary>
    /// Must stay paired with the RemoveListener in OnDisable, or the callback remains registered
    /// after the component is disabled.
    /// </summary>
    private void OnEnable() {
      EventManager.AddListener((int)EventList.ALL_SCENE_LOADED, OnAllSceneLoaded);
    }

    /// <summary>
    /// DynamicGI.UpdateEnvironment refreshes ambient lighting after the skybox is cleared.
    /// </summary>
    private static void VisualSetting() {
      RenderSettings.skybox = null;
      DynamicGI.UpdateEnvironment();
      RenderSettings.fog = false;
    }

    private void OnDisable() {
      EventManager.RemoveListener((int)EventList.ALL_SCENE_LOADED, OnAllSceneLoaded);
    }

    /// <summary>
    /// Dropping the layer cache makes the next LateUpdate rebuild every blend for the newly loaded
    /// scenes.
    /// </summary>
    private void OnAllSceneLoaded(object param) {
      RenderSettings.skybox = null;
      lastArtsettingLayers = null;
      firstSetup = false;
    }

    /// <summary>
    /// Next LateUpdate treats the layers as changed and recomputes everything from the base
    /// setting.
    /// </summary>
    public void ForceUpdateArtsetting() {
      lastArtsettingLayers = null;
    }

    /// <summary>
    /// Runs after other updates so the blend uses this frame's camera position.
    /// </summary>
    public void LateUpdate() {
      if (MainCamera == null)
        return;
      if (useQualitySetting && quality != eQualitySetting.Full && quality != eQualitySetting.EverythingButNotBloom &&
          quality != eQualitySetting.EverythingButNotBlur)
        return;
      if (artsettings == null)
        artsettings = new List<ArtSetting>();
      else
        artsettings.Clear();
      // Zero direction ray at the centre of the screen in world space, returning only the
      // colliders under that point; the buffer caps the hits at 10.
      var hitCount = Physics2D.RaycastNonAlloc(
        mainCameraComponent.ScreenToWorldPoint(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)), Vector2.zero,
        hits, float.MaxValue, layerArt);


      blends.Clear();
      // Selection sort leaving hits in descending z: z values [5,1,3] become [5,3,1]. Hits without
      // a transform get float.MaxValue and so move to the front.
      var hCounter = hitCount - 1;
      while (hCounter > 0) {
        var minZ = SortHitsPredicate(hits[hCounter]);
        var minIndex = hCounter;
        var dCounter = hCounter - 1;
        while (dCounter >= 0) {
          var z = SortHitsPredicate(hits[dCounter]);
          if (z < minZ) {
            minZ = z;
            minIndex = dCounter;
          }

          dCounter--;
        }

        var tmp = hits[minIndex];
        hits[minIndex] = hits[hCounter];
        hits[hCounter] = tmp;
        hCounter--;
      }


      // Skips hits without an ArtSettingSphere or without a setting, so artsettings and blends
      // stay index-aligned.
      for (var i = 0; i < hitCount; i++) {
        if (hits[i].transform == null)
          continue;
        var artSet = hits[i].transform.GetComponent<ArtSettingSphere>();
        if (!artSet)
          continue;
        var artsetting = artSet.artsetting;
        if (artsetting == null)
          continue;
        artsettings.Add(artsetting);
        blends.Add(artSet.GetIntensity(MainCamera.transform.position));
      }

      var firstArtSettingIndex = -1;

      // Scanning backwards picks the lowest-z zone that is full and at blend exactly 1; layers
      // from there onward are blended over it.
      for (var i = artsettings.Count - 1; i >= 0; i--) {
        if (blends[i] != 1 || !artsettings[i].isFullSetting) continue;
        firstArtSettingIndex = i;
        break;
      }

      var currentFirstArtSetting = firstArtSettingIndex == -1
        ? CurrentDefaultArtSetting
        : artsettings[firstArtSettingIndex];
      // A non-null base whose callUpdate flag is set consumes the flag and forces a rebuild.
      if (currentFirstArtSetting == null)
        currentFirstArtSetting = CurrentDefaultArtSetting;
      else if (currentFirstArtSetting.callUpdate) {
        currentFirstArtSetting.callUpdate = false;
        artsettingLayerChanged = true;
      }
      else
        artsettingLayerChanged = false;


      // Layers plus one base slot: 4 settings with base index 2 gives 4-2+1 = 3; with no base
      // found all settings count, so 4 gives 5.
      var count = artsettings.Count - (firstArtSettingIndex == -1 ? 0 : firstArtSettingIndex) + 1;
      // A missing cache is recreated with the base in slot 0 and always counts as a change.
      if (lastArtsettingLayers == null) {
        lastArtsettingLayers = new List<LayerArtsetting>() {
          new LayerArtsetting {
            artsetting = currentFirstArtSetting,
            blend = 1
          }
        };
        artsettingLayerChanged = true;
      }
      else
        artsettingLayerChanged |= lastArtsettingLayers.Count != count;


      // Any queued direct setting forces a rebuild every frame, so direct blends always start from
      // a freshly reset START state instead of compounding.
      if (directArtsettings != null && directArtsettings.Count > 0)
        artsettingLayerChanged = true;
      // Compares each layer with its cached slot; a different setting, a different blend or a
      // pending callUpdate marks a change, and that flag is consumed.
      if (!artsettingLayerChanged) {
        for (var i = 0; i < count - 1; i++) {
          var index = i + (firstArtSettingIndex == -1 ? 0 : firstArtSettingIndex);
          if (artsettings[index] != lastArtsettingLayers[i + 1].artsetting ||
              blends[index] != lastArtsettingLayers[i + 1].blend || artsettings[index].callUpdate) {
            artsettings[index].callUpdate = false;
            artsettingLayerChanged = true;
            break;
          }
        }
      }

      // Trims stale slots when fewer layers are present than last frame.
      while (lastArtsettingLayers.Count > count) {
        lastArtsettingLayers.RemoveAt(lastArtsettingLayers.Count - 1);
      }

      // Caches this frame's layers for the next frame's comparison, in the slots it reads: hit index
      // minus the base index, plus 1.
      for (var i = firstArtSettingIndex == -1 ? 0 : firstArtSettingIndex; i < artsettings.Count; i++) {
        var slot = i - (firstArtSettingIndex == -1 ? 0 : firstArtSettingIndex) + 1;
        if (lastArtsettingLayers.Count <= slot) {
          lastArtsettingLayers.Add(new LayerArtsetting {
            artsetting = artsettings[i],
            blend = blends[i]
          });
          continue;
        }

        lastArtsettingLayers[slot].artsetting = artsettings[i];
        lastArtsettingLayers[slot].blend = blends[i];
      }

      // Resets START from the base, then lerps each zone layer in order from the base index, each
      // by its own intensity.
      if (artsettingLayerChanged) {
        SetupFirstArtsetting(currentFirstArtSetting);
        for (var i = firstArtSettingIndex == -1 ? 0 : firstArtSettingIndex; i < artsettings.Count; i++) {
          CopyArtSettingTo(artsettings[i], END);
          BlendArtSetting(blends[i]);
        }
      }

      // Drops entries whose setting is destroyed or null, and entries past their end time that are
      // set to stop, stepping back one index after each removal.
      if (Application.isPlaying && directArtsettings != null) {
        for (var loop = 0; loop < directArtsettings.Count; loop++) {
          if (!directArtsettings[loop].artsetting ||
              (directArtsettings[loop].endTime <= Time.unscaledTime && directArtsettings[loop].isStopAtEndTime)) {
            directArtsettings.RemoveAt(loop);
            loop--;
          }
        }

        for (int index = 0, Count = directArtsettings.Count; index < Count; index++) {
          CopyArtSettingTo(directArtsettings[index].artsetting, END);
          // Forward reads the curve at elapsed*durationInv; reverse at 1 minus that: duration 2,
          // 0.5 s after start reverse reads 0.75.
          BlendArtSetting(directArtsettings[index].isPlayingForward
            ? directArtsettings[index].animationCurve.Evaluate(
              (Time.unscaledTime - directArtsettings[index].startTime) * directArtsettings[index].durationInv)
            : directArtsettings[index].animationCurve.Evaluate((Time.unscaledTime - directArtsettings[index].startTime) *
                                                               -directArtsettings[index].durationInv + 1));
        }
      }


      // Shadow parameters are pushed every frame; the rest only when a change was detected.
      ApplyArtSettingToComponent(START);
    }

    /// <summary>
    /// Copies the base to START and blits its gradient and LUT textures into the ramp targets,
    /// which later blends modify in place.
    /// </summary>
    private void SetupFirstArtsetting(ArtSetting currentFirstArtSetting) {
      CopyArtSettingTo(currentFirstArtSetting, START);
      ShadowRampRt.MarkRestoreExpected();
      FogRampRt.MarkRestoreExpected();
      LUTRt.MarkRestoreExpected();
      FogRampRt.MarkRestoreExpected();
      ShadowRampRt.MarkRestoreExpected();
      Graphics.Blit(currentFirstArtSetting.shadowGradientTexture2D, ShadowRampRt);
      Graphics.Blit(currentFirstArtSetting.fogSetting.fogGradientTexture2D, FogRampRt);
      Graphics.Blit(currentFirstArtSetting.lutTexture, LUTRt);
      firstSetup = true;
    }

    /// <summary>
    /// Sort key for the hit ordering; hits without a transform sort as if infinitely far.
    /// </summary>
    private static float SortHitsPredicate(RaycastHit2D t) {
      return t.transform == null ? float.MaxValue : t.transform.position.z;
    }

    /// <summary>
    /// Stages every value of art in one slot, including values that BlendArtSetting only reads when
    /// the matching enable flag is set.
    /// </summary>
    private void CopyArtSettingTo(ArtSetting art, int layer) {
      enableExposure[layer] = art.enableExposure;
      enableLUT[layer] = art.enableLUT;
      enableShadow[layer] = art.enableShadow;
      enableSkybox[layer] = art.enableSkybox;
      enableFog[layer] = art.fogSetting.enableFog;
      enableBlur[layer] = art.enableBlur;
      blurMultiplier[layer] = art.blurMultiplier;
      blurAll[layer] = art.blurAll;
      exposure[layer] = art.exposure;
      shadowIntensity[layer] = art.shadowIntensity;
      shadowIntensityOffset[layer] = art.shadowIntensityOffset;
      shadowGradient2D[layer] = art.shadowGradientTexture2D;
      scrollShadowSpeed[layer] = art.scrollShadowSpeed;
      skyColor[layer] = art.skyColor;
      enableCameraShake[layer] = art.enableCameraShake;
      BrownianCopyParams(art.positionMoveParams,
        art.rotationMoveParams,
        ref positionMoveParams[layer],
        ref rotationMoveParams[layer]);

      if (layer < fogGradient2D.Length) {
        fogGradient2D[layer] = art.fogSetting.fogGradientTexture2D;
      }

      lut2D[layer] = art.lutTexture;
    }

    /// <summary>
    /// Copies amplitude, fractal level, frequency and scale, and always sets both noise switches on
    /// regardless of the source.
    /// </summary>
    private static void BrownianCopyParams(BrownianMotion.PositionMoveParams posSource,
                                           BrownianMotion.RotationMoveParams rotSource, ref BrownianMotion.PositionMoveParams posTarget,
                                           ref BrownianMotion.RotationMoveParams rotTarget) {
      posTarget._enablePositionNoise = true;
      posTarget._positionAmplitude = posSource._positionAmplitude;
      posTarget._positionFractalLevel = posSource._positionFractalLevel;
      posTarget._positionFrequency = posSource._positionFrequency;
      posTarget._positionScale = posSource._positionScale;

      rotTarget._enableRotationNoise = true;
      rotTarget._rotationAmplitude = rotSource._rotationAmplitude;
      rotTarget._rotationFractalLevel = rotSource._rotationFractalLevel;
      rotTarget._rotationFrequency = rotSource._rotationFrequency;
      rotTarget._rotationScale = rotSource._rotationScale;
    }

    /// <summary>
    /// Lerps START toward END by blend for each group whose enable flag is set in END; disabled
    /// groups keep START unchanged.
    /// </summary>
    private void BlendArtSetting(float blend) {
      if (enableBlur[END]) {
        // Example: START 1, END 3, blend 0.25 gives 1.5; blend 1 replaces START outright.
        blurMultiplier[START] = Mathf.Lerp(blurMultiplier[START], blurMultiplier[END], blend);
        blurAll[START] = blurAll[END];
        backBlurInteration[START] =
          Mathf.RoundToInt(Mathf.Lerp(backBlurInteration[START], backBlurInteration[END], blend));
      }

      if (enableExposure[END])
        exposure[START] = Mathf.Lerp(exposure[START], exposure[END], blend);
      if (enableShadow[END]) {
        shadowIntensity[START] = Mathf.Lerp(shadowIntensity[START], shadowIntensity[END], blend);
        shadowIntensityOffset[START] = Mathf.Lerp(shadowIntensityOffset[START], shadowIntensityOffset[END], blend);
        // shadowScrollSpeed is added once per blend call with shadows enabled, so it accumulates
        // over several layers.
        scrollShadowSpeed[START] = Vector2.Lerp(scrollShadowSpeed[START], scrollShadowSpeed[END], blend) +
                                   shadowScrollSpeed;
      }

      if (enableSkybox[END])
        skyColor[START] = Color.Lerp(skyColor[START], skyColor[END], blend);

      if (enableShadow[END]) {
        // The ramp is copied to a temporary first so it is not read and written in the same pass;
        // the temporary is released straight after.
        var tempRT = RenderTexture.GetTemporary(ShadowRampRt.descriptor);
        Graphics.Blit(ShadowRampRt, tempRT);
        TextureForge.BlendTextures(tempRT, shadowGradient2D[END], blend, ShadowRampRt);
        RenderTexture.ReleaseTemporary(tempRT);
      }

      if (enableFog[END]) {
        var tempRT = RenderTexture.GetTemporary(FogRampRt.descriptor);
        Graphics.Blit(FogRampRt, tempRT);
        TextureForge.BlendTextures(tempRT, fogGradient2D[END], blend, FogRampRt);
        RenderTexture.ReleaseTemporary(tempRT);
      }

      if (enableLUT[END]) {
        var tempRT = RenderTexture.GetTemporary(LUTRt.descriptor);
        Graphics.Blit(LUTRt, tempRT);
        TextureForge.BlendTextures(tempRT,
          lut2D[END],
          blend,
          LUTRt);
        RenderTexture.ReleaseTemporary(tempRT);
      }

      if (enableCameraShake[END]) {
        positionMoveParams[START]._positionAmplitude = Mathf.Lerp(positionMoveParams[START]._positionAmplitude,
          positionMoveParams[END]._positionAmplitude, blend);
        // The cast truncates: lerping 2 to 5 at 0.5 gives 3.5, stored as 3.
        positionMoveParams[START]._positionFractalLevel = (int)Mathf.Lerp(positionMoveParams[START]._positionFractalLevel,
                                                            positionMoveParams[END]._positionFractalLevel, blend);
        positionMoveParams[START]._positionFrequency = Mathf.Lerp(positionMoveParams[START]._positionFrequency,
          positionMoveParams[END]._positionFrequency, blend);
        positionMoveParams[START]._positionScale = Vector3.Lerp(positionMoveParams[START]._positionScale,
          positionMoveParams[END]._positionScale, blend);

        rotationMoveParams[START]._rotationAmplitude = Mathf.Lerp(rotationMoveParams[START]._rotationAmplitude,
          rotationMoveParams[END]._rotationAmplitude, blend);
        rotationMoveParams[START]._rotationFractalLevel = (int)Mathf.Lerp(rotationMoveParams[START]._rotationFractalLevel,
                                                            rotationMoveParams[END]._rotationFractalLevel, blend);
        rotationMoveParams[START]._rotationFrequency = Mathf.Lerp(rotationMoveParams[START]._rotationFrequency,
          rotationMoveParams[END]._rotationFrequency, blend);
        rotationMoveParams[START]._rotationScale = Vector3.Lerp(rotationMoveParams[START]._rotationScale,
          rotationMoveParams[END]._rotationScale, blend);
      }
    }

    /// <summary>
    /// Writes the chosen slot to the shadow animator, scene blur, exposure LUT, camera background
    /// colour and the Brownian motion component.
    /// </summary>
    private void ApplyArtSettingToComponent(int layer) {
      AnimateShadow.UpdateParametes(shadowSpeed, shadowDistorsion, shadowIntensity[layer],
        shadowIntensityOffset[layer],
        scrollShadowSpeed[layer].x, scrollShadowSpeed[layer].y, shadowScale * ArtsettingScene.shadowScale);
      if (!artsettingLayerChanged) return;
      ArtsettingScene.globalBlur = blurMultiplier[layer];
      ArtsettingScene.blurAll = blurAll[layer];
      // The temporary copy of LUTRt is multiplied by the blended exposure into LUTRtExposure.
      var temprt = RenderTexture.GetTemporary(LUTRtExposure.descriptor);
      Graphics.Blit(LUTRt, temprt);
      TextureForge.MultiplyTexture(temprt, LUTRtExposure, exposure[layer]);
      RenderTexture.ReleaseTemporary(temprt);

      mainCameraComponent.backgroundColor = skyColor[layer];
      BrownianCopyParams(positionMoveParams[layer], rotationMoveParams[layer], ref BrownianMotionReference.move,
        ref BrownianMotionReference.rotate);
    }

    public void SetAnimateShadowUnscaledTimeUse(bool userUnscaled) {
      AnimateShadow.UseUnscaledTime = userUnscaled;
    }

    public enum eQualitySetting {
      Nothing,
      BlurOnly,
      EverythingButNotBlur,
      EverythingButNotBloom,
      Full
    }

    #region EventController
    /// <summary>
    /// A struct, so entries in directArtsettings must be replaced, not modified in place. Times are
    /// in unscaled seconds.
    /// </summary>
    public struct DirectArtsettingData {
      public ArtSetting artsetting;
      public int priority;
      public AnimationCurve animationCurve;
      public float durationInv;
      public float startTime;
      public float endTime;
      public bool isPlayingForward;
      public bool isStopAtEndTime;
    }
    #endregion

    private bool firstSetup;
  }
}
