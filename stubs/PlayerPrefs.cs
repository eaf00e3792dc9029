// Stand-in for the PreviewLabs PlayerPrefs save library: typed key/value settings held in memory and written to one text file on Flush.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		/// <summary>
		/// Where Flush writes; a new path is read at the next access.
		/// </summary>
		public static string file_path = Path.Combine(Directory.GetCurrentDirectory(), "ralvelia.prefs");

		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private static string loaded_path;

		public static bool HasKey(string key)
		{
			Load();
			return values.ContainsKey(key);
		}

		public static int GetInt(string key) => (int)Get(key, 0);
		public static long GetLong(string key) => (long)Get(key, 0L);
		public static float GetFloat(string key) => (float)Get(key, 0f);
		public static bool GetBool(string key) => (bool)Get(key, false);
		public static string GetString(string key, string defaultValue) => (string)Get(key, defaultValue);

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetLong(string key, long value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetBool(string key, bool value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);

		/// <summary>
		/// One line a key: key, type letter (i, l, f, b, s) and value, split by tabs.
		/// </summary>
		public static void Flush()
		{
			Load();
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
			File.WriteAllText(file_path, text.ToString());
		}

		private static object Get(string key, object defaultValue)
		{
			Load();
			return values.TryGetValue(key, out object value) ? value : defaultValue;
		}

		private static void Set(string key, object value)
		{
			Load();
			values[key] = value;
		}

		private static void Load()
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
				string raw = parts[2];
				switch (parts[1])
				{
					case "i": values[Unescape(parts[0])] = int.Parse(raw, CultureInfo.InvariantCulture); break;
					case "l": values[Unescape(parts[0])] = long.Parse(raw, CultureInfo.InvariantCulture); break;
					case "f": values[Unescape(parts[0])] = float.Parse(raw, CultureInfo.InvariantCulture); break;
					case "b": values[Unescape(parts[0])] = (raw == "1"); break;
					case "s": values[Unescape(parts[0])] = Unescape(raw); break;
				}
			}
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
		}

		private static string Unescape(string text)
		{
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length)
				{
					i++;
					result.Append(text[i] == 't' ? '\t' : (text[i] == 'n' ? '\n' : text[i]));
				}
				else
				{
					result.Append(text[i]);
				}
			}
			return result.ToString();
		}
	}
}
