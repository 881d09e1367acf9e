/*
 * Recolors mesh vertices by their position within a linear or radial gradient between the
 * inherited start and end points. ApplyModification turns each vertex into a 0-1 position,
 * measured the same way DeformerModifier does. Multiply mode tints the color by HDR and
 * globalColor and fades back toward the original. Add and Substract modes add or subtract a
 * sampled Gradient color scaled by HDR and globalColor. Alpha is always taken from the input
 * color. It runs at Priority 19, ahead of the deformer, texture and noise modifiers, and replaces
 * the CustomMesh color array.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace Magic.Visual
{
	[ExecuteInEditMode, RequireComponent (typeof(VisualBuilder))]
	public class GradientModifier : GradientBaseModifier, IMeshModifer
	{
		/// <summary>
		/// Brightness factor applied in every mode; the default of 2 doubles the tint or the
		/// sampled gradient color.
		/// </summary>
		public float hDR = 2;
		/// <summary>
		/// HDR color picker with alpha, so channels above 1 can be chosen.
		/// </summary>
		[ColorUsage (true, true)]
		public Color globalColor = Color.white;

		public Gradient gradient;

		public int Priority
		{
			get
			{
				return 19;
			}
		}

		float HDR
		{
			get
			{
				return hDR;
			}

			set
			{
				hDR = value;
			}
		}

		/// <summary>
		/// Restores a black-to-white, fully opaque gradient, then lets the base reset rebuild the
		/// mesh with it.
		/// </summary>
		public void Reset()
		{
			gradient = new Gradient();

			GradientColorKey[] colorKeys = new GradientColorKey[2];
			GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];

			colorKeys[0] = new GradientColorKey(Color.black, 0.0f);
			colorKeys[1] = new GradientColorKey(Color.white, 1.0f);

			alphaKeys[0] = new GradientAlphaKey(1.0f, 0.0f);
			alphaKeys[1] = new GradientAlphaKey(1.0f, 1.0f);

			gradient.SetKeys(colorKeys, alphaKeys);

			base.Reset();
		}

		public void ApplyModification(ref VisualBuilder.CustomMesh customMesh)
		{
			if (!enableModifier)
			{
				return;
			}

			Color[] colors = customMesh.colors;
			// Sized to the color count. The loops read vertices with the same index i, so the mesh
			// must carry one color per vertex.
			Color[] newColors = new Color[colors.Length];

			Vector3[] vertices = customMesh.vertices;

			// rotate vertices
			Quaternion rotation = transform.rotation;
			Quaternion rotationI = Quaternion.Inverse(rotation);
			Vector3 localScaleI = transform.localScale;

			Vector3 localStart = rotationI * start;
			Vector3 localEnd = rotationI * end;

			// Same precondition as the deformer: start and end must differ, otherwise this factor
			// is infinite.
			float distInv = 1 / Vector2.Distance(localStart, localEnd);

			float rotationAngle = MagicGeometry.AngleFromVector2(localStart - localEnd, true) + rotation.eulerAngles.z;

			Quaternion rotEvaluation = Quaternion.Euler(0, 0, -rotationAngle);
			Quaternion rotEvaluationI = Quaternion.Euler(0, 0, rotationAngle);

			float HDRDiv = 1 / HDR;
			switch (type)
			{
				case eGradientType.Linear:
					switch (mode)
					{
						// Multiply does not use the gradient. Position 0 gives the full tint, and
						// position 1 or beyond gives the original color, since Color.Lerp clamps
						// its factor.
						case eModeType.Multiply:
							// For each vertice
							for (int i = 0; i < newColors.Length; i++)
							{
								// How far that vertice is from the gradient [0-1]
								float gradPosition = Vector2.Distance(start, MagicGeometry.ClosestPointOnSegment(start, end, vertices[i])) * distInv;

								if (invert)
								{
									gradPosition = (gradPosition * -1) + 1;
								}

								if (gradPosition > 1)
								{
									newColors[i] = colors[i];
								}

								// Assign that new color to the temp color array
								newColors[i] = colors[i] * HDR * globalColor;
								// Example: gray 0.5 with HDR 2 and a white globalColor tints to
								// 1.0. At position 0.25 the lerp gives 1.0 + (0.5 - 1.0) * 0.25 =
								// 0.875.
								newColors[i] = Color.Lerp(newColors[i], colors[i], gradPosition);

								// Negative channels are clamped to 0, and the source alpha is
								// restored.
								newColors[i] = new Color(Mathf.Max(0, newColors[i].r), Mathf.Max(0, newColors[i].g), Mathf.Max(0, newColors[i].b), colors[i].a);
							}

							break;

						case eModeType.Add:

							// For each vertice
							for (int i = 0; i < newColors.Length; i++)
							{
								// How far that vertice is from the gradient [0-1]
								float gradPosition = Vector2.Distance(start, MagicGeometry.ClosestPointOnSegment(start, end, vertices[i])) * distInv;

								// Add and Substract flip the position when invert is off, the
								// opposite of Multiply. So by default a vertex at 0.4 along the
								// segment samples the Gradient at 0.6.
								if (!invert)
								{
									gradPosition = (gradPosition * -1) + 1;
								}

								// Assign that new color to the temp color array
								newColors[i] = colors[i] + gradient.Evaluate(gradPosition) * HDR * globalColor;
								newColors[i].a = colors[i].a;
							}

							break;

						case eModeType.Substract:
							// For each vertice
							for (int i = 0; i < newColors.Length; i++)
							{
								// How far that vertice is from the gradient [0-1]
								float gradPosition = Vector2.Distance(start, MagicGeometry.ClosestPointOnSegment(start, end, vertices[i])) * distInv;

								if (!invert)
								{
									gradPosition = (gradPosition * -1) + 1;
								}

								// Assign that new color to the temp color array
								Color temp = colors[i] - gradient.Evaluate(gradPosition) * HDR * globalColor;
								newColors[i].r = Mathf.Max(0, temp.r);
								newColors[i].g = Mathf.Max(0, temp.g);
								newColors[i].b = Mathf.Max(0, temp.b);
								newColors[i].a = colors[i].a;
							}

							break;
					}

					break;

				case eGradientType.Radial:
					switch (mode)
					{
						case eModeType.Multiply:

							// For each vertice
							for (int i = 0; i < newColors.Length; i++)
							{
								// How far that vertice is from the gradient [0-1]

								Vector3 ajustedTransform = (vertices[i] - start);
								// Distance is measured with the offset's y stretched by
								// ellipsoideWidth in the gradient frame. This gives elliptical
								// contours around start, with a radius set by the start-end
								// length.
								ajustedTransform = rotEvaluation * ajustedTransform;
								ajustedTransform.y *= ellipsoideWidth;
								ajustedTransform = rotEvaluationI * ajustedTransform;
								ajustedTransform += start;

								float gradPosition = Vector2.Distance(ajustedTransform, start) * distInv;
								if (invert)
								{
									gradPosition = (gradPosition * -1) + 1;
								}
								if (gradPosition > 1)
								{
									newColors[i] = colors[i];
								}

								// Assign that new color to the temp color array
								newColors[i] = colors[i] * HDR * globalColor;
								newColors[i] = Color.Lerp(newColors[i], colors[i], gradPosition);

								newColors[i] = new Color(Mathf.Max(0, newColors[i].r), Mathf.Max(0, newColors[i].g), Mathf.Max(0, newColors[i].b), colors[i].a);
							}

							break;

						case eModeType.Add:

							// For each vertice
							for (int i = 0; i < newColors.Length; i++)
							{
								// How far that vertice is from the gradient [0-1]
								Vector3 ajustedTransform = (vertices[i] - start);
								ajustedTransform = rotEvaluation * ajustedTransform;
								ajustedTransform.y *= ellipsoideWidth;
								ajustedTransform = rotEvaluationI * ajustedTransform;
								ajustedTransform += start;

								float gradPosition = Vector2.Distance(ajustedTransform, start) * distInv;

								if (!invert)
								{
									gradPosition = (gradPosition * -1) + 1;
								}

								// Assign that new color to the temp color array
								newColors[i] = colors[i] + gradient.Evaluate(gradPosition) * HDR * globalColor;
								newColors[i].a = colors[i].a;
							}

							break;

						case eModeType.Substract:
							// For each vertice
							for (int i = 0; i < newColors.Length; i++)
							{
								// How far that vertice is from the gradient [0-1]
								Vector3 ajustedTransform = (vertices[i] - start);
								ajustedTransform = rotEvaluation * ajustedTransform;
								ajustedTransform.y *= ellipsoideWidth;
								ajustedTransform = rotEvaluationI * ajustedTransform;
								ajustedTransform += start;

								float gradPosition = Vector2.Distance(ajustedTransform, start) * distInv;
								if (!invert)
								{
									gradPosition = (gradPosition * -1) + 1;
								}

								// Assign that new color to the temp color array
								Color temp = colors[i] - gradient.Evaluate(gradPosition) * HDR * globalColor;
								newColors[i].r = Mathf.Max(0, temp.r);
								newColors[i].g = Mathf.Max(0, temp.g);
								newColors[i].b = Mathf.Max(0, temp.b);
								newColors[i].a = colors[i].a;
							}

							break;
					}
					break;
			}

			// The next modifier in priority order receives this array.
			customMesh.colors = newColors;
		}
	}
}
