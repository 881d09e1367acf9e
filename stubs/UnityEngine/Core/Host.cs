// Stand-in only (no such class in Unity): the host's loop that the Unity editor or player runs.
// Host.Reset clears the world, Host.EnterPlayMode starts play mode, Host.Frame runs one frame:
// Time, Start, FixedUpdate, Update, coroutines, LateUpdate, then the render step (cameras by depth,
// OnPreRender/OnRenderImage/OnPostRender, renderer visibility) and the end-of-frame destroys.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Host
	{
		static float fixedAccumulator;

		/// <summary>Destroys every GameObject and asset and goes back to edit mode at time 0.</summary>
		public static void Reset()
		{
			foreach (var go in World.gameObjects.ToArray())
				if (go.transform.parent == null)
					Object.DestroyImmediate(go);
			World.gameObjects.Clear();
			World.assets.Clear();
			World.pendingDestroy.Clear();
			World.coroutines.Clear();
			Resources.UnloadAll();
			RenderPipelineManager.ClearHandlers();
			RenderingState.Reset();
			Application.isPlaying = false;
			Time.ResetClock();
			fixedAccumulator = 0;
		}

		/// <summary>Enters play mode: components that edit mode left asleep get Awake and OnEnable.</summary>
		public static void EnterPlayMode()
		{
			Application.isPlaying = true;
			foreach (var c in World.LiveComponents())
				c.Activate();
		}

		public static void Frames(int count, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < count; i++)
				Frame(deltaTime);
		}

		public static void Frame(float deltaTime = 1f / 60f)
		{
			Time.Advance(deltaTime);
			StartNewBehaviours();

			fixedAccumulator += Time.deltaTime;
			float frameDelta = Time.deltaTime;
			while (Application.isPlaying && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				SendToLive("FixedUpdate");
			}
			Time.deltaTime = frameDelta;

			SendToLive("Update");
			foreach (var coroutine in World.coroutines.ToArray())
				coroutine.Step();
			SendToLive("LateUpdate");
			Render();

			foreach (var obj in World.pendingDestroy.ToArray())
				Object.DestroyImmediate(obj);
			World.pendingDestroy.Clear();
		}

		static void StartNewBehaviours()
		{
			foreach (var c in World.LiveComponents())
				if (c.live && !c.started && !c.destroyed)
				{
					c.started = true;
					Messages.Send(c, "Start");
				}
		}

		static void SendToLive(string message)
		{
			foreach (var c in World.LiveComponents())
				if (c.live && c.started && !c.destroyed && c.owner.activeInHierarchy)
					Messages.Send(c, message);
		}

		static void SendToObject(GameObject go, string message, params object[] args)
		{
			foreach (var c in go.components.ToArray())
				if (c.live && !c.destroyed)
					Messages.Send(c, message, args.Length == 0 ? null : args);
		}

		static void Render()
		{
			var cameras = World.LiveComponents().OfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray();
			var context = new ScriptableRenderContext();
			RenderPipelineManager.InvokeBeginFrameRendering(context, cameras);
			foreach (var camera in cameras)
			{
				if (camera.destroyed || !camera.isActiveAndEnabled)
					continue;
				RenderTexture.active = camera.targetTexture;
				SendToObject(camera.gameObject, "OnPreRender");
				if (camera.gameObject.components.Any(c => c.live && Messages.Declares(c, "OnRenderImage", 2)))
				{
					var source = RenderTexture.GetTemporary(camera.pixelWidth, camera.pixelHeight);
					SendToObject(camera.gameObject, "OnRenderImage", source, camera.targetTexture);
					RenderTexture.ReleaseTemporary(source);
				}
				SendToObject(camera.gameObject, "OnPostRender");
			}
			RenderPipelineManager.InvokeEndFrameRendering(context, cameras);

			bool anyCamera = cameras.Length > 0;
			foreach (var renderer in World.gameObjects.ToArray().SelectMany(g => g.components.OfType<Renderer>()).ToArray())
			{
				bool visible = anyCamera && renderer.enabled && !renderer.destroyed && renderer.gameObject.activeInHierarchy;
				if (visible == renderer.isVisible)
					continue;
				renderer.isVisible = visible;
				SendToObject(renderer.gameObject, visible ? "OnBecameVisible" : "OnBecameInvisible");
			}
		}
	}
}
