/*
 * Builds meshes with each VisualBuilder subtype and modifier on fresh GameObjects, then reads back
 * vertices, uvs, colours, normals, triangles and materials. The builders tested are sprite, sprite
 * grid, texture grid, smooth polygon, tube and from-mesh; the modifiers are gradient, alpha,
 * deformer, noise and texture-to-colour. Built is the usual step: it calls Build on the
 * VisualBuilder and returns the MeshFilter's shared mesh, so each builder component is expected to
 * provide both. The last tests cover VisualBuilder itself: per-builder transforms, depth order,
 * modifier priority and material sharing. Unlike the other test classes, this one does not capture
 * logged errors.
 */
using System;
using System.Linq;
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class VisualTests
    {
        public VisualTests() => Host.Reset();

        static Mesh Built(GameObject go)
        {
            go.GetComponent<VisualBuilder>().Build();
            return go.GetComponent<MeshFilter>().sharedMesh;
        }

        /// <summary>
        /// Both values are rounded to 3 decimals before comparing; the Vector3 overload applies
        /// this per component, and Vector2 arguments convert with z = 0.
        /// </summary>
        static void Near(float expected, float actual) => Assert.Equal(expected, actual, 3);

        static void Near(Vector3 expected, Vector3 actual)
        {
            Near(expected.x, actual.x);
            Near(expected.y, actual.y);
            Near(expected.z, actual.z);
        }

        /// <summary>
        /// Uses the sprite named "Test" in folder "Sprites"; the tests below rely on it being 200 x
        /// 100 px and taking half of a 400 x 200 texture.
        /// </summary>
        static T Sprite<T>(GameObject go) where T : BaseSpriteMeshBuilder
        {
            var b = go.AddComponent<T>();
            b.folderName = "Sprites";
            b.spriteName = "Test";
            return b;
        }

        // A 100 x 100 grid of 3 x 3 vertices centred on the origin (x and y in -50, 0, 50).
        static TextureGridMeshBuilder Grid(GameObject go, Texture texture = null)
        {
            var b = go.AddComponent<TextureGridMeshBuilder>();
            // The grid is built right away, so modifiers added afterwards see its mesh.
            b.textureReference = texture ?? new Texture2D(4, 4);
            b.resolutionX = b.resolutionY = 3;
            Built(go);
            return b;
        }

        /// <summary>
        /// Grey (0.5) colours and zero uvs on each vertex, with no triangles set; callers add
        /// triangles when needed.
        /// </summary>
        static Mesh Points(params Vector3[] v) =>
            new Mesh { vertices = v, uv = new Vector2[v.Length], colors = v.Select(_ => new Color(0.5f, 0.5f, 0.5f, 1f)).ToArray() };

        /// <summary>
        /// Exact float match on x and y, which works for the grid's exact -50, 0 and 50. A missing
        /// vertex gives -1, and At would then fail on colors[-1].
        /// </summary>
        static int Index(Mesh m, float x, float y) => Array.FindIndex(m.vertices, v => v.x == x && v.y == y);

        static Color At(Mesh m, float x, float y) => m.colors[Index(m, x, y)];

        [Fact]
        public void J2_SpriteMeshBuilder_MirrorsFlipXKeepingWinding()
        {
            var go = new GameObject("Sprite");
            var b = Sprite<SpriteMeshBuilder>(go);
            var mesh = Built(go);
            // 2 x 1 units from 200 x 100 px, so 100 px per unit, with the pivot placing x in
            // -0.5..1.5 and y in -0.25..0.75. Vertices go top-left, top-right, bottom-left,
            // bottom-right.
            Assert.Equal(new Vector3[] { new(-0.5f, 0.75f, 0), new(1.5f, 0.75f, 0), new(-0.5f, -0.25f, 0), new(1.5f, -0.25f, 0) }, mesh.vertices);
            Assert.Equal(new Vector2[] { new(0.25f, 0.75f), new(0.75f, 0.75f), new(0.25f, 0.25f), new(0.75f, 0.25f) }, mesh.uv);
            Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, mesh.triangles);
            Assert.Same(b.Sprite.texture, go.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);

            // Mirroring negates x and reverses the triangles' orientation, so indices 1 and 2 are
            // swapped in each triangle to keep the front face, and normals stay -Z.
            b.flipX = true;
            mesh = Built(go);
            Assert.Equal(new[] { 0.5f, -1.5f, 0.5f, -1.5f }, mesh.vertices.Select(v => v.x));
            Assert.Equal(new[] { 0, 2, 1, 2, 3, 1 }, mesh.triangles);
            Assert.All(mesh.normals, n => Assert.Equal(new Vector3(0, 0, -1), n));
        }

        [Fact]
        public void J3_SpriteGridMeshBuilder_GridsByModifierAndOffsetsByVersion()
        {
            var go = new GameObject("Grid");
            var b = Sprite<SpriteGridMeshBuilder>(go);
            var noise = go.AddComponent<NoiseVerticesModifier>();
            // With the modifier disabled the grid is a single quad, listed bottom row first,
            // unlike SpriteMeshBuilder's order.
            noise.XY = 0;
            noise.enableModifier = false;
            var mesh = Built(go);
            Assert.Equal(new Vector3[] { new(-0.5f, -0.25f, 0), new(1.5f, -0.25f, 0), new(-0.5f, 0.75f, 0), new(1.5f, 0.75f, 0) }, mesh.vertices);
            Assert.Equal(new Vector2(0.75f, 0.75f), mesh.uv[3]);

            noise.enableModifier = true;
            mesh = Built(go);
            // 200 x 100 px at 40 px by quad: 5 x 3 vertices, 0.5 units apart.
            Assert.Equal(15, mesh.vertexCount);
            // Vertex 1 is the next one along the bottom row, 0.5 units right of -0.5; vertex 14 is
            // the top-right corner.
            Assert.Equal(new Vector3(0f, -0.25f, 0), mesh.vertices[1]);
            Assert.Equal(new Vector3(1.5f, 0.75f, 0), mesh.vertices[14]);

            // The offset adds directly to the uv: (0.25,0.25) becomes (0.35,0.45). Upgrading
            // records version 2 and the 400 x 200 texture size without changing the result.
            b.uvOffset = new Vector2(0.1f, 0.2f);
            Near(new Vector2(0.35f, 0.45f), Built(go).uv[0]);
            b.UpgradeComponentIfNeeded();
            Assert.Equal((2, new Vector2(400, 200)), (b.version, b.textureSizeV1));
            Near(new Vector2(0.35f, 0.45f), Built(go).uv[0]);
            // Upgraded while the texture was half its size: the offset keeps those pixels.
            b.textureSizeV1 = new Vector2(200, 100);
            // With textureSizeV1 half the texture, the offset is scaled by 200/400 and 100/200 to
            // (0.05,0.1), giving uv (0.3,0.35).
            Near(new Vector2(0.3f, 0.35f), Built(go).uv[0]);
        }

        [Fact]
        public void J4_TextureGridMeshBuilder_CentresAndTilesTheGrid()
        {
            var go = new GameObject("Texture");
            var b = go.AddComponent<TextureGridMeshBuilder>();
            b.textureReference = new Texture2D(64, 64);
            b.resolutionX = 3;
            b.tileX = 2;
            b.tileY = 3;
            var mesh = Built(go);
            // resolutionX 3 with the default Y resolution gives 3 x 2 vertices over a 100-unit
            // square centred on the origin; uv runs from 0 to the tile counts, so the last vertex
            // has (2,3).
            Assert.Equal(6, mesh.vertexCount);
            Assert.Equal(new Vector3(-50, -50, 0), mesh.vertices[0]);
            Assert.Equal(new Vector3(0, 50, 0), mesh.vertices[4]);
            Assert.Equal(new Vector3(50, 50, 0), mesh.vertices[5]);
            Assert.Equal(new Vector2(0, 0), mesh.uv[0]);
            Assert.Equal(new Vector2(2, 3), mesh.uv[5]);
        }

        [Fact]
        public void J5_SmoothPolyMesBuilder_FillsAndFeathersToAlphaZero()
        {
            var go = new GameObject("Poly");
            go.AddComponent<SmoothPolyMesBuilder>();
            var mesh = Built(go);
            var v = mesh.vertices;
            var t = mesh.triangles;
            // 8 vertices and 10 triangles: the first two fill a polygon of area 100, and the other
            // eight form the feathered border. Inner vertices have alpha 1; the matching outer
            // ones, four further on, have alpha 0.
            Assert.Equal(8, v.Length);
            Assert.Equal(30, t.Length);
            float area = 0;
            for (int i = 0; i < 6; i += 3)
                area += Mathf.Abs(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).z) / 2;
            Near(100, area);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(1, mesh.colors[i].a);
                Assert.Equal(0, mesh.colors[i + 4].a);
                // One unit out along the corner's bisector.
                Near(v[i].magnitude + 1, v[i + 4].magnitude);
            }
        }

        [Fact]
        public void J7_TubeMeshBuilder_RingsAroundInnerPoints()
        {
            // Four ring vertices per point at radius 2.
            var go = new GameObject("Tube");
            var b = go.AddComponent<TubeMeshBuilder>();
            b.radius = 2;
            b.subdivision = 4;
            var mesh = Built(go);
            // An open square: a ring at each of its two inner points.
            Assert.Equal(8, mesh.vertexCount);
            var points = b.Polyline2D.points;
            // i / 4 maps vertices 0-3 to points[1] and 4-7 to points[2].
            for (int i = 0; i < 8; i++)
                Near(2, (mesh.vertices[i] - (Vector3)points[1 + i / 4]).magnitude);
        }

        [Fact]
        public void J8_FromMeshBuilder_TintsSourceColours()
        {
            var go = new GameObject("From");
            var b = go.AddComponent<FromMeshBuilder>();
            b.source = Points(new(0, 0, 0), new(1, 0, 0), new(0, 1, 0));
            b.source.triangles = new[] { 0, 2, 1 };
            // Setting MyColor updates the mesh without an explicit Build call. The tint
            // multiplies: grey (0.5,0.5,0.5,1) times (1,0.5,0,0.5) is (0.5,0.25,0,0.5).
            b.MyColor = new Color(1, 0.5f, 0, 0.5f);
            var mesh = go.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(b.source.vertices, mesh.vertices);
            Assert.Equal(new[] { 0, 2, 1 }, mesh.triangles);
            Assert.All(mesh.colors, c => Assert.Equal(new Color(0.5f, 0.25f, 0, 0.5f), c));
            // A source without colours, untinted, gets white on each vertex.
            b.source.colors = new Color[0];
            b.MyColor = Color.white;
            Assert.Equal(new[] { Color.white, Color.white, Color.white }, go.GetComponent<MeshFilter>().sharedMesh.colors);
        }

        [Fact]
        public void J9_GradientModifier_MultipliesAddsSubtractsLinearAndRadial()
        {
            var go = new GameObject("Gradient");
            Grid(go);
            var g = go.AddComponent<GradientModifier>();
            // Reset put the ends halfway to the rendered bounds' corners.
            Assert.Equal((new Vector3(25, 25, 0), new Vector3(-25, -25, 0)), (g.start, g.end));
            g.type = GradientBaseModifier.eGradientType.Linear;
            g.start = new Vector3(-50, 0, 0);
            g.end = new Vector3(50, 0, 0);
            float[] Red(GradientBaseModifier.eModeType mode)
            {
                g.mode = mode;
                var m = Built(go);
                Assert.All(m.colors, c => Assert.Equal(1, c.a));
                // The three vertices sit at the start, the middle and the end of the x axis; their
                // different y values show that only the position along start-end counts.
                return new[] { At(m, -50, 50).r, At(m, 0, -50).r, At(m, 50, 0).r };
            }
            Assert.Equal(new[] { 2f, 1.5f, 1f }, Red(GradientBaseModifier.eModeType.Multiply));
            Assert.Equal(new[] { 3f, 2f, 1f }, Red(GradientBaseModifier.eModeType.Add));
            // The triples for multiply (2, 1.5, 1), add (3, 2, 1) and subtract (0, 0, 1) go from
            // start to end, with alpha left at 1 in each mode.
            Assert.Equal(new[] { 0f, 0f, 1f }, Red(GradientBaseModifier.eModeType.Substract));

            g.type = GradientBaseModifier.eGradientType.Radial;
            g.start = Vector3.zero;
            g.end = new Vector3(100, 0, 0);
            g.mode = GradientBaseModifier.eModeType.Multiply;
            var mesh = Built(go);
            // Half way along the axis; across it, stretched by ellipsoideWidth 3 past the end.
            Assert.Equal(new[] { 2f, 1.5f, 1f }, new[] { At(mesh, 0, 0).r, At(mesh, 50, 0).r, At(mesh, 0, 50).r });
        }

        [Fact]
        public void J10_AlphaModifier_MasksAlphaAlongLine()
        {
            var go = new GameObject("Alpha");
            Grid(go);
            var a = go.AddComponent<AlphaModifier>();
            a.type = GradientBaseModifier.eGradientType.Linear;
            a.start = new Vector3(-50, 0, 0);
            a.end = new Vector3(50, 0, 0);
            var mesh = Built(go);
            // Alpha goes 0, 0.5 and 1 from start to end while red stays 1.
            Assert.Equal(new[] { 0f, 0.5f, 1f }, new[] { At(mesh, -50, 0).a, At(mesh, 0, 50).a, At(mesh, 50, -50).a });
            Assert.Equal(1, At(mesh, -50, 0).r);
            // Contrast spreads alpha around 0.5, which stays put.
            a.contrast = 0.5f;
            mesh = Built(go);
            Assert.Equal(new[] { 0.25f, 0.5f, 0.75f }, new[] { At(mesh, -50, 0).a, At(mesh, 0, 50).a, At(mesh, 50, -50).a });
        }

        [Fact]
        public void J11_DeformerModifier_OffsetsDepthByCurve()
        {
            var go = new GameObject("Deformer");
            Grid(go);
            var d = go.AddComponent<DeformerModifier>();
            d.type = GradientBaseModifier.eGradientType.Linear;
            d.start = new Vector3(-50, 0, 0);
            d.end = new Vector3(50, 0, 0);
            d.curve = AnimationCurve.Linear(0, 0, 1, 1);
            d.Z = 2;
            var mesh = Built(go);
            // z = curve(t) * Z along the top row: t = 0, 0.5 and 1 give 0, 1 and 2.
            Assert.Equal(new[] { 0f, 1f, 2f }, new[] { -50, 0, 50 }.Select(x => mesh.vertices[Index(mesh, x, 50)].z));
        }

        [Fact]
        public void J12_NoiseVerticesModifier_JittersWithinXYRepeatably()
        {
            var go = new GameObject("Noise");
            Grid(go);
            var plain = go.GetComponent<MeshFilter>().sharedMesh.vertices;
            var n = go.AddComponent<NoiseVerticesModifier>();
            n.XY = 5;
            n.seed = 7;
            // The build must leave UnityEngine.Random's global state as it found it, and the same
            // seed must give the same vertices.
            var state = UnityEngine.Random.state;
            var first = Built(go).vertices;
            Assert.Equal(state, UnityEngine.Random.state);
            Assert.Equal(first, Built(go).vertices);
            for (int i = 0; i < plain.Length; i++)
            {
                // Each vertex moves at most 5 in x and y and keeps its z; at least one moves, and
                // seed 8 gives a different result.
                Assert.InRange(first[i].x - plain[i].x, -5, 5);
                Assert.InRange(first[i].y - plain[i].y, -5, 5);
                Assert.Equal(plain[i].z, first[i].z);
            }
            Assert.NotEqual(plain, first);
            n.seed = 8;
            Assert.NotEqual(first, Built(go).vertices);
        }

        [Fact]
        public void J13_TextureToColorVertexModifier_AddsTableColourByCell()
        {
            var go = new GameObject("Table");
            go.AddComponent<FromMeshBuilder>().source = Points(new(0.5f, 0.5f, 0), new(1.5f, 0.2f, 0), new(0.2f, 1.7f, 0), new(2.5f, 0.5f, 0), new(-0.5f, 0.5f, 0));
            var t = go.AddComponent<TextureToColorVertexModifier>();
            // A 2 x 2 table of unit cells read row by row: vertex (0.5,0.5) is cell (0,0), entry
            // 0, adding 0.25 red; (1.5,0.2) is cell (1,0), entry 1, green; (0.2,1.7) is cell
            // (0,1), entry 2 = 1*2+0, blue. Entry 3 is not hit by any vertex.
            t.Texture = new Vector3[] { new(0.25f, 0, 0), new(0, 0.25f, 0), new(0, 0, 0.25f), new(1, 1, 1) };
            t.TextureSize = new Vector2Int(2, 2);
            var c = Built(go).colors;
            Assert.Equal(new Color(0.75f, 0.5f, 0.5f, 1), c[0]);
            Assert.Equal(new Color(0.5f, 0.75f, 0.5f, 1), c[1]);
            Assert.Equal(new Color(0.5f, 0.5f, 0.75f, 1), c[2]);
            // Outside the table: nothing added.
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), c[3]);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), c[4]);
        }

        [Fact]
        public void J1_VisualBuilder_TransformsBuildersAndOrdersThemByDepth()
        {
            var go = new GameObject("Depth");
            var near = go.AddComponent<FromMeshBuilder>();
            var far = go.AddComponent<FromMeshBuilder>();
            foreach (var b in new[] { near, far })
            {
                b.source = Points(new(0, 0, 0), new(1, 0, 0), new(0, 1, 0));
                b.source.triangles = new[] { 0, 2, 1 };
            }
            // near is turned 90 degrees about z, scaled by 2 and moved to (10,0,-1); far is only
            // moved to z = 1.
            near.localTransform.position = new Vector3(10, 0, -1);
            near.localTransform.rotation = Quaternion.Euler(0, 0, 90);
            near.localTransform.scale = new Vector3(2, 2, 2);
            near.localTransform.OnLocalTransformChange();
            far.localTransform.position = new Vector3(0, 0, 1);
            var mesh = Built(go);
            var v = mesh.vertices;
            // far's triangle comes first, then near's. Near's (1,0) turns to (0,1), doubles to
            // (0,2) and moves to (10,2,-1); (0,1) becomes (-2,0), then (8,0,-1). Near's indices
            // are shifted by far's 3 vertices: 0,2,1 becomes 3,5,4.
            Assert.Equal(new Vector3(0, 0, 1), v[0]);
            Near(new Vector3(10, 0, -1), v[3]);
            Near(new Vector3(10, 2, -1), v[4]);
            Near(new Vector3(8, 0, -1), v[5]);
            Assert.Equal(new[] { 0, 2, 1, 3, 5, 4 }, mesh.triangles);

            // Moved between parents, the transform keeps its world rotation.
            var from = new GameObject("From").transform;
            var into = new GameObject("Into").transform;
            from.rotation = Quaternion.Euler(90, 0, 0);
            into.rotation = Quaternion.Euler(0, 90, 0);
            var world = from.rotation * near.localTransform.rotation;
            // The local rotation is re-expressed so that into.rotation times it equals the old
            // world rotation; applying both to (1,2,3) checks this.
            near.localTransform.SetLocalInto(from, into);
            Near(world * new Vector3(1, 2, 3), into.rotation * near.localTransform.rotation * new Vector3(1, 2, 3));
        }

        [Fact]
        public void J1_VisualBuilder_AppliesModifiersInPriorityOrder()
        {
            var go = new GameObject("Order");
            Grid(go);
            var plain = go.GetComponent<MeshFilter>().sharedMesh.vertices;
            go.AddComponent<NoiseVerticesModifier>().XY = 5;
            var a = go.AddComponent<AlphaModifier>();
            a.type = GradientBaseModifier.eGradientType.Linear;
            a.start = new Vector3(-50, 0, 0);
            a.end = new Vector3(50, 0, 0);
            var mesh = Built(go);
            // The alpha mask (20) saw the grid before the noise (90) moved it.
            Assert.NotEqual(plain, mesh.vertices);
            for (int i = 0; i < plain.Length; i++)
                Near((plain[i].x + 50) / 100, mesh.colors[i].a);
        }

        [Fact]
        public void J1_VisualBuilder_SharesOneMaterialCopyPerShaderAndTexture()
        {
            var texture = new Texture2D(4, 4);
            var first = new GameObject("First");
            var material = Grid(first, texture).materialReference;
            var second = new GameObject("Second");
            // The second grid gets a separate copy of the first grid's reference material, yet
            // both renderers end up with the same material, keyed by shader and texture.
            Grid(second, texture).materialReference = new Material(material);
            Built(second);
            var copy = first.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.NotSame(material, copy);
            Assert.Same(copy, second.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Same(texture, copy.mainTexture);
            Assert.Same(material.shader, copy.shader);
            // The texture goes only on the shared copy; the reference material keeps a null
            // mainTexture.
            Assert.Null(material.mainTexture);

            var third = new GameObject("Third");
            var other = new Texture2D(4, 4);
            Grid(third, other);
            var from = third.AddComponent<FromMeshBuilder>();
            from.source = Points(new(0, 0, 0), new(1, 0, 0), new(0, 1, 0));
            from.source.triangles = new[] { 0, 2, 1 };
            // Grid and from-mesh builders on one object give two submeshes. The grid's material is
            // a copy holding the other texture; the from-mesh submesh renders with the first
            // grid's reference material object itself.
            var mesh = Built(third);
            var materials = third.GetComponent<MeshRenderer>().sharedMaterials;
            Assert.Equal(2, mesh.subMeshCount);
            Assert.Same(other, materials[0].mainTexture);
            Assert.NotSame(copy, materials[0]);
            Assert.Same(material, materials[1]);
            // The from-mesh triangle 0,2,1 is shifted by the grid's 3 x 3 = 9 vertices.
            Assert.Equal(new[] { 9, 11, 10 }, mesh.GetTriangles(1));
        }
    }
}
