/*
 * Holds a signed 64-bit value under type code 26 and converts other DynamicValue kinds into it.
 * SetRawValue and CombineWith both store through Value(long). CombineWith first copies the other
 * value's value type and then switches on its type code to read the matching payload.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class LongValue : DynamicValue
{
	private long longValue;

	[SpecialName]
	public override object GetRawValue()
	{
		return Value();
	}

	[SpecialName]
	public override void SetRawValue(object rawValue)
	{
		// Unsigned, float and double inputs are cast instead of passed to Convert.ToInt64. In an
		// unchecked context ulong.MaxValue wraps to -1, and 2.7 truncates to 2 rather than
		// rounding to 3.
		if (rawValue is ulong)
		{
			Value((long)(ulong)rawValue);
		}
		else if (rawValue is float)
		{
			Value((long)(float)rawValue);
		}
		else if (rawValue is double)
		{
			Value((long)(double)rawValue);
		}
		else
		{
			Value(Convert.ToInt64(rawValue));
		}
	}

	public LongValue()
		: base(26)
	{
	}

	public LongValue(long initial)
		: this()
	{
		longValue = initial;
	}

	public long Value()
	{
		return longValue;
	}

	public void Value(long newValue)
	{
		longValue = newValue;
	}

	public override DynamicValue Copy()
	{
		LongValue copy = new LongValue();
		copy.Value(longValue);
		copy.SetValueType(GetValueType());
		return copy;
	}

	public override DynamicValue CombineWith(DynamicValue other)
	{
		SetValueType(other.GetValueType());
		switch (other.GetTypeCode())
		{
		case 20:
			Value((long)Convert.ToByte(((ByteValue)other).GetValue()));
			break;
		case 21:
			Value((long)((ByteValue2)other).dlt());
			break;
		case 6:
			Value((long)((ByteVariant)other).wb());
			break;
		case 16:
			Value((long)((IntVariant)other).GetValue());
			break;
		case 19:
			Value((long)((SignedByteValue)other).GetValue());
			break;
		case 25:
			Value((long)((UShortValue)other).GetValue());
			break;
		case 10:
			Value((long)((UInt32Value)other).Value());
			break;
		case 26:
			Value(((LongValue)other).Value());
			break;
		case 23:
			Value((long)((ULongValue)other).GetValue());
			break;
		case 15:
			// Enum and object payloads go through Convert.ToInt64, which reads an enum's
			// underlying numeric value.
			Value(Convert.ToInt64(((EnumValue)other).Value()));
			break;
		case 8:
			Value(Convert.ToInt64(((ObjectValue)other).Value()));
			break;
		case 24:
			Value((long)((NativeIntValue)other).Value());
			break;
		case 7:
			Value((long)((UnsignedNativeOperand)other).GetNativeValue());
			break;
		case 0:
			Value((long)((CharValue)other).dai());
			break;
		case 14:
			Value((long)((DateValue)other).aus());
			break;
		// Unlisted type codes throw only after the value type has already been taken from other.
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
}
