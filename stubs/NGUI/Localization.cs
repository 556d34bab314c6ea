// Replacement for NGUI's Localization: reads Resources/Localization (CSV: KEY,<language>,...), picks a language column, remembers it in PlayerPrefs "Language".
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static Dictionary<string, string[]> entries;
	static string[] languages;
	static string current;
	static int column;

	public static string language
	{
		get { Load(); return current; }
		// Only picks the column and saves its name. NGUI also broadcasts OnLocalize on a change so
		// that localized widgets refresh; nothing is told here.
		set
		{
			Load();
			int i = System.Array.IndexOf(languages, value);
			column = i < 0 ? 0 : i;
			current = languages.Length > 0 ? languages[column] : value;
			PlayerPrefs.SetString("Language", current);
		}
	}

	// The value in the current language, else in the first language, else the key itself.
	public static string Get(string key, bool warnIfMissing = true)
	{
		Load();
		if (key != null && entries.TryGetValue(key, out string[] values))
		{
			string s = column < values.Length ? values[column] : null;
			if (string.IsNullOrEmpty(s) && values.Length > 0) s = values[0];
			if (s != null) return s;
		}
		if (warnIfMissing) Debug.LogWarning("Localization key not found: '" + key + "'");
		return key;
	}

	public static bool Has(string key)
	{
		Load();
		return key != null && entries.ContainsKey(key);
	}

	static void Load()
	{
		if (entries != null) return;
		entries = new Dictionary<string, string[]>();
		languages = new string[0];
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		List<List<string>> rows = asset != null ? ReadCsv(asset.text) : new List<List<string>>();
		if (rows.Count > 0)
		{
			languages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
			for (int r = 1; r < rows.Count; r++)
				if (rows[r].Count > 0 && rows[r][0].Length > 0)
					entries[rows[r][0]] = rows[r].GetRange(1, rows[r].Count - 1).ConvertAll(v => v.Replace("\\n", "\n")).ToArray();
		}
		int i = System.Array.IndexOf(languages, PlayerPrefs.GetString("Language", languages.Length > 0 ? languages[0] : "English"));
		column = i < 0 ? 0 : i;
		current = languages.Length > 0 ? languages[column] : "English";
	}

	// CSV with quoted fields ("" for a quote; commas and line breaks allowed inside quotes).
	static List<List<string>> ReadCsv(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				row.Add(field.ToString());
				field.Clear();
				if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
				row = new List<string>();
			}
			else field.Append(c);
		}
		row.Add(field.ToString());
		if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
		return rows;
	}
}
