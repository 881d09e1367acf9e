/*
 * Covers four groups of behaviour: polyline edits and the per-point data kept in step with them,
 * the animator that moves a polyline from point transforms, Populate placing copies of a library
 * object along a line, and CombineMeshBuilder merging child meshes by material. Each test builds
 * its objects from new GameObjects after Host.Reset. The constructor subscribes OnLog to Unity's
 * log so every Error or Exception logged during the test lands in errors, which most tests assert
 * empty at their end. Dispose removes the handler so a finished test's instance no longer hears
 * later logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Visual;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PolylineTests : IDisposable
    {
        /// <summary>
        /// Per test instance, because xUnit creates a new instance of the class for each test; only
        /// OnLog adds to it.
        /// </summary>
        readonly List<string> errors = new List<string>();

        public PolylineTests()
        {
            Host.Reset();
            // Paired with Dispose; without the removal each earlier instance would keep collecting
            // messages from later tests.
            Application.logMessageReceived += OnLog;
        }

        public void Dispose() => Application.logMessageReceived -= OnLog;

        void OnLog(string message, string stackTrace, LogType type)
        {
            // Warnings, Assert-type logs and plain logs are ignored, so only these two types make
            // the Assert.Empty(errors) checks fail.
            if (type == LogType.Error || type == LogType.Exception)
                errors.Add(message);
        }

        /// <summary>
        /// Tolerance check by distance rather than exact equality; Vector2 arguments convert to
        /// Vector3 with z = 0, so 2D points compare the same way.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

        /// <summary>
        /// Adds a per-point data component to the line's GameObject and initialises it with Set,
        /// passing 0 and the label "Size" for FloatPoints or white and the label "Color" for
        /// ColorPoints. Any other T is returned without Set being called.
        /// </summary>
        static T Points<T>(PolyLine2D line) where T : Component, IPolyline2DPointData
        {
            var data = line.gameObject.AddComponent<T>();
            if (data is FloatPoints f) f.Set(line, 0f, "Size", line);
            if (data is ColorPoints c) c.Set(line, Color.white, "Color", line);
            return data;
        }

        [Fact]
        public void J14_PolyLine2D_EditsKeepDataInStepAndSmoothBlurDecimate()
        {
            var line = new GameObject("Line").AddComponent<PolyLine2D>();
            var sizes = Points<FloatPoints>(line);
            var colors = Points<ColorPoints>(line);
            // One entry per point of the new line, so the default line has four points.
            Assert.Equal(4, sizes.pointsData.Count);
            sizes.pointsData = new List<float> { 0, 1, 2, 3 };
            // Trace of points and sizes data [0,1,2,3]: AddPoint appends, giving 5 points with
            // data [0,1,2,3,0]; InsertPoint at 1 gives data [0,0,1,2,3,0]; removing index 0 leaves
            // [0,1,2,3,0]; removing index 2 leaves [0,1,3,0]. The points follow the same indices,
            // so the default points 1 and 3 are (-5,5) and (5,-5), and entries created for new
            // points come out as 0.
            line.AddPoint(new Vector3(0, -5, 0));
            line.InsertPoint(1, new Vector3(-5, 0, 0));
            line.RemovePointLimited(0);
            line.RemovePoints(new List<int> { 2 });
            Assert.Equal(new[] { new Vector2(-5, 0), new Vector2(-5, 5), new Vector2(5, -5), new Vector2(0, -5) }, line.points);
            Assert.Equal(new List<float> { 0, 1, 3, 0 }, sizes.pointsData);
            // The colour data is never assigned directly, yet it still has four entries, so every
            // data component on the line follows the edits, not only the one the test wrote to.
            Assert.Equal(4, colors.pointsData.Count);

            line.Reset();
            // Closed, four samples per segment over four segments gives 16. Open, the three
            // segments give 12 samples plus the end point, 13, with the first and last samples
            // lying exactly on the end control points.
            var closed = line.GetPointsLocalSpace2D(4);
            Assert.Equal(16, closed.Length);
            Near(line.points[1], closed[3]);
            line.closed = false;
            var open = line.GetPointsLocalSpace2D(4);
            Assert.Equal(13, open.Length);
            Near(line.points[0], open[0]);
            Near(line.points[3], open[12]);

            // Index 2 is in the set and keeps (5,5). Point 0 moves to (-5,-5)/3, which equals the
            // mean of point 0 with the points at indices 3 and 1: ((-5-5+5)/3, (-5+5-5)/3).
            line.BlurPosition(1f, new HashSet<int> { 2 });
            Near(new Vector2(-5, -5) / 3f, line.points[0]);
            Near(new Vector2(5, 5), line.points[2]);

            // After Reset, two inserts give six points: (-5,-5), (-5,0), (-5,0.5) and the other
            // three corners, with sizes data 0 to 5. (-5,0.5) lies within 1 of (-5,0) and is
            // deleted. Decimate then drops (-5,0), which sits on the straight left side. The data
            // loses indices 1 and 2 with them.
            line.Reset();
            line.InsertPoint(1, new Vector3(-5, 0, 0));
            line.InsertPoint(2, new Vector3(-5, 0.5f, 0));
            sizes.pointsData = new List<float> { 0, 1, 2, 3, 4, 5 };
            line.DeleteTooClosePoints(1f, new HashSet<int>());
            Assert.Equal(5, line.points.Count);
            Assert.DoesNotContain(new Vector2(-5, 0.5f), line.points);
            line.DecimatePoints(0.5f, new HashSet<int>());
            Assert.Equal(new[] { new Vector2(-5, -5), new Vector2(-5, 5), new Vector2(5, 5), new Vector2(5, -5) }, line.points);
            Assert.Equal(new List<float> { 0, 3, 4, 5 }, sizes.pointsData); // the data drops the same points

            // With only (-5,-5) and (5,-5) left, one segment of four samples plus the end gives
            // five. The middle sample two[2] is the segment's midpoint.
            line.RemovePoints(new List<int> { 1, 2 }); // an open line of two points, smoothed
            var two = line.GetPointsLocalSpace2D(4);
            Assert.Equal(5, two.Length);
            Near(new Vector2(0, -5), two[2]);
        }

        [Fact]
        public void J15_Polyline2DAnimator_MovedPointMovesPolylineAndMesh()
        {
            // A Camera exists in the scene while the frieze is built and framed.
            new GameObject("Camera", typeof(Camera));
            var go = new GameObject("Frieze") { transform = { position = new Vector3(1, 2, 0) } };
            go.AddComponent<FriezeMeshBuilder>();
            // The test expects FriezeMeshBuilder to provide the VisualBuilder component and a
            // PolyLine2D, both fetched with GetComponent.
            go.GetComponent<VisualBuilder>().Build();
            var animator = go.AddComponent<Polyline2DAnimator>();
            var line = go.GetComponent<PolyLine2D>();
            Assert.Equal(4, animator.points.Count);
            // The animator's point 0 is the line's default point (-5,-5) plus the GameObject
            // position (1,2,0), so animator points are held in world space.
            Near(new Vector3(-4, -3, 0), animator.points[0].position);
            Host.Frame();
            var before = go.GetComponent<MeshFilter>().sharedMesh.vertices;

            // Moving point 0 five units left should give line point (-9-1, -3-2) = (-10,-5) after
            // a frame, and the rebuilt mesh should keep its vertex count while its leftmost vertex
            // moves more than four units left.
            animator.points[0].position = new Vector3(-9, -3, 0);
            Host.Frame();
            Near(new Vector2(-10, -5), line.points[0]);
            var after = go.GetComponent<MeshFilter>().sharedMesh.vertices;
            Assert.Equal(before.Length, after.Length);
            Assert.True(after.Min(v => v.x) < before.Min(v => v.x) - 4f);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Builds a default PolyLine2D, the optional edit running before anything reads the line,
        /// then a Rock PopulatedObject parented under a "Library" object whose properties the
        /// optional set can change. The Decor child carrying Populate is created inactive, so
        /// populateReference is assigned before Unity runs the component's Awake and OnEnable at
        /// SetActive(true). Populate is given the library object, not the rock itself.
        /// </summary>
        static (PolyLine2D line, Populate populate, PopulatedObject rock) PopulatedSquare(Action<PopulatedObject.PopulateObjectProperties> set = null, Action<PolyLine2D> edit = null)
        {
            var line = new GameObject("Line").AddComponent<PolyLine2D>();
            edit?.Invoke(line);
            var rock = new GameObject("Rock").AddComponent<PopulatedObject>();
            rock.transform.SetParent(new GameObject("Library").transform);
            set?.Invoke(rock.populateObjectProperties);
            var go = new GameObject("Decor");
            go.transform.SetParent(line.transform);
            go.SetActive(false);
            var populate = go.AddComponent<Populate>();
            populate.populateReference = rock.transform.parent.gameObject;
            go.SetActive(true);
            return (line, populate, rock);
        }

        /// <summary>
        /// Enumerating a Transform yields its direct children, so this is each copy Populate has
        /// parented under its own GameObject.
        /// </summary>
        static Transform[] Copies(Populate populate) => populate.transform.Cast<Transform>().ToArray();

        [Fact]
        public void J16_Populate_PlacesCopiesAlongSidesScaledAndAgainAfterApply()
        {
            var (line, populate, rock) = PopulatedSquare();
            var copies = Copies(populate);
            // Forty copies on the closed default square, ten on each side of length 10; the left
            // side sits at x = -5 and the top at y = 5.
            Assert.Equal(40, copies.Length);
            Assert.Equal(10, copies.Count(c => Mathf.Abs(c.position.x + 5) < 1e-4f));
            Assert.Equal(10, copies.Count(c => Mathf.Abs(c.position.y - 5) < 1e-4f));
            Assert.All(copies, c => Assert.True(Mathf.Abs(c.position.x) > 4.999f || Mathf.Abs(c.position.y) > 4.999f));
            // Each scale component squared equals 1, so every component is +1 or -1: unit size,
            // with flips allowed.
            Assert.All(copies, c => Near(Vector3.one, Vector3.Scale(c.localScale, c.localScale)));
            Assert.NotNull(copies[0].GetComponent<PopulatedObject>());

            // The "Populate Size" data is found by label among the line's FloatPoints. After
            // rock.Apply the copies are rebuilt, still forty, now with absolute x scale 2.
            line.GetComponents<FloatPoints>().First(f => f.label == "Populate Size").pointsData = new List<float> { 2, 2, 2, 2 };
            rock.Apply();
            copies = Copies(populate);
            Assert.Equal(40, copies.Length);
            Assert.All(copies, c => Assert.Equal(2f, Mathf.Abs(c.localScale.x), 4));

            // Probability 0 leaves no copies after Apply.
            rock.populateObjectProperties.probability = 0;
            rock.Apply();
            Assert.Empty(Copies(populate));

            // A disabled Populate no longer follows its reference.
            populate.enabled = false;
            rock.populateObjectProperties.probability = 1;
            rock.Apply();
            Assert.Empty(Copies(populate));
            Assert.Empty(errors);
        }

        [Fact]
        public void J16_Populate_OpenLineOrientsOffsetsAndCountsByStartDensity()
        {
            // Open square with orientation fully blended, a local offset of (0,1,0) and no random
            // flips. Density at point 1 becomes 2, and hugeChange is called after that direct data
            // write so the copies are rebuilt from it.
            var (line, populate, rock) = PopulatedSquare(p => { p.blendFriezeOrientation = 1; p.localPos = new Vector3(0, 1, 0); p.randomFlipX = false; },
                l => l.closed = false);
            line.GetComponents<FloatPoints>().First(f => f.label == "Populate Density").pointsData[1] = 2;
            line.hugeChange();
            var copies = Copies(populate);
            Assert.Equal(40, copies.Length);
            // Worked offsets: on the left side copies are turned 90 degrees, so local (0,1)
            // becomes (-1,0) and x = -5-1 = -6. On the top, unrotated, y = 5+1 = 6. On the right,
            // at 270 degrees, (0,1) becomes (1,0) and x = 6. The top side, which starts at point 1
            // with density 2, gets 20 copies instead of 10, and the open line has no fourth side.
            Assert.Equal(10, copies.Count(c => Mathf.Abs(c.position.x + 6) < 1e-4f && Mathf.Abs(c.eulerAngles.z - 90) < 1e-3f));
            Assert.Equal(20, copies.Count(c => Mathf.Abs(c.position.y - 6) < 1e-4f && Mathf.Abs(c.eulerAngles.z) < 1e-3f));
            Assert.Equal(10, copies.Count(c => Mathf.Abs(c.position.x - 6) < 1e-4f && Mathf.Abs(c.eulerAngles.z - 270) < 1e-3f));

            // Straight copies keep zero rotation, so the (0,1) offset only changes y and the
            // left-side copies stay at x = -5.
            rock.populateObjectProperties.straight = true;
            rock.Apply();
            copies = Copies(populate);
            Assert.Equal(10, copies.Count(c => Mathf.Abs(c.position.x + 5) < 1e-4f));
            Assert.All(copies, c => Assert.True(Mathf.Abs(c.eulerAngles.z) < 1e-3f));

            // The property is set on an inactive object, then activated; the value 0.5 must
            // survive the activation, and destroying the object right away must log no error.
            var loaded = new GameObject("Loaded");
            loaded.SetActive(false);
            var properties = loaded.AddComponent<PopulatedObject>().populateObjectProperties;
            properties.probability = 0.5f; // as a scene sets it before Awake
            loaded.SetActive(true);
            Assert.Equal(0.5f, loaded.GetComponent<PopulatedObject>().populateObjectProperties.probability);
            UnityEngine.Object.DestroyImmediate(loaded); // with no subscriber
            Assert.Empty(errors);
        }

        /// <summary>
        /// Unit quad centred on the origin with two triangles and no vertex colours.
        /// </summary>
        static Mesh Quad() => new Mesh
        {
            vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };

        /// <summary>
        /// worldPositionStays is false, so the quad is placed at position in its parent's local
        /// space.
        /// </summary>
        static GameObject Child(Transform parent, Vector3 position, params Material[] materials)
        {
            var go = new GameObject("Quad");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.AddComponent<MeshFilter>().sharedMesh = Quad();
            go.AddComponent<MeshRenderer>().sharedMaterials = materials;
            return go;
        }

        static Material Mat(string name) => new Material(Shader.Find("Sprites/Default")) { name = name };

        [Fact]
        public void J40_CombineMeshBuilder_CombinesSharedMaterialAndRestores()
        {
            // The group sits at x = 10, but the combined vertices below are compared in the
            // group's local space, so that offset does not show up in them.
            var group = new GameObject("Group") { transform = { position = new Vector3(10, 0, 0) } };
            var stone = Mat("Stone");
            var a = Child(group.transform, new Vector3(1, 0, 0), stone);
            var b = Child(group.transform, new Vector3(-1, 2, 0), stone);
            group.AddComponent<CombineMeshBuilder>();

            // SendMessage calls the component method named TestCombineMesh by name; the first call
            // combines, the second (below) undoes it.
            group.SendMessage("TestCombineMesh");
            var combined = group.transform.Find("Combined_Stone");
            Assert.Equal(3, group.transform.childCount);
            Assert.Same(stone, combined.GetComponent<MeshRenderer>().sharedMaterial);
            var mesh = combined.GetComponent<MeshFilter>().sharedMesh;
            // Two quads give 8 vertices and 12 indices. Vertex 0 is child a's (-0.5,-0.5) plus its
            // local (1,0); vertex 4 is child b's (-0.5,-0.5) plus (-1,2). Child b's triangle 0,1,2
            // is shifted by a's 4 vertices to 4,5,6.
            Assert.Equal(8, mesh.vertexCount);
            Assert.Equal(12, mesh.triangles.Length);
            Near(new Vector3(0.5f, -0.5f, 0), mesh.vertices[0]);
            Near(new Vector3(-1.5f, 1.5f, 0), mesh.vertices[4]);
            Assert.Equal(new[] { 4, 5, 6 }, mesh.triangles.Skip(6).Take(3));
            Assert.Equal(Color.white, mesh.colors[7]); // as the originals without colours show
            // The originals stay as children, now inactive, beside Combined_Stone, which is why
            // the child count is 3.
            Assert.False(a.activeSelf || b.activeSelf);

            group.SendMessage("TestCombineMesh");
            Assert.True(a.activeSelf && b.activeSelf);
            Assert.Null(group.transform.Find("Combined_Stone"));
            var builder = group.GetComponent<CombineMeshBuilder>();
            builder.BuildCombine();
            // BuildCombine on an already combined group leaves Combined_Stone in place.
            builder.BuildCombine(); // already combined: kept
            Assert.NotNull(group.transform.Find("Combined_Stone"));
            Assert.Empty(errors);
        }

        [Fact]
        public void J40_CombineMeshBuilder_FinalizeSplitsByMaterialAndDestroysOriginals()
        {
            var group = new GameObject("Group");
            var stone = Mat("Stone");
            var moss = Mat("Moss");
            var mesh = Quad();
            // Child a has two submeshes, one triangle each, drawn with stone and moss; child b has
            // only moss.
            mesh.subMeshCount = 2;
            mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
            mesh.SetTriangles(new[] { 0, 2, 3 }, 1);
            var a = Child(group.transform, Vector3.zero, stone, moss);
            a.GetComponent<MeshFilter>().sharedMesh = mesh;
            var b = Child(group.transform, Vector3.one, moss);
            group.AddComponent<CombineMeshBuilder>().FinalizeCombine();

            // FinalizeCombine removes its own component and destroys both originals, which then
            // compare equal to null. Stone keeps a's single triangle (3 indices); Moss gets a's
            // second triangle plus b's two (9 indices).
            Assert.Null(group.GetComponent<CombineMeshBuilder>());
            Assert.True(a == null && b == null);
            Assert.Equal(new[] { "Combined_Stone", "Combined_Moss" }, group.transform.Cast<Transform>().Select(t => t.name));
            Assert.Equal(3, group.transform.Find("Combined_Stone").GetComponent<MeshFilter>().sharedMesh.triangles.Length);
            Assert.Equal(9, group.transform.Find("Combined_Moss").GetComponent<MeshFilter>().sharedMesh.triangles.Length);
            Assert.Empty(errors);
        }

        [Fact]
        public void J40_CombineMeshBuilder_CombinesMoreThan65535Vertices()
        {
            var group = new GameObject("Group");
            var stone = Mat("Stone");
            // Two 40000-vertex meshes add up to 80000 vertices. Index 79999 is past the 16-bit
            // range, so the expected triangles only appear if the combined mesh keeps 32-bit
            // indices and offsets the second mesh by 40000.
            for (var i = 0; i < 2; i++)
                Child(group.transform, Vector3.zero, stone).GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[40000], triangles = new[] { 0, 1, 39999 } };
            group.AddComponent<CombineMeshBuilder>().FinalizeCombine();
            Assert.Equal(new[] { 0, 1, 39999, 40000, 40001, 79999 }, group.transform.Find("Combined_Stone").GetComponent<MeshFilter>().sharedMesh.triangles);
            Assert.Empty(errors);
        }
    }
}
