/*
 * Wraps one char as a DynamicValue tagged with type code 11, the code CombineWith matches to read
 * another CharVariant. CombineWith first takes over the other value's value type, then converts
 * its content by that value's type code and throws ArgumentOutOfRangeException for any code not
 * listed. Copy returns a new instance with the same char and value type.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class CharVariant : DynamicValue
{
	public CharVariant() : base(11)
	{
	}

	public char GetValue()
	{
		return this.value;
	}

	public void SetValue(char newValue)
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
		// Convert.ToChar throws InvalidCastException for types such as double or bool, and
		// OverflowException for integers outside 0 to 65535.
		this.SetValue(Convert.ToChar(rawValue));
	}

	public override DynamicValue CombineWith(DynamicValue other)
	{
		this.SetValueType(other.GetValueType());
		switch (other.GetTypeCode())
		{
		case 6:
			this.SetValue((char)((ByteVariant)other).GetValue());
			break;
		case 7:
			// The cast keeps only the low 16 bits, so a native value of 0x10041 becomes 'A'.
			this.SetValue((char)(uint)((UnsignedNativeOperand)other).GetNativeValue());
			break;
		case 8:
			this.SetValue(Convert.ToChar(((ObjectValue)other).Value()));
			break;
		case 10:
			this.SetValue((char)((UInt32Value)other).Value());
			break;
		case 11:
			this.SetValue(((CharVariant)other).GetValue());
			break;
		case 15:
			this.SetValue(Convert.ToChar((object)((EnumValue)other).Value()));
			break;
		case 16:
			this.SetValue((char)((IntVariant)other).GetValue());
			break;
		case 19:
			this.SetValue((char)((SignedByteValue)other).GetValue());
			break;
		case 20:
			this.SetValue(Convert.ToChar(((ByteValue)other).GetValue()));
			break;
		case 21:
			this.SetValue((char)((ByteValue2)other).GetValue());
			break;
		case 23:
			this.SetValue((char)((ULongValue)other).GetValue());
			break;
		case 24:
			this.SetValue((char)(int)((NativeIntValue)other).Value());
			break;
		case 25:
			this.SetValue((char)((UShortValue)other).GetValue());
			break;
		case 26:
			this.SetValue((char)((LongValue)other).Value());
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	public override DynamicValue Copy()
	{
		CharVariant copy = new CharVariant();
		copy.SetValue(this.value);
		copy.SetValueType(this.GetValueType());
		return copy;
	}

	private char value;
}
