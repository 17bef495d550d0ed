/*
 * A value wrapper: each subclass holds one runtime value, and a factory picks the subclass from a
 * type. CreateFor returns an existing DynamicValue unchanged. Otherwise it resolves the type from
 * the value when none is given, unwraps it through TypeSignatureHelper and switches on the element
 * type code. Most branches build an empty instance and then push the value in through SetRawValue.
 * The enum branch and the code-4 branch instead return at once, with the value passed to the
 * constructor.
 */
using System;
using SharedUtils;

abstract partial class DynamicValue
{
	/// <summary>
	/// Fixed by the subclass at construction and only read back through GetTypeCode.
	/// </summary>
	readonly int typeCode;
	/// <summary>
	/// Set only through SetValueType; CreateFor fills it in its object-valued branches so the
	/// wrapper keeps the concrete type.
	/// </summary>
	Type valueType;

	public abstract object GetRawValue();
	public abstract void SetRawValue(object value);
	public abstract DynamicValue CombineWith(DynamicValue other);
	public abstract DynamicValue Copy();

	protected DynamicValue(int typeCode)
	{
		this.typeCode = typeCode;
	}

	public static DynamicValue CreateFor(object value, Type type)
	{
		DynamicValue result = value as DynamicValue;
		if (result != null)
			return result;
		// With neither a value nor a type there is nothing to inspect, so a bare ObjectValue is
		// returned with no raw value set.
		if (type == null) {
			if (value != null)
				type = value.GetType();
			else
				return new ObjectValue();
		}
		type = TypeSignatureHelper.UnwrapElementType(type);

		switch (TypeSignatureHelper.GetElementTypeCode(type)) {
			case 22:
				result = new TextNode();
				break;
			case 14:
				result = new DateValue();
				break;
			case 0:
				result = new CharValue();
				break;
			case 20:
				result = new ByteValue();
				break;
			case 11:
				result = new CharVariant();
				break;
			case 23:
				result = new ULongValue();
				break;
			case 10:
				result = new UInt32Value();
				break;
			case 25:
				result = new UShortValue();
				break;
			case 26:
				result = new LongValue();
				break;
			case 16:
				result = new IntVariant();
				break;
			case 6:
				result = new ByteVariant();
				break;
			case 21:
				result = new ByteValue2();
				break;
			case 19:
				result = new SignedByteValue();
				break;
			case 24:
				result = new NativeIntValue();
				break;
			case 7:
				result = new UnsignedNativeOperand();
				break;
			case 8:
				result = new ObjectValue();
				// Records the value's runtime type unless it is exactly
				// TypeSignatureHelper.ObjectType.
				if (value != null && value.GetType() != TypeSignatureHelper.ObjectType)
					result.SetValueType(value.GetType());
				break;
			case 1:
				result = new ArrayValue();
				break;
			case 15:
				{
					Enum enumInstance;
					// A null value yields the enum's default instance; otherwise Enum.ToObject
					// converts the integral value to the enum type.
					if (value == null)
						enumInstance = (Enum)Activator.CreateInstance(type);
					else
						enumInstance = (Enum)Enum.ToObject(type, value);
					return new EnumValue(enumInstance);
				}
			case 9:
				{
					ObjectValue objectValue = new ObjectValue();
					objectValue.SetValueType(type);
					result = objectValue;
				}
				break;
			case 4:
				// A null value becomes a default instance unless the type is the void type, and a
				// value of another type is converted with Convert.ChangeType; if conversion
				// throws, the original value is kept.
				if (value == null) {
					if (type != TypeSignatureHelper.VoidType)
						value = Activator.CreateInstance(type);
				} else if (value.GetType() != type) {
					try {
						value = Convert.ChangeType(value, type);
					} catch {
					}
				}
				return new ObjectValueNode(value);
			default:
				result = new ObjectValue();
				break;
		}

		// Skipped for null so the instance keeps whatever it starts with.
		if (value != null)
			result.SetRawValue(value);
		return result;
	}

	public int GetTypeCode()
	{
		return typeCode;
	}

	public Type GetValueType()
	{
		return valueType;
	}

	public void SetValueType(Type type)
	{
		valueType = type;
	}
}
