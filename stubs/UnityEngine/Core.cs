// Stand-in for Unity's object model and player loop: Object, GameObject, Component, Transform,
// MonoBehaviour, coroutines, Time, Input and Debug. The host (player/ or a test) builds the scene
// and drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;

		public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		public static Object Instantiate(Object original) => Engine.Instantiate(original, null, Quaternion.identity);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate(original, position, rotation);
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();
		/// <summary>
		/// Does nothing, as this stub has no scene loads for an object to survive.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		public int layer;
		internal bool active = true;
		internal bool isPrefab;
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			Attach(transform);
			Engine.objects.Add(this);
			foreach (Type t in components.Where(t => t != typeof(RectTransform))) AddComponent(t);
		}

		internal void Attach(Component c) { c.gameObject = this; components.Add(c); }
		internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.ToArray().SelectMany(c => c.gameObject.Tree()));

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) Engine.Wake(this);
			if (was && !activeInHierarchy) foreach (MonoBehaviour m in Tree().SelectMany(g => g.components.OfType<MonoBehaviour>())) m.StopAllCoroutines();
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			Attach(c);
			if (!Engine.loading && !isPrefab && activeInHierarchy) Engine.Wake(this);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		public void SendMessage(string methodName) => Engine.SendMessage(this, methodName, null, false);
		public void SendMessage(string methodName, object value) => Engine.SendMessage(this, methodName, value, true);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag => gameObject.tag;
		/// <summary>
		/// A plain field on every component, where Unity has it only on some kinds; setting it here
		/// calls neither OnEnable nor OnDisable.
		/// </summary>
		public bool enabled = true;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent => parentTransform;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
			if (!worldPositionStays) return;
			position = pos;
			rotation = rot;
			localScale = p == null ? scale : new Vector3(scale.x / p.lossyScale.x, scale.y / p.lossyScale.y, scale.z / p.lossyScale.z);
		}

		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
		public Vector3 position
		{
			get => parent == null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}
		public Vector3 eulerAngles => rotation.eulerAngles;
		public Vector3 localEulerAngles => localRotation.eulerAngles;
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

		/// <summary>Finds a descendant by a path of names such as "a/b/c", inactive ones included.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public class MonoBehaviour : Component
	{
		internal readonly List<Coroutine> routines = new List<Coroutine>();
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(this, routine);
			routines.Add(c);
			// Starts even when the object is inactive, where Unity refuses and logs an error.
			c.Step();
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines) c.done = true;
			routines.Clear();
		}

		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// A running coroutine. It waits a frame on null or any other value, scaled seconds on
	/// WaitForSeconds, the end of another Coroutine, and runs a yielded IEnumerator (a WWW or an
	/// HTTP request among them) as a nested step until that one is done.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		int readyFrame;
		float resumeAt;
		Coroutine waitOn;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		internal void Step()
		{
			if (done || Time.frameCount < readyFrame || Time.time < resumeAt || (waitOn != null && !waitOn.done)) return;
			waitOn = null;
			try
			{
				while (stack.Count > 0)
				{
					IEnumerator top = stack.Peek();
					if (!top.MoveNext()) { stack.Pop(); continue; }
					if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
					readyFrame = Time.frameCount + 1;
					if (top.Current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
					waitOn = top.Current as Coroutine;
					return;
				}
			}
			catch (Exception e) { Debug.LogException(e); }
			done = true;
			owner.routines.Remove(this);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1f;
		/// <summary>
		/// Equals time, because this stub loads one scene per Reset, while Unity restarts it at
		/// each load.
		/// </summary>
		public static float timeSinceLevelLoad => time;
	}

	/// <summary>
	/// Only the keys the scripts use; the numeric values differ from Unity's KeyCode.
	/// </summary>
	public enum KeyCode { None, Space, K, F5, F10, F11, F12 }

	public static class Input
	{
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		/// <summary>The device's acceleration; the host sets it.</summary>
		public static Vector3 acceleration;
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		/// <summary>
		/// Same as GetKeyDown: a pressed key counts for one frame only, while Unity's GetKey stays
		/// true as long as the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) => down.Contains(key);
		/// <summary>
		/// Only button 0 exists here, tied to Engine.Trigger.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && Engine.Trigger;
	}

	public static class Debug
	{
		public static void Log(object message) => Engine.Output(message == null ? "Null" : message.ToString());
		public static void LogError(object message) => Engine.Output("Error: " + message);
		public static void LogException(Exception e) => Engine.Output("Exception: " + (e.InnerException ?? e));
	}
}
