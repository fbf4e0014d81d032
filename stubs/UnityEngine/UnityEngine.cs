// Stand-in of the Unity engine: only what the plug-in and the example call, run as a frame loop on the console.
// Windows are printed as one line each when what they show changes; input lines type, touch, load levels and click.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public class ExecuteInEditMode : Attribute { }
	public class HideInInspector : Attribute { }

	public class Object
	{
		/// <summary>
		/// Removes a listed behaviour and sends it OnDestroy at once, and ignores other objects;
		/// Unity delays destruction until after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is MonoBehaviour b && Application.behaviours.Remove(b))
				Application.Send(b, "OnDestroy");
		}
		/// <summary>
		/// Does nothing here, as LoadLevel in this stub unloads nothing; Unity marks the object to
		/// survive scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }
	}

	public class GameObject : Object
	{
		public string name;
		public GameObject(string name) { this.name = name; }

		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			var component = new T { gameObject = this };
			Application.behaviours.Add(component);
			Application.Send(component, "Awake");
			return component;
		}

		public T GetComponent<T>() where T : MonoBehaviour
		{
			return Application.behaviours.Find(b => b.gameObject == this && b is T) as T;
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject { get; internal set; }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine { routine = routine, owner = this };
			coroutine.Step();
			if (!coroutine.done) Application.coroutines.Add(coroutine);
			return coroutine;
		}
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;

		internal bool Ready(bool endOfFrame)
		{
			var current = routine.Current;
			if (current is WaitForEndOfFrame || endOfFrame) return current is WaitForEndOfFrame && endOfFrame;
			if (current is WaitForSeconds wait) return Time.time >= wait.until;
			if (current is Coroutine inner) return inner.done;
			return !(current is WWW www) || www.isDone;
		}

		internal void Step()
		{
			try { done = !routine.MoveNext(); }
			catch (Exception e) { done = true; Application.Report(e); }
		}
	}

	public class WaitForSeconds
	{
		internal float until;
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
	}

	public class WaitForEndOfFrame { }

	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		readonly Task<byte[]> download;
		public WWW(string url) { download = Task.Run(() => http.GetByteArrayAsync(url)); }
		public bool isDone => download.IsCompleted;
		public byte[] bytes => download.IsCompletedSuccessfully ? download.Result : null;
		public string error => download.IsFaulted ? download.Exception.InnerException.Message : null;
		public void Dispose() { }
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static string pendingInput;
		static LogCallback logCallback;
		static bool quitting;

		public static bool isPlaying => true;
		public static bool isEditor => false;
		/// <summary>
		/// A PersistentData folder under the working directory, where Unity gives a per-application
		/// folder of the platform.
		/// </summary>
		public static string persistentDataPath => Path.GetFullPath("PersistentData");
		public static void Quit() { quitting = true; }
		public static void RegisterLogCallback(LogCallback callback) { logCallback = callback; }

		/// <summary>
		/// Only sends OnLevelWasLoaded with the level to each behaviour at once; unlike Unity, no
		/// scene is loaded and no object is destroyed.
		/// </summary>
		public static void LoadLevel(int level)
		{
			foreach (var b in behaviours.ToArray()) Send(b, "OnLevelWasLoaded", level);
		}

		internal static void Log(string message, string stackTrace, LogType type)
		{
			Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
			logCallback?.Invoke(message, stackTrace, type);
		}

		internal static void Report(Exception e)
		{
			Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
		}

		internal static void Send(MonoBehaviour b, string message, params object[] args)
		{
			var method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try { method?.Invoke(b, args); }
			catch (TargetInvocationException e) { Report(e.InnerException); }
		}

		static void Each(string message)
		{
			foreach (var b in behaviours.ToArray())
				if (behaviours.Contains(b)) Send(b, message);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
				if (behaviours.Contains(c.owner) && c.Ready(endOfFrame)) c.Step();
			coroutines.RemoveAll(c => c.done || !behaviours.Contains(c.owner));
		}

		// Applies the input line waiting, if it is not one that a window takes (type, a button's label).
		static void ApplyInput(ref float readAt)
		{
			var words = pendingInput.Split(' ', 2);
			var arg = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "touch": Input.touchCount = int.Parse(arg); break;
				case "level": LoadLevel(int.Parse(arg)); break;
				case "wait": readAt = Time.time + float.Parse(arg, CultureInfo.InvariantCulture); break;
				case "quit": Quit(); break;
				default: return;
			}
			pendingInput = null;
		}

		public static void Run(TextReader input)
		{
			var lines = new BlockingCollection<string>();
			new Thread(() => { string line; while ((line = input.ReadLine()) != null) lines.Add(line); }) { IsBackground = true }.Start();
			var clock = Stopwatch.StartNew();
			var started = new HashSet<MonoBehaviour>();
			float readAt = 0;
			while (!quitting)
			{
				var now = (float)clock.Elapsed.TotalSeconds;
				Time.deltaTime = now - Time.time;
				Time.time = now;
				if (pendingInput == null && now >= readAt) lines.TryTake(out pendingInput);
				if (pendingInput != null) ApplyInput(ref readAt);
				foreach (var b in behaviours.ToArray())
					if (started.Add(b)) Send(b, "Start");
				Each("Update");
				RunCoroutines(false);
				Each("OnGUI");
				GUI.EndFrame();
				RunCoroutines(true);
				Thread.Sleep(33);
			}
			foreach (var b in behaviours.ToArray()) Object.Destroy(b);
		}
	}

	public static class Debug
	{
		/// <summary>
		/// False only when the process has a non-dev argument; Unity reports whether the player was
		/// built as a development build.
		/// </summary>
		public static bool isDebugBuild => Array.IndexOf(Environment.GetCommandLineArgs(), "non-dev") < 0;
		public static void Log(object message) { Application.Log(message + "", "", LogType.Log); }
		public static void LogWarning(object message) { Application.Log(message + "", "", LogType.Warning); }
		public static void LogError(object message) { Application.Log(message + "", "", LogType.Error); }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		internal static float time;
	}

	public static class Input
	{
		public static int touchCount { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720; Unity reports the actual screen or window size.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color green => new Color(0, 1, 0);
		public static Color red => new Color(1, 0, 0);
		public static Color black => new Color(0, 0, 0);
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public class GUIStyle { public int fontSize; }
	public class GUISkin { public GUIStyle button = new GUIStyle(), label = new GUIStyle(), textField = new GUIStyle(); }
	public class GUILayoutOption { }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static GUISkin skin = new GUISkin();
		public static Color backgroundColor = Color.black;
		internal static StringBuilder window;
		static Dictionary<int, string> shown = new Dictionary<int, string>(), shownBefore = shown;

		// Ends the frame's GUI: a window shown before and not in this frame is printed as closed.
		internal static void EndFrame()
		{
			foreach (var before in shownBefore)
				if (!shown.ContainsKey(before.Key)) Console.WriteLine(before.Value.Substring(0, before.Value.IndexOf(']') + 1) + " closed");
			shownBefore = shown;
			shown = new Dictionary<int, string>();
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			window = new StringBuilder("[" + text + "]");
			func(id);
			var line = window.ToString();
			if (!shownBefore.TryGetValue(id, out var before) || before != line) Console.WriteLine(line);
			shown[id] = line;
			return clientRect;
		}
	}

	public static class GUILayout
	{
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		/// <summary>
		/// Returns an empty option, so sizes have no effect in this stub, unlike Unity's layout.
		/// </summary>
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.window.Append(" " + text); }

		/// <summary>
		/// Counts as clicked when the waiting input line equals its label, and takes that line, so
		/// one line clicks one button; in Unity a pointer click does this.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUI.window.Append(" (" + text + ")");
			if (Application.pendingInput != text) return false;
			Application.pendingInput = null;
			return true;
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			if (Application.pendingInput?.Split(' ')[0] == "type")
			{
				text = Application.pendingInput.Length > 4 ? Application.pendingInput.Substring(5) : "";
				Application.pendingInput = null;
			}
			GUI.window.Append(" [" + text + "]");
			return text;
		}
	}

	// Named by the plug-in's Lua test; nothing else uses them.
	public class QualitySettings { } public class SystemInfo { } public class DeviceType { } public class AssetBundle { }
	public class AnimationClip { } public class AudioClip { } public class Font { } public class Material { } public class Mesh { }
	public class SkinnedMeshRenderer { } public class MeshCollider { } public class ParticleSystem { } public class RenderTexture { }
	public class Shader { } public class Texture2D { } public class Resources { } public class TextAsset { }
}
