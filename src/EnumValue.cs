/*
 * Holds an enum inside the DynamicValue type-code scheme (code 15) and converts other typed values
 * into the enum type it already holds. CombineWith first takes the other value's value type and
 * then maps that value's numeric or enum payload onto the held enum's type. The enum type fixed at
 * construction therefore decides every later conversion.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class EnumValue : DynamicValue
{
	private enum DefaultEnumSource
	{
		Value
	}

	private Enum enumValue;

	[SpecialName]
	public override object GetRawValue()
	{
		return Value();
	}

	[SpecialName]
	public override void SetRawValue(object rawValue)
	{
		// Parses the argument's text form against the current enum's type, so the held enum type
		// never changes. A null argument fails at ToString.
		Value((Enum)Enum.Parse(Value().GetType(), rawValue.ToString()));
	}

	public EnumValue()
		: base(15)
	{
		// Starts from the private placeholder enum so enumValue is never null; Value(Enum) keeps
		// this rule by rejecting null.
		enumValue = (Enum)(object)DefaultEnumSource.Value;
	}

	public EnumValue(Enum initial)
		: this()
	{
		// A null initial value falls back to the private placeholder enum, as the parameterless
		// constructor does, so later conversions always have a concrete enum type.
		enumValue = initial ?? ((Enum)(object)DefaultEnumSource.Value);
	}

	public Enum Value()
	{
		return enumValue;
	}

	public void Value(Enum newValue)
	{
		if (newValue == null)
		{
			throw new ArgumentException();
		}
		enumValue = newValue;
	}

	public override DynamicValue CombineWith(DynamicValue other)
	{
		SetValueType(other.GetValueType());
		switch (other.GetTypeCode())
		{
		case 15:
		{
			Type targetType = enumValue.GetType();
			Enum otherValue = ((EnumValue)other).Value();
			if (otherValue.GetType() == targetType)
			{
				Value(otherValue);
			}
			else
			{
				// A value of a different enum type is passed through Enum.ToObject onto the held
				// enum's type, so the target type is kept rather than replaced.
				Value((Enum)Enum.ToObject(targetType, otherValue));
			}
			break;
		}
		case 6:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((ByteVariant)other).wb()));
			break;
		case 16:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((IntVariant)other).GetValue()));
			break;
		case 26:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((LongValue)other).Value()));
			break;
		case 25:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((UShortValue)other).GetValue()));
			break;
		case 10:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((UInt32Value)other).Value()));
			break;
		case 23:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((ULongValue)other).GetValue()));
			break;
		case 19:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((SignedByteValue)other).GetValue()));
			break;
		case 21:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((ByteValue2)other).dlt()));
			break;
		case 8:
			Value((Enum)Enum.ToObject(enumValue.GetType(), ((ObjectValue)other).Value()));
			break;
		// Any unlisted type code throws, but the value type has already been taken from other by
		// then, so a failed combine still changes it.
		default:
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	public override DynamicValue Copy()
	{
		// Copy carries over both the enum value and the value type; the constructor chain sets the
		// type code to 15.
		EnumValue copy = new EnumValue(enumValue);
		copy.SetValueType(GetValueType());
		return copy;
	}
}
