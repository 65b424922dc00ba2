// Stand-in for the Zenmetor framework's Zenmetor.Localization.Strings: looks texts up in the shipped strings table
// Resources/Strings/<locale>.txt (lines "KEY=text", "\n" for a line break, "#" starts a comment), falling back to the
// English table, and answers the key itself for a key that no table holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Zenmetor.Localization
{
	public static class Strings
	{
		const string DefaultLocale = "en";

		static string locale = DefaultLocale;
		static Dictionary<string, string> table;
		static Dictionary<string, string> fallback;

		/// <summary>The current locale; setting it (even to the same value) reloads the table.</summary>
		public static string Locale
		{
			get { return locale; }
			set
			{
				locale = string.IsNullOrEmpty(value) ? DefaultLocale : value;
				table = null;
			}
		}

		public static string GetString(string key)
		{
			if (key == null)
				return null;
			string text;
			if (Lookup(key, out text))
				return Boot.DecorationOfLocalizedStringsEnabled ? "[" + text + "]" : text;
			return key;
		}

		public static string GetStringFormat(string key, params object[] args)
		{
			return Format(GetString(key), args);
		}

		/// <summary>A text in a context: the table's "context|key" entry, else the plain key's.</summary>
		public static string GetParticularString(string context, string key)
		{
			if (key == null)
				return null;
			string text;
			if (context != null && Lookup(context + "|" + key, out text))
				return text;
			return GetString(key);
		}

		public static string GetParticularStringFormat(string context, string key, params object[] args)
		{
			return Format(GetParticularString(context, key), args);
		}

		static string Format(string text, object[] args)
		{
			if (args == null || args.Length == 0)
				return text;
			return string.Format(CultureInfo.InvariantCulture, text, args);
		}

		static bool Lookup(string key, out string text)
		{
			if (table == null)
				table = Load(locale);
			if (table.TryGetValue(key, out text))
				return true;
			if (locale == DefaultLocale)
				return false;
			if (fallback == null)
				fallback = Load(DefaultLocale);
			return fallback.TryGetValue(key, out text);
		}

		static Dictionary<string, string> Load(string name)
		{
			var result = new Dictionary<string, string>(StringComparer.Ordinal);
			var asset = Resources.Load("Strings/" + name, typeof(TextAsset)) as TextAsset;
			if (asset == null)
				return result;
			foreach (var raw in asset.text.Split('\n'))
			{
				var line = raw.TrimEnd('\r');
				if (line.Length == 0 || line[0] == '#')
					continue;
				int eq = line.IndexOf('=');
				if (eq <= 0)
					continue;
				result[line.Substring(0, eq)] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
			return result;
		}
	}
}
