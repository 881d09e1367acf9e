// Part of the plain Unity stand-in: stands in for UnityEngine.Camera, CameraClearFlags and TransparencySortMode.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Nothing = 4 }

    public enum TransparencySortMode { Default = 0, Orthographic = 2 }

    public class Camera : Behaviour
    {
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;
        public TransparencySortMode transparencySortMode = TransparencySortMode.Default;
        public bool allowHDR = true;
        public bool allowMSAA = true;
        public bool useOcclusionCulling = true;

        float? aspectOverride;

        // Width over height of the pixel size, until set; ResetAspect goes back to that.
        public float aspect
        {
            get => aspectOverride ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectOverride = value;
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // The first enabled camera of an active GameObject tagged MainCamera, or null.
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam != null && cam.isActiveAndEnabled && cam.CompareTag("MainCamera"))
                        return cam;
                return null;
            }
        }

        // Screen pixels (x, y) and a distance z along the camera's forward axis to a world point.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float w = pixelWidth, h = pixelHeight;
            float nx = w > 0f ? position.x / w * 2f - 1f : 0f;
            float ny = h > 0f ? position.y / h * 2f - 1f : 0f;
            float halfHeight = orthographic
                ? orthographicSize
                : MathF.Tan(fieldOfView * 0.5f * (MathF.PI / 180f)) * position.z;
            float halfWidth = halfHeight * aspect;
            var t = transform;
            return t.position + t.right * (nx * halfWidth) + t.up * (ny * halfHeight) + t.forward * position.z;
        }
    }
}
