/*
 * Holds a ushort as a DynamicValue with type code 25, the code that CombineWith's case 25 matches.
 * Values come in either boxed through SetRawValue or from another DynamicValue through
 * CombineWith, and both narrow to 16 bits.
 */
using System;

internal sealed class UShortValue : DynamicValue
{
	private ushort value;

	public UShortValue()
		: base(25)
	{
	}

	public ushort GetValue()
	{
		return value;
	}

	public void SetValue(ushort newValue)
	{
		value = newValue;
	}

	public override object GetRawValue()
	{
		return GetValue();
	}

	public override void SetRawValue(object rawValue)
	{
		// Narrows the listed boxed types by cast. For example, in the default unchecked context
		// int 70000 becomes 4464 and short -1 becomes 65535. Any other type goes through
		// Convert.ToUInt16, which throws OverflowException when the value is out of range.
		if (rawValue is short)
		{
			SetValue((ushort)(short)rawValue);
		}
		else if (rawValue is int)
		{
			SetValue((ushort)(int)rawValue);
		}
		else if (rawValue is long)
		{
			SetValue((ushort)(long)rawValue);
		}
		else if (rawValue is uint)
		{
			SetValue((ushort)(uint)rawValue);
		}
		else if (rawValue is ulong)
		{
			SetValue((ushort)(ulong)rawValue);
		}
		else if (rawValue is float)
		{
			SetValue((ushort)(float)rawValue);
		}
		else if (rawValue is double)
		{
			SetValue((ushort)(double)rawValue);
		}
		else
		{
			SetValue(Convert.ToUInt16(rawValue));
		}
	}

	public override DynamicValue Copy()
	{
		// Copies both the value and the value type.
		UShortValue copy = new UShortValue();
		copy.SetValue(value);
		copy.SetValueType(GetValueType());
		return copy;
	}

	public override DynamicValue CombineWith(DynamicValue other)
	{
		// Takes the value type before the switch, so it has already changed if a case then throws.
		// Unknown codes throw ArgumentOutOfRangeException. The result is this object, changed in
		// place.
		SetValueType(other.GetValueType());
		switch (other.GetTypeCode())
		{
		case 20:
			SetValue(Convert.ToByte(((ByteValue)other).GetValue()));
			break;
		case 21:
			SetValue((ushort)((ByteValue2)other).dlt());
			break;
		case 6:
			SetValue((ushort)((ByteVariant)other).wb());
			break;
		case 16:
			SetValue((ushort)((IntVariant)other).GetValue());
			break;
		case 19:
			SetValue((ushort)((SignedByteValue)other).GetValue());
			break;
		case 25:
			SetValue(((UShortValue)other).GetValue());
			break;
		case 10:
			SetValue((ushort)((UInt32Value)other).Value());
			break;
		case 26:
			SetValue((ushort)((LongValue)other).Value());
			break;
		case 23:
			SetValue((ushort)((ULongValue)other).GetValue());
			break;
		case 15:
			// Converts through Convert.ToUInt16, which throws OverflowException when the value is
			// out of range, where the casts in the other cases would wrap.
			SetValue(Convert.ToUInt16((object)((EnumValue)other).Value()));
			break;
		case 8:
			SetValue(Convert.ToUInt16(((ObjectValue)other).Value()));
			break;
		case 24:
			// Goes through ToInt32 first, which throws OverflowException for a 64-bit pointer
			// value that does not fit.
			SetValue((ushort)((IntPtr)((NativeIntValue)other).Value()).ToInt32());
			break;
		case 7:
			SetValue((ushort)((UIntPtr)((UnsignedNativeOperand)other).GetNativeValue()).ToUInt32());
			break;
		case 0:
			SetValue((ushort)((CharValue)other).dai());
			break;
		case 14:
			SetValue((ushort)((DateValue)other).aus());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
