// Replacement (stand-in) for the JSON helper the scripts call as JSON.JsonDecode / JSON.JsonEncode
// (MiniJSON style: objects are Hashtable, arrays ArrayList, numbers double). It hands the work on
// to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class JSON
{
	/// <summary>Objects become Hashtable, arrays ArrayList, numbers double; invalid JSON gives null.</summary>
	public static object JsonDecode(string json)
	{
		if (json == null)
			return null;
		try {
			using (var doc = JsonDocument.Parse(json)) {
				return Decode(doc.RootElement);
			}
		} catch (JsonException) {
			return null;
		}
	}

	static object Decode(JsonElement e)
	{
		switch (e.ValueKind) {
		case JsonValueKind.Object:
			var table = new Hashtable();
			foreach (var p in e.EnumerateObject())
				table[p.Name] = Decode(p.Value);
			return table;
		case JsonValueKind.Array:
			var list = new ArrayList();
			foreach (var item in e.EnumerateArray())
				list.Add(Decode(item));
			return list;
		case JsonValueKind.String:
			return e.GetString();
		case JsonValueKind.Number:
			return e.GetDouble();
		case JsonValueKind.True:
			return true;
		case JsonValueKind.False:
			return false;
		default:
			return null;
		}
	}

	/// <summary>Takes IDictionary, IList, strings, numbers, bools, DateTime and null; anything else is written as its ToString().</summary>
	public static string JsonEncode(object value)
	{
		var stream = new MemoryStream();
		using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
			Encode(writer, value);
		}
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	static void Encode(Utf8JsonWriter w, object value)
	{
		if (value == null) {
			w.WriteNullValue();
		} else if (value is string) {
			w.WriteStringValue((string)value);
		} else if (value is bool) {
			w.WriteBooleanValue((bool)value);
		} else if (value is IDictionary) {
			w.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value) {
				w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				Encode(w, entry.Value);
			}
			w.WriteEndObject();
		} else if (value is IList) {
			w.WriteStartArray();
			foreach (object item in (IList)value)
				Encode(w, item);
			w.WriteEndArray();
		} else if (value is DateTime) {
			w.WriteStringValue((DateTime)value);
		} else if (value is double) {
			w.WriteNumberValue((double)value);
		} else if (value is float) {
			w.WriteNumberValue((float)value);
		} else if (value is decimal) {
			w.WriteNumberValue((decimal)value);
		} else if (value is ulong) {
			w.WriteNumberValue((ulong)value);
		} else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long) {
			w.WriteNumberValue(Convert.ToInt64(value));
		} else {
			w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}
}
