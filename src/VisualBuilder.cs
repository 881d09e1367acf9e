/*
 * Turns the enabled MeshBuilder components on a GameObject into one Unity mesh. Build first makes
 * sure a MeshRenderer and a MeshFilter exist on MyGameGO. BuildToMemory then has each builder
 * produce its mesh, applies that builder's local transform, and groups builders by material. It
 * concatenates them into a CustomMesh with one submesh per material and passes the result through
 * every IMeshModifer in ascending Priority. ApplyMesh turns the result into a Mesh, lets an
 * optional FluidVelocityModifier adjust it, and swaps it into the filter, destroying the previous
 * mesh. The builder list, the merged CustomMesh and a static material cache all persist between
 * builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Sirenix.OdinInspector;
using UnityEngine;

using static Magic.Visual.MeshBuilder;

namespace Magic.Visual
{
	[ExecuteInEditMode, DisallowMultipleComponent]
	public class VisualBuilder : MonoBehaviour, IBuild, ISubComponentVisibility
	{
		public bool isSinglePolyline2D;

		public bool editable = true;
		public bool autoOverridePrefab = true;

		[HideInInspector]
		public MeshFilter myMeshFilter;

		[HideInInspector]
		public MeshRenderer myMeshRenderer;

		/// <summary>
		/// Serialized cache behind MyGameGO.
		/// </summary>
		[HideInInspector, SerializeField]
		private GameObject _myGameGO;
		/// <summary>
		/// Shared by every VisualBuilder: textured copies of materials keyed by shader and texture,
		/// so builders using the same pair reuse one material.
		/// </summary>
		private static Dictionary<Tuple<Shader, Texture>, Material> materialLib;
		#region Void Region
		private MeshBuilder[] meshBuilders;
		private CustomMesh customMesh;
		private MeshBuilder editableMeshbuilder;
		#endregion

		/// <summary>
		/// Cached array of enabled MeshBuilder components, refilled only when the cache is null or
		/// empty. Builders added or enabled later therefore appear only after the cache is cleared
		/// or set. The methods below read this property before indexing the meshBuilders field, and
		/// that read is what fills the field.
		/// </summary>
		public MeshBuilder[] MeshBuilders
		{
			get
			{
				if (meshBuilders == null || meshBuilders.Length == 0)
				{
					if (gameObject == null)
					{
						UnityEngine.Debug.LogWarning("gameObject == null " + this.gameObject.transform.parent.name);
						return null;
					}
					MeshBuilder[] builders = GetComponents<MeshBuilder>();
					List<MeshBuilder> list = new List<MeshBuilder>();
					for (int i = 0; i < builders.Length; i++)
					{
						if (builders[i].isEnable)
						{
							list.Add(builders[i]);
						}
					}
					meshBuilders = list.ToArray();
				}
				return meshBuilders;
			}

			set
			{
				meshBuilders = value;
			}
		}

		public class CustomMesh
		{
			public Vector2[] uv;
			public Vector3[] vertices;
			public Color[] colors;
			public Vector3[] normals;
			/// <summary>
			/// One index array per submesh; index s pairs with the material in sharedMaterials[s].
			/// </summary>
			public int[][] triangles;
		}

		/// <summary>
		/// Resolves to the parent GameObject when there is one, otherwise to this object. The
		/// renderer and filter live on it.
		/// </summary>
		public GameObject MyGameGO
		{
			get
			{
				if (_myGameGO == null)
				{
					_myGameGO = transform.parent != null ? transform.parent.gameObject : gameObject;
				}

				return _myGameGO;
			}
		}

		public MeshBuilder ActiveMeshbuilder
		{
			get
			{
				// Defaults to the first MeshBuilder component when none has been set.
				if (editableMeshbuilder == null)
				{
					editableMeshbuilder = GetComponent<MeshBuilder>();
				}
				return editableMeshbuilder;
			}
			set
			{
				editableMeshbuilder = value;
			}
		}

		/// <summary>
		/// Hides or shows every MeshBuilder and Modifier on this object in the Inspector.
		/// </summary>
		public void SubComponentsVisibility(bool isVisible)
		{
			HideFlags flags = isVisible ? HideFlags.None : HideFlags.HideInInspector;
			foreach (MeshBuilder meshBuilder in GetComponents<MeshBuilder>())
			{
				meshBuilder.hideFlags = flags;
			}
			foreach (Modifier modifier in GetComponents<Modifier>())
			{
				modifier.hideFlags = flags;
			}
		}

		/// <summary>
		/// Components must be referenced first, because BuildToMemory may call RemoveVisual on the
		/// filter and renderer. The mesh is applied only when BuildToMemory leaves a merged mesh
		/// behind.
		/// </summary>
		public void Build(bool dirtyPrefab = false, bool forceBuild = false)
		{
			ReferenceComponents();
			BuildToMemory();
			if (customMesh != null)
			{
				ApplyMesh(dirtyPrefab);
			}
		}

		public void BuildAfterPrefabEdition(bool forced)
		{
			Build(false, forced);
		}

		private void BuildToMemory()
		{
			// Only on the first build, a destroyed builder in the cache clears the visual and
			// stops the build.
			if (customMesh == null)
			{
				for (int i = 0; i < MeshBuilders.Length; i++)
				{
					if (meshBuilders[i] == null)
					{
						RemoveVisual();
						return;
					}
				}
			}

			OrderMeshBuildersWithDepth();

			// Builds in reverse array order, and each builder's mesh is transformed in place right
			// after it is produced.
			for (int i = MeshBuilders.Length - 1; i >= 0; i--)
			{
				meshBuilders[i].mesh = meshBuilders[i].BuildMesh();
				ApplyLocalTransform(meshBuilders[i]);
			}

			// Must run before merging, because it assigns each builder mesh the trianglesId that
			// MergeSubMeshes uses as its submesh index.
			Dictionary<Material, List<MeshbuilderMesh>> materialToSubMeshes = SetSharedMaterials();

			customMesh = MergeSubMeshes(materialToSubMeshes);

			if (customMesh == null)
			{
				RemoveVisual();
				return;
			}

			ApplyMeshModifiers(ref customMesh);
		}

		/// <summary>
		/// Concatenates builder vertices, uvs and colors, offsetting each triangle index by the
		/// number of vertices already placed. Example: if the first builder has 4 vertices, the
		/// second builder's index 0 becomes 4. Builders that share a material land in the same
		/// submesh. Each builder's uv and colors arrays must be at least as long as its vertices.
		/// </summary>
		private CustomMesh MergeSubMeshes(ICollection materialToSubMeshes)
		{
			int vertexCount = 0;
			for (int b = 0; b < MeshBuilders.Length; b++)
			{
				if (meshBuilders[b].mesh != null)
				{
					vertexCount += meshBuilders[b].mesh.vertices.Length;
				}
			}

			Vector3[] fullVertices = new Vector3[vertexCount];
			Vector2[] fullUvs = new Vector2[vertexCount];
			Color[] fullColors = new Color[vertexCount];
			// One list per distinct material, since the argument's Count is the number of
			// dictionary entries.
			List<int>[] submesh = new List<int>[materialToSubMeshes.Count];

			for (int i = 0; i < submesh.Length; i++)
			{
				submesh[i] = new List<int>();
			}

			int p = 0;

			for (int b = 0; b < MeshBuilders.Length; b++)
			{
				if (meshBuilders[b].mesh != null)
				{
					for (int v = 0; v < meshBuilders[b].mesh.vertices.Length; v++)
					{
						int fullIndex = v + p;

						MeshbuilderMesh meshGroup = meshBuilders[b].mesh;
						fullVertices[fullIndex] = meshGroup.vertices[v];
						fullUvs[fullIndex] = meshGroup.uv[v];
						fullColors[fullIndex] = meshGroup.colors[v];
					}

					for (int t = 0; t < meshBuilders[b].mesh.triangles.Length; t++)
					{
						submesh[meshBuilders[b].mesh.trianglesId].Add(meshBuilders[b].mesh.triangles[t] + p);
					}

					p += meshBuilders[b].mesh.vertices.Length;
				}
			}

			CustomMesh currentMesh = new CustomMesh()
			{
				vertices = fullVertices,
				uv = fullUvs,
				colors = fullColors,
				triangles = new int[submesh.Length][]
			};

			for (int s = 0; s < submesh.Length; s++)
			{
				currentMesh.triangles[s] = submesh[s].ToArray();
			}

			return currentMesh;
		}

		private void ApplyMeshModifiers(ref CustomMesh currentMesh)
		{
			// OrderBy is stable, so modifiers with equal Priority keep their component order.
			IOrderedEnumerable<IMeshModifer> modifiers = GetComponents<IMeshModifer>().OrderBy(t => t.Priority);

			foreach (IMeshModifer modifier in modifiers)
			{
				modifier.ApplyModification(ref currentMesh);
			}
		}

		private void ApplyMesh(bool dirtyPrefab)
		{
			// A new Mesh is made on every build; SetMeshFilter destroys the one it replaces.
			Mesh mesh = BuildSharedMeshWith(customMesh, false);
			Fluid.FluidVelocityModifier velocityModifier = MyGameGO.GetComponent<Fluid.FluidVelocityModifier>();
			if (velocityModifier)
			{
				velocityModifier.ApplyModification(ref mesh);
			}
			SetMeshFilter(mesh);
		}

		/// <summary>
		/// Groups builder meshes by resolved material and numbers the groups. The numbers and the
		/// sharedMaterials array come from enumerating the same unchanged dictionary, so submesh n
		/// and material n stay paired.
		/// </summary>
		private Dictionary<Material, List<MeshbuilderMesh>> SetSharedMaterials()
		{
			Dictionary<Material, List<MeshbuilderMesh>> materialToSubMeshes = new Dictionary<Material, List<MeshbuilderMesh>>();

			for (int i = 0; i < MeshBuilders.Length; i++)
			{
				if (meshBuilders[i].mesh != null)
				{
					Material newMaterial = SetMaterialMainTex(meshBuilders[i].materialReference, meshBuilders[i].textureReference);

					if (newMaterial == null)
					{
						UnityEngine.Debug.Log("NULL");
					}

					if (!materialToSubMeshes.ContainsKey(newMaterial))
					{
						materialToSubMeshes.Add(newMaterial, new List<MeshbuilderMesh>());
					}

					materialToSubMeshes[newMaterial].Add(meshBuilders[i].mesh);
				}
			}

			int currentMaterialId = 0;

			foreach (KeyValuePair<Material, List<MeshbuilderMesh>> subMesh in materialToSubMeshes)
			{
				foreach (MeshbuilderMesh desSubMeshes in subMesh.Value)
				{
					desSubMeshes.trianglesId = currentMaterialId;
				}
				currentMaterialId++;
			}

			myMeshRenderer.sharedMaterials = materialToSubMeshes.Keys.ToArray();
			return materialToSubMeshes;
		}

		/// <summary>
		/// When any builder has its local transform enabled, the whole cached array is reordered by
		/// descending local z, so the farthest builder comes first. Otherwise component order is
		/// kept.
		/// </summary>
		private void OrderMeshBuildersWithDepth()
		{
			if (MeshBuilders == null || meshBuilders.Length <= 1)
			{
				return;
			}

			// Sort by depth as soon as one local transform is enabled
			for (int i = 0; i < meshBuilders.Length; i++)
			{
				if (meshBuilders[i].localTransform.isEnable)
				{
					List<MeshBuilder> orderedMeshBuilders = new List<MeshBuilder>(meshBuilders);

					meshBuilders = orderedMeshBuilders.OrderByDescending(m => m.localTransform.position.z).ToArray();
					return;
				}
			}
		}

		#region Sub Meshbuilders
		/// <summary>
		/// Applies scale, then rotation, then position, in place. Example: scale (2,2,1), vertex
		/// (1,0,0) and a 90-degree z rotation give (0,2,0) before the position is added.
		/// </summary>
		private static void ApplyLocalTransform(MeshBuilder meshBuilder)
		{
			if (meshBuilder.localTransform == null || meshBuilder.mesh == null)
			{
				return;
			}

			MeshbuilderMesh newMesh = meshBuilder.mesh;
			for (int x = 0; x < newMesh.vertices.Length; x++)
			{
				newMesh.vertices[x].x = (meshBuilder.localTransform.scale.x * newMesh.vertices[x].x);
				newMesh.vertices[x].y = (meshBuilder.localTransform.scale.y * newMesh.vertices[x].y);
				newMesh.vertices[x].z = (meshBuilder.localTransform.scale.z * newMesh.vertices[x].z);
				newMesh.vertices[x] = meshBuilder.localTransform.rotation * newMesh.vertices[x] + meshBuilder.localTransform.position;
			}
		}
		#endregion

		#region Mesh
		/// <summary>
		/// subMeshCount is set before SetIndices so that every submesh index is valid. Vertices are
		/// assigned before the indices so that the indices point at existing vertices. Normals are
		/// then recalculated from the triangles, and the mesh is named after its instance ID.
		/// </summary>
		private static Mesh BuildSharedMeshWith(CustomMesh customMesh, bool normals = false)
		{
			Mesh newMesh = new Mesh()
			{
				vertices = customMesh.vertices,
				uv = customMesh.uv ?? null,
				colors = customMesh.colors ?? null,
				normals = customMesh.normals != null && customMesh.normals.Length == customMesh.vertices.Length ? customMesh.normals : null,
				subMeshCount = customMesh.triangles.Length
			};

			for (int x = 0; x < customMesh.triangles.Length; x++)
			{
				newMesh.SetIndices(customMesh.triangles[x], MeshTopology.Triangles, x, true);
			}

			newMesh.RecalculateNormals();
			newMesh.RecalculateBounds();

			newMesh.name = newMesh.GetInstanceID().ToString();

			return newMesh;
		}
		#endregion Mesh

		#region GO
		private void SetMeshFilter(Mesh sharedMesh)
		{
			// The current shared mesh is destroyed even if it is an asset, so each rebuild leaves
			// only the new mesh.
			if (myMeshFilter.sharedMesh != null)
			{
				DestroyImmediate(myMeshFilter.sharedMesh, true);
			}

			myMeshFilter.sharedMesh = sharedMesh;
		}

		/// <summary>
		/// Clears both the mesh and the material so that nothing is drawn.
		/// </summary>
		private void RemoveVisual()
		{
			if (myMeshFilter.sharedMesh != null)
			{
				DestroyImmediate(myMeshFilter.sharedMesh, true);
			}

			myMeshFilter.sharedMesh = null;
			myMeshRenderer.sharedMaterial = null;
		}
		#endregion

		#region Attach components
		/// <summary>
		/// Adds the renderer and filter to MyGameGO when they are missing; fields that are already
		/// set are kept.
		/// </summary>
		private void ReferenceComponents()
		{
			if (!myMeshRenderer)
			{
				myMeshRenderer = MyGameGO.GetAddComponent<MeshRenderer>();
			}

			if (!myMeshFilter)
			{
				myMeshFilter = MyGameGO.GetAddComponent<MeshFilter>();
			}
		}
		#endregion

		#region Material
		/// <summary>
		/// A null material falls back to the settings default, and without a texture the material
		/// is returned as is and shared. Otherwise a copy with the texture as its main texture is
		/// cached per shader and texture pair. Two different materials with the same shader and
		/// texture therefore share whichever copy was made first.
		/// </summary>
		private static Material SetMaterialMainTex(Material material, Texture mainTex)
		{
			if (material == null)
			{
				material = VisualBuilderSetting.Instance.defaultMaterial;
			}

			if (mainTex == null)
			{
				return material;
			}

			if (materialLib == null)
			{
				materialLib = new Dictionary<Tuple<Shader, Texture>, Material>();
			}

			// Remove destroyed items
			materialLib = materialLib.Where(f => f.Value != null).ToDictionary(x => x.Key, x => x.Value);

			Tuple<Shader, Texture> materialKey = new Tuple<Shader, Texture>(material.shader, mainTex);
			materialLib.TryGetValue(materialKey, out Material finalMaterial);

			if (finalMaterial == null)
			{
				finalMaterial = new Material(material);
				finalMaterial.mainTexture = mainTex;
				materialLib.Add(materialKey, finalMaterial);
			}

			return finalMaterial;
		}
		#endregion
	}
}
