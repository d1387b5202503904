/*
 * Decode runs a lax CborReader over the whole buffer and hands it to Read, which recurses through
 * maps and arrays and turns each item into the matching .NET value. If bytes are left over after
 * one item, or any step throws, Decode gives null, which is the same result as an encoded CBOR
 * null.
 */
using System;
using System.Collections;
using System.Formats.Cbor;

/// <summary>
/// Reads the catalogue format (CBOR, RFC 8949): maps become Hashtable, arrays ArrayList, text
/// string, integers int (long when larger), floats double. Anything that is not one whole item
/// gives null.
/// </summary>
public static class BOR
{
    public static object Decode(byte[] bytes)
    {
        try
        {
            // Lax mode accepts input that stricter modes reject, such as a map with a repeated
            // key; Read then keeps the last value for that key.
            var reader = new CborReader(bytes, CborConformanceMode.Lax);
            object result = Read(reader);
            // When bytes are left over after one complete item, the whole buffer is rejected, even
            // if that first item decoded cleanly.
            return reader.BytesRemaining == 0 ? result : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    static object Read(CborReader reader)
    {
        switch (reader.PeekState())
        {
            case CborReaderState.StartMap:
                var table = new Hashtable();
                reader.ReadStartMap();
                while (reader.PeekState() != CborReaderState.EndMap)
                {
                    object key = Read(reader);
                    // Keys go through Read too, so a key can be an int, a string or a table, and a
                    // repeated key overwrites the earlier entry.
                    table[key] = Read(reader);
                }
                reader.ReadEndMap();
                return table;

            case CborReaderState.StartArray:
                var list = new ArrayList();
                reader.ReadStartArray();
                while (reader.PeekState() != CborReaderState.EndArray)
                {
                    list.Add(Read(reader));
                }
                reader.ReadEndArray();
                return list;

            case CborReaderState.UnsignedInteger:
                // Each value is narrowed to the smallest of the three types: 5 gives int 5,
                // 3000000000 gives long, and anything above long.MaxValue gives a double that may
                // lose its low digits.
                ulong u = reader.ReadUInt64();
                if (u <= int.MaxValue) return (int)u;
                if (u <= long.MaxValue) return (long)u;
                return (double)u;

            case CborReaderState.NegativeInteger:
                // ReadInt64 throws for CBOR negatives below long.MinValue, and Decode then returns
                // null.
                long n = reader.ReadInt64();
                if (n >= int.MinValue) return (int)n;
                return n;

            case CborReaderState.TextString:
            case CborReaderState.StartIndefiniteLengthTextString:
                return reader.ReadTextString();

            case CborReaderState.ByteString:
            case CborReaderState.StartIndefiniteLengthByteString:
                return reader.ReadByteString();

            case CborReaderState.HalfPrecisionFloat:
            case CborReaderState.SinglePrecisionFloat:
            case CborReaderState.DoublePrecisionFloat:
                return reader.ReadDouble();

            case CborReaderState.Boolean:
                return reader.ReadBoolean();

            case CborReaderState.Null:
                reader.ReadNull();
                return null;

            case CborReaderState.SimpleValue:
                // Simple values other than true, false and null, such as undefined, read as null.
                reader.ReadSimpleValue();
                return null;

            case CborReaderState.Tag:
                // The tag number is dropped and only the tagged item is kept, so a tagged
                // timestamp comes back as its plain number or string.
                reader.ReadTag();
                return Read(reader);

            default:
                // This covers any state where an item cannot start; Decode catches the throw and
                // gives null.
                throw new FormatException("Unexpected " + reader.PeekState());
        }
    }
}
