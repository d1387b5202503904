/*
 * Each named store is a Data object cached by name. Load creates it from prefs/name.json under the
 * persistent data path, and the static Get, Set and HasKey use the store named "prefs". Values
 * stay unpacked in memory. Save packs each value into a [type, value] pair before writing JSON,
 * and the Data constructor unpacks them, so ints, longs and dates come back as their own types.
 * Set only marks a store dirty, and nothing is written until Save runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BookStore;
using UnityEngine;

/// <summary>
/// Named key-value stores kept as JSON files under Application.persistentDataPath/prefs. Each
/// value is written with its type, so it reads back as the type it was set with.
/// </summary>
public static class Prefs
{
    const string SHARED_NAME = "prefs";

    /// <summary>
    /// The cache is keyed by name only, so whether a store is temporary is fixed by the first Load
    /// of that name; a later Load with temporary false returns the same memory-only store.
    /// </summary>
    static readonly Dictionary<string, Data> loaded = new Dictionary<string, Data>();
    /// <summary>
    /// This holds the persistent data path the cache was filled for. When it differs, the cache is
    /// emptied.
    /// </summary>
    static string loadedPath;

    public class Data
    {
        /// <summary>
        /// Set, DeleteKey and DeleteAll set this flag, and Save clears it, even on a temporary
        /// store.
        /// </summary>
        public bool dirty;

        readonly string path;
        Hashtable values = new Hashtable();

        public Data(string path)
        {
            this.path = path;
            // A null path marks a temporary store, which starts empty.
            if (path != null && File.Exists(path))
            {
                try
                {
                    var stored = JSON.JsonDecode(File.ReadAllText(path)) as Hashtable;
                    if (stored != null)
                    {
                        foreach (DictionaryEntry entry in stored)
                        {
                            // Keys are turned into strings, and an entry that is not a valid pair
                            // unpacks to null, so Get gives the default for it.
                            values[entry.Key.ToString()] = Unpack(entry.Value);
                        }
                    }
                }
                catch (Exception e)
                {
                    // If the file cannot be read, the error is logged and the store starts empty;
                    // the next Save replaces the file with what is in memory.
                    Debug.LogException(e);
                    values = new Hashtable();
                }
            }
        }

        public T Get<T>(string key, T defaultValue = default(T))
        {
            return values.Get<T>(key, defaultValue);
        }

        public void Set(string key, object value)
        {
            // The value is stored exactly as given; only Pack, at Save time, decides how it is
            // written.
            values[key] = value;
            dirty = true;
        }

        public bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public void DeleteKey(string key)
        {
            if (values.ContainsKey(key))
            {
                values.Remove(key);
                dirty = true;
            }
        }

        public void DeleteAll()
        {
            values.Clear();
            dirty = true;
        }

        /// <summary>
        /// A copy of every entry, so the store may change while the copy is walked.
        /// </summary>
        public Hashtable GetData()
        {
            return new Hashtable(values);
        }

        /// <summary>
        /// Writes the file; a temporary store only stays in memory.
        /// </summary>
        public void Save()
        {
            // The flag is cleared before the path check, so a temporary store does not keep
            // counting as changed.
            dirty = false;
            if (path == null)
            {
                return;
            }

            var stored = new Hashtable();
            foreach (DictionaryEntry entry in values)
            {
                stored[entry.Key] = Pack(entry.Value);
            }
            // The prefs folder is created on the first write.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JSON.JsonEncode(stored));
        }
    }

    /// <summary>
    /// The store of that name, read from its file the first time; later calls give the same
    /// store until Application.persistentDataPath changes.
    /// </summary>
    public static Data Load(string name, bool temporary = false)
    {
        if (loadedPath != Application.persistentDataPath)
        {
            loaded.Clear();
            loadedPath = Application.persistentDataPath;
        }

        Data data;
        if (!loaded.TryGetValue(name, out data))
        {
            data = new Data(temporary ? null : loadedPath + "/prefs/" + name + ".json");
            loaded[name] = data;
        }
        return data;
    }

    static Data Shared
    {
        get { return Load(SHARED_NAME); }
    }

    public static T Get<T>(string key, T defaultValue = default(T))
    {
        return Shared.Get<T>(key, defaultValue);
    }

    public static void Set(string key, object value)
    {
        Shared.Set(key, value);
    }

    public static bool HasKey(string key)
    {
        return Shared.HasKey(key);
    }

    /// <summary>
    /// Writes the shared store and, unless all is false, every other loaded store that changed.
    /// </summary>
    public static void Save(bool all = true)
    {
        // The shared store is written even when unchanged. It is then clean, so the loop below
        // does not write it a second time.
        Shared.Save();
        if (all)
        {
            // The loop walks a copy of the values.
            foreach (Data data in new List<Data>(loaded.Values))
            {
                if (data.dirty)
                {
                    data.Save();
                }
            }
        }
    }

    /// <summary>
    /// [type, value] pairs: "i" int, "l" long, "f" float, "d" double, "b" bool, "s" string,
    /// "t" DateTime, "li" List of int, "h" table, "a" list; null stays null.
    /// </summary>
    static object Pack(object value)
    {
        if (value == null) return null;
        // JSON numbers are doubles, so an int is written as one and restored by its "i" tag: 5
        // becomes ["i", 5.0], which reads back as int 5.
        if (value is int) return Pair("i", (double)(int)value);
        // A long is written as text because a double holds only 53 bits exactly. For example,
        // 9007199254740993 would come back off by one.
        if (value is long) return Pair("l", ((long)value).ToString(CultureInfo.InvariantCulture));
        if (value is float) return Pair("f", (double)(float)value);
        if (value is double) return Pair("d", value);
        if (value is bool) return Pair("b", value);
        if (value is string) return Pair("s", value);
        // The round-trip "o" format together with RoundtripKind on read keeps the DateTime's Kind.
        if (value is DateTime) return Pair("t", ((DateTime)value).ToString("o", CultureInfo.InvariantCulture));

        // List<int> is checked before IList so it comes back as List<int>; any other list comes
        // back as an ArrayList.
        var ints = value as List<int>;
        if (ints != null)
        {
            var list = new ArrayList();
            foreach (int i in ints) list.Add((double)i);
            return Pair("li", list);
        }

        // Dictionary keys are turned into strings, so a key set as int 1 reads back as "1".
        var table = value as IDictionary;
        if (table != null)
        {
            var packed = new Hashtable();
            foreach (DictionaryEntry entry in table) packed[entry.Key.ToString()] = Pack(entry.Value);
            return Pair("h", packed);
        }

        var items = value as IList;
        if (items != null)
        {
            var packed = new ArrayList();
            foreach (object item in items) packed.Add(Pack(item));
            return Pair("a", packed);
        }

        // Any other type is stored as its invariant string and reads back as a string, not as the
        // original type.
        return Pair("s", Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    static ArrayList Pair(string type, object value)
    {
        return new ArrayList { type, value };
    }

    static object Unpack(object stored)
    {
        var pair = stored as ArrayList;
        // Anything that is not a two-item list unpacks to null.
        if (pair == null || pair.Count != 2)
        {
            return null;
        }

        object value = pair[1];
        switch (pair[0] as string)
        {
            case "i": return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            case "l": return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            case "f": return Convert.ToSingle(value, CultureInfo.InvariantCulture);
            case "d": return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            case "b": return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            // A non-string value under "s" gives null.
            case "s": return value as string;
            case "t": return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            case "li":
                var ints = new List<int>();
                foreach (object i in (ArrayList)value) ints.Add(Convert.ToInt32(i, CultureInfo.InvariantCulture));
                return ints;
            case "h":
                var table = new Hashtable();
                foreach (DictionaryEntry entry in (Hashtable)value) table[entry.Key] = Unpack(entry.Value);
                return table;
            case "a":
                var list = new ArrayList();
                foreach (object item in (ArrayList)value) list.Add(Unpack(item));
                return list;
            default:
                return null;
        }
    }
}
