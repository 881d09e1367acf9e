/*
 * Names a sprite by folder and file, loading it from Resources on every read of Sprite, and builds
 * no mesh.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class BaseSpriteMeshBuilder : MeshBuilder, ISprite
    {
        public string folderName;
        public string spriteName;
        public Sprite Sprite => Resources.Load<Sprite>(folderName + "/" + spriteName);
        public bool flipX;
        public bool flipY;


        public override MeshBuilder.MeshbuilderMesh BuildMesh() => null;
    }
}
