// Stand-in for Unity's Resources, scene loading, WWW, PlayerPrefs, JsonUtility and audio.
// Prefabs and scenes are built by code the game registers; files come from Resources.folder;
// sound output is a printed line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>Where TextAsset and Texture2D files are read from; set by the host.</summary>
		public static string folder = "Resources";
		static Dictionary<string, Func<GameObject>> sPrefabs = new Dictionary<string, Func<GameObject>>();
		static Dictionary<(string, Type), Object> sLoaded = new Dictionary<(string, Type), Object>();

		static Resources() { Host.Resetting += () => { sPrefabs.Clear(); sLoaded.Clear(); }; }

		/// <summary>Registers the code that builds a prefab, as a prefab asset stands at its path.</summary>
		public static void Register(string path, Func<GameObject> build) { sPrefabs[path] = build; }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		/// <summary>Never null: anything missing is a blank placeholder of the asked type.</summary>
		public static Object Load(string path, Type type)
		{
			Object o;
			if (sLoaded.TryGetValue((path, type), out o)) return o;
			string file = Path.Combine(folder, path);
			if ((type == typeof(GameObject) || type == typeof(Object)) && sPrefabs.ContainsKey(path))
				o = Host.BuildAsset(sPrefabs[path]);
			else if (type == typeof(TextAsset) && File.Exists(file + ".json"))
				o = new TextAsset { text = File.ReadAllText(file + ".json") };
			else if (type == typeof(Texture2D) && File.Exists(file + ".png"))
			{
				var t = new Texture2D(1, 1);
				t.LoadImage(File.ReadAllBytes(file + ".png"));
				o = t;
			}
			else if (type == typeof(Texture2D)) o = new Texture2D(32, 32);
			else if (type == typeof(GameObject) || type == typeof(Object)) o = Host.BuildAsset(() => new GameObject(path));
			else o = (Object)Activator.CreateInstance(type);
			o.name = Path.GetFileName(path);
			o.mAsset = true;
			sLoaded[(path, type)] = o;
			return o;
		}
	}

	public class WWW
	{
		public string error { get; private set; }
		public Texture2D texture { get; private set; }

		/// <summary>Reads a file:// address at once; the coroutine that yields it goes on next frame.</summary>
		public WWW(string url)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			try
			{
				texture = new Texture2D(1, 1);
				texture.LoadImage(File.ReadAllBytes(path));
			}
			catch (Exception e)
			{
				texture = null;
				error = e.Message;
			}
		}

		/// <summary>The file is read whole in the constructor, so nothing is left to release.</summary>
		public void Dispose() { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> sValues;
		static string sFile;
		static PlayerPrefs() { Host.Resetting += () => sValues = null; }

		static Dictionary<string, string> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (sValues == null || sFile != file)
				{
					sFile = file;
					sValues = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return sValues;
			}
		}

		static void Set(string key, string value)
		{
			Values[key] = value;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(sFile, JsonSerializer.Serialize(sValues));
		}

		public static int GetInt(string key, int defaultValue = 0) { string v; return Values.TryGetValue(key, out v) ? int.Parse(v) : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value.ToString()); }
		public static string GetString(string key, string defaultValue = "") { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Set(key, value); }
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, sOptions); }
		public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), sOptions); }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip) { Console.WriteLine("[Audio] plays " + clip.name + " on " + name); }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static Dictionary<string, Action> sBuilders = new Dictionary<string, Action>();
		static SceneManager() { Host.Resetting += () => sBuilders.Clear(); }

		public static void RegisterBuilder(string sceneName, Action build) { sBuilders[sceneName] = build; }

		/// <summary>Destroys the scene's objects but those kept, then builds the new one; a name
		/// with no builder loads an empty scene.</summary>
		public static void LoadScene(string sceneName)
		{
			Host.UnloadScene();
			Action build;
			if (sBuilders.TryGetValue(sceneName, out build)) Host.Build(build);
			Debug.Log("Scene loaded: " + sceneName);
		}
	}
}
