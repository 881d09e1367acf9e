/*
 * Jitters every vertex by a random offset of up to XY in x and y and up to Z in z, and runs last
 * at Priority 90.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace Magic.Visual
{
	[ExecuteInEditMode, RequireComponent (typeof(VisualBuilder))]
	[DisallowMultipleComponent]
	public class NoiseVerticesModifier : Modifier, IMeshModifer
	{
		public float XY = 0.1f;
		public float Z = 0;
		[HideInInspector]
		public int seed;

		public int Priority
		{
			get
			{
				return 90;
			}
		}

		public void ApplyModification(ref VisualBuilder.CustomMesh customMesh)
		{
			if (!enableModifier)
			{
				return;
			}

			Random.State state = Random.state;
			// Seeding from the stored seed gives the same offsets on every rebuild. The saved
			// global Random state is restored afterwards, so other code using Random is
			// unaffected.
			Random.InitState(seed);
			Vector3[] vertices = customMesh.vertices;
			Vector3[] newVertices = new Vector3[vertices.Length];
			for (int i = 0; i < newVertices.Length; i++)
			{
				newVertices[i] = vertices[i] + new Vector3(Random.Range(-XY, XY), Random.Range(-XY, XY), Random.Range(-Z, Z));
			}
			Random.state = state;
			customMesh.vertices = newVertices;
		}
	}
}
