/*
 * Converts between BSONObject trees and BSON bytes. Dump writes recursively through _WriteDocument
 * and _WriteElement, with nested objects and arrays re-entering _WriteDocument. Load reads
 * recursively through _ReadDocument and _ReadValue, checking each document's declared size against
 * the stream length and against the bytes actually consumed. BinaryWriter and BinaryReader are
 * little-endian, so ints, longs and doubles match the BSON layout without byte swapping.
 */
using System;
using System.IO;
using System.Text;

namespace TalviNix.Serialization
{
    /// <summary>
    /// Reads and writes BSON documents (little-endian, as the BSON format defines). Only the types
    /// BSONValue holds are known; any other type byte makes Load throw.
    /// </summary>
    public static class SimpleBSON
    {
        /// <summary>
        /// These type bytes are what the writer emits and the reader switches on, so both sides
        /// must use the same set.
        /// </summary>
        private const byte c_Double = 0x01;
        private const byte c_String = 0x02;
        private const byte c_Document = 0x03;
        private const byte c_Array = 0x04;
        private const byte c_Boolean = 0x08;
        private const byte c_Null = 0x0A;
        private const byte c_Int32 = 0x10;
        private const byte c_Int64 = 0x12;

        public static byte[] Dump(BSONObject obj)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                _WriteDocument(writer, obj);
                // ToArray returns the whole buffer whatever the stream position is.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Throws on data that is not a well-formed document.
        /// </summary>
        public static BSONObject Load(byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Top-level data is always read as an object; with isArray false, _ReadDocument
                // always returns a BSONObject, so this cast does not yield null.
                return _ReadDocument(reader, false) as BSONObject;
            }
        }

        // WRITE ///////////////////////////////////////////////////////////////

        private static void _WriteDocument(BinaryWriter writer, BSONValue value)
        {
            // The size prefix counts itself and the closing zero, so it is patched in once the
            // elements are written.
            long start = writer.BaseStream.Position;
            // Four zero bytes reserve the int32 size slot.
            writer.Write(0);

            BSONObject obj = value as BSONObject;
            if (obj != null)
            {
                foreach (string key in obj.Keys)
                {
                    _WriteElement(writer, key, obj[key]);
                }
            }
            else
            {
                // Anything that is not a BSONObject is cast to BSONArray, so _WriteElement routes
                // only Object and Array values here.
                BSONArray array = (BSONArray)value;
                for (int i = 0; i < array.Count; i++)
                {
                    // Array elements are keyed "0", "1", "2" in order; the reader discards these
                    // keys and keeps only the order.
                    _WriteElement(writer, i.ToString(), array[i]);
                }
            }
            writer.Write((byte)0);

            long end = writer.BaseStream.Position;
            writer.BaseStream.Position = start;
            // Example: an empty object is 4 size bytes plus the terminator, so end - start is 5
            // and the prefix becomes 5.
            writer.Write((int)(end - start));
            writer.BaseStream.Position = end;
        }

        private static void _WriteElement(BinaryWriter writer, string name, BSONValue value)
        {
            if (value == null)
            {
                // A null reference inside an object or array is written as BSON null.
                value = new BSONValue();
            }

            switch (value.valueType)
            {
                case BSONValue.ValueType.Double:
                    _WriteHeader(writer, c_Double, name);
                    writer.Write(value.doubleValue);
                    break;
                case BSONValue.ValueType.String:
                    _WriteHeader(writer, c_String, name);
                    byte[] bytes = Encoding.UTF8.GetBytes(value.stringValue);
                    // The length counts UTF-8 bytes plus the trailing zero, not characters: "é" is
                    // 2 bytes, so its length is 3.
                    writer.Write(bytes.Length + 1);
                    writer.Write(bytes);
                    writer.Write((byte)0);
                    break;
                case BSONValue.ValueType.Object:
                    _WriteHeader(writer, c_Document, name);
                    _WriteDocument(writer, value);
                    break;
                case BSONValue.ValueType.Array:
                    _WriteHeader(writer, c_Array, name);
                    _WriteDocument(writer, value);
                    break;
                case BSONValue.ValueType.Boolean:
                    _WriteHeader(writer, c_Boolean, name);
                    // Written as one byte, 1 or 0; the reader treats any nonzero byte as true.
                    writer.Write((byte)(value.boolValue ? 1 : 0));
                    break;
                case BSONValue.ValueType.None:
                    _WriteHeader(writer, c_Null, name);
                    break;
                case BSONValue.ValueType.Int32:
                    _WriteHeader(writer, c_Int32, name);
                    writer.Write(value.int32Value);
                    break;
                case BSONValue.ValueType.Int64:
                    _WriteHeader(writer, c_Int64, name);
                    writer.Write(value.int64Value);
                    break;
            }
        }

        private static void _WriteHeader(BinaryWriter writer, byte type, string name)
        {
            writer.Write(type);
            // Element names are written as UTF-8 bytes followed by a zero with no length prefix,
            // which is the form _ReadCString expects.
            writer.Write(Encoding.UTF8.GetBytes(name));
            writer.Write((byte)0);
        }

        // READ ////////////////////////////////////////////////////////////////

        private static BSONValue _ReadDocument(BinaryReader reader, bool isArray)
        {
            long start = reader.BaseStream.Position;
            int size = reader.ReadInt32();
            // The minimum of 5 is the size prefix plus the closing zero of an empty document; the
            // length check rejects a size that overruns the buffer before any element is read.
            if (size < 5 || start + size > reader.BaseStream.Length)
            {
                throw new FormatException("Bad BSON document size " + size);
            }

            BSONObject obj = isArray ? null : new BSONObject();
            BSONArray array = isArray ? new BSONArray() : null;

            byte type;
            // A type byte of zero marks the end of the element list.
            while ((type = reader.ReadByte()) != 0)
            {
                string name = _ReadCString(reader);
                BSONValue value = _ReadValue(reader, type);

                // Array keys are the indices in order, so they are not kept.
                if (isArray)
                    array.Add(value);
                else
                    obj[name] = value;
            }

            // After the terminator, the position must land exactly on start + size; a wrong prefix
            // in a nested document is caught here.
            if (reader.BaseStream.Position != start + size)
            {
                throw new FormatException("BSON document size does not match its contents");
            }

            return isArray ? (BSONValue)array : obj;
        }

        private static BSONValue _ReadValue(BinaryReader reader, byte type)
        {
            switch (type)
            {
                case c_Double:
                    return new BSONValue(reader.ReadDouble());
                case c_String:
                    int length = reader.ReadInt32();
                    // The length includes the terminator, so it is at least 1; an empty string has
                    // length 1.
                    if (length < 1)
                    {
                        throw new FormatException("Bad BSON string length " + length);
                    }
                    byte[] bytes = reader.ReadBytes(length);
                    // ReadBytes returns fewer bytes at the end of the stream instead of throwing,
                    // hence the count check before the terminator is inspected.
                    if (bytes.Length != length || bytes[length - 1] != 0)
                    {
                        throw new FormatException("BSON string is not terminated");
                    }
                    return new BSONValue(Encoding.UTF8.GetString(bytes, 0, length - 1));
                case c_Document:
                    return _ReadDocument(reader, false);
                case c_Array:
                    return _ReadDocument(reader, true);
                case c_Boolean:
                    return new BSONValue(reader.ReadByte() != 0);
                case c_Null:
                    return new BSONValue();
                case c_Int32:
                    return new BSONValue(reader.ReadInt32());
                case c_Int64:
                    return new BSONValue(reader.ReadInt64());
            }

            // Example: the type byte 0x05 produces "Unknown BSON type 0x05".
            throw new FormatException(string.Format("Unknown BSON type 0x{0:x2}", type));
        }

        private static string _ReadCString(BinaryReader reader)
        {
            MemoryStream bytes = new MemoryStream();
            byte b;
            // ReadByte throws EndOfStreamException if the stream ends before a zero, so an
            // unterminated name fails instead of looping.
            while ((b = reader.ReadByte()) != 0)
            {
                bytes.WriteByte(b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
