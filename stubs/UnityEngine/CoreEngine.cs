// Stand-in for the engine player's frame loop: the life cycle of scripts (found by name, as the
// engine does), coroutines and yield instructions, Time, and Application with its scene table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int lastStep;
		internal bool done;
	}

	public static class Time
	{
		internal static float timeField, deltaField, unscaledField;
		internal static int frames;
		public static float time { get { return timeField; } }
		public static float deltaTime { get { return deltaField; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get { return unscaledField; } }
		public static int frameCount { get { return frames; } }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13 }

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "spacegame");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void LoadLevelAdditive(string name) { Internal.Engine.QueueLoad(Internal.Engine.SceneIndex(name), true); }
		public static AsyncOperation LoadLevelAsync(int index) { return Internal.Engine.QueueLoad(index, false); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Internal.Engine.QueueLoad(Internal.Engine.SceneIndex(levelName), false); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Internal.Engine.QueueLoad(index, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Internal.Engine.QueueLoad(Internal.Engine.SceneIndex(levelName), true); }

		public static void Quit() { Internal.Engine.quitRequested = true; }
		public static void CancelQuit() { Internal.Engine.quitCancelled = true; }
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		/// <summary>Writes a blank PNG of the screen's size.</summary>
		public static void CaptureScreenshot(string filename)
		{
			int w = Screen.width, h = Screen.height;
			var raw = new MemoryStream();
			for (int y = 0; y < h; y++) { raw.WriteByte(0); raw.Write(new byte[w * 3], 0, w * 3); }
			var z = new MemoryStream();
			using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
			using (var f = new BinaryWriter(File.Create(filename)))
			{
				f.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
				var ihdr = new MemoryStream();
				ihdr.Write(BigEndian(w)); ihdr.Write(BigEndian(h)); ihdr.Write(new byte[] { 8, 2, 0, 0, 0 });
				Chunk(f, "IHDR", ihdr.ToArray()); Chunk(f, "IDAT", z.ToArray()); Chunk(f, "IEND", new byte[0]);
			}
		}
		static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
		static void Chunk(BinaryWriter f, string type, byte[] data)
		{
			f.Write(BigEndian(data.Length));
			byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			f.Write(body);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
			f.Write(BigEndian((int)~crc));
		}
	}
}

namespace UnityEngine.Internal
{
	/// <summary>The engine player: the scene table, the frame loop and the life cycle of scripts.</summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;
		internal static List<GameObject> objects = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static List<Action> awakeQueue = new List<Action>();
		static List<(int index, bool additive, AsyncOperation op)> loadQueue = new List<(int, bool, AsyncOperation)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static float fixedAccumulator;
		internal static int building;
		internal static bool quitRequested, quitCancelled;

		/// <summary>The scene table: a name and a builder for each build index.</summary>
		public static List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();
		public static bool QuitRequested { get { return quitRequested; } }
		public static string ResourcesDir { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null) return t;
			}
			return null;
		}

		internal static int SceneIndex(string name) { return Scenes.FindIndex(s => s.Key == name); }

		internal static AsyncOperation QueueLoad(int index, bool additive)
		{
			if (index < 0 || index >= Scenes.Count) { Debug.LogError("Scene " + index + " couldn't be loaded: it is not in the scene table"); return new AsyncOperation { done = true }; }
			var op = new AsyncOperation();
			loadQueue.Add((index, additive, op));
			return op;
		}

		/// <summary>Loads a scene now: a non-additive load destroys what DontDestroyOnLoad does not keep.</summary>
		public static void LoadScene(int index, bool additive = false)
		{
			if (!additive)
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parentField == null && !go.keepOnLoad && !go.destroyed) DestroyNow(go);
			building++;
			try { Scenes[index].Value(); }
			finally { building--; }
			FlushAwake();
		}

		/// <summary>Runs one frame of the player.</summary>
		public static void Frame()
		{
			Time.unscaledField += FrameTime;
			Time.deltaField = FrameTime * Time.timeScale;
			Time.timeField += Time.deltaField;
			Time.frames++;
			Input.NextFrame();
			foreach (MonoBehaviour b in Live()) if (!b.started && b.isActiveAndEnabled) { b.started = true; object r = Call(b, "Start"); if (r is IEnumerator e) StartCoroutine(b, e); }
			fixedAccumulator += Time.deltaField;
			float dt = Time.deltaField;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.deltaField = Time.fixedDeltaTime;
				Each("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			Time.deltaField = dt;
			Each("Update");
			StepCoroutines(false);
			Each("LateUpdate");
			TextScreen.BeginFrame();
			Each("OnGUI");
			TextScreen.EndFrame();
			StepCoroutines(true);
			EndOfFrame();
		}

		static void EndOfFrame()
		{
			foreach (var pair in destroyQueue.ToArray())
				if (pair.Value <= Time.timeField) { destroyQueue.Remove(pair); DestroyNow(pair.Key); }
			var loads = loadQueue.ToArray();
			loadQueue.Clear();
			foreach (var load in loads) { LoadScene(load.index, load.additive); load.op.done = true; }
		}

		/// <summary>Quits as the player does: OnApplicationQuit first; false if a script cancelled the quit.</summary>
		public static bool Quit()
		{
			quitCancelled = false;
			Each("OnApplicationQuit");
			if (quitCancelled) { quitRequested = false; return false; }
			PlayerPrefs.Save();
			return true;
		}

		static MonoBehaviour[] Live()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour m && !m.destroyed) list.Add(m);
			return list.ToArray();
		}

		static void Each(string method)
		{
			foreach (MonoBehaviour b in Live()) if (b.isActiveAndEnabled && (b.started || method == "OnApplicationQuit")) Call(b, method);
		}

		static MethodInfo Find(Type type, string name)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
			return methods[(type, name)] = m;
		}

		/// <summary>Calls a script's method by name; exceptions are logged as the engine does and the frame goes on.</summary>
		internal static object Call(MonoBehaviour b, string name)
		{
			MethodInfo m = Find(b.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(b, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static bool Deliver(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && (x.GetParameters().Length == 0 || (x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))));
					if (m == null) continue;
					received = true;
					try { object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); if (r is IEnumerator e) StartCoroutine((MonoBehaviour)c, e); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
					break;
				}
			}
			return received;
		}

		// Life cycle of components and activation.
		internal static void Added(Component c)
		{
			if (c is MonoBehaviour m) Later(() => Awaken(m));
		}
		/// <summary>Runs a after the Awakes of the objects being built (now, if nothing is).</summary>
		internal static void Later(Action a) { if (building > 0) awakeQueue.Add(a); else a(); }
		internal static void FlushAwake()
		{
			if (building > 0) return;
			while (awakeQueue.Count > 0) { Action a = awakeQueue[0]; awakeQueue.RemoveAt(0); a(); }
		}
		static void Awaken(MonoBehaviour m)
		{
			if (m.destroyed || !m.gameObject.activeInHierarchy) return;
			// A UnityScript script's code outside functions (its Main) runs when it is loaded, after Awake.
			if (!m.awoken) { m.awoken = true; Call(m, "Awake"); Call(m, "Main"); }
			if (m.enabled && !m.destroyed && m.gameObject.activeInHierarchy) Call(m, "OnEnable");
		}
		internal static void Activated(GameObject go)
		{
			foreach (MonoBehaviour m in go.GetComponentsInChildren<MonoBehaviour>(false)) Later(() => Awaken(m));
		}
		internal static void Deactivating(GameObject go)
		{
			foreach (MonoBehaviour m in go.GetComponentsInChildren<MonoBehaviour>(false))
			{
				coroutines.RemoveAll(c => c.owner == m);
				if (m.enabled && m.awoken) Call(m, "OnDisable");
			}
		}
		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			if (!(b is MonoBehaviour m)) return;
			if (enabled) Later(() => Awaken(m));
			else if (m.awoken) Call(m, "OnDisable");
		}

		internal static void QueueDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.timeField + t)); }

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				bool live = go.activeInHierarchy;
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c, live);
				go.destroyed = true;
				if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (obj is Component c && !(c is Transform)) { DestroyComponent(c, c.gameObject.activeInHierarchy); c.gameObject.components.Remove(c); }
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool live)
		{
			if (c is MonoBehaviour m)
			{
				coroutines.RemoveAll(x => x.owner == m);
				if (live && m.enabled && m.awoken) Call(m, "OnDisable");
				if (m.awoken) Call(m, "OnDestroy");
			}
			c.destroyed = true;
		}

		// Coroutines.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			if (routine == null) { co.done = true; return co; }
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopAllCoroutines(MonoBehaviour owner) { coroutines.RemoveAll(co => co.owner == owner); }

		static void Step(Coroutine co)
		{
			co.lastStep = Time.frames;
			co.waitingOn = null;
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); coroutines.Remove(co); return; }
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitingOn = y;
				if (y is WaitForSeconds w) co.resumeAt = Time.timeField + w.seconds;
				return;
			}
			co.done = true;
			coroutines.Remove(co);
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || !coroutines.Contains(co)) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
				object w = co.waitingOn;
				bool ready;
				if (w is WaitForEndOfFrame) ready = endOfFrame;
				else if (endOfFrame) ready = false;
				else if (w is WaitForSeconds) ready = Time.timeField >= co.resumeAt;
				else if (w is Coroutine c) ready = c.done;
				else if (w is AsyncOperation op) ready = op.done;
				else ready = co.lastStep < Time.frames;
				if (ready) Step(co);
			}
		}
	}
}
