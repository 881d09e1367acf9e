/*
 * An asset that holds one mesh and its array of materials.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class CustomSubAssetReferences : ScriptableObject
    {
        public Mesh mesh;
        public Material[] materials;
    }
}
