// Stand-in for the Unity player's host side: what a loaded scene and the player loop do, as an API
// for the program in player/ and for the tests. Build a scene, run a frame with a given deltaTime,
// press keys or hold the trigger for the next frame, tie animation events to triggers, quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static bool loading;
		static readonly List<(float at, Object target)> destroyQueue = new List<(float, Object)>();
		static readonly List<(float at, GameObject target, string message)> messages = new List<(float, GameObject, string)>();
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>Mouse button 0, which a headset's trigger sends: held while true.</summary>
		public static bool Trigger;
		/// <summary>Debug.Log lines and UI text changes; written to the console instead when Echo is set.</summary>
		public static readonly List<string> Log = new List<string>();
		public static bool Echo;

		public static void Output(string line)
		{
			if (Echo) Console.WriteLine(line);
			else lock (Log) Log.Add(line);
		}

		/// <summary>Forgets every object, the clock, the input and the log, as a new launch of the player.</summary>
		public static void Reset()
		{
			objects.Clear(); destroyQueue.Clear(); messages.Clear(); pressed.Clear(); Input.down.Clear(); Log.Clear();
			Resources.assets.Clear();
			PlayerPrefs.loadedFrom = null;
			Trigger = false;
			Time.time = Time.deltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
		}

		/// <summary>Runs build, then wakes what it made, as a scene that has finished loading.</summary>
		public static void LoadScene(Action build)
		{
			loading = true;
			try { build(); }
			finally { loading = false; }
			foreach (GameObject go in objects.ToArray()) if (go.activeInHierarchy) Wake(go);
		}

		/// <summary>Makes a built object and its children a template that the scene never runs.</summary>
		public static void MakePrefab(GameObject go)
		{
			foreach (GameObject g in go.Tree()) { g.isPrefab = true; objects.Remove(g); }
		}

		public static void AddResource(string path, Object asset) => Resources.assets.Add((path.Trim('/'), asset));

		/// <summary>An animation event: when trigger is set on the animator, message goes to receiver (its own object by default) after delay.</summary>
		public static void Tie(Animator animator, string trigger, string message, float delay, GameObject receiver = null) =>
			animator.events.Add(new AnimatorEvent { trigger = trigger, message = message, delay = delay, receiver = receiver ?? animator.gameObject });

		internal static void Schedule(float delay, GameObject target, string message) => messages.Add((Time.time + delay, target, message));

		public static void Press(KeyCode key) => pressed.Add(key);

		public static void Frame(float deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.down.Clear();
			Input.down.UnionWith(pressed);
			pressed.Clear();

			MonoBehaviour[] running = Live<MonoBehaviour>().ToArray();
			foreach (MonoBehaviour b in running)
				if (Runs(b) && !b.started) { b.started = true; Call(b, "Start"); }
			foreach (MonoBehaviour b in running)
				if (Runs(b) && b.started) Call(b, "Update");
			foreach (var m in messages.Where(m => m.at <= Time.time).ToArray())
			{
				messages.Remove(m);
				if (m.target != null && m.target.activeInHierarchy) SendMessage(m.target, m.message, null, false);
			}
			foreach (MonoBehaviour b in Live<MonoBehaviour>().ToArray())
				foreach (Coroutine c in b.routines.ToArray()) c.Step();
			foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToArray())
			{
				destroyQueue.Remove(d);
				DestroyNow(d.target);
			}
		}

		public static void Quit()
		{
			foreach (MonoBehaviour b in Live<MonoBehaviour>().ToArray()) Call(b, "OnApplicationQuit");
		}

		static bool Runs(MonoBehaviour b) => b && b.enabled && b.awoken && b.gameObject.activeInHierarchy;

		internal static IEnumerable<T> Live<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());

		internal static void Wake(GameObject go)
		{
			foreach (MonoBehaviour b in go.Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
			{
				if (b.awoken) continue;
				b.awoken = true;
				Call(b, "Awake");
				Call(b, "OnEnable");
			}
		}

		static MethodInfo Find(Type type, string name, int parameters)
		{
			if (methods.TryGetValue((type, name, parameters), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
			return methods[(type, name, parameters)] = found;
		}

		/// <summary>Calls a message by name if the component has it; an IEnumerator it returns runs as a coroutine.</summary>
		static bool Call(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo m = hasArg ? Find(b.GetType(), name, 1) ?? Find(b.GetType(), name, 0) : Find(b.GetType(), name, 0);
			if (m == null) return false;
			try
			{
				object result = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator routine) b.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		internal static void SendMessage(GameObject go, string name, object arg, bool hasArg)
		{
			bool received = false;
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray()) received |= Call(b, name, arg, hasArg);
			if (!received) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (obj != null) destroyQueue.Add((Time.time + delay, obj));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				go.transform.parent?.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour b)
				{
					b.StopAllCoroutines();
					if (b.awoken) Call(b, "OnDestroy");
				}
				if (!(c is Transform)) c.gameObject.components.Remove(c);
			}
			obj.destroyed = true;
		}

		/// <summary>A deep copy of the object's hierarchy, its components and their public fields; references inside the copied hierarchy point at the copies.</summary>
		internal static Object Instantiate(Object original, Vector3? position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = Clone(source, null, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
			copy.transform.position = position ?? source.transform.position;
			copy.transform.rotation = position == null ? source.transform.rotation : rotation;
			if (copy.activeInHierarchy) Wake(copy);
			return (Object)map[original];
		}

		static GameObject Clone(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			go.tag = source.tag;
			go.layer = source.layer;
			go.active = source.active;
			map[source] = go;
			map[source.transform] = go.transform;
			Transform t = go.transform, s = source.transform;
			t.SetParent(parent, false);
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			if (s is RectTransform rs) ((RectTransform)t).sizeDelta = rs.sizeDelta;
			foreach (Component c in source.components.Where(c => !(c is Transform)))
			{
				Component n = (Component)Activator.CreateInstance(c.GetType());
				go.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in s.children) Clone(child.gameObject, t, map);
			return go;
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			for (Type t = source.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && TryCopy(f.GetValue(source), map, out object value)) f.SetValue(target, value);
			if (source is Component c) ((Component)target).enabled = c.enabled;
		}

		/// <summary>Copies a serialized value: objects are remapped, arrays, lists and [Serializable] classes copied deep.</summary>
		static bool TryCopy(object value, Dictionary<object, object> map, out object copy)
		{
			copy = value;
			if (value == null || value is string || value.GetType().IsValueType) return true;
			if (value is Object o) { copy = map.TryGetValue(o, out object m) ? m : o; return true; }
			Type type = value.GetType();
			if (value is Array a)
			{
				Array n = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { TryCopy(a.GetValue(i), map, out object e); n.SetValue(e, i); }
				copy = n;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) { TryCopy(item, map, out object e); n.Add(e); }
				copy = n;
				return true;
			}
			if (!type.IsSerializable || type.Namespace?.StartsWith("System") == true) return false;
			copy = RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value, copy, map);
			return true;
		}
	}
}
