/*
 * Displaces mesh vertices along z by sampling an AnimationCurve at each vertex's position within a
 * linear or radial gradient, using the inherited start, end, type, invert and ellipsoideWidth
 * settings. VisualBuilder calls ApplyModification through IMeshModifer during a rebuild, in
 * ascending Priority order. The new vertex array then replaces the one in the shared CustomMesh.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace Magic.Visual
{
	[ExecuteInEditMode, RequireComponent (typeof(VisualBuilder))]
	public class DeformerModifier : GradientBaseModifier, IMeshModifer
	{
		public float Z = 1;
		public AnimationCurve curve;

		/// <summary>
		/// Runs after GradientModifier (19) and before NoiseVerticesModifier (90).
		/// </summary>
		public int Priority
		{
			get
			{
				return 20;
			}
		}

		/// <summary>
		/// The curve is created before base.Reset so that the rebuild the base triggers already has
		/// a non-null curve to evaluate.
		/// </summary>
		public void Reset()
		{
			curve = new AnimationCurve();
			base.Reset();
		}

		public void ApplyModification(ref VisualBuilder.CustomMesh customMesh)
		{
			if (!enableModifier)
			{
				return;
			}

			Vector3[] vertices = customMesh.vertices;

			Vector3[] newVertices = new Vector3[vertices.Length];

			// rotate vertices
			Quaternion rotation = transform.rotation;
			Quaternion rotationI = Quaternion.Inverse(rotation);
			Vector3 localScaleI = transform.localScale;

			Vector3 localStart = rotationI * start;
			Vector3 localEnd = rotationI * end;

			// Start and end must differ in x or y. For start (0,0) and end (10,0) this is 0.1, so
			// a vertex that projects onto the segment at (4,0) gets gradPosition 0.4, or 0.6 when
			// inverted.
			float distInv = 1 / Vector2.Distance(localStart, localEnd);

			float rotationAngle = MagicGeometry.AngleFromVector2(localStart - localEnd, true) + rotation.eulerAngles.z;

			Quaternion rotEvaluation = Quaternion.Euler(0, 0, -rotationAngle);
			Quaternion rotEvaluationI = Quaternion.Euler(0, 0, rotationAngle);

			switch (type)
			{
				case eGradientType.Linear:
					// For each vertice
					for (int i = 0; i < newVertices.Length; i++)
					{
						// How far that vertice is from the gradient [0-1]
						float gradPosition = Vector2.Distance(start, MagicGeometry.ClosestPointOnSegment(start, end, customMesh.vertices[i])) * distInv;

						if (invert)
						{
							gradPosition = (gradPosition * -1) + 1;
						}

						// Offset the depth of that vertice with the curve
						Vector3 temp = vertices[i];
						// Only z changes. A vertex at gradPosition 0.4 with Z = 2 moves by 2 *
						// curve(0.4), and its x and y keep their values.
						newVertices[i] = new Vector3(temp.x, temp.y, (temp.z + curve.Evaluate(gradPosition) * Z));
					}

					break;

				case eGradientType.Radial:

					// For each vertice
					for (int i = 0; i < newVertices.Length; i++)
					{
						// How far that vertice is from the gradient [0-1]
						Vector3 ajustedTransform = (vertices[i] - start);
						// The offset is rotated into the gradient frame, its y is stretched by
						// ellipsoideWidth, and it is rotated back, which makes the contours
						// elliptical. With a width of 2, an offset of 3 along that frame's y axis
						// counts as 6.
						ajustedTransform = rotEvaluation * ajustedTransform;
						ajustedTransform.y *= ellipsoideWidth;
						ajustedTransform = rotEvaluationI * ajustedTransform;
						ajustedTransform += start;

						float gradPosition = Vector2.Distance(ajustedTransform, start) * distInv;

						if (invert)
						{
							gradPosition = (gradPosition * -1) + 1;
						}

						// Offset the depth of that vertice with the curve
						Vector3 temp = vertices[i];
						newVertices[i] = new Vector3(temp.x, temp.y, (temp.z + curve.Evaluate(gradPosition) * Z));
					}

					break;
			}

			customMesh.vertices = newVertices;
		}
	}
}
