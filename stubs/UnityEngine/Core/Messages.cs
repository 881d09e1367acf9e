// Part of the plain Unity stand-in (stubs/UnityEngine): how Unity finds and sends its messages (by
// name, on the most derived type that declares them, public or not), and the stand-in's world:
// the GameObjects and assets that exist, pending destroys and running coroutines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

		internal static bool RunsInEditMode(Type type) =>
			type.IsDefined(typeof(ExecuteInEditMode), true) || type.IsDefined(typeof(ExecuteAlways), true);

		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (cache.TryGetValue(key, out var found))
				return found;
			for (var t = type; t != null && found == null && t != typeof(Object); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
			return cache[key] = found;
		}

		internal static bool Declares(Object target, string name, int argCount = 0) => Find(target.GetType(), name, argCount) != null;

		/// <summary>Sends a message to the method of that name taking these arguments, if declared.</summary>
		internal static bool Send(Object target, string name, object[] args = null)
		{
			var method = Find(target.GetType(), name, args?.Length ?? 0);
			if (method == null)
				return false;
			try
			{
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}
	}

	internal static class World
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Object> assets = new List<Object>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal static IEnumerable<Component> LiveComponents() =>
			gameObjects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToArray());
	}
}
