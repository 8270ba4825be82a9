/*
 * Defines attributes that tag player-editable float and int fields with a tag name, range and
 * step, plus a compact binary form for sets of such parameters. BinaryParamList.Setup snapshots
 * chosen ISerialisedModifiableParam values into typed BinaryParam entries and marks the cached
 * bytes stale. GetBytes then encodes them lazily as an Int16 count followed by id and value pairs.
 * RefreshFromBytes reads that layout back into reference params, while UpdateParams copies the
 * stored entries straight into them. Bool, float and int are the only value kinds handled; other
 * types are skipped or yield null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

namespace TalviNix.CustomParameters
{
	/// <summary>
	/// Unity property attribute giving a float parameter's allowed minimum, maximum and step, on
	/// top of the tag name and client flag kept by the base attribute.
	/// </summary>
	public class FloatModifiableParam : PlayerModifiableParamAttribute
	{
		public float MinVal { get; protected set; }
		public float MaxVal { get; protected set; }
		public float Stepping { get; protected set; }

		public FloatModifiableParam(string tagName, float min, float max, float step, bool clientSensitive = false) : base(tagName, clientSensitive)
		{
			MinVal = min;
			MaxVal = max;
			Stepping = step;
		}
	}

	/// <summary>
	/// Integer counterpart of FloatModifiableParam, holding min, max and step as int.
	/// </summary>
	public class IntModifiableParam : PlayerModifiableParamAttribute
	{
		public int MinVal { get; protected set; }
		public int MaxVal { get; protected set; }
		public int Stepping { get; protected set; }

		public IntModifiableParam(string tagName, int min, int max, int step, bool clientSensitive = false) : base(tagName, clientSensitive)
		{
			MinVal = min;
			MaxVal = max;
			Stepping = step;
		}
	}

	/// <summary>
	/// Base attribute holding the tag name and whether the parameter is client sensitive; both
	/// subclass constructors forward these two values here.
	/// </summary>
	public abstract class PlayerModifiableParamAttribute : PropertyAttribute
	{
		public string TagName { get; protected set; }
		public bool ClientSensitive { get; protected set; }

		public PlayerModifiableParamAttribute(string tagName, bool clientSensitive = false)
		{
			TagName = tagName;
			ClientSensitive = clientSensitive;
		}
	}

	[Serializable]
	public class BinaryParamList
	{
		/// <summary>
		/// Entries to encode; replaced as a whole by Setup and read by GetBytes and UpdateParams.
		/// </summary>
		public List<BinaryParam> binaryParams;

		/// <summary>
		/// Result of the last encoding, returned unchanged by GetBytes until _outadetBytes is set
		/// again.
		/// </summary>
		private byte[] _bytes;
		/// <summary>
		/// Stale flag that Setup sets and GetBytes clears after re-encoding; it starts false, so
		/// GetBytes before any Setup returns the still-null _bytes.
		/// </summary>
		private bool _outadetBytes;

		private System.IO.MemoryStream _memStream;
		private System.IO.BinaryReader _binReader;

		/// <summary>
		/// Pushes each stored entry's value into the reference param with the same id, picking the
		/// cast from the entry's runtime type. Entries with no matching id are ignored, and the
		/// matching reference param must be of the corresponding Serialised type for the cast to
		/// succeed.
		/// </summary>
		public void UpdateParams(List<ISerialisedModifiableParam> modifiableParams)
		{
			foreach (var par in binaryParams)
			{
				var refParam = modifiableParams.Find((p) => { return par.id == p.Id; });

				if (refParam != null)
				{
					if (par.GetType() == typeof(BinaryParamBool))
					{
						var bp = (SerialisedModifiableBool)refParam;
						bp.Value = (par as BinaryParamBool).boolValue;
					}
					else if (par.GetType() == typeof(BinaryParamFloat))
					{
						var bp = (SerialisedModifiableFloat)refParam;
						bp.Value = (par as BinaryParamFloat).floatValue;
					}
					else if (par.GetType() == typeof(BinaryParamInt))
					{
						var bp = (SerialisedModifiableInt)refParam;
						bp.Value = (par as BinaryParamInt).intValue;
					}
				}
			}
		}

		public byte[] GetBytes()
		{
			// Re-encodes only when Setup has marked the list stale, otherwise returns the cached
			// array. Example: a bool with id 3 and a float with id 7 give 2 count bytes, plus 2+1,
			// plus 2+4, for 11 bytes.
			if (_outadetBytes)
			{
				if (_memStream != null)
					_memStream.Dispose();

				_memStream = new MemoryStream();

				if (binaryParams == null)
					return null;

				// The count is written as Int16, so the list is expected to hold at most 32767
				// entries.
				_EncodeInt16(_memStream, (short)binaryParams.Count);

				for (int i = 0; i < binaryParams.Count; i++)
				{
					_EncodeParam(_memStream, binaryParams[i]);
				}

				// Position after writing equals the encoded length; the stream is rewound and
				// copied into a fresh array of that size.
				_bytes = new byte[_memStream.Position];
				_memStream.Seek(0, SeekOrigin.Begin);
				_memStream.Read(_bytes, 0, _bytes.Length);

				_outadetBytes = false;
			}

			return _bytes;
		}

		/// <summary>
		/// Parses the layout GetBytes writes. The bytes carry no type tags: each value's width (1
		/// byte bool, 4 byte float, 2 byte int) comes from the type of the reference param with
		/// that id, so writer and reader must agree on every id's type.
		/// </summary>
		public void RefreshFromBytes(byte[] bytes, List<ISerialisedModifiableParam> referenceParams)
		{
			if (bytes == null)
				return;

			_memStream = new MemoryStream(bytes);
			_binReader = new BinaryReader(_memStream);

			_binReader.BaseStream.Seek(0, SeekOrigin.Begin);

			short amountParams = _binReader.ReadInt16();

			for (int i = 0; i < amountParams; i++)
			{
				int id = _binReader.ReadInt16();
				ISerialisedModifiableParam refParam = referenceParams.Find((p) => { return p.Id == id; });

				// An id with no reference param is logged and no value is assigned for it.
				if (refParam == null)
				{
					Debug.LogError("Error when parsing custom params: " + id + " not found");
					continue;
				}

				if (refParam.GetType() == typeof(SerialisedModifiableBool))
				{
					var bp = (SerialisedModifiableBool)refParam;
					bp.Value = _binReader.ReadBoolean();
				}
				else if (refParam.GetType() == typeof(SerialisedModifiableFloat))
				{
					var bp = (SerialisedModifiableFloat)refParam;
					bp.Value = _binReader.ReadSingle();
				}
				else if (refParam.GetType() == typeof(SerialisedModifiableInt))
				{
					var bp = (SerialisedModifiableInt)refParam;
					// Int values travel as Int16, so the reference param receives a value in the
					// short range.
					bp.Value = _binReader.ReadInt16();
				}
			}
		}

		/// <summary>
		/// Writes the Int16 id, then the value in the width of the entry's type; int entries
		/// already hold a short.
		/// </summary>
		private void _EncodeParam(System.IO.MemoryStream ms, BinaryParam par)
		{
			if (par.id < 0)
				return;

			_EncodeInt16(ms, (short)par.id);

			if (par.GetType() == typeof(BinaryParamBool))
			{
				var bp = (par as BinaryParamBool);
				_EncodeBool(ms, bp.boolValue);
			}
			else if (par.GetType() == typeof(BinaryParamInt))
			{
				var bp = (par as BinaryParamInt);
				_EncodeInt16(ms, bp.intValue);
			}
			else if (par.GetType() == typeof(BinaryParamFloat))
			{
				var bp = (par as BinaryParamFloat);
				_EncodeSingle(ms, bp.floatValue);
			}
		}

		/// <summary>
		/// BitConverter gives one byte for a bool, two for a short and four for a float, in the
		/// machine's byte order.
		/// </summary>
		private void _EncodeBool(System.IO.MemoryStream ms, bool v)
		{
			byte[] value = BitConverter.GetBytes(v);
			ms.Write(value, 0, value.Length);
		}

		private void _EncodeInt16(System.IO.MemoryStream ms, short v)
		{
			byte[] value = BitConverter.GetBytes(v);
			ms.Write(value, 0, value.Length);
		}

		private void _EncodeSingle(System.IO.MemoryStream ms, float v)
		{
			byte[] value = BitConverter.GetBytes(v);
			ms.Write(value, 0, value.Length);
		}

		/// <summary>
		/// Rebuilds binaryParams from the given params and marks the bytes stale. With onlyClient
		/// set, params not flagged ClientSensitive are skipped, as are negative ids. A param whose
		/// id appears in excludedParams is kept only if its value differs from the excluded entry;
		/// any other param is kept only when IsModified. forceSetup keeps every param that passes
		/// the first two filters.
		/// </summary>
		public void Setup(List<ISerialisedModifiableParam> modifiableParams, List<BinaryParam> excludedParams = null ,bool onlyClient = true, bool forceSetup = false)
		{
			List<BinaryParam> cp = new List<BinaryParam>();

			foreach (var param in modifiableParams)
			{
				if (onlyClient && !param.ClientSensitive)
					continue;

				var val = BinaryParam.From(param);

				if (param.Id < 0)
					continue;

				// Example: excluded holds int id 5 with value 2; a param with id 5 and value 2 is
				// dropped even if modified, while value 3 is kept even if unmodified.
				if (((ContainmentCheck(excludedParams,val)) ? !ExclusionComparer(BinaryParam.From(param), excludedParams) : param.IsModified) || forceSetup == true)
				{
					if (param.GetType() == typeof(SerialisedModifiableBool))
					{
						// Ids are cast to ushort here, which is why negative ids were filtered out
						// above.
						BinaryParamBool onb = new BinaryParamBool((ushort)param.Id, ((SerialisedModifiableBool)param).Value);
						cp.Add(onb);
					}
					else if (param.GetType() == typeof(SerialisedModifiableFloat))
					{
						BinaryParamFloat onf = new BinaryParamFloat((ushort)param.Id, ((SerialisedModifiableFloat)param).Value);
						cp.Add(onf);
					}
					else if (param.GetType() == typeof(SerialisedModifiableInt))
					{
						BinaryParamInt oni = new BinaryParamInt((ushort)param.Id, ((SerialisedModifiableInt)param).Value);
						cp.Add(oni);
					}
				}
			}

			_outadetBytes = true;
			binaryParams = cp;
		}

		/// <summary>
		/// True when some entry shares elm's id, regardless of type or value; a null list or
		/// element gives false.
		/// </summary>
		private bool ContainmentCheck(List<BinaryParam> binaryParams,BinaryParam elm)
        {
			if (binaryParams == null || elm == null)
				return false;

            for (int i = 0; i < binaryParams.Count;i++)
            {
				if (binaryParams[i].id == elm.id)
					return true;
            }

			return false;
        }

		/// <summary>
		/// True when an excluded entry has the same id and an equal value. The type is taken from
		/// value, and the matching excluded entry is cast to that same type.
		/// </summary>
		private bool ExclusionComparer(BinaryParam value, List<BinaryParam> excludedParams)
		{
			if (excludedParams == null)
				return false;

			for (int i = 0; i < excludedParams.Count;i++)
			{
				if (value.GetType() == typeof(BinaryParamBool))
				{
					if (value.id == excludedParams[i].id)
					{
						if ((value as BinaryParamBool).boolValue == (excludedParams[i] as BinaryParamBool).boolValue)
							return true;
					}
				}
				else if (value.GetType() == typeof(BinaryParamInt))
				{
					if (value.id == excludedParams[i].id)
					{
						if ((value as BinaryParamInt).intValue == (excludedParams[i] as BinaryParamInt).intValue)
							return true;
					}
				}
				else if (value.GetType() == typeof(BinaryParamFloat))
				{
					if(value.id == excludedParams[i].id)
                    {
						if ((value as BinaryParamFloat).floatValue == (excludedParams[i] as BinaryParamFloat).floatValue)
							return true;
                    }
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Base of the three typed, id-tagged entries that BinaryParamList stores and encodes.
	/// </summary>
	public abstract class BinaryParam
	{
		public ushort id;

		public BinaryParam(ushort id)
		{
			this.id = id;
		}

		/// <summary>
		/// Builds the entry subtype matching the param's exact runtime type; subclasses of the
		/// Serialised types and any other kind give null.
		/// </summary>
		public static BinaryParam From(ISerialisedModifiableParam modifiableParam)
		{
			if (modifiableParam.GetType() == typeof(SerialisedModifiableBool))
			{
				return new BinaryParamBool((ushort)modifiableParam.Id, ((SerialisedModifiableBool)modifiableParam).Value);
			}
			else if (modifiableParam.GetType() == typeof(SerialisedModifiableFloat))
			{
				return new BinaryParamFloat((ushort)modifiableParam.Id, ((SerialisedModifiableFloat)modifiableParam).Value);
			}
			else if (modifiableParam.GetType() == typeof(SerialisedModifiableInt))
			{
				return new BinaryParamInt((ushort)modifiableParam.Id, ((SerialisedModifiableInt)modifiableParam).Value);
			}

			return null;
		}

		/// <summary>
		/// Equal only when both entries have the same exact type and the same value; ids are not
		/// compared.
		/// </summary>
		public bool IsEquivalent(BinaryParam bp)
		{
			if (this.GetType() != bp.GetType())
				return false;

			if (bp.GetType() == typeof(BinaryParamBool))
			{
				return (this as BinaryParamBool).boolValue == (bp as BinaryParamBool).boolValue;
			}
			else if (bp.GetType() == typeof(BinaryParamFloat))
			{
				return (this as BinaryParamFloat).floatValue == (bp as BinaryParamFloat).floatValue;
			}
			else if (bp.GetType() == typeof(BinaryParamInt))
			{
				return (this as BinaryParamInt).intValue == (bp as BinaryParamInt).intValue;
			}

			return false;
		}

		/// <summary>
		/// The base does nothing; each subclass copies the value from bp, which must be of the same
		/// subtype.
		/// </summary>
		public virtual void UpdateValue(BinaryParam bp)
		{}
	}

	[Serializable]
	public class BinaryParamBool : BinaryParam
	{
		public bool boolValue;

		public BinaryParamBool(ushort id, bool value) : base(id)
		{
			boolValue = value;
		}

		public override void UpdateValue(BinaryParam bp)
		{
			base.UpdateValue(bp);
			boolValue = (bp as BinaryParamBool).boolValue;
		}
	}

	[Serializable]
	public class BinaryParamInt : BinaryParam
	{
		/// <summary>
		/// Stored as short to match the two-byte encoded form.
		/// </summary>
		public short intValue;

		/// <summary>
		/// The (short) cast keeps only the low 16 bits, so 70000 becomes 4464.
		/// </summary>
		public BinaryParamInt(ushort id, int value) : base(id)
		{
			intValue = (short)value;
		}

		public override void UpdateValue(BinaryParam bp)
		{
			base.UpdateValue(bp);
			intValue = (bp as BinaryParamInt).intValue;
		}
	}

	[Serializable]
	public class BinaryParamFloat : BinaryParam
	{
		public float floatValue;

		public BinaryParamFloat(ushort id, float value) : base(id)
		{
			floatValue = value;
		}

		public override void UpdateValue(BinaryParam bp)
		{
			base.UpdateValue(bp);
			floatValue = (bp as BinaryParamFloat).floatValue;
		}
	}
}
