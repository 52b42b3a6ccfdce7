// Stand-in for Unity's rendering, animation, sound, particle and physics types. Nothing is drawn or
// heard: each keeps the state that the scripts set and read back. Physics.Raycast is real: it tests
// enabled box and mesh colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static void WarmupAllShaders() { }
	}

	public class Material : Object
	{
		public Shader shader;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = shader?.name; }
		public Material(Material source) { shader = source.shader; name = source.name; values = new Dictionary<string, object>(source.values); }

		T Get<T>(string key, T fallback) => values.TryGetValue(key, out object v) ? (T)v : fallback;
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public void SetColor(string name, Color value) => values[name] = value;
		public Color GetColor(string name) => Get(name, new Color(0, 0, 0, 0));
		public void SetFloat(string name, float value) => values[name] = value;
		public float GetFloat(string name) => Get(name, 0f);
		public void SetTexture(string name, Texture value) => values[name] = value;
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public void SetTextureScale(string name, Vector2 value) => values[name + "/scale"] = value;
		public Vector2 GetTextureScale(string name) => Get(name + "/scale", new Vector2(1, 1));
		public void SetTextureOffset(string name, Vector2 value) => values[name + "/offset"] = value;
		public Vector2 GetTextureOffset(string name) => Get(name + "/offset", new Vector2(0, 0));
	}

	/// <summary>A texture with pixels in memory; reads wrap around as Unity's default Repeat mode does.</summary>
	public class Texture : Object
	{
		public int width, height;
		protected Color[] pixels;

		protected Texture(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		static int Wrap(int v, int size) => ((v % size) + size) % size;
		public Color GetPixel(int x, int y) => pixels[Wrap(y, height) * width + Wrap(x, width)];
		public void SetPixel(int x, int y, Color color) => pixels[Wrap(y, height) * width + Wrap(x, width)] = color;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : base(width, height) { }
	}

	/// <summary>The phone camera's image: a frame of black pixels that the host may paint with SetPixel.</summary>
	public class WebCamTexture : Texture
	{
		public bool isPlaying;
		public WebCamTexture() : base(640, 480) { }
		/// <summary>
		/// Only sets the flag: no camera frames arrive, and the size stays fixed at 640 by 480
		/// instead of coming from the device.
		/// </summary>
		public void Play() => isPlaying = true;
	}

	public class Sprite : Object
	{
		public Rect rect;
		public Vector2 pivot;
		public Texture2D texture;
		/// <summary>pivot is given as a fraction of the rect, and read back in pixels, as in Unity.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
			new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture?.name };
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public void RecalculateNormals()
		{
			normals = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 a = vertices[triangles[i]], n = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
				for (int k = 0; k < 3; k++) normals[triangles[i + k]] += n;
			}
			for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;
		bool ownsMaterial;
		/// <summary>The first read gives the renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				// The copy keeps the shared material's name, while Unity's instance gets "
				// (Instance)" appended.
				if (!ownsMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
				ownsMaterial = true;
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownsMaterial = true; }
		}
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer { public Sprite sprite; }

	public class TextMesh : Component
	{
		public string text;
	}

	[Serializable]
	public class AnimatorEvent
	{
		public string trigger, message;
		public float delay;
		public GameObject receiver;
	}

	public class Animator : Component
	{
		public List<AnimatorEvent> events = new List<AnimatorEvent>();
		public List<string> triggers = new List<string>();

		public void SetTrigger(string name)
		{
			if (!triggers.Contains(name)) triggers.Add(name);
			foreach (AnimatorEvent e in events.Where(e => e.trigger == name)) Engine.Schedule(e.delay, e.receiver, e.message);
		}
		public void ResetTrigger(string name) => triggers.Remove(name);
		/// <summary>
		/// Reports whether a trigger of that name is set and not reset, where Unity reads a
		/// separate bool parameter; triggers also stay set here, as no transition consumes them.
		/// </summary>
		public bool GetBool(string name) => triggers.Contains(name);
	}

	public class AnimationClip : Object { }

	[Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed = 1f;
	}

	public class Animation : Component
	{
		public List<AnimationState> states = new List<AnimationState>();
		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		public void AddClip(AnimationClip clip, string newName) => states.Add(new AnimationState { name = newName, clip = clip });
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	/// <summary>Hermite curve through its keys; outside them it holds the first and the last value.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public List<Keyframe> keyList = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) { keyList.AddRange(keys); }

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

		/// <summary>Inserts a key in time order; inner keys get the slope between their neighbours, end keys a flat one.</summary>
		public int AddKey(float time, float value)
		{
			// A key at a time that already has one is inserted beside it, while Unity adds nothing
			// and returns -1.
			int index = keyList.Count(k => k.time < time);
			keyList.Insert(index, new Keyframe(time, value));
			for (int i = 1; i < keyList.Count - 1; i++)
			{
				Keyframe k = keyList[i];
				k.inTangent = k.outTangent = Slope(keyList[i - 1], keyList[i + 1]);
				keyList[i] = k;
			}
			return index;
		}

		static float Slope(Keyframe a, Keyframe b) => (b.value - a.value) / (b.time - a.time);

		/// <summary>Evens out the key's tangents to their mean.</summary>
		public void SmoothTangents(int index, float weight)
		{
			Keyframe k = keyList[index];
			// The weight argument is ignored: tangents always take their mean, which Unity does
			// only for a weight of 0.
			k.inTangent = k.outTangent = (k.inTangent + k.outTangent) / 2f;
			keyList[index] = k;
		}

		public float Evaluate(float time)
		{
			if (keyList.Count == 0) return 0f;
			if (time <= keyList[0].time) return keyList[0].value;
			if (time >= keyList[keyList.Count - 1].time) return keyList[keyList.Count - 1].value;
			int i = keyList.FindLastIndex(k => k.time <= time);
			Keyframe a = keyList[i], b = keyList[i + 1];
			float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		public bool isPlaying;
		/// <summary>
		/// isPlaying stays true until Stop, as no clip runs out here the way it does in Unity.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		/// <summary>
		/// Plays nothing and, unlike Unity, creates no temporary object for the sound.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class ParticleSystem : Component
	{
		public float startLifetime = 5f, time;
		public bool enableEmission = true, isPlaying;
		public void Play() => Play(true);
		/// <summary>
		/// Only sets the flag; withChildren is ignored, no particles are emitted and time never
		/// advances.
		/// </summary>
		public void Play(bool withChildren) => isPlaying = true;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Vector2 textureCoord;
	}

	public abstract class Collider : Component
	{
		/// <summary>Intersects a ray given in local space, whose unit step is one world unit.</summary>
		internal abstract bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector2 uv);
	}

	public class BoxCollider : Collider
	{
		/// <summary>
		/// The box is always centred on its object, as this stub has no center offset like Unity's.
		/// </summary>
		public Vector3 size = Vector3.one;

		internal override bool Intersect(Vector3 o, Vector3 d, out float distance, out Vector2 uv)
		{
			uv = new Vector2(0, 0);
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, lo = { -size.x / 2, -size.y / 2, -size.z / 2 }, hi = { size.x / 2, size.y / 2, size.z / 2 };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9f)
				{
					if (os[i] < lo[i] || os[i] > hi[i]) { distance = 0; return false; }
					continue;
				}
				float t1 = (lo[i] - os[i]) / ds[i], t2 = (hi[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			distance = near;
			return near <= far && near >= 0;
		}
	}

	/// <summary>Tests both faces of each triangle of its MeshFilter's mesh.</summary>
	public class MeshCollider : Collider
	{
		internal override bool Intersect(Vector3 o, Vector3 d, out float distance, out Vector2 uv)
		{
			Mesh mesh = GetComponent<MeshFilter>()?.mesh;
			distance = float.PositiveInfinity;
			uv = new Vector2(0, 0);
			if (mesh == null) return false;
			int[] tris = mesh.triangles;
			Vector3[] v = mesh.vertices;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a, p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-12f) continue;
				Vector3 s = o - a, q = Vector3.Cross(s, e1);
				float bu = Vector3.Dot(s, p) / det, bv = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
				if (bu < 0 || bv < 0 || bu + bv > 1 || t < 0 || t >= distance) continue;
				distance = t;
				if (mesh.uv.Length == v.Length)
					uv = mesh.uv[tris[i]] * (1 - bu - bv) + mesh.uv[tris[i + 1]] * bu + mesh.uv[tris[i + 2]] * bv;
			}
			return !float.IsPositiveInfinity(distance);
		}
	}

	public static class Physics
	{
		/// <summary>The nearest hit along the ray among enabled colliders on the mask's layers.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			Vector3 dir = direction.normalized;
			bool found = false;
			foreach (Collider c in Engine.Live<Collider>().ToArray())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Vector3 o = c.transform.InverseTransformPoint(origin), d = c.transform.InverseTransformPoint(origin + dir) - o;
				if (c.Intersect(o, d, out float distance, out Vector2 uv) && distance <= maxDistance && (!found || distance < hitInfo.distance))
				{
					hitInfo = new RaycastHit { point = origin + dir * distance, distance = distance, collider = c, textureCoord = uv };
					found = true;
				}
			}
			return found;
		}
	}

	public static class Resources
	{
		internal static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

		/// <summary>The assets that the host registered at the path or below it; none when it registered none.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			string p = path.Trim('/');
			return assets.Where(a => (a.path == p || a.path.StartsWith(p + "/")) && a.asset is T).Select(a => (T)a.asset).ToArray();
		}
	}
}
