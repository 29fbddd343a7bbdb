// NGUI replacement: localized text from the CSV the game loads; a missing key answers itself.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds the localization table: a CSV whose first row is "KEY,Language1,Language2,..." and each
/// further row a key with its text in each language.
/// </summary>
public static class Localization
{
    static string[] mLanguages = new string[0];
    static readonly Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    static string mLanguage;
    static int mLanguageIndex = -1;

    /// <summary>The languages the loaded table holds, in column order.</summary>
    public static string[] knownLanguages
    {
        get { return mLanguages; }
    }

    /// <summary>
    /// The language Get answers in. Setting one the table lacks keeps the name; Get then answers
    /// in the table's first language.
    /// </summary>
    public static string language
    {
        get { return mLanguage; }
        set
        {
            mLanguage = value;
            mLanguageIndex = System.Array.IndexOf(mLanguages, value);
            UILocalize.LocalizeAll();
        }
    }

    /// <summary>Loads the table from a CSV text asset; rows add to or replace earlier ones.</summary>
    public static bool LoadCSV(TextAsset asset) { return asset != null && LoadCSV(asset.text); }

    /// <summary>Loads the table from CSV text; rows add to or replace earlier ones.</summary>
    public static bool LoadCSV(string text)
    {
        if (string.IsNullOrEmpty(text)) return false;
        List<List<string>> rows = ParseCSV(text);
        if (rows.Count == 0 || rows[0].Count < 2) return false;
        List<string> header = rows[0];
        mLanguages = header.GetRange(1, header.Count - 1).ToArray();
        for (int r = 1; r < rows.Count; ++r)
        {
            List<string> row = rows[r];
            if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
            string[] values = new string[mLanguages.Length];
            for (int c = 0; c < values.Length; ++c) values[c] = c + 1 < row.Count ? row[c + 1] : string.Empty;
            mDictionary[row[0]] = values;
        }
        mLanguageIndex = System.Array.IndexOf(mLanguages, mLanguage);
        return true;
    }

    /// <summary>True when the table holds the key.</summary>
    public static bool Exists(string key) { return key != null && mDictionary.ContainsKey(key); }

    /// <summary>
    /// The key's text in the current language, falling back to the first language when that
    /// column is empty; the key itself when the table does not hold it.
    /// </summary>
    public static string Get(string key)
    {
        string[] values;
        if (key == null || !mDictionary.TryGetValue(key, out values)) return key;
        if (mLanguageIndex >= 0 && mLanguageIndex < values.Length && !string.IsNullOrEmpty(values[mLanguageIndex]))
        {
            return values[mLanguageIndex];
        }
        if (values.Length > 0 && !string.IsNullOrEmpty(values[0])) return values[0];
        return key;
    }

    /// <summary>Splits CSV text into rows of fields; quoted fields may hold commas, quotes ("") and line breaks.</summary>
    static List<List<string>> ParseCSV(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char ch = text[i];
            if (quoted)
            {
                if (ch == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        ++i;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else
                {
                    field.Append(ch);
                }
            }
            else if (ch == '"' && field.Length == 0) quoted = true;
            else if (ch == ',')
            {
                row.Add(field.ToString());
                field.Length = 0;
            }
            else if (ch == '\n' || ch == '\r')
            {
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                row.Add(field.ToString());
                field.Length = 0;
                if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                row = new List<string>();
            }
            else
            {
                field.Append(ch);
            }
        }
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}

/// <summary>
/// Puts the localized text of its key on the label beside it when enabled and when the language
/// changes.
/// </summary>
public class UILocalize : MonoBehaviour
{
    static readonly List<UILocalize> mActive = new List<UILocalize>();

    /// <summary>The localization key; empty means the label's text at start.</summary>
    public string key;

    /// <summary>Sets the label's text.</summary>
    public string value
    {
        set
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null) label.text = value;
        }
    }

    protected void OnEnable()
    {
        mActive.Add(this);
        Localize();
    }

    protected void OnDisable() { mActive.Remove(this); }

    /// <summary>Shows the key's text in the current language.</summary>
    public void Localize()
    {
        if (string.IsNullOrEmpty(key))
        {
            UILabel label = GetComponent<UILabel>();
            if (label == null) return;
            key = label.text;
        }
        if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
    }

    internal static void LocalizeAll()
    {
        foreach (UILocalize loc in mActive.ToArray()) loc.Localize();
    }
}
