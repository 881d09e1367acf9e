using UnityEngine;

namespace Magic.Visual.Fluid
{
    /// <summary>
    /// Sets its camera's transparency sort mode when enabled.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraTransparencyMode : MonoBehaviour
    {
        [SerializeField] private TransparencySortMode transparencySortMode = TransparencySortMode.Orthographic;

        private void OnEnable()
        {
            GetComponent<Camera>().transparencySortMode = transparencySortMode;
        }
    }
}
