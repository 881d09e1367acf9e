/*
 * Adds a per-vertex color read from a flat array of rgb values, sampled at each vertex's x and y
 * as texel coordinates. Alpha is kept and the sums are not clamped.
 */
using System;
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace Magic.Visual
{
	[ExecuteInEditMode, RequireComponent (typeof(VisualBuilder))]
	public class TextureToColorVertexModifier : Modifier, IMeshModifer
	{
		public float multiply = 1;
		public eModeType mode = eModeType.Light;

		/// <summary>
		/// Not serialized, so it must be assigned at runtime. While it is null, ApplyModification
		/// returns and leaves the colors unchanged.
		/// </summary>
		[NonSerialized]
		public Vector3[] Texture;

		[NonSerialized]
		public Vector2Int TextureSize;
		public float offset = 0;

		public enum eModeType
		{
			Shadow,
			Light
		}

		public void Reset()
		{
			base.Reset();
		}

		public int Priority
		{
			get
			{
				return 20;
			}
		}

		public void ApplyModification(ref VisualBuilder.CustomMesh customMesh)
		{
			if (!enableModifier || Texture == null)
			{
				return;
			}

			Color[] colors = customMesh.colors;
			Color[] newColors = new Color[colors.Length];

			Vector3[] vertices = customMesh.vertices;

			for (int i = 0; i < newColors.Length; i++)
			{
				Vector3 bileanarColorValueAt = GetBileanarColorValueAt(vertices[i]);

				newColors[i] = new Color(bileanarColorValueAt.x + colors[i].r, bileanarColorValueAt.y + colors[i].g, bileanarColorValueAt.z + colors[i].b, colors[i].a);
			}
			customMesh.colors = newColors;
		}

		private Vector3 GetBileanarColorValueAt(Vector2 localPosition)
		{
			if (localPosition.x < 0 || localPosition.y < 0 || localPosition.x >= TextureSize.x || localPosition.y >= TextureSize.y)
			{
				return Vector3.zero;
			}

			// Row-major lookup with truncated coordinates: for TextureSize (4,3), position
			// (2.7,1.2) reads index 1 * 4 + 2 = 6. Positions out of range return zero and add
			// nothing.
			int index = ((int)localPosition.y * TextureSize.x) + (int)localPosition.x;

			return Texture[index];
		}
	}
}
