// Stand-in for Unity's cameras, textures, materials, renderers, meshes, colliders, physics
// queries and Animator. Not a renderer: Camera.Render only clears its target to the background
// colour; raycasts test the colliders' world bounds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum TextureFormat { ARGB32 = 5 }

	public class Camera : Behaviour
	{
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = Color.black;
		public RenderTexture targetTexture;
		public float fieldOfView = 60f;

		public static Camera main
		{
			// The first object tagged MainCamera that has a Camera is returned even when that
			// Camera is disabled; Unity gives only an enabled one.
			get { return Host.ActiveObjects().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
		}

		public void Render()
		{
			if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor)
				for (int i = 0; i < targetTexture.mPixels.Length; i++) targetTexture.mPixels[i] = backgroundColor;
		}

		Vector3 ViewDirection(Vector3 screen)
		{
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
			return new Vector3((screen.x / Screen.width * 2f - 1f) * t * aspect, (screen.y / Screen.height * 2f - 1f) * t, 1f);
		}
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(transform.position, transform.rotation * ViewDirection(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return transform.position + transform.rotation * (ViewDirection(position) * position.z); }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		internal Color[] mPixels;
		protected void Allocate(int w, int h) { width = w; height = h; mPixels = new Color[Math.Max(0, w * h)]; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { Allocate(width, height); }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		public Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
			return mPixels[y * width + x];
		}
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) mPixels[y * width + x] = c; }

		/// <summary>Copies the rect of RenderTexture.active to (destX, destY) of this texture.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var src = RenderTexture.active;
			if (src == null) return;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y;
					if (sx >= 0 && sy >= 0 && sx < src.width && sy < src.height) SetPixel(destX + x, destY + y, src.mPixels[sy * src.width + sx]);
				}
		}
		/// <summary>
		/// Empty, since pixels are read straight from mPixels; in Unity, Apply uploads the changes
		/// to the GPU.
		/// </summary>
		public void Apply() { }

		static byte B(float v) { return float.IsNaN(v) ? (byte)0 : (byte)Math.Round(Mathf.Clamp01(v) * 255f); }

		/// <summary>PNG rows run top down, texture rows bottom up.</summary>
		public byte[] EncodeToPNG()
		{
			var b = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					var c = mPixels[y * width + x];
					b.SetPixel(new Pixel(B(c.r), B(c.g), B(c.b), B(c.a), false), x, height - 1 - y);
				}
			using (var s = new MemoryStream()) { b.Save(s); return s.ToArray(); }
		}

		public bool LoadImage(byte[] data)
		{
			var png = Png.Open(data);
			Allocate(png.Width, png.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					var p = png.GetPixel(x, height - 1 - y);
					mPixels[y * width + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
				}
			// Never gives false; Unity returns false for data it cannot decode.
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int antiAliasing = 1;
		public RenderTexture(int width, int height, int depth) { Allocate(width, height); }
		public void Release() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Material() { }
		public Material(Material source) { color = source.color; mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset; name = source.name; }
	}

	public class Renderer : Component
	{
		Material[] mMaterials = { new Material() };
		public Material[] materials { get { return mMaterials; } set { mMaterials = value; } }
		/// <summary>
		/// Gives the shared array entry; Unity's material getter makes an instance for this
		/// renderer on first use.
		/// </summary>
		public Material material { get { return mMaterials[0]; } set { mMaterials[0] = value; } }

		internal override Object CloneObject()
		{
			var c = (Renderer)base.CloneObject();
			c.mMaterials = mMaterials.Select(m => new Material(m)).ToArray();
			return c;
		}
	}
	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		/// <summary>The pose is not animated here, so the baked mesh is the shared one's bounds.</summary>
		public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.bounds = sharedMesh.bounds; }
	}

	public class Rigidbody : Component { }

	public abstract class Collider : Component
	{
		public bool enabled = true;
		internal abstract Bounds LocalBounds { get; }

		/// <summary>The axis-aligned world box around the local bounds' corners.</summary>
		internal Bounds WorldBounds
		{
			get
			{
				var b = LocalBounds;
				Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
				for (int i = 0; i < 8; i++)
				{
					var p = transform.TransformPoint(new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z));
					lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
					hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
				}
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}
	}
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		internal override Bounds LocalBounds { get { return new Bounds(center, new Vector3(radius * 2, height, radius * 2)); } }
	}
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
	}

	public static class Physics
	{
		/// <summary>
		/// The default mask here is -1, every layer, while Unity's default leaves out the Ignore
		/// Raycast layer; hits are also sorted by distance, where Unity gives them in no set order.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
		{
			var hits = new List<RaycastHit>();
			foreach (var c in Host.ActiveObjects().SelectMany(g => g.mComponents.OfType<Collider>()).ToList())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				var b = c.WorldBounds;
				if (b.size.sqrMagnitude == 0) continue;
				// Because the slab test starts at 0, a ray starting inside a box hits it at
				// distance 0; Unity's raycasts skip colliders that contain the origin.
				float d = b.Intersect(ray);
				if (d >= 0 && d <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			var all = RaycastAll(ray, maxDistance, layerMask);
			hit = all.FirstOrDefault();
			return all.Length > 0;
		}
	}

	/// <summary>Gives each state's clip length; a state not listed lasts defaultLength.</summary>
	public class RuntimeAnimatorController : Object
	{
		public float defaultLength = 1f;
		public Dictionary<string, float> lengths = new Dictionary<string, float>();
	}

	public struct AnimatorStateInfo
	{
		public string stateName;
		/// <summary>
		/// Exact match on the short name only; Unity's IsName also accepts the layer-qualified
		/// name.
		/// </summary>
		public bool IsName(string name) { return stateName == name; }
	}

	/// <summary>A played state runs for its clip length, then returns to Idle.</summary>
	public class Animator : Behaviour
	{
		RuntimeAnimatorController mController;
		string mState;
		float mStateStart;
		Dictionary<string, float> mFloats = new Dictionary<string, float>();

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return mController; }
			set { mController = value; if (value != null) { mState = "Idle"; mStateStart = Time.time; } }
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (mController == null) { Debug.LogWarning("Animator is not playing an AnimatorController"); return; }
			mState = stateName;
			mStateStart = Time.time;
		}

		public void SetFloat(string name, float value) { mFloats[name] = value; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			if (mController == null) return new AnimatorStateInfo();
			float length;
			if (!mController.lengths.TryGetValue(mState, out length)) length = mController.defaultLength;
			if (mState != "Idle" && Time.time - mStateStart >= length) { mState = "Idle"; mStateStart = Time.time; }
			return new AnimatorStateInfo { stateName = mState };
		}
	}
}
