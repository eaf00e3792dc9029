// Stand-in for the PreviewLabs PlayerPrefs save library: typed key/value settings held in memory and written to one text file on Flush.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		public static string file_path = Path.Combine(Directory.GetCurrentDirectory(), "ralvelia.prefs");

		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private static string loaded_path;

		public static bool HasKey(string key)
		{
			EnsureLoaded();
			return values.ContainsKey(key);
		}

		public static int GetInt(string key) => GetInt(key, 0);
		public static long GetLong(string key) => GetLong(key, 0L);
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static bool GetBool(string key) => GetBool(key, false);
		public static string GetString(string key) => GetString(key, "");

		public static int GetInt(string key, int defaultValue)
		{
			object value = Get(key);
			switch (value)
			{
				case int i: return i;
				case long l: return (int)l;
				case float f: return (int)f;
				case bool b: return b ? 1 : 0;
				case string s: return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : defaultValue;
			}
			return defaultValue;
		}

		public static long GetLong(string key, long defaultValue)
		{
			object value = Get(key);
			switch (value)
			{
				case int i: return i;
				case long l: return l;
				case float f: return (long)f;
				case bool b: return b ? 1L : 0L;
				case string s: return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed) ? parsed : defaultValue;
			}
			return defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object value = Get(key);
			switch (value)
			{
				case int i: return i;
				case long l: return l;
				case float f: return f;
				case bool b: return b ? 1f : 0f;
				case string s: return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) ? parsed : defaultValue;
			}
			return defaultValue;
		}

		public static bool GetBool(string key, bool defaultValue)
		{
			object value = Get(key);
			switch (value)
			{
				case int i: return i != 0;
				case long l: return l != 0;
				case float f: return f != 0f;
				case bool b: return b;
				case string s:
					if (bool.TryParse(s, out bool parsed))
					{
						return parsed;
					}
					return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? number != 0 : defaultValue;
			}
			return defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object value = Get(key);
			switch (value)
			{
				case string s: return s;
				case float f: return f.ToString("R", CultureInfo.InvariantCulture);
				case null: return defaultValue;
			}
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetLong(string key, long value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetBool(string key, bool value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");

		public static void DeleteAll()
		{
			values.Clear();
			loaded_path = file_path;
		}

		public static void Flush()
		{
			EnsureLoaded();
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in values)
			{
				text.Append(Escape(pair.Key)).Append('\t');
				switch (pair.Value)
				{
					case int i: text.Append("i\t").Append(i.ToString(CultureInfo.InvariantCulture)); break;
					case long l: text.Append("l\t").Append(l.ToString(CultureInfo.InvariantCulture)); break;
					case float f: text.Append("f\t").Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
					case bool b: text.Append("b\t").Append(b ? "1" : "0"); break;
					default: text.Append("s\t").Append(Escape((string)pair.Value)); break;
				}
				text.Append('\n');
			}
			string directory = Path.GetDirectoryName(file_path);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}
			File.WriteAllText(file_path, text.ToString());
		}

		private static object Get(string key)
		{
			EnsureLoaded();
			return values.TryGetValue(key, out object value) ? value : null;
		}

		private static void Set(string key, object value)
		{
			EnsureLoaded();
			values[key] = value;
		}

		private static void EnsureLoaded()
		{
			if (loaded_path == file_path)
			{
				return;
			}
			loaded_path = file_path;
			values.Clear();
			if (!File.Exists(file_path))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(file_path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
				{
					continue;
				}
				string key = Unescape(parts[0]);
				string raw = parts[2];
				switch (parts[1])
				{
					case "i":
						if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
						{
							values[key] = i;
						}
						break;
					case "l":
						if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
						{
							values[key] = l;
						}
						break;
					case "f":
						if (float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
						{
							values[key] = f;
						}
						break;
					case "b":
						values[key] = raw == "1" || raw == "True" || raw == "true";
						break;
					case "s":
						values[key] = Unescape(raw);
						break;
				}
			}
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string text)
		{
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					i++;
					switch (text[i])
					{
						case 't': result.Append('\t'); break;
						case 'n': result.Append('\n'); break;
						case 'r': result.Append('\r'); break;
						default: result.Append(text[i]); break;
					}
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
