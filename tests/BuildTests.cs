/*
 * Checks mesh building. VisualBuilder merges the builder components on its object into one mesh
 * with a submesh per material and then applies modifiers, and FriezeMeshBuilder lays rows of
 * vertices along its polyline. Each test adds builders to a plain object, calls Build on its
 * VisualBuilder and reads vertices, indices, colours, UVs and materials back from the MeshFilter
 * and MeshRenderer.
 */
using System.Linq;
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class BuildTests
	{
		public BuildTests() => Host.Reset();

		[Fact]
		public void J1_VisualBuilder_MergesBuildersIntoSubmeshPerMaterialThenModifies()
		{
			var go = new GameObject("Visual");
			var frieze = go.AddComponent<FriezeMeshBuilder>();
			var grid = go.AddComponent<TextureGridMeshBuilder>();
			var materialA = new Material(Shader.Find("A"));
			var materialB = new Material(Shader.Find("B"));
			var texture = new Texture2D(4, 4);
			frieze.materialReference = materialA;
			grid.materialReference = materialB;
			grid.textureReference = texture;
			var visual = go.GetComponent<VisualBuilder>();
			// The first Build has no modifier; the second, after the gradient is added, must pick
			// it up.
			visual.Build();
			var gradient = go.AddComponent<GradientModifier>();
			gradient.type = GradientBaseModifier.eGradientType.Linear;
			gradient.mode = GradientBaseModifier.eModeType.Multiply;
			gradient.globalColor = Color.red;
			// Start and end lie far to the right of the mesh, so every vertex falls on the same
			// side of the gradient.
			gradient.start = new Vector3(1000, 0, 0);
			gradient.end = new Vector3(2000, 0, 0);
			visual.Build();

			var mesh = go.GetComponent<MeshFilter>().sharedMesh;
			var materials = go.GetComponent<MeshRenderer>().sharedMaterials;
			Assert.Equal(2, mesh.subMeshCount);
			// The frieze's 15 vertices come first and the grid's 4 follow, so submesh 1's indices
			// are offset by 15.
			Assert.Equal(15 + 4, mesh.vertexCount);
			Assert.Equal(60, mesh.GetIndices(0).Length);
			Assert.All(mesh.GetIndices(0), i => Assert.InRange(i, 0, 14));
			Assert.All(mesh.GetIndices(1), i => Assert.InRange(i, 15, 18));
			Assert.Same(materialA, materials[0]);
			// Submesh 1 gets a new material with materialB's shader and the grid texture, while
			// submesh 0 uses materialA itself.
			Assert.NotSame(materialB, materials[1]);
			Assert.Same(materialB.shader, materials[1].shader);
			Assert.Same(texture, materials[1].mainTexture);
			// The modifier tints the merged mesh: every vertex of both builders is white * 2 * red.
			Assert.All(mesh.colors, c => Assert.Equal(new Color(2, 0, 0, 1), c));

			// Rebuilding replaces the mesh; the old one now compares equal to null as a destroyed
			// Unity object.
			visual.BuildAfterPrefabEdition(true);
			Assert.True(mesh == null && go.GetComponent<MeshFilter>().sharedMesh != null);
			visual.SubComponentsVisibility(false);
			Assert.All(new Component[] { frieze, grid, gradient }, c => Assert.Equal(HideFlags.HideInInspector, c.hideFlags));
			visual.SubComponentsVisibility(true);
			Assert.Equal(HideFlags.None, gradient.hideFlags);
		}

		[Fact]
		public void J6_FriezeMeshBuilder_LoopAroundDefaultSquareFollowsBisectorsAndPointColours()
		{
			var go = new GameObject("Frieze");
			var frieze = go.AddComponent<FriezeMeshBuilder>();
			frieze.ColorPoints.pointsData[1] = Color.red;
			go.GetComponent<VisualBuilder>().Build();

			var mesh = go.GetComponent<MeshFilter>().sharedMesh;
			var vertices = mesh.vertices;
			var colors = mesh.colors;
			Assert.Equal(15, vertices.Length);
			var corners = frieze.Polyline2D.points;
			// The default square closes into five rows, the fifth repeating corner 0; each row
			// holds the inner, on-line and outer vertex along the corner's direction from the
			// origin.
			for (int row = 0; row < 5; row++)
			{
				Vector3 corner = corners[row % 4];
				Vector3 inward = -corner.normalized * frieze.width;
				Assert.Equal(corner + inward, vertices[row * 3]);
				Assert.Equal(corner, vertices[row * 3 + 1]);
				Assert.Equal(corner - inward, vertices[row * 3 + 2]);
				// Only point 1 is red, so only row 1 is; row 4 is corner 0 again and stays white.
				var expected = row % 4 == 1 ? Color.red : Color.white;
				Assert.All(colors.Skip(row * 3).Take(3), c => Assert.Equal(expected, c));
			}
		}

		[Fact]
		public void J6_FriezeMeshBuilder_EndingScalesShortBodyToOneTileAndFailsEmpty()
		{
			var go = new GameObject("Ending");
			var frieze = go.AddComponent<FriezeMeshBuilder>();
			frieze.type = FriezeMeshBuilder.sFriezeType.ending;
			// Four points are too few for an ending strip: the builder gives no mesh.
			go.GetComponent<VisualBuilder>().Build();
			Assert.Null(frieze.mesh);
			Assert.Equal(0, go.GetComponent<MeshFilter>().sharedMesh.vertexCount);

			// Six points 1 apart: a body from point 2 to 3, 0.2 long at uvScale 0.2, spans one tile.
			frieze.Polyline2D.SetPointsLocalSpace2D(Enumerable.Range(0, 6).Select(x => new Vector2(x, 0)).ToArray());
			go.GetComponent<VisualBuilder>().Build();
			var uv = go.GetComponent<MeshFilter>().sharedMesh.uv;
			// With three vertices per row, as in the loop test, indices 6 and 9 are the first
			// vertices at points 2 and 3.
			Assert.Equal(new[] { 0f, 1f }, new[] { uv[6].x, uv[9].x });
		}
	}
}
