/*
 * Stores one BSON value as a type tag plus one field per scalar kind. Only the field matching
 * _valueType is set, and each typed getter checks the tag before returning that field. The
 * implicit operators let plain C# values go into documents and come back out, always through those
 * checked getters. The protected constructor lets container types set Object or Array without any
 * scalar.
 */
using System;

namespace TalviNix.Serialization
{
    /// <summary>
    /// One BSON value. BSONObject and BSONArray derive from it, so a value read back is tested with
    /// `as BSONObject` or `as BSONArray`. Reading a value as another type throws, except that
    /// integers widen to int64 and double.
    /// </summary>
    public class BSONValue
    {
        public enum ValueType
        {
            Double,
            String,
            Object,
            Array,
            Boolean,
            None,
            Int32,
            Int64
        }

        private ValueType _valueType;
        private double _double;
        private string _string;
        private bool _bool;
        private int _int32;
        private long _int64;

        protected BSONValue(ValueType valueType)
        {
            _valueType = valueType;
        }

        /// <summary>
        /// The parameterless form is BSON null; SimpleBSON also writes a null element reference as
        /// this.
        /// </summary>
        public BSONValue()
        {
            _valueType = ValueType.None;
        }

        public BSONValue(double value)
        {
            _valueType = ValueType.Double;
            _double = value;
        }

        public BSONValue(string value)
        {
            // A null string is stored as BSON null.
            _valueType = value == null ? ValueType.None : ValueType.String;
            _string = value;
        }

        public BSONValue(bool value)
        {
            _valueType = ValueType.Boolean;
            _bool = value;
        }

        public BSONValue(int value)
        {
            _valueType = ValueType.Int32;
            _int32 = value;
        }

        public BSONValue(long value)
        {
            _valueType = ValueType.Int64;
            _int64 = value;
        }

        public ValueType valueType
        {
            get { return _valueType; }
        }

        public double doubleValue
        {
            get
            {
                switch (_valueType)
                {
                    case ValueType.Double: return _double;
                    // Both integer kinds widen to double; int64 values too large for a double's
                    // mantissa round to the nearest double.
                    case ValueType.Int32: return _int32;
                    case ValueType.Int64: return _int64;
                }
                throw _WrongType("double");
            }
        }

        public string stringValue
        {
            get
            {
                switch (_valueType)
                {
                    case ValueType.String: return _string;
                    // A None value reads back as a null string, matching the null-string
                    // constructor, so null strings round-trip.
                    case ValueType.None: return null;
                }
                throw _WrongType("string");
            }
        }

        public bool boolValue
        {
            get
            {
                if (_valueType == ValueType.Boolean) return _bool;
                throw _WrongType("bool");
            }
        }

        public int int32Value
        {
            get
            {
                // There is no narrowing: an Int64 read as int32 throws even when the value would
                // fit, and so does a Double.
                if (_valueType == ValueType.Int32) return _int32;
                throw _WrongType("int32");
            }
        }

        public long int64Value
        {
            get
            {
                switch (_valueType)
                {
                    case ValueType.Int64: return _int64;
                    case ValueType.Int32: return _int32;
                }
                throw _WrongType("int64");
            }
        }

        private InvalidCastException _WrongType(string wanted)
        {
            // Example message: an Int64 read through int32Value gives "BSON value of type Int64
            // read as int32".
            return new InvalidCastException(string.Format("BSON value of type {0} read as {1}", _valueType, wanted));
        }

        public static implicit operator BSONValue(double value) { return new BSONValue(value); }
        public static implicit operator BSONValue(string value) { return new BSONValue(value); }
        public static implicit operator BSONValue(bool value) { return new BSONValue(value); }
        /// <summary>
        /// int maps to Int32. There is no implicit conversion from long, so int64 values go through
        /// the constructor or the ulong operator.
        /// </summary>
        public static implicit operator BSONValue(int value) { return new BSONValue(value); }
        // BSON has no unsigned 64-bit integer: the bits are kept in an int64.
        public static implicit operator BSONValue(ulong value) { return new BSONValue(unchecked((long)value)); }

        /// <summary>
        /// On a type mismatch these casts throw InvalidCastException; on a null BSONValue reference
        /// the getter call throws NullReferenceException.
        /// </summary>
        public static implicit operator string(BSONValue value) { return value.stringValue; }
        public static implicit operator bool(BSONValue value) { return value.boolValue; }
        public static implicit operator int(BSONValue value) { return value.int32Value; }
        /// <summary>
        /// This reinterprets the bits: ulong.MaxValue is stored as -1 and comes back as
        /// ulong.MaxValue. Through widening, an Int32 of -1 also reads as ulong.MaxValue.
        /// </summary>
        public static implicit operator ulong(BSONValue value) { return unchecked((ulong)value.int64Value); }
    }
}
