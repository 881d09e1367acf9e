/*
 * An empty edit-mode component with no fields, methods or behaviour of its own.
 */
using UnityEngine;


namespace Magic.Tools
{
    [ExecuteInEditMode]
    public class RendererSelection : MonoBehaviour
    {
    }
}
