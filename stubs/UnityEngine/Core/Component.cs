// Part of the plain Unity stand-in (stubs/UnityEngine): Component, Behaviour, MonoBehaviour (with
// coroutines) and ScriptableObject, and the lifecycle messages Unity sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;
		internal bool enabledFlag = true;
		internal bool awoken, live, started;

		public GameObject gameObject => owner;
		public Transform transform => owner.transform;
		public override string name { get => owner.name; set => owner.name = value; }
		public bool CompareTag(string tag) => owner.CompareTag(tag);

		public T GetComponent<T>() => owner.GetComponent<T>();
		public T[] GetComponents<T>() => owner.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName) => owner.SendMessage(methodName);

		/// <summary>Messages go to MonoBehaviours; in edit mode only to [ExecuteInEditMode] ones.</summary>
		internal bool Receives => this is MonoBehaviour && (Application.isPlaying || Messages.RunsInEditMode(GetType()));

		internal void Activate()
		{
			if (destroyed || !owner.activeInHierarchy || !Receives)
				return;
			if (!awoken)
			{
				awoken = true;
				Messages.Send(this, "Awake");
			}
			if (!live && enabledFlag && !destroyed && owner.activeInHierarchy)
			{
				live = true;
				Messages.Send(this, "OnEnable");
			}
		}

		internal void Deactivate()
		{
			if (live)
			{
				live = false;
				Messages.Send(this, "OnDisable");
			}
			// Coroutines are dropped on every deactivation, also when only enabled is set to
			// false; Unity keeps them running in that case and stops them only when the GameObject
			// is deactivated or the behaviour destroyed.
			World.coroutines.RemoveAll(c => c.owner == this);
		}

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			if (this is Transform && !owner.destroyed && owner.components.Contains(this))
			{
				Debug.LogError("Can't destroy Transform component of '" + owner.name + "'.");
				return;
			}
			Deactivate();
			if (awoken)
				Messages.Send(this, "OnDestroy");
			destroyed = true;
			owner.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled
		{
			get => enabledFlag;
			set
			{
				if (enabledFlag == value)
					return;
				enabledFlag = value;
				if (value)
					Activate();
				else if (live)
					Deactivate();
			}
		}

		public bool isActiveAndEnabled => enabledFlag && !destroyed && owner.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// The coroutine starts even when the GameObject is inactive; Unity refuses and logs an
		/// error in that case.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = this, routine = routine };
			World.coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null)
				return;
			routine.done = true;
			World.coroutines.Remove(routine);
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	/// <summary>A coroutine resumes after Update each frame (yield null), after its WaitForSeconds,
	/// or once the coroutine it waits for has finished.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		object waiting;
		float resumeTime;

		internal void Step()
		{
			if (done)
				return;
			if (waiting is Coroutine inner && !inner.done || resumeTime > Time.time)
				return;
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				done = true;
				World.coroutines.Remove(this);
				return;
			}
			waiting = routine.Current;
			if (waiting is IEnumerator nested)
				waiting = owner.StartCoroutine(nested);
			resumeTime = waiting is WaitForSeconds w ? Time.time + w.seconds : 0;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type) => CreateInstance(type, null);

		/// <summary>A loaded asset gets its values before Awake and OnEnable, as after deserialization.</summary>
		internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> deserialize)
		{
			var asset = (ScriptableObject)Activator.CreateInstance(type, true);
			GameObject.SetSerializedDefaults(asset);
			deserialize?.Invoke(asset);
			World.assets.Add(asset);
			Messages.Send(asset, "Awake");
			Messages.Send(asset, "OnEnable");
			return asset;
		}

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			Messages.Send(this, "OnDisable");
			Messages.Send(this, "OnDestroy");
			destroyed = true;
			World.assets.Remove(this);
		}
	}
}
