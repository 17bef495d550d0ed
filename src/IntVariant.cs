/*
 * Wraps one int as a DynamicValue tagged with type code 16, which CombineWith matches to read
 * another IntVariant. SetRawValue casts long, ushort, uint, ulong, float and double directly and
 * hands every other type to Convert.ToInt32. CombineWith takes over the other value's value type,
 * then converts its content by type code and throws ArgumentOutOfRangeException for unlisted
 * codes. Copy returns a new instance with the same int and value type.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class IntVariant : DynamicValue
{
	public IntVariant() : base(16)
	{
	}

	public IntVariant(int initialValue) : this()
	{
		this.value = initialValue;
	}

	public int GetValue()
	{
		return this.value;
	}

	public void SetValue(int newValue)
	{
		this.value = newValue;
	}

	[SpecialName]
	public override object GetRawValue()
	{
		return this.GetValue();
	}

	[SpecialName]
	public override void SetRawValue(object rawValue)
	{
		// These casts wrap rather than check range: long 4294967297 becomes 1, and uint 4294967295
		// becomes -1.
		if (rawValue is long)
		{
			this.SetValue((int)((long)rawValue));
			return;
		}
		if (rawValue is ushort)
		{
			this.SetValue((int)((ushort)rawValue));
			return;
		}
		if (rawValue is uint)
		{
			this.SetValue((int)((uint)rawValue));
			return;
		}
		if (rawValue is ulong)
		{
			this.SetValue((int)((ulong)rawValue));
			return;
		}
		if (rawValue is float)
		{
			// Casting truncates toward zero, so 2.9f gives 2 where Convert.ToInt32 would round to
			// 3.
			this.SetValue((int)((float)rawValue));
			return;
		}
		if (rawValue is double)
		{
			this.SetValue((int)((double)rawValue));
			return;
		}
		this.SetValue(Convert.ToInt32(rawValue));
	}

	public override DynamicValue Copy()
	{
		IntVariant copy = new IntVariant();
		copy.SetValue(this.value);
		copy.SetValueType(this.GetValueType());
		return copy;
	}

	public override DynamicValue CombineWith(DynamicValue other)
	{
		this.SetValueType(other.GetValueType());
		switch (other.GetTypeCode())
		{
		case 0:
			this.SetValue((int)((CharValue)other).GetValue());
			break;
		case 6:
			this.SetValue((int)((ByteVariant)other).GetValue());
			break;
		case 7:
			this.SetValue((int)(uint)((UnsignedNativeOperand)other).GetNativeValue());
			break;
		case 8:
			this.SetValue(Convert.ToInt32(((ObjectValue)other).Value()));
			break;
		case 10:
			this.SetValue((int)((UInt32Value)other).Value());
			break;
		case 14:
			this.SetValue((int)((DateValue)other).GetValue());
			break;
		case 15:
			this.SetValue(Convert.ToInt32((object)((EnumValue)other).Value()));
			break;
		case 16:
			this.SetValue(((IntVariant)other).GetValue());
			break;
		case 19:
			this.SetValue((int)((SignedByteValue)other).GetValue());
			break;
		case 20:
			this.SetValue((int)Convert.ToByte(((ByteValue)other).GetValue()));
			break;
		case 21:
			this.SetValue((int)((ByteValue2)other).GetValue());
			break;
		case 23:
			this.SetValue((int)((ULongValue)other).GetValue());
			break;
		case 24:
			this.SetValue((int)((NativeIntValue)other).Value());
			break;
		case 25:
			this.SetValue((int)((UShortValue)other).GetValue());
			break;
		case 26:
			// Convert.ToInt32 is range-checked and throws OverflowException where a plain cast
			// would wrap.
			this.SetValue(Convert.ToInt32(((LongValue)other).Value()));
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	private int value;
}
