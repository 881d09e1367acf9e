// Part of the plain Unity stand-in (stubs/UnityEngine): Time, Application, Screen and Debug. The
// host (Host.Frame) advances Time; "real" time is the host's simulated clock, so runs repeat.
using System;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			// Unlike Unity, deltaTime is not capped by a maximum delta time, so a long frame gives
			// its full scaled step.
			deltaTime = dt * timeScale;
			time += deltaTime;
			frameCount++;
		}

		internal static void ResetClock()
		{
			deltaTime = time = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1;
			frameCount = 0;
		}
	}

	public static class Application
	{
		public static bool isPlaying { get; internal set; }
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		internal static void Log(string message, string stackTrace, LogType type)
		{
			Console.Error.WriteLine(type + ": " + message);
			logMessageReceived?.Invoke(message, stackTrace, type);
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	/// <summary>
	/// The values match Unity's, which also has Assert at 1, missing here.
	/// </summary>
	public enum LogType { Error, Warning = 2, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Log);
		public static void LogWarning(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Warning);
		public static void LogError(object message) => Application.Log(message?.ToString() ?? "Null", "", LogType.Error);
		public static void LogException(Exception exception) => Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
	}
}
