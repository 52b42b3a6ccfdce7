// Stand-in for Unity's platform services: PlayerPrefs kept in a file, Application, Screen and
// SystemInfo answering for this machine, WWW as a real HTTP GET, and JsonUtility.ToJson.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
		Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
		Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian
	}

	public static class Application
	{
		/// <summary>Where PlayerPrefs and the scripts' files are kept; the host may point it elsewhere.</summary>
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ghost-shooter");
		/// <summary>
		/// A fixed value that the host may overwrite, where Unity's Application.version is
		/// read-only and comes from the player settings.
		/// </summary>
		public static string version = "1.0";
		public static string bundleIdentifier = "com.example.ghostshooter";
		public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		/// <summary>The language of the user interface culture, by its English name.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				while (!c.IsNeutralCulture && !c.Parent.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
				return Enum.TryParse(c.EnglishName.Split(" (")[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
			}
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1920 x 1080 unless the host assigns other numbers, where Unity reports the real
		/// screen or window size.
		/// </summary>
		public static int width = 1920, height = 1080;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
		/// <summary>
		/// Accelerometer and gyroscope always report absent, and graphics memory and texture size
		/// report zero, where Unity gives the device's own values.
		/// </summary>
		public static bool supportsAccelerometer => false;
		public static bool supportsGyroscope => false;
		public static int graphicsMemorySize => 0;
		public static int maxTextureSize => 0;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
	}

	/// <summary>Values kept in PlayerPrefs.json under Application.persistentDataPath, written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		internal static string loadedFrom;

		static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, string> Values
		{
			get
			{
				if (loadedFrom == File) return values;
				values = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
				loadedFrom = File;
				return values;
			}
		}

		static void Set(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values));
		}

		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void SetInt(string key, int value) => Set(key, "i" + value);
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) && v[0] == 'i' ? int.Parse(v.Substring(1)) : defaultValue;
		public static void SetString(string key, string value) => Set(key, "s" + value);
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue;
		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}

	/// <summary>An HTTP GET that starts when it is made; a coroutine that yields it waits until it is done.</summary>
	public class WWW : IEnumerator
	{
		static readonly HttpClient client = new HttpClient();
		/// <summary>Requests made and not yet answered.</summary>
		public static int Pending;
		volatile bool done;
		string body = "", failure;

		public WWW(string url)
		{
			Interlocked.Increment(ref Pending);
			Task.Run(async () =>
			{
				try
				{
					using HttpResponseMessage r = await client.GetAsync(url);
					body = await r.Content.ReadAsStringAsync();
					if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { failure = e.Message; }
				done = true;
				Interlocked.Decrement(ref Pending);
			});
		}

		public bool isDone => done;
		public string text => done ? body : "";
		public string error => done ? failure : null;
		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		bool IEnumerator.MoveNext() => !done;
		object IEnumerator.Current => null;
		void IEnumerator.Reset() { }
	}

	public static class JsonUtility
	{
		/// <summary>Public fields in declaration order, nested [Serializable] classes and arrays included; null strings are written empty.</summary>
		public static string ToJson(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj, obj.GetType());
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object v, Type t)
		{
			if (t == typeof(string)) sb.Append(JsonSerializer.Serialize((string)v ?? ""));
			else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
			else if (t.IsEnum) sb.Append(Convert.ToInt32(v));
			else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			else if (typeof(IList).IsAssignableFrom(t))
			{
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				sb.Append('[');
				sb.Append(string.Join(",", ((IList)v ?? new object[0]).Cast<object>().Select(x => { StringBuilder s = new StringBuilder(); Write(s, x, e); return s.ToString(); })));
				sb.Append(']');
			}
			else
			{
				v = v ?? RuntimeHelpers.GetUninitializedObject(t);
				sb.Append('{');
				// Only public fields are written, so a private field marked [SerializeField],
				// which Unity writes, is skipped, and a nested class is written whether or not it
				// is marked [Serializable], which Unity requires.
				sb.Append(string.Join(",", t.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsNotSerialized).Select(f =>
				{
					StringBuilder s = new StringBuilder("\"" + f.Name + "\":");
					Write(s, f.GetValue(v), f.FieldType);
					return s.ToString();
				})));
				sb.Append('}');
			}
		}
	}
}
