// Part of the plain Unity stand-in (stubs/UnityEngine): GameObject with its components, activation
// (Awake/OnEnable when it becomes active in the hierarchy), tags and layers, SendMessage, and
// AddComponent as Unity does it (RequireComponent first, serialized defaults, Reset in edit mode).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		string objectTag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			World.gameObjects.Add(this);
			AddComponentInternal(typeof(Transform));
			foreach (var type in components)
				AddComponent(type);
		}

		public Transform transform => (Transform)components[0];
		public int layer { get; set; }
		public string tag { get => objectTag; set => objectTag = value; }
		public bool CompareTag(string tag) => objectTag == tag;
		public bool activeSelf => active;
		public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			var subtree = transform.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
			var before = subtree.Select(g => g.activeInHierarchy).ToList();
			active = value;
			for (int i = 0; i < subtree.Count; i++)
			{
				var go = subtree[i];
				if (before[i] == go.activeInHierarchy)
					continue;
				foreach (var c in go.components.ToArray())
				{
					if (value)
						c.Activate();
					else
						c.Deactivate();
				}
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (type.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0 && GetComponent(type) != null)
			{
				Debug.LogWarning("The component " + type.Name + " can't be added because " + name + " already contains the same component.");
				return null;
			}
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
					if (required != null && GetComponent(required) == null)
						AddComponent(required);

			var component = AddComponentInternal(type);
			if (component is Transform)
				return component;
			component.Activate();
			if (!Application.isPlaying && !component.destroyed)
				Messages.Send(component, "Reset");
			return component;
		}

		Component AddComponentInternal(Type type)
		{
			if (type == typeof(RectTransform) && components.Count > 0 && !(components[0] is RectTransform))
				return ((Transform)components[0]).ReplaceWithRect();
			var component = (Component)Activator.CreateInstance(type, true);
			component.owner = this;
			SetSerializedDefaults(component);
			components.Add(component);
			return component;
		}

		/// <summary>Unity's serializer gives null serialized fields of serializable class types,
		/// AnimationCurve and Gradient a fresh instance.</summary>
		internal static void SetSerializedDefaults(object target)
		{
			for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(field) || field.GetValue(target) != null)
						continue;
					var ft = field.FieldType;
					bool serializableClass = ft.IsClass && !ft.IsAbstract && !ft.IsArray && !ft.IsGenericType && ft != typeof(string)
						&& !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
						&& ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null;
					if (serializableClass || ft == typeof(AnimationCurve) || ft == typeof(Gradient))
						field.SetValue(target, Activator.CreateInstance(ft));
				}
			}
		}

		internal static bool IsSerialized(FieldInfo field) =>
			!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsStatic &&
			(field.IsPublic || field.IsDefined(typeof(SerializeField), true));

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

		public void SendMessage(string methodName)
		{
			bool received = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
					received |= Messages.Send(mb, methodName);
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			World.gameObjects.Where(g => g.activeInHierarchy && g.objectTag == tag).ToArray();

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			// As in Unity, the whole hierarchy gets OnDisable (top down) before any of it is destroyed.
			foreach (var c in GetComponentsInChildren<Component>(true))
				c.Deactivate();
			foreach (var child in transform.Children.ToArray())
				child.gameObject.DestroyNow();
			foreach (var c in components.Skip(1).Reverse().ToArray())
				c.DestroyNow();
			transform.SetParentInternal(null);
			transform.destroyed = destroyed = true;
			World.gameObjects.Remove(this);
		}

		/// <summary>Instantiate: copies this GameObject with its components (field values copied,
		/// references inside the copied hierarchy pointed at the copies) and children.</summary>
		internal GameObject Clone()
		{
			var map = new Dictionary<Object, Object>();
			var copy = CloneShell(map, null);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component src)
					CopyFields(src, (Component)pair.Value, map);
			copy.transform.SetParentInternal(transform.parent);
			foreach (var pair in map)
				if (pair.Value is GameObject g && g.activeInHierarchy)
					foreach (var c in g.components.ToArray())
						c.Activate();
			return copy;
		}

		GameObject CloneShell(Dictionary<Object, Object> map, Transform parent)
		{
			var copy = new GameObject(name + (parent == null ? "(Clone)" : "")) { layer = layer, tag = tag, hideFlags = hideFlags, active = active };
			map[this] = copy;
			if (transform is RectTransform)
				copy.AddComponentInternal(typeof(RectTransform));
			map[transform] = copy.transform;
			copy.transform.SetParentInternal(parent);
			foreach (var c in components.Skip(1))
			{
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.owner = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in transform.Children)
				child.gameObject.CloneShell(map, copy.transform);
			return copy;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Transform st)
			{
				((Transform)dst).CopyLocal(st);
				return;
			}
			for (var t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// The stand-in's own components copy all their state; the project's, their serialized fields.
					bool standIn = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
					if (!standIn && !IsSerialized(f) || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					f.SetValue(dst, DeepCopy(f.GetValue(src), map));
				}
			}
			dst.enabledFlag = src.enabledFlag;
		}

		static object DeepCopy(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
				return map.TryGetValue(o, out var mapped) ? mapped : o;
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value is Delegate)
				return value;
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(DeepCopy(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(DeepCopy(item, map));
				return copy;
			}
			if (!value.GetType().IsDefined(typeof(SerializableAttribute), false) && !(value is AnimationCurve) && !(value is Gradient))
				return value;
			var clone = Activator.CreateInstance(value.GetType(), true);
			foreach (var f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				f.SetValue(clone, DeepCopy(f.GetValue(value), map));
			return clone;
		}
	}
}
