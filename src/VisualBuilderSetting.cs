/*
 * Project-wide ScriptableObject singleton, created from the Magic/Setting/Visual Builder asset
 * menu. It holds a default material and color, the last-used sprite atlas, material and sprite
 * name, a set of header and icon textures, and a shadow-casting flag.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Serialization;
using UnityEngine.Rendering.Universal;

namespace Magic.Visual
{
	[CreateAssetMenu (menuName = "Magic/Setting/Visual Builder", order = 1000)]
	public class VisualBuilderSetting : SingletonScriptableObject<VisualBuilderSetting>
	{
		[Header ("Default")]
		public Material defaultMaterial;
		public Color DefaultColor;
		public SpriteAtlas lastSpriteAtlas;
		public Material lastMaterial;
		public string lastSpriteName;

		public Texture2D visualBuilderHeader;
		public Texture2D visualBuilderLocked;
		public Texture2D meshBuilderHeader;
		public Texture2D activeMeshbuilderIco;
		public Texture2D activeMeshbuilderEndIco;
		public Texture2D spriteMeshbuilderIco;
		public Texture2D spriteGridMeshbuilderIco;
		public Texture2D textureGridMeshbuilderIco;
		public Texture2D smoothPolygoneMeshbuilderIco;
		public Texture2D sFriezeMeshbuilderIco;
		public Texture2D polyline2DIco;
		public Texture2D modifiersHeader;
		
		public bool isCastShadows;
		
	}
}
