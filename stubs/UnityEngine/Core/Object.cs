// Part of the plain Unity stand-in (stubs/UnityEngine): UnityEngine.Object with Unity's "fake null"
// (a destroyed object compares == null), Destroy at the end of the frame, DestroyImmediate at once,
// Instantiate and the FindObjectOfType lookups over the stand-in's world.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, NotEditable = 8,
		DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int lastId;
		int instanceId = ++lastId;
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value ?? ""; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => instanceId;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

		public static void Destroy(Object obj, float t = 0)
		{
			if (IsNull(obj))
				return;
			if (!Application.isPlaying)
			{
				Debug.LogError("Destroy may not be called from edit mode! Use DestroyImmediate instead.");
				return;
			}
			World.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (!IsNull(obj))
				obj.DestroyNow();
		}

		internal virtual void DestroyNow() => destroyed = true;

		/// <summary>A copy of a plain asset (mesh, material...): the same field values, a new identity.</summary>
		internal virtual Object Copy()
		{
			var copy = (Object)MemberwiseClone();
			copy.instanceId = ++lastId;
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
		{
			var copy = Instantiate(original);
			var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
			t?.SetParent(parent, instantiateInWorldSpace);
			return copy;
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
		{
			var copy = Instantiate(original);
			var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
			if (t != null)
			{
				t.SetParent(parent, false);
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static Object Instantiate(Object original)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go)
				return go.Clone();
			if (original is Component c)
			{
				var goCopy = c.gameObject.Clone();
				return goCopy.GetComponents<Component>()[Array.IndexOf(c.gameObject.GetComponents<Component>(), c)];
			}
			var plain = original.Copy();
			plain.name = original.name + "(Clone)";
			return plain;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in World.gameObjects.ToArray())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				found.AddRange(go.components.Where(type.IsInstanceOfType));
			}
			found.AddRange(World.assets.Where(a => !a.destroyed && type.IsInstanceOfType(a)));
			return found.ToArray();
		}
	}
}
