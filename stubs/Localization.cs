// Replacement (stand-in) for I2 Localization's LocalizationManager (namespace I2.Loc). It reads the
// terms table that ships with the app, Application.streamingAssetsPath + "/I2Languages.csv":
// first row "Key,English[en],Russian[ru]" (one column a language, its name and code), then one
// row a term; fields may be quoted ("" inside quotes is a quote). Loaded on first use and again
// whenever the streaming assets path changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		/// <summary>Raised when CurrentLanguage changes.</summary>
		public static event Action OnLocalizeEvent;

		static string loadedFile;
		static List<string> languages = new List<string>();
		static List<string> codes = new List<string>();
		static Dictionary<string, List<string>> terms = new Dictionary<string, List<string>>();
		static string currentLanguage = "English";

		/// <summary>The language's name, "English" or "Russian"; setting a language the table lacks does nothing.</summary>
		public static string CurrentLanguage {
			get { return currentLanguage; }
			set {
				if (!HasLanguage(value) || value == currentLanguage)
					return;
				currentLanguage = value;
				if (OnLocalizeEvent != null)
					OnLocalizeEvent();
			}
		}

		/// <summary>The current language's code ("en", "ru"); empty when the table lacks it.</summary>
		public static string CurrentLanguageCode {
			get {
				Load();
				int i = languages.IndexOf(currentLanguage);
				return i < 0 ? string.Empty : codes[i];
			}
		}

		public static bool HasLanguage(string language)
		{
			Load();
			return languages.Contains(language);
		}

		/// <summary>The term's text in the current language, or the term itself when the table has none.</summary>
		public static string GetTermTranslation(string term)
		{
			string translation;
			return TryGetTermTranslation(term, out translation) ? translation : term;
		}

		/// <summary>False (and null) when the term or its text in the current language is missing.</summary>
		public static bool TryGetTermTranslation(string term, out string translation)
		{
			translation = null;
			Load();
			List<string> row;
			int i = languages.IndexOf(currentLanguage);
			if (term == null || i < 0 || !terms.TryGetValue(term, out row) || i + 1 >= row.Count || row[i + 1].Length == 0)
				return false;
			translation = row[i + 1];
			return true;
		}

		static void Load()
		{
			string file = Application.streamingAssetsPath + "/I2Languages.csv";
			if (file == loadedFile)
				return;
			loadedFile = file;
			languages.Clear();
			codes.Clear();
			terms.Clear();
			// Without the table there are no languages and no terms.
			if (!File.Exists(file))
				return;

			List<List<string>> rows = ParseCsv(File.ReadAllText(file));
			for (int c = 1; rows.Count > 0 && c < rows[0].Count; c++) {
				string header = rows[0][c];
				int open = header.IndexOf('[');
				int close = header.IndexOf(']', open + 1);
				languages.Add((open < 0 ? header : header.Substring(0, open)).Trim());
				codes.Add(open < 0 || close < 0 ? string.Empty : header.Substring(open + 1, close - open - 1).Trim());
			}
			for (int r = 1; r < rows.Count; r++) {
				if (rows[r][0].Length > 0)
					terms[rows[r][0]] = rows[r];
			}
		}

		static List<List<string>> ParseCsv(string text)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++) {
				char ch = text[i];
				if (quoted) {
					if (ch != '"')
						field.Append(ch);
					else if (i + 1 < text.Length && text[i + 1] == '"')
						field.Append(text[++i]);
					else
						quoted = false;
				} else if (ch == '"') {
					quoted = true;
				} else if (ch == ',') {
					row.Add(field.ToString());
					field.Clear();
				} else if (ch == '\n' || ch == '\r') {
					if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					row.Add(field.ToString());
					field.Clear();
					if (row.Count > 1 || row[0].Length > 0)
						rows.Add(row);
					row = new List<string>();
				} else {
					field.Append(ch);
				}
			}
			row.Add(field.ToString());
			if (row.Count > 1 || row[0].Length > 0)
				rows.Add(row);
			return rows;
		}
	}
}
