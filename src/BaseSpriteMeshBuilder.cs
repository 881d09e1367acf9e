using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class BaseSpriteMeshBuilder : MeshBuilder, ISprite
    {
        public string folderName;
        public string spriteName;
        /// <summary>
        /// Always null in this base class.
        /// </summary>
        public Sprite Sprite => null;
        public bool flipX;
        public bool flipY;


        /// <summary>
        /// Base version builds nothing and returns null.
        /// </summary>
        public override MeshBuilder.MeshbuilderMesh BuildMesh() => null;
    }
}
