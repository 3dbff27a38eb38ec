// Stand-in for Unity's player loop, with Time, Screen, Application, Debug, Input and Random.
// The console host steps frames with Host.Frame; scenes and prefabs come from builders that the
// game registers (SceneManager.RegisterBuilder, Resources.Register).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal string mName;
		internal Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal float mResumeAt;
		internal int mFrame;
		internal Coroutine mWaitFor;
		internal bool mDone;
	}
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Both sizes here are plain settable numbers starting at 320 by 240; in Unity,
		/// Screen.width and Screen.height are read-only and report the real window.
		/// </summary>
		public static int width { get; set; } = 320;
		public static int height { get; set; } = 240;
	}

	public static class Application
	{
		/// <summary>
		/// This is a settable relative folder name; in Unity the property is read-only and gives a
		/// platform-specific absolute path.
		/// </summary>
		public static string persistentDataPath { get; set; } = "data";
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine("[Log] " + message); }
		public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
		public static void LogError(object message) { Console.WriteLine("[Error] " + message); }
	}

	public enum KeyCode { None, Escape }

	public static class Input
	{
		/// <summary>
		/// True only for keys given to Host.PressKey since the last Frame, which clears them at its
		/// end; Unity reads the real keyboard.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return Host.sKeysDown.Contains(key); }
	}

	public static class Random
	{
		internal static System.Random sRandom = new System.Random(1);
		public static int Range(int min, int max) { return max <= min ? min : sRandom.Next(min, max); }
		/// <summary>
		/// NextDouble never returns 1, so max is never produced here, whereas Unity's float Range
		/// and value can return max; the fixed seed 1 also repeats one sequence every run, unlike
		/// Unity's seeding at startup.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)sRandom.NextDouble() * (max - min); }
		public static float value { get { return (float)sRandom.NextDouble(); } }
	}

	public static class Host
	{
		internal static List<GameObject> sRoots = new List<GameObject>();
		internal static HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();
		static List<Coroutine> sCoroutines = new List<Coroutine>();
		static List<(MonoBehaviour owner, string method, float at)> sInvokes = new List<(MonoBehaviour, string, float)>();
		static List<(Object obj, float at)> sDestroys = new List<(Object, float)>();
		static List<MonoBehaviour> sPendingAwake = new List<MonoBehaviour>();
		static int sDefer, sFrame;
		static bool sBuildingAsset;

		/// <summary>Set by the host for the frame whose pointer went to a UI element.</summary>
		public static bool PointerOverUI { get; set; }
		public static event Action Resetting;

		/// <summary>Forgets every object, timer and registration, as a fresh start of the player.</summary>
		public static void Reset()
		{
			Resetting?.Invoke();
			sRoots.Clear(); sCoroutines.Clear(); sInvokes.Clear(); sDestroys.Clear(); sPendingAwake.Clear(); sKeysDown.Clear();
			sDefer = 0; sFrame = 0; Time.time = 0; Time.deltaTime = 0; PointerOverUI = false;
			Random.sRandom = new System.Random(1);
			EventSystems.EventSystem.current = null;
			RenderTexture.active = null;
		}

		public static void PressKey(KeyCode key) { sKeysDown.Add(key); }

		/// <summary>One frame: Start, Update, coroutines, Invoke, tweens, then the frame's destroys.</summary>
		public static void Frame(float dt)
		{
			sFrame++;
			Time.deltaTime = dt;
			Time.time += dt;
			// Only Start and Update are sent each frame; Unity also sends FixedUpdate and
			// LateUpdate, which nothing here calls.
			var behaviours = ActiveObjects().SelectMany(g => g.mComponents.OfType<MonoBehaviour>()).ToList();
			foreach (var b in behaviours)
				if (Live(b) && b.enabled && !b.mStarted) { b.mStarted = true; Call(b, "Start", null); }
			foreach (var b in behaviours)
				if (Live(b) && b.enabled && b.mStarted) Call(b, "Update", null);
			foreach (var co in sCoroutines.ToList())
			{
				if (co.mDone) continue;
				if (!Live(co.mOwner)) { co.mDone = true; continue; }
				if (co.mWaitFor != null && !co.mWaitFor.mDone) continue;
				if (co.mFrame >= sFrame || Time.time < co.mResumeAt) continue;
				Advance(co);
			}
			sCoroutines.RemoveAll(c => c.mDone);
			foreach (var inv in sInvokes.Where(i => i.at <= Time.time).ToList())
			{
				sInvokes.Remove(inv);
				if (Live(inv.owner)) Call(inv.owner, inv.method, null);
			}
			LeanTween.Update();
			foreach (var d in sDestroys.Where(d => d.at <= Time.time).ToList())
			{
				sDestroys.Remove(d);
				DestroyNow(d.obj);
			}
			sKeysDown.Clear();
			PointerOverUI = false;
		}

		static bool Live(MonoBehaviour b) { return b != null && b.gameObject.activeInHierarchy && !b.gameObject.mAsset; }

		/// <summary>Every live scene object, depth first, in the order they were made.</summary>
		public static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (var r in sRoots.ToList())
				foreach (var g in Walk(r.transform)) yield return g;
		}
		static IEnumerable<GameObject> Walk(Transform t)
		{
			if (t.mDestroyed || !t.gameObject.activeSelf) yield break;
			yield return t.gameObject;
			foreach (var c in t.mChildren.ToList())
				foreach (var g in Walk(c)) yield return g;
		}

		/// <summary>Calls a method found by name, private ones included, as the engine's messages do.</summary>
		public static object Call(object target, string method, object arg)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
				if (m == null) continue;
				var ps = m.GetParameters();
				try
				{
					return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) });
				}
				catch (TargetInvocationException e)
				{
					Console.WriteLine("[Exception] " + e.InnerException);
					return null;
				}
			}
			return null;
		}

		internal static void Created(GameObject g)
		{
			if (sBuildingAsset) g.mAsset = true; else sRoots.Add(g);
		}

		internal static void Added(Component c)
		{
			var b = c as MonoBehaviour;
			if (b == null || c.gameObject.mAsset) return;
			if (sDefer > 0) sPendingAwake.Add(b);
			else if (c.gameObject.activeInHierarchy) Wake(b);
		}

		static void Wake(MonoBehaviour b)
		{
			if (b.mAwoken || b.mDestroyed) return;
			b.mAwoken = true;
			Call(b, "Awake", null);
			if (b.enabled && !b.mDestroyed) Call(b, "OnEnable", null);
		}

		internal static void ActiveChanged(GameObject g, bool nowActive)
		{
			if (g.mAsset || sDefer > 0) return;
			foreach (var b in g.transform.GetComponentsInChildren<MonoBehaviour>(true).Where(x => x.gameObject.activeInHierarchy == nowActive).ToList())
			{
				// Deactivation only ends the owner's coroutines; Unity also sends OnDisable, which
				// is never sent here.
				if (!nowActive) { foreach (var co in sCoroutines.Where(c => c.mOwner == b)) co.mDone = true; continue; }
				if (!b.mAwoken) Wake(b); else if (b.enabled) Call(b, "OnEnable", null);
			}
		}

		/// <summary>Runs a build with Awake held back until it is whole, as a scene load or a copy is.</summary>
		public static void Build(Action build)
		{
			sDefer++;
			try { build(); }
			finally { sDefer--; }
			if (sDefer > 0) return;
			var pending = sPendingAwake.ToList();
			sPendingAwake.Clear();
			foreach (var b in pending) if (b.gameObject.activeInHierarchy) Wake(b);
		}

		internal static GameObject BuildAsset(Func<GameObject> build)
		{
			bool was = sBuildingAsset;
			sBuildingAsset = true;
			try { return build(); }
			finally { sBuildingAsset = was; }
		}

		internal static void UnloadScene()
		{
			foreach (var r in sRoots.Where(r => !r.mKeep).ToList()) DestroyNow(r);
		}

		public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			var co = new Coroutine { mOwner = owner, mName = name, mFrame = sFrame };
			if (routine == null) { co.mDone = true; return co; }
			co.mStack.Push(routine);
			sCoroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			co.mWaitFor = null;
			while (co.mStack.Count > 0 && !co.mDone)
			{
				var top = co.mStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Console.WriteLine("[Exception] " + e); co.mDone = true; return; }
				if (!more) { co.mStack.Pop(); continue; }
				var y = top.Current;
				co.mFrame = sFrame;
				if (y is IEnumerator nested) { co.mStack.Push(nested); continue; }
				if (y is Coroutine other) { if (other.mDone) continue; co.mWaitFor = other; return; }
				if (y is WaitForSeconds w) co.mResumeAt = Time.time + w.mSeconds;
				// Any other yielded value, WaitForEndOfFrame included, resumes on a later frame,
				// while Unity resumes a WaitForEndOfFrame at the end of the same frame.
				return;
			}
			co.mDone = true;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (var co in sCoroutines.Where(c => c.mOwner == owner && c.mName == name)) co.mDone = true;
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time) { sInvokes.Add((owner, method, Time.time + time)); }

		internal static void Destroy(Object o, float t)
		{
			if (o is null || o.mDestroyed) return;
			sDestroys.Add((o, Time.time + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.mDestroyed) return;
			if (o is GameObject g)
			{
				foreach (var c in g.transform.mChildren.ToList()) DestroyNow(c.gameObject);
				foreach (var c in g.mComponents.ToList()) if (!(c is Transform)) DestroyNow(c);
				g.transform.SetParent(null, false);
				sRoots.Remove(g);
				g.transform.mDestroyed = true;
			}
			else if (o is Transform t) { DestroyNow(t.gameObject); return; }
			else if (o is Component c)
			{
				// Only OnDestroy is sent, and only to an awoken behaviour; Unity first sends
				// OnDisable to a behaviour that was enabled.
				if (c is MonoBehaviour b && b.mAwoken) Call(b, "OnDestroy", null);
				c.gameObject.mComponents.Remove(c);
			}
			o.mDestroyed = true;
		}

		internal static Object Instantiate(Object original)
		{
			if (original is Component comp)
			{
				var copy = (GameObject)Instantiate(comp.gameObject);
				return copy.mComponents[comp.gameObject.mComponents.IndexOf(comp)];
			}
			if (!(original is GameObject go)) return original.CloneObject();
			GameObject result = null;
			Build(() =>
			{
				var map = new Dictionary<Object, Object>();
				result = CloneTree(go, null, map);
				result.name = go.name + "(Clone)";
				foreach (var c in map.Values.OfType<Component>()) Remap(c, map);
			});
			return result;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			g.mActive = src.mActive; g.layer = src.layer; g.tag = src.tag;
			g.transform.SetParent(parent, false);
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			if (src.transform is RectTransform rs) ((RectTransform)g.transform).sizeDelta = rs.sizeDelta;
			map[src] = g; map[src.transform] = g.transform;
			foreach (var c in src.mComponents.Where(c => !(c is Transform)))
			{
				var copy = (Component)c.CloneObject();
				if (copy is MonoBehaviour mb) { mb.mAwoken = false; mb.mStarted = false; }
				copy.gameObject = g;
				g.mComponents.Add(copy);
				map[c] = copy;
				Added(copy);
			}
			foreach (var child in src.transform.mChildren) CloneTree(child.gameObject, g.transform, map);
			return g;
		}

		/// <summary>Points a copy's fields at the copied objects, as a prefab copy's references are.</summary>
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var v = f.GetValue(c);
					if (v is Object o && map.TryGetValue(o, out var n)) f.SetValue(c, n);
					else if (v is Array a && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
					{
						var copy = (Array)a.Clone();
						for (int i = 0; i < copy.Length; i++)
							if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
						f.SetValue(c, copy);
					}
				}
		}
	}
}
