using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BookStore
{
	public static class HashtableExtensions
	{
		/// <summary>
		/// The value as T, converted between the numeric types (a stored 2.0 reads as int 2); a
		/// missing, null or unconvertible value gives defaultValue.
		/// </summary>
		public static T Get<T>(this Hashtable table, string key, T defaultValue = default(T))
		{
			object value = table[key];
			if (value == null) {
				return defaultValue;
			}
			if (value is T) {
				return (T)value;
			}
			try {
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			} catch (Exception) {
				return defaultValue;
			}
		}

		public static int GetInt(this Hashtable table, string key, int defaultValue = 0)
		{
			return table.Get<int>(key, defaultValue);
		}

		public static float GetFloat(this Hashtable table, string key, float defaultValue = 0f)
		{
			return table.Get<float>(key, defaultValue);
		}

		public static Hashtable AddValue(this Hashtable table, string key, object value)
		{
			table[key] = value;
			return table;
		}

		public static Hashtable AddValue<T>(this Hashtable table, string key, T value)
		{
			table[key] = value;
			return table;
		}

		/// <summary>
		/// Takes keys and values in turn: AddValues("a", 1, "b", 2).
		/// </summary>
		public static Hashtable AddValues(this Hashtable table, params object[] keysAndValues)
		{
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2) {
				table[keysAndValues[i]] = keysAndValues[i + 1];
			}
			return table;
		}

		/// <summary>
		/// A Dictionary copy with string keys; nested tables become dictionaries too.
		/// </summary>
		public static Dictionary<string, object> ToDictionary(this Hashtable table)
		{
			var result = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in table) {
				var nested = entry.Value as Hashtable;
				result[entry.Key.ToString()] = nested != null ? nested.ToDictionary() : entry.Value;
			}
			return result;
		}
	}

	public static class MonoBehaviourExtensions
	{
		/// <summary>
		/// Plays the clip once at volume through an AudioSource on the object, adding one when
		/// there is none; a null clip plays nothing.
		/// </summary>
		public static void PlaySound(this MonoBehaviour behaviour, AudioClip clip, float volume)
		{
			if (clip == null) {
				return;
			}
			AudioSource source = behaviour.GetComponent<AudioSource>();
			if (source == null) {
				source = behaviour.gameObject.AddComponent<AudioSource>();
				source.playOnAwake = false;
			}
			source.PlayOneShot(clip, volume);
		}
	}
}
